/*
 * A lazily created object kept across scenes that invokes onAppResume each time Unity reports the
 * app is no longer paused; pausing itself fires nothing.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 跨场景保留的全局对象，转发应用前后台切换
/// </summary>
public class GlobalManager : MonoBehaviour
{
    private static GlobalManager m_Instance;

    public static GlobalManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject go = new GameObject("GlobalManager");
                DontDestroyOnLoad(go);
                m_Instance = go.AddComponent<GlobalManager>();
            }
            return m_Instance;
        }
    }

    public UnityEvent onAppResume = new UnityEvent();

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            onAppResume.Invoke();
        }
    }
}
