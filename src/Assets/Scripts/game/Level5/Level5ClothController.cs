/*
 * Runs a pop-up where the player drags cloth pieces onto targets. Show spawns the "Cloth" prefab
 * under the Canvas-tagged object, and ShowClothUI then reveals the clothes set for the current
 * style and scales the container in. Each OnPutInCloth bumps a shared counter, and CheckComplete
 * waits for a per-style count. When that count is reached, it puts the dress on the player,
 * records the third step, switches music and closes the pop-up.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Level5ClothController : MonoBehaviour
{
    [Space]
    public RectTransform container;

    public RectTransform[] clothes;
    public AudioClip bgm2;

    public Image bg;

    int m_Count;
    int m_StyleIndex;
    public RectTransform handTip;

    public void Init()
    {
        AudioManager.Instance.PlaySoundEffect("lv1/GlassCrackCrunch1");
    }

    public void SetStyle()
    {
        m_StyleIndex = Level5PageManager.Instance.styleIndex;
        // The style index is 1-based, so style 1 shows clothes[0]; an index of 0 or above the
        // array length throws.
        clothes[m_StyleIndex - 1].gameObject.SetActive(true);
    }

    /// <summary>
    /// Each call hides the dragged copy, stops further dragging of that piece and shows the image
    /// on the collider it hit, so every placed piece adds one to the count.
    /// </summary>
    public void OnPutInCloth(CollisionTriggerTool tool)
    {
        tool.transform.GetComponent<UGUIDrag>().dragTarget.gameObject.SetActive(false);
        tool.transform.GetComponent<UGUIDrag>().enabled = false;
        tool.currentCollider.transform.GetComponent<Image>().enabled = true;
        m_Count++;
        CheckComplete();
    }

    public void ShowClothUI()
    {
        bg.sprite = BasePageManager.loadedSprite["bg/popbg2.png"];
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
        SetStyle();
        container.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f);
    }

    public void HideClothUI()
    {
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
        // The object is destroyed only after the 0.5 s delay plus the 0.7 s tween, about 1.2 s
        // after this call.
        container.DOScale(Vector3.zero, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f).OnComplete(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Styles 1 and 2 need 3 pieces, style 3 needs 5 and style 4 needs 4; for example, style 3 with
    /// 4 pieces returns early. Any other style index completes at once.
    /// </summary>
    public void CheckComplete()
    {
        if (m_StyleIndex == 1 && m_Count < 3)
            return;
        if (m_StyleIndex == 2 && m_Count < 3)
            return;
        if (m_StyleIndex == 3 && m_Count < 5)
            return;
        if (m_StyleIndex == 4 && m_Count < 4)
            return;

        var dress = Level5DressController.Show();
        dress.SetStyle();
        Level5PageManager.Instance.viewController.initClothes.gameObject.SetActive(false);

        // Only the first completion plays the particles, sets the flag and saves StyleIndex; the
        // music change and closing run every time.
        if (!Level5PageManager.Instance.STEP_3)
        {
            Level5PageManager.Instance.quanpingParticle.Play();
            Level5PageManager.Instance.STEP_3 = true;
            Level5PageManager.Instance.CheckLevelComplete();

            Level5PageManager.Instance.uiController.yes[2].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
            PlayerPrefs.SetInt("StyleIndex", m_StyleIndex);
            PlayerPrefs.Save();
        }

        Level5PageManager.Instance.uiController.Tools[2].enabled=false;

        AudioManager.Instance.PlayBgMusic(bgm2);

        HideClothUI();
    }

    public static Level5ClothController Show()
    {
        var go = Instantiate(Resources.Load<GameObject>("Cloth"));
        var script = go.GetComponent<Level5ClothController>();
        GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
        script.transform.SetParent(canvas.transform);
        script.transform.localScale = Vector3.one;
        script.transform.localPosition = Vector3.zero;
        return script;
    }
}
