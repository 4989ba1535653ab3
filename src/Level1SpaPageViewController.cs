/*
 * Holds the scene objects of the spa level and reacts to tool events. Each of four steps (foam and
 * cleaning, tweezers, swapping pajamas for clothes, choosing a lip colour) sets its STEP flag on
 * Level1SpaPageManager once, plays a particle, shows its yes marker and asks the manager to check
 * completion. Most steps finish only when the dragged tool returns: a handler is added to the
 * drager's OnTweenOverAction, and it removes itself when it runs. Rouge images are loaded with WWW
 * from StreamingAssets. ShowLisa loads eight button icons, each choice loads a lip sprite, and
 * StartLipAni swaps a texture into lipMat, which OnDisable restores.
 */
using System.Collections;
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;
using DG.Tweening;
public class Level1SpaPageViewController : BaseView
{
    [Space]
    public Transform lisa;
    public Transform initRough;
    public SpriteRenderer hair;
    public SpriteRenderer faceDiry;
    public SpriteRenderer clothes;
    public SpriteRenderer pajamas;
    public SpriteRenderer lip;
    public Button[] rouge;
    /// <summary>
    /// Read every frame by the UI controller for the progress bar, and reset by CheckTool6Complete.
    /// </summary>
    public FoamTool foamTool;
    public TweezersTool tweezerTool;
    /// <summary>
    /// Markers by step: index 0 for STEP_1, 1 for STEP_2, 2 for STEP_3, 3 for STEP_4.
    /// </summary>
    public Transform[] yes;
    public SkeletonAnimation lipAnim;
    public Material lipMat;
    /// <summary>
    /// The texture lipMat had before StartLipAni; OnDisable puts it back so the material does not
    /// keep the loaded rouge texture.
    /// </summary>
    private Texture m_lipTex;
    /// <summary>
    /// The chosen colour, counted from 1, so button index is m_RougeIndex - 1 and file names use
    /// the number itself; 0 means none is chosen yet.
    /// </summary>
    private int m_RougeIndex = 0;

    /// <summary>
    /// Set when the foam tool completes; CheckTool6Complete completes STEP_1 only if it is true.
    /// </summary>
    private bool m_Tool5Com;

    public void Init()
    {
        faceDiry.sprite = BasePageManager.loadedSprite["spa/facedirty.png"];
    }

    public void ShowLisa()
    {
        lisa.DOLocalMoveX(0.95f, 0.4f).SetEase(Ease.OutBack);
        // The icons load one after another in a coroutine while Lisa slides in.
        StartCoroutine(LoadRougeTextures());
    }

    /// <summary>
    /// The clothes swap happens at once; the tool is disabled, and HoverClothBack sends it back
    /// after 0.1 s, which ends with Tool0Back completing STEP_3.
    /// </summary>
    public void OnHoverCloth(CollisionTriggerTool tool)
    {
        clothes.enabled = true;
        pajamas.enabled = false;
        if (tool.draggingTip)
        {
            Destroy(tool.draggingTip);
        }
        tool.enabled = false;
        tool.SetDragEnable(false);
        StartCoroutine(HoverClothBack(tool));
    }

    void Tool0Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= Tool0Back;
        BlockLayer.Remove();
        drager.enabled = false;
        // The flag guard keeps the particle, marker and completion check from repeating on later
        // returns.
        if (!Level1SpaPageManager.Instance.STEP_3)
        {
            Level1SpaPageManager.Instance.quanpingParticle.Play();
            Level1SpaPageManager.Instance.STEP_3 = true;
            Level1SpaPageManager.Instance.CheckLevelComplete();
            yes[2].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
    }
    IEnumerator HoverClothBack(CollisionTriggerTool tool)
    {
        yield return new WaitForSeconds(0.1f);
        BlockLayer.Show("BlockLayer2");
        tool.drager.OnTweenOverAction -= Tool0Back;
        tool.drager.OnTweenOverAction += Tool0Back;
        tool.drager.BackPosition();
        tool.SetDragEnable();
        tool.enabled = true;
    }

    public void OnTweezerEnd()
    {
        // At least two tweezer completions are needed; the step itself is recorded in OnTool2Back
        // when the tool has returned.
        if(tweezerTool.m_CompleteNum>=2 && !Level1SpaPageManager.Instance.STEP_2)
        {
            tweezerTool.drager.OnTweenOverAction -= OnTool2Back;
            tweezerTool.drager.OnTweenOverAction += OnTool2Back;
        }
    }

    void OnTool2Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool2Back;
        drager.enabled = false;
        if (!Level1SpaPageManager.Instance.STEP_2)
        {
            Level1SpaPageManager.Instance.quanpingParticle.Play();
            Level1SpaPageManager.Instance.STEP_2 = true;
            Level1SpaPageManager.Instance.CheckLevelComplete();
            yes[1].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
    }

    public void ChangeLip(int index)
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common2");
        // Deselects the previous button, unless none was chosen yet (index 0).
        if(m_RougeIndex>0)
        {
            rouge[m_RougeIndex - 1].transform.Find("select").gameObject.SetActive(false);
        }
        // index must be from 1 to rouge.Length, or the array access throws.
        rouge[index-1].transform.Find("select").gameObject.SetActive(true);
        m_RougeIndex = index;
        initRough.gameObject.SetActive(false);
        // For index 3 this requests makeup/rouge/3.png under the streaming assets path.
        string url = ResManager.streamingAssetPath + "makeup/rouge/" + index + ".png";
        if (!Level1SpaPageManager.Instance.STEP_4)
        {
            Level1SpaPageManager.Instance.quanpingParticle.Play();
            Level1SpaPageManager.Instance.STEP_4 = true;
            Level1SpaPageManager.Instance.CheckLevelComplete();
            yes[3].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        StartCoroutine(LoadTexture(url, lip));
    }

