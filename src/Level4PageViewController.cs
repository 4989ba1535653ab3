/*
 * Runs a two-phase makeover scene: a spa phase that must clear five flags (step1 to step5) before
 * CheckComplete swaps the spa figure for the makeup figure and moves the UI to its second bar,
 * then a makeup phase where choosing a category and a shade loads PNGs from streaming assets onto
 * sprite renderers and buttons. Public callbacks receive tool events. Most completion handlers
 * subscribe a handler to the drager's OnTweenOverAction with remove-then-add, so it is never
 * attached twice. Each such handler unsubscribes itself first, so a step is credited once, after
 * the tool has tweened back. Makeup progress lives in Level4PageManager's STEP_1 to STEP_6 flags;
 * the lip texture is swapped on a material and restored in OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Level4PageViewController:BaseView
{
    [Space]
    public SpriteRenderer bg;
    public Transform lisaSpa;
    public Transform lisaMakeup;
    public Transform initRough;
    /// <summary>
    /// faceDiry fades out when the foam step completes; wet1 to wet3 fade in during OnTool8Complete
    /// and are faded back out one at a time by OnDiyerHair.
    /// </summary>
    public SpriteRenderer faceDiry,wet1,wet2,wet3;
    /// <summary>
    /// One renderer per makeup category, indexed by m_TypeIndex (0 to 5); shin[5] is hidden once
    /// the lip animation texture has loaded.
    /// </summary>
    public SpriteRenderer[] shin;
    /// <summary>
    /// Needs at least eight entries, since shade i (1-based) uses makeupButton[i - 1], and each
    /// button's parent must have a child named "select" for the highlight.
    /// </summary>
    public Button[] makeupButton;

	public Transform waterPrefab;

    public RenderTexturePainter FacePainter;
    public FoamTool foamTool;
    public TweezersTool tweezerTool;
    public PimpleTool pimpletool;
    public ScribbleTool creamtool;

    /// <summary>
    /// Check marks: indices 0 to 4 belong to step1 to step5, and indices 5 to 10 to makeup
    /// categories 0 to 5.
    /// </summary>
    public Transform[] yes;
    /// <summary>
    /// Grows by 0.0037 on every OnDiyerHair call, so 270 calls bring it to about 0.999.
    /// </summary>
    public float diyCompleteRate;

    public Spine.Unity.SkeletonAnimation lipAnim;
    public Material lipMat;
    /// <summary>
    /// Texture the lip material had before StartLipAni replaced it; OnDisable puts it back.
    /// </summary>
    private Texture m_lipTex;

    /// <summary>
    /// Maps m_TypeIndex to the folder name used in texture and icon URLs.
    /// </summary>
    string[] m_Toolname = new string[] { "highlights", "eyebrow", "eyeshadow", "blusher", "colorpaint", "rouge" };

    /// <summary>
    /// Spa-phase flags: step1 drying, step2 foam and rinse, step3 tweezers, step4 eye cotton, step5
    /// cream; CheckComplete needs all five.
    /// </summary>
    private bool step1, step2, step3, step4, step5;

    /// <summary>
    /// Which wet layer fades next; counts down from 3 every 90 hair ticks.
    /// </summary>
    private int m_WetIndex = 3;
    /// <summary>
    /// m_SelectIndex is the 1-based selected shade, with 0 meaning none; m_RougeIndex keeps the
    /// last shade picked in category 5 for ChangeRougeTextures.
    /// </summary>
    private int m_PimpleCount, m_EyeCount, m_hoverHairTick, m_SelectIndex, m_TypeIndex, m_RougeIndex;
    /// <summary>
    /// Set by OnTool5Complete; CheckTool6Complete credits step2 only after this is true.
    /// </summary>
    private bool m_Tool5Com;

    // Use this for initialization
    public void Init()
    {
        // Sprites come from the page manager's preloaded cache keyed by relative path, so that
        // cache must be filled before Init runs.
        bg.sprite = BasePageManager.loadedSprite["bg/lisabg.png"];
        faceDiry.sprite = BasePageManager.loadedSprite["spa/facedirty.png"];
        wet1.sprite = BasePageManager.loadedSprite["spa/wet1.png"];
        wet2.sprite = BasePageManager.loadedSprite["spa/wet2.png"];
        wet3.sprite = BasePageManager.loadedSprite["spa/wet3.png"];
    }

    public void ShowLisa()
    {
        // Slides the spa figure to local x 0.95 over 0.4 s with an overshoot ease.
        lisaSpa.DOLocalMoveX(0.95f, 0.4f).SetEase(Ease.OutBack);
    }

    public void OnTweezerEnd()
    {
        // Only after at least two tweezer completions, and only while step3 is unset, is the
        // return handler armed.
        if (tweezerTool.m_CompleteNum >= 2 && step3==false)
        {
            tweezerTool.drager.OnTweenOverAction -= OnTool7Back;
            tweezerTool.drager.OnTweenOverAction += OnTool7Back;
        }
    }

    void OnTool7Back(UGUIDrag drager)
    {
        // Removing itself first makes the handler one-shot; disabling the drager stops further
        // drags of the finished tool.
        drager.OnTweenOverAction -= OnTool7Back;
        drager.enabled = false;
        if (step3 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            step3 = true;
            CheckComplete();
            yes[2].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
    }

    public void ChangeShin(int index)
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common2");

        // Clears the highlight of the previously chosen shade, if any.
        if (m_SelectIndex > 0)
        {
            makeupButton[m_SelectIndex - 1].transform.parent.Find("select").gameObject.SetActive(false);
        }
        // When the current category is 5, the initial rough layer is hidden as soon as any shade
        // is picked.
        if (m_TypeIndex == 5) initRough.gameObject.SetActive(false);

        makeupButton[index - 1].transform.parent.Find("select").gameObject.SetActive(true);
        m_SelectIndex = index;

        // For example, m_TypeIndex 2 with index 3 gives streamingAssetPath +
        // "makeup/eyeshadow/3.png".
        string url = ResManager.streamingAssetPath + "makeup/" + m_Toolname[m_TypeIndex] + "/" + index + ".png";
        // The first pick in category n sets the manager's STEP flag n+1, asks it to check level
        // completion and shows yes[5 + n]; later picks in the same category only change the
        // texture.
        if (m_TypeIndex == 0 && Level4PageManager.Instance.STEP_1 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            Level4PageManager.Instance.STEP_1 = true;
            Level4PageManager.Instance.CheckLevelComplete(true);
            yes[5].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        else if (m_TypeIndex == 1 && Level4PageManager.Instance.STEP_2 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            Level4PageManager.Instance.STEP_2 = true;
            Level4PageManager.Instance.CheckLevelComplete(true);
            yes[6].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        else if (m_TypeIndex == 2 && Level4PageManager.Instance.STEP_3 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            Level4PageManager.Instance.STEP_3 = true;
            Level4PageManager.Instance.CheckLevelComplete(true);
            yes[7].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        else if (m_TypeIndex == 3 && Level4PageManager.Instance.STEP_4 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            Level4PageManager.Instance.STEP_4 = true;
            Level4PageManager.Instance.CheckLevelComplete(true);
            yes[8].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        else if (m_TypeIndex == 4 && Level4PageManager.Instance.STEP_5 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            Level4PageManager.Instance.STEP_5 = true;
            Level4PageManager.Instance.CheckLevelComplete(true);
            yes[9].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
        else if (m_TypeIndex == 5 && Level4PageManager.Instance.STEP_6 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            Level4PageManager.Instance.STEP_6 = true;
            Level4PageManager.Instance.CheckLevelComplete(true);
            yes[10].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }

        // Loads asynchronously; the texture appears on the category's renderer a frame or more
        // later.
        StartCoroutine(LoadTexture(url, shin[m_TypeIndex]));

        if (m_TypeIndex == 5)
        {
            m_RougeIndex = index;
        }
    }

    public void OnHoverCotton(CollisionTriggerTool tool)
    {
		// Input is blocked for the whole animation chain and released at the end of the innermost
		// callback.
		BlockLayer.Show("BlockLayer2");
		tool.HideDraggingTip();
        tool.SetDragEnable(false);
		tool.enabled = false;
		Transform t = tool.drager.dragTarget;
		Vector3 offset = tool.drager.orginToTriggerOffset;
		// Moves the tool to 0.5 units above its target, offset so the tool's trigger point, not
		// its pivot, lines up.
		t.DOMove(tool.currentCollider.transform.position+offset+ Vector3.up*0.5f, 0.3f).OnComplete(() => {
			// A water drop spawns at the trigger point, fades in over 0.2 s, holds 0.3 s, fades
			// out over 0.2 s while moving to the target in 0.4 s, and is destroyed after 1.2 s.
			Transform water = Transform.Instantiate(waterPrefab);
			water.SetParent(transform);
			water.localScale = Vector3.one;
			water.position = tool.drager.triggerPos.position;
			SpriteRenderer sr = water.GetComponent<SpriteRenderer>();
			sr.color = new Color(1, 1, 1, 0);
			Sequence seq = DOTween.Sequence();
			seq.Append(sr.DOFade(1, 0.2f));
			seq.AppendInterval(0.3f);
			seq.Append(sr.DOFade(0, 0.2f));
			seq.Play();
			AudioManager.Instance.PlaySoundEffect("Tool/waterDrop");
			water.DOMove(tool.currentCollider.transform.position, 0.4f).OnComplete(() => {
                // The target sprite flashes to half alpha and out; only then is the target
                // destroyed and counted.
                SpriteRenderer sr2 = tool.currentCollider.GetComponent<SpriteRenderer>();
                Sequence seq2 = DOTween.Sequence();
                seq2.Append(sr2.DOFade(0.5f, 0.2f));
                seq2.AppendInterval(0.2f);
                seq2.Append(sr2.DOFade(0f, 0.2f));
                seq2.Play();
                seq2.OnComplete(() =>
                {
                    Level4PageManager.Instance.togetherParticle.transform.position = tool.currentCollider.transform.position;
                    Level4PageManager.Instance.togetherParticle.Play();
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    GameObject.Destroy(tool.currentCollider.gameObject);
                    m_EyeCount++;
                    // On the fifth target the return handler is armed, so the BackPosition call
                    // below sends the tool home and credits step4.
                    if (m_EyeCount == 5)
                    {
                        if (tool.draggingTip)
                        {
                            GameObject.Destroy(tool.draggingTip);
                        }
                        tool.drager.OnTweenOverAction -= OnTool2Back;
                        tool.drager.OnTweenOverAction += OnTool2Back;
                    }
                    // After every target the tool returns and becomes draggable again.
                    tool.drager.BackPosition();
                    tool.SetDragEnable(true);
                    tool.enabled = true;
                    BlockLayer.Remove();
                });
			});
			GameObject.Destroy(water.gameObject, 1.2f);
		});
	}

    void OnTool2Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool2Back;
        drager.enabled = false;
        if (step4 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            step4 = true;
            CheckComplete();
            yes[3].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
    }

    public void OnTool5Complete(FoamTool tool)
    {
        tool.drager.OnTweenOverAction -= OnTool5Back;
        tool.drager.OnTweenOverAction += OnTool5Back;

		m_Tool5Com = true;
        // Unity null check, in case the dirty-face renderer has been destroyed.
        if (faceDiry) faceDiry.DOFade(0, 0.5f);

        // The small burst always plays at the fixed world point (0.71, 1.7).
        Level4PageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
        Level4PageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

	void OnTool5Back(UGUIDrag drager)
	{
		drager.OnTweenOverAction -= OnTool5Back;
		// The next tool is a sibling named "Tool7"; if it is missing, Find returns null and this
		// line throws.
		GameObject tool = drager.transform.parent.Find("Tool7").gameObject;
		tool.SetActive(true);
		drager.gameObject.SetActive(false);
        Level4PageManager.Instance.uiController.ShowHandTip(tool.transform.position, new Vector3(0.68f, 0.89f, 0), 2f);
    }

    public void CheckTool6Complete()
    {
        // step2 needs both the foam applied (m_Tool5Com) and this rinse; the foam tool is reset
        // whether or not the step is credited.
        if (m_Tool5Com && step2 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            step2 = true;
            CheckComplete();
            yes[1].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }

        foamTool.ResetStatus();
    }

    public void OnTool6Complete(FoamCleanTool tool)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        if (tool.draggingTip) GameObject.Destroy(tool.draggingTip);

        tool.drager.OnTweenOverAction -= OnTool6Back;
        tool.drager.OnTweenOverAction += OnTool6Back;
    }

    void OnTool6Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool6Back;
        drager.enabled = false;

        // Runs only after the rinse tool has tweened home.
        CheckTool6Complete();
    }

    public void OnTool1Complete(FoamTool tool)
    {
        tool.drager.OnTweenOverAction -= OnTool1Back;
        tool.drager.OnTweenOverAction += OnTool1Back;

        Level4PageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
        Level4PageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

    void OnTool1Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool1Back;
        GameObject tool = drager.transform.parent.Find("Tool8").gameObject;
        tool.SetActive(true);
        drager.gameObject.SetActive(false);
    }

    public void OnTool8Complete(FoamCleanTool tool)
    {
        // The three wet layers fade in together over 3 s, to be removed later by the dryer.
        wet1.DOFade(1, 3f);
        wet2.DOFade(1, 3f);
        wet3.DOFade(1, 3f);

        tool.drager.OnTweenOverAction -= OnTool8Back;
        tool.drager.OnTweenOverAction += OnTool8Back;

        Level4PageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
        Level4PageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

    void OnTool8Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool8Back;
        GameObject tool = drager.transform.parent.Find("Tool9").gameObject;
        tool.SetActive(true);
        drager.gameObject.SetActive(false);
    }

    public void OnDiyerStart(RectTransform wind)
    {
        // OnDiyerStart and OnDiyerEnd only show and hide the given wind visual.
        wind.gameObject.SetActive(true);
    }

    public void OnDiyerEnd(RectTransform wind)
    {
        wind.gameObject.SetActive(false);
    }

    public void OnDiyerHair(CollisionTriggerTool tool)
    {
        // Each hover call is one tick; every 90 ticks one wet layer fades over 1 s, so clearing
        // all three takes 270 calls.
        m_hoverHairTick += 1;
        diyCompleteRate += 0.0037f;
        if (m_hoverHairTick == 90)
        {
            m_hoverHairTick = 0;

            if (m_WetIndex == 3) wet3.DOFade(0, 1f);
            else if (m_WetIndex == 2) wet2.DOFade(0, 1f);
            else if (m_WetIndex == 1)
            {
                wet1.DOFade(0, 1f);

                if (tool.draggingTip) GameObject.Destroy(tool.draggingTip);

                tool.drager.OnTweenOverAction -= OnTool3Back;
                tool.drager.OnTweenOverAction += OnTool3Back;

                // Destroys the collider component itself, not its GameObject, so the hair no
                // longer triggers the dryer.
                GameObject.Destroy(tool.currentCollider);

                Level4PageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
                Level4PageManager.Instance.quanpingsmallParticle.Play();
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
            }
            // Keeps decrementing past 0, but no branch matches below 1, so later ticks only count.
            m_WetIndex -= 1;
        }
    }

    void OnTool3Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool3Back;
        drager.enabled = false;
        if (step1 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            step1 = true;
            CheckComplete();
            yes[0].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
    }

    public void OnCreamComplete(ScribbleTool tool)
    {
        Level4PageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
        Level4PageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");

		// Starts the fade from full alpha so CreamFadeOut steps all the way down.
		creamtool.painterCanvas.canvasAlpha = 1;
		StartCoroutine (CreamFadeOut ());
    }

    public void OnPimpleComplete(PimpleTool tool)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");

        m_PimpleCount += 1;
        // From the fifth pimple on, the tip is removed and the return handler is armed, which
        // swaps in the next tool.
        if (m_PimpleCount >= 5)
        {
            if (tool.draggingTip)
            {
                GameObject.Destroy(tool.draggingTip);
            }
            Level4PageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
            Level4PageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            tool.drager.OnTweenOverAction -= OnTool4Back;
            tool.drager.OnTweenOverAction += OnTool4Back;
        }
    }

    void OnTool4Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool4Back;
        // Reveals the sibling named "Tool4" and hides the current pimple tool.
        GameObject tool = drager.transform.parent.Find("Tool4").gameObject;
        tool.SetActive(true);
        drager.gameObject.SetActive(false);
    }

    public void OnRefreshButton(int index)
    {
        // Switching category clears the highlight but leaves m_SelectIndex unchanged, so the next
        // pick clears that same button again.
        m_TypeIndex = index;

        if (m_SelectIndex > 0)
            makeupButton[m_SelectIndex - 1].transform.parent.Find("select").gameObject.SetActive(false);

        // Ids step by two: in category 1 the buttons become "Level4_list1_btn2",
        // "Level4_list1_btn4", and so on, and each re-evaluates its lock.
        int i = 0;
        foreach (var btn in Level4PageManager.Instance.uiController.content.GetComponentsInChildren<ToolIconButton>())
        {
            if (btn)
            {
                i += 2;
                btn.id = "Level4_list" + m_TypeIndex + "_btn" + i;
                btn.OnSetLock();
            }
        }

        StartCoroutine(LoadButtonTexture());
    }

    public bool CheckComplete(bool showChangeAnim = true)
    {
        // Returns false until all five spa steps are set; each step handler calls this once, so
        // the last step to finish triggers the switch to the makeup phase.
        if (step1 && step2 && step3 && step4 && step5)
        {
            Level4PageManager.Instance.uiController.HideFirstBar();
            Level4PageManager.Instance.uiController.ShowSecondBar();
            lisaSpa.gameObject.SetActive(false);
            lisaMakeup.gameObject.SetActive(true);
            AudioManager.Instance.PlayMusic("Level4/It’s my turn now!");
            return true;
        }

        return false;
    }

    public void OnHoverZone(CollisionTriggerTool tool)
    {
        tool.enabled = false;
        tool.SetDragEnable(false);
        Sequence seq = DOTween.Sequence();
        Transform collTrans = tool.currentCollider.transform;
        // The tool traces the target's first four children for 0.4 s each, 1.6 s in total, so the
        // target must have at least four children.
        seq.Append(tool.drager.dragTarget.DOMove(collTrans.GetChild(0).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(collTrans.GetChild(1).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(collTrans.GetChild(2).position, 0.4f));
        seq.Append(tool.drager.dragTarget.DOMove(collTrans.GetChild(3).position, 0.4f));
        seq.Play();
        // The block is lifted in OnZoneToolBack, only after the tool has returned.
        BlockLayer.Show("BlockLayer2");
        seq.OnComplete(() => {
            tool.drager.OnTweenOverAction -= OnZoneToolBack;
            tool.drager.OnTweenOverAction += OnZoneToolBack;
            tool.drager.BackPosition();
            tool.SetDragEnable(true);
            tool.enabled = true;
        });
    }

    void OnZoneToolBack(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnZoneToolBack;
        BlockLayer.Remove();
        Level4PageManager.Instance.uiController.ShowThirdBar();
    }

    private IEnumerator LoadTexture(string url, SpriteRenderer sr, System.Action callBack = null)
    {
        // The yield waits for the download; the earlier sprite and texture are destroyed only when
        // the sprite is not packed in an atlas, so repeated shade changes do not pile up textures.
        var www = new WWW(url);
        yield return www;
        if (www.isDone)
        {
            if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
            {
                GameObject.DestroyImmediate(sr.sprite.texture, false);
                GameObject.DestroyImmediate(sr.sprite, false);
            }
            Texture2D tex = www.textureNonReadable;
            // Pivot at centre, 100 pixels per unit.
            sr.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f, 100);
        }
        if (callBack != null) callBack();
        www.Dispose();
    }

    private IEnumerator LoadButtonTexture(System.Action callBack = null)
    {
        // Loads icons 1 to 8 one after another, each waiting for its own download, and invokes the
        // callback once per icon.
        for (int i = 1; i <= 8; ++i)
        {
            string url = ResManager.streamingAssetPath + "makeup/" + m_Toolname[m_TypeIndex] + "/icon/" + i + ".png";
            var www = new WWW(url);
            yield return www;
            if (www.isDone)
            {
                if (makeupButton[i - 1].image.sprite && !makeupButton[i - 1].image.sprite.packed && makeupButton[i - 1].image.sprite.texture)
                {
                    GameObject.DestroyImmediate(makeupButton[i - 1].image.sprite.texture, false);
                    GameObject.DestroyImmediate(makeupButton[i - 1].image.sprite, false);
                }
                Texture2D tex = www.textureNonReadable;
                makeupButton[i-1].image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one*0.5f, 100);
                // Sizes each button to the icon's native pixel size.
                makeupButton[i - 1].GetComponent<RectTransform>().sizeDelta = new Vector2(tex.width, tex.height);
            }
            if (callBack != null) callBack();
            www.Dispose();
        }
    }

	IEnumerator CreamFadeOut()
	{
		if (creamtool.painterCanvas.isInited)
		{
            // The step5 return handler is armed only once and only when the paint canvas is
            // initialized; otherwise nothing fades.
            if (step5 == false)
            {
                creamtool.drager.OnTweenOverAction -= OnTool9Back;
                creamtool.drager.OnTweenOverAction += OnTool9Back;
            }
			// Each frame lowers alpha by 0.01 from 1, ending at 0.01 after 100 frames (i = 99). A
			// step is skipped without waiting when the alpha is already at or below its target.
			for (int i = 0; i < 100; ++i)
			{
				float alpha = creamtool.painterCanvas.canvasAlpha;
				if (alpha > 1-i*0.01f)
				{
					creamtool.painterCanvas.canvasAlpha = 1-i*0.01f;
					yield return new WaitForEndOfFrame();
				}
			}
		}
	}

    void OnTool9Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool9Back;
        drager.enabled = false;
        if (step5 == false)
        {
            Level4PageManager.Instance.quanpingParticle.Play();
            step5 = true;
            CheckComplete();
            yes[4].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }
    }

    /// <summary>
    /// 播Spine动画
    /// </summary>
    public void StartLipAni()
    {
        // Saves the current texture before it is swapped, for OnDisable.
        m_lipTex = lipMat.mainTexture;
        lipAnim.gameObject.SetActive(true);
        StartCoroutine(ChangeRougeTextures());
    }

	IEnumerator ChangeRougeTextures(System.Action callBack = null)
    {
        // Uses the last rouge shade; if none was chosen, m_RougeIndex is 0 and "mat/0.png" is
        // requested.
        string url = ResManager.streamingAssetPath + "makeup/rouge/mat/" + m_RougeIndex + ".png";
        var www = new WWW(url);
        yield return www;
        if (www.isDone)
        {
            Texture2D lipTex = www.textureNonReadable;

            lipMat.mainTexture = lipTex;
            // Hides the static rouge layer once the animated lips carry the chosen colour.
            shin[5].gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        // Puts back the material's earlier texture when the view is disabled, and only if
        // StartLipAni saved one.
        if (m_lipTex)
        {
            lipMat.mainTexture = m_lipTex;
        }
    }
}
