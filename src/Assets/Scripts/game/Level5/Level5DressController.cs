/*
 * Puts the finished outfit on the player. Show parents the "Dress" prefab to the Player-tagged
 * object at its origin with unit scale. SetStyle then turns on the outfit for the page manager's
 * 1-based style index.
 */
using UnityEngine;
using Spine.Unity;

public class Level5DressController : MonoBehaviour
{
    [Space]
    public Transform[] clothes;

    public void Init()
    {
    }

    public void SetStyle()
    {
        clothes[Level5PageManager.Instance.styleIndex - 1].gameObject.SetActive(true);
    }

    public static Level5DressController Show()
    {
        var go = Instantiate(Resources.Load<GameObject>("Dress"));
        var script = go.GetComponent<Level5DressController>();
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        script.transform.SetParent(player.transform);
        script.transform.localScale = Vector3.one;
        script.transform.localPosition = Vector3.zero;
        return script;
    }
}