    public void OnTool5Complete(FoamTool tool)
    {
        tool.drager.OnTweenOverAction -= OnTool5Back;
        tool.drager.OnTweenOverAction += OnTool5Back;
        m_Tool5Com = true;
        // Unity object truthiness: false if the renderer is unassigned or destroyed.
        if (faceDiry)
        {
            faceDiry.DOFade(0,0.5f);
        }
        Level1SpaPageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
        Level1SpaPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

    void OnTool5Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool5Back;
        // The sibling Tool7 replaces the foam tool, and the hand hint moves from it to a fixed
        // world point over 2 s.
        GameObject go = drager.transform.parent.Find("Tool7").gameObject;
        go.SetActive(true);
        drager.gameObject.SetActive(false);
        Level1SpaPageManager.Instance.uiController.ShowHandTip(go.transform.position, new Vector3(0.68f,0.89f,0), 2f);
    }

    public void CheckTool6Complete()
    {
        if (m_Tool5Com && !Level1SpaPageManager.Instance.STEP_1)
        {
            Level1SpaPageManager.Instance.quanpingParticle.Play();
            Level1SpaPageManager.Instance.STEP_1 = true;
            Level1SpaPageManager.Instance.CheckLevelComplete();
            yes[0].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        // The foam tool is reset whether or not STEP_1 was completed by this call.
        foamTool.ResetStatus();
    }

    public void OnTool6Complete(FoamCleanTool tool)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        if (tool.draggingTip)
        {
            Destroy(tool.draggingTip);
        }
        tool.drager.OnTweenOverAction -= OnTool6Back;
        tool.drager.OnTweenOverAction += OnTool6Back;
    }

    void OnTool6Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool6Back;
        drager.enabled = false;
        CheckTool6Complete();
    }


    /// <summary>
    /// The tool is disabled and its drag target moved through the first four children of the hit
    /// collider, 0.4 s each (1.6 s in all), before it is sent back; OnLipToolBack then opens the
    /// second bar.
    /// </summary>
    public void OnHoverLipZone(CollisionTriggerTool tool)
    {
        tool.enabled = false;
        tool.SetDragEnable(false);
        Sequence seq = DOTween.Sequence();
        Transform points = tool.currentCollider.transform;
        seq.Append(tool.drager.dragTarget.DOMove(points.GetChild(0).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(points.GetChild(1).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(points.GetChild(2).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(points.GetChild(3).position, 0.4f));
        seq.Play();
        // BlockLayer is shown here and removed in OnLipToolBack once the tool is back.
        BlockLayer.Show("BlockLayer2");
        seq.OnComplete(() =>
        {
            tool.drager.OnTweenOverAction -= OnLipToolBack;
            tool.drager.OnTweenOverAction += OnLipToolBack;
            tool.drager.BackPosition();
            tool.SetDragEnable();
            tool.enabled = true;
        });
    }

    void OnLipToolBack(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnLipToolBack;
        BlockLayer.Remove();
        Level1SpaPageManager.Instance.uiController.ShowSecondBar();
    }

    IEnumerator LoadTexture(string url,SpriteRenderer sr, System.Action callBack = null)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.isDone)
        {
            // The old sprite and texture are destroyed only for sprites that are not packed, so a
            // texture shared by an atlas is left in place.
            if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
            {
                DestroyImmediate(sr.sprite.texture, false);
                DestroyImmediate(sr.sprite, false);

            }
            Texture2D t = www.textureNonReadable;
            // Pivot at the centre, 100 pixels per world unit.
            sr.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f, 100);
        }
        if (callBack != null)
        {
            callBack();
        }
        www.Dispose();
    }

    IEnumerator LoadRougeTextures(System.Action callBack = null)
    {
        // Files 1 to 8 go to rouge[0] to rouge[7], so rouge needs at least eight buttons.
        for (int i = 1; i <= 8; i++)
        {
            string url = ResManager.streamingAssetPath + "makeup/rouge/icon/" + i + ".png";
            WWW www = new WWW(url);
            yield return www;
            if (www.isDone)
            {
                if (rouge[i - 1].image.sprite && rouge[i - 1].image.sprite.texture)
                {
                    DestroyImmediate(rouge[i - 1].image.sprite.texture, false);
                    DestroyImmediate(rouge[i - 1].image.sprite, false);

                }
                Texture2D t = www.textureNonReadable;
                rouge[i - 1].image.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f, 100);
            }
            // The callback, if any, runs once per icon, eight times in all.
            if (callBack != null)
            {
                callBack();
            }
            www.Dispose();
        }
    }

    public void StartLipAni()
    {
        // Saved before the texture is replaced so OnDisable can restore it.
        m_lipTex = lipMat.mainTexture;
        lipAnim.gameObject.SetActive(true);
        StartCoroutine(ChangeRougeTextures());
    }

    IEnumerator ChangeRougeTextures(System.Action callBack = null)
    {
        // If no colour was chosen, m_RougeIndex is 0 and mat/0.png is requested.
        string url = ResManager.streamingAssetPath + "makeup/rouge/mat/" + m_RougeIndex + ".png";
        WWW www = new WWW(url);
        yield return www;
        if (www.isDone)
        {
            Texture2D t = www.textureNonReadable;
            lipMat.mainTexture = t;
            // The static lip sprite is hidden once the animated lip has its texture.
            lip.gameObject.SetActive(false);
        }
        www.Dispose();
    }

    private void OnDisable()
    {
        // True only if StartLipAni ran, so a material that was never changed is left as is.
        if(m_lipTex)
        {
            lipMat.mainTexture = m_lipTex;
        }
    }
}
