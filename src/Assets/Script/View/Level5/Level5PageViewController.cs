/*
 * Runs the dressing stage: it sets the background from BasePageManager's loaded sprites, slides
 * the character in, and swaps accessory images. OnRefreshButton selects a category from
 * m_Toolname, renumbers and relocks the list buttons, then loads eight icons from streaming
 * assets. ChangeShin loads the picked item into that category's SpriteRenderer and rewards the
 * first pick in each category. Both loaders destroy the previous runtime-built sprite before
 * creating a new one. A tool dropped on the zone returns home and then opens the UI controller's
 * second bar.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class Level5PageViewController : BaseView
{
    [Space]
    public SpriteRenderer bg;
    public Transform lisa;
    public Transform initClothes;
    public Transform[] clothes;
    public SpriteRenderer[] shin;
    public Button[] iconButton;
    /// <summary>
    /// m_SelectIndex is a 1-based item number, with 0 meaning nothing is selected yet. m_TypeIndex
    /// selects the category in m_Toolname and shin.
    /// </summary>
    int m_SelectIndex;
    int m_TypeIndex;
    /// <summary>
    /// Category folder names. Indexes 0 to 2 also select STEP_4 to STEP_6 and yes[3] to yes[5].
    /// </summary>
    string[] m_Toolname = new string[] { "shoes", "necklace", "earrings"};

    public void Init()
    {
        bg.sprite = BasePageManager.loadedSprite["bg/tailorbg.png"];
    }

    public void ShowLisa()
    {
        lisa.DOLocalMoveX(0.07f, 0.4f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// 更换饰品
    /// </summary>
    public void ChangeShin(int index)
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common2", 1, 0);

        // index is 1-based, so item 3 highlights iconButton[2]. Each button's parent needs a child
        // named "select".
        if (m_SelectIndex > 0)
        {
            iconButton[m_SelectIndex - 1].transform.parent.Find("select").gameObject.SetActive(false);
        }
        iconButton[index - 1].transform.parent.Find("select").gameObject.SetActive(true);
        m_SelectIndex = index;
        // For example, category 1 and item 3 give streamingAssetPath + "dress/necklace/3.png".
        string url = ResManager.streamingAssetPath + "dress/" + m_Toolname[m_TypeIndex] + "/" + index + ".png";
        // The first pick in each category plays the reward, sets that step's flag, checks for
        // completion and shows its tick.
        if (m_TypeIndex == 0 && !Level5PageManager.Instance.STEP_4)
        {
            Level5PageManager.Instance.quanpingParticle.Play();
            Level5PageManager.Instance.STEP_4 = true;
            Level5PageManager.Instance.CheckLevelComplete();
            Level5PageManager.Instance.uiController.yes[3].gameObject.SetActive(true);

            AudioManager.Instance.PlaySoundEffect("UI/magic", 1, 0);
        }
        else if (m_TypeIndex == 1 && !Level5PageManager.Instance.STEP_5)
        {
            Level5PageManager.Instance.quanpingParticle.Play();
            Level5PageManager.Instance.STEP_5 = true;
            Level5PageManager.Instance.CheckLevelComplete();
            Level5PageManager.Instance.uiController.yes[4].gameObject.SetActive(true);

            AudioManager.Instance.PlaySoundEffect("UI/magic", 1, 0);
        }
        else if (m_TypeIndex == 2 && !Level5PageManager.Instance.STEP_6)
        {
            Level5PageManager.Instance.quanpingParticle.Play();
            Level5PageManager.Instance.STEP_6 = true;
            Level5PageManager.Instance.CheckLevelComplete();
            Level5PageManager.Instance.uiController.yes[5].gameObject.SetActive(true);

            AudioManager.Instance.PlaySoundEffect("UI/magic", 1, 0);
        }
        StartCoroutine(LoadTexture(url, shin[m_TypeIndex]));
    }

    public void OnRefreshButton(int index)
    {
        m_TypeIndex = index;
        // The highlight is cleared, but m_SelectIndex keeps its value across the category change.
        if (m_SelectIndex > 0)
        {
            iconButton[m_SelectIndex - 1].transform.parent.Find("select").gameObject.SetActive(false);
        }

        int num = 0;
        // Only active buttons are found. Ids use even numbers: in category 1 they read
        // "Level5_list1_btn2", then "_btn4", and so on.
        var tools = Level5PageManager.Instance.uiController.content.GetComponentsInChildren<ToolIconButton>();
        foreach (var t in tools)
        {
            if (t)
            {
                num += 2;
                t.id = "Level5_list" + m_TypeIndex + "_btn" + num;
                t.OnSetLock();
            }
        }

        StartCoroutine(LoadButtonTexture());
    }

    public void OnHoverZone(CollisionTriggerTool tool)
    {
        tool.enabled = false;
        tool.SetDragEnable(false);
        StartCoroutine(HoverBack(tool));
    }

    void OnZoneToolBack(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnZoneToolBack;

        BlockLayer.Remove(0);

        Level5PageManager.Instance.uiController.ShowSecondBar();
    }

    IEnumerator HoverBack(CollisionTriggerTool tool)
    {
        yield return new WaitForSeconds(0.1f);
        BlockLayer.Show("BlockLayer2");

        tool.drager.OnTweenOverAction -= OnZoneToolBack;

        tool.drager.OnTweenOverAction += OnZoneToolBack;
        tool.drager.BackPosition();

        tool.SetDragEnable(true);
        tool.enabled = true;
    }

    /// <summary>
    /// 加载图片
    /// </summary>
    /// <returns>The image.</returns>
    /// <param name="url">URL.</param>
    /// <param name="sr">Sr.</param>
    private IEnumerator LoadTexture(string url, SpriteRenderer sr, System.Action callBack = null)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.isDone)
        {
            // The old sprite and its texture are destroyed only when they are not packed into an
            // atlas.
            if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
            {
                DestroyImmediate(sr.sprite.texture, false);
                DestroyImmediate(sr.sprite, false);
            }
            Texture2D texture = www.textureNonReadable;
            // The new sprite uses a centered pivot at 100 pixels per unit.
            sr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100f);
        }
        if (callBack != null)
        {
            callBack();
        }
        www.Dispose();
    }

    /// <summary>
    /// 加载图片
    /// </summary>
    /// <returns>The texture.</returns>
    /// <param name="callBack">Call back.</param>
    private IEnumerator LoadButtonTexture(System.Action callBack = null)
    {
        // Icons 1 to 8 load one after another into iconButton[0] to [7]. Each button is resized to
        // its texture's pixel size.
        for (int i = 1; i <= 8; i++)
        {
            string url = ResManager.streamingAssetPath + "dress/" + m_Toolname[m_TypeIndex] + "/" + "icon/" + i + ".png";
            WWW www = new WWW(url);
            yield return www;
            if (www.isDone)
            {
                if (iconButton[i - 1].image.sprite && !iconButton[i - 1].image.sprite.packed && iconButton[i - 1].image.sprite.texture)
                {
                    DestroyImmediate(iconButton[i - 1].image.sprite.texture, false);
                    DestroyImmediate(iconButton[i - 1].image.sprite, false);
                }
                Texture2D texture = www.textureNonReadable;
                iconButton[i - 1].image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100f);
                iconButton[i - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width, texture.height);
            }
            if (callBack != null)
            {
                // The callback runs once per icon, eight times per call.
                callBack();
            }
            www.Dispose();
        }
    }
}
