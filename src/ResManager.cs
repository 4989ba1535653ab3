using UnityEngine;

//名称	ResManager
//描述	资源路径，跨场景保留
public class ResManager : MonoBehaviour
{
    private static ResManager m_Instance;

    /// <summary>
    /// Created on first access and kept across scene loads. A ResManager placed in a scene is not
    /// picked up here.
    /// </summary>
    public static ResManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject go = new GameObject("ResManager");
                DontDestroyOnLoad(go);
                m_Instance = go.AddComponent<ResManager>();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// StreamingAssets 的 WWW 地址（以 / 结尾）
    /// </summary>
    public static string streamingAssetPath
    {
        get
        {
            // The trailing slash lets a file name be appended directly.
            return "file://" + Application.streamingAssetsPath + "/";
        }
    }
}
