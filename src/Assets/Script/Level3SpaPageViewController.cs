/*
 * Drives the level's scene side: hover and completion callbacks from drag tools change the
 * character's sprites and raise the public progress rates that the UI controller reads. When a
 * task is done, a one-shot handler is hooked onto the tool drager's OnTweenOverAction. Once the
 * tool has tweened back, that handler disables it, sets the matching STEP flag on
 * Level3SpaPageManager.Instance, calls CheckLevelComplete and shows the matching yes mark. Each
 * reward is guarded by its flag. Init must run first to give the renderers and makeupDirty their
 * loaded assets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Level3SpaPageViewController : BaseView
{
    [Space]
    public SpriteRenderer bg;
    public Transform lisa;
    public Transform face;
    public Transform cryFace;
    public Transform lip;
    public Transform lip2;
    public SpriteRenderer hair;
    public SpriteRenderer backHair;
    public SpriteRenderer faceDiry;
    public SpriteRenderer clothes;
    public SpriteRenderer pajamas;
    public Transform waterPrefab;
    public Transform[] yes;

    /// <summary>
    /// Each rate grows by a fixed amount per hover call and is not reset here. If a tear starts at
    /// alpha 1, it takes 91 calls to fade, so two tears add about 2 × 91 × 0.00555 ≈ 1.01.
    /// </summary>
    public float tearCompleteRate;
    public float hairCompleteRate;

    public RenderTexturePainter makeupDirty;

    public FoamTool foamTool;

    public Spine.Unity.SkeletonAnimation lipAni;
    public Spine.Unity.SkeletonAnimation lipAni2;

    /// <summary>
    /// Number of the hair sprite shown. It counts down from 3 as brushing progresses.
    /// </summary>
    int m_hairShowIndex = 3;

    /// <summary>
    /// Counts removed tears and cleared eyes. The tool's finish handler is hooked when each count
    /// reaches two.
    /// </summary>
    int m_TearCount;

    int m_EyeCount;

    int m_hoverHairTick;

    /// <summary>
    /// Set when the foam tool finishes. CheckTool6Complete grants step 6 only once this is true.
    /// </summary>
    bool m_Tool5Com;

    public void Init()
    {
        this.bg.sprite = BasePageManager.loadedSprite["bg/lisabg.png"];

        this.hair.sprite = BasePageManager.loadedSprite["spa/Bhair_03.png"];
        this.faceDiry.sprite = BasePageManager.loadedSprite["spa/facedirty.png"];
        // The dirty-makeup texture is assigned before makeupDirty.Init is called.
        makeupDirty.sourceTexture = BasePageManager.loadedTexture2D["spa/dirtymakeup.png"];
        makeupDirty.Init();
    }

    public void ShowLisa()
    {
        this.lisa.DOLocalMoveX(0.95f, 0.4f).SetEase(Ease.OutBack);
    }


    public void OnHoverTear(CollisionTriggerTool tool)
    {
        var spriteRenderer = tool.currentCollider.GetComponent<SpriteRenderer>();
        var color = spriteRenderer.color;
        // Each hover call takes 0.01 off the tear's alpha. Once the alpha is under 0.1, the tear
        // is destroyed with a sparkle.
        color.a -= 0.01f;
        spriteRenderer.color = color;

        tearCompleteRate += 0.00555f;

        if (color.a < 0.1f)
        {
            Level3SpaPageManager.Instance.togetherParticle.transform.position = tool.currentCollider.transform.position;
            Level3SpaPageManager.Instance.togetherParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0f);
            m_TearCount++;
            Destroy(spriteRenderer.gameObject);
            // The finish handler is hooked only after the second tear, so returning the tool
            // earlier grants nothing.
            if (m_TearCount == 2)
            {
                tool.drager.OnTweenOverAction -= Tool1Back;
                tool.drager.OnTweenOverAction += Tool1Back;
            }
        }
    }

    private void Tool1Back(UGUIDrag drager)
    {
        // Unsubscribing and disabling the drager make this one-shot. STEP_2 keeps a repeat from
        // replaying the reward. Tool0Back, OnTool2Back and OnTool3Back follow the same pattern for
        // steps 1, 3 and 4.
        drager.OnTweenOverAction -= Tool1Back;
        drager.enabled = false;

        if (!Level3SpaPageManager.Instance.STEP_2)
        {
            Level3SpaPageManager.Instance.quanpingParticle.Play();
            Level3SpaPageManager.Instance.STEP_2 = true;
            Level3SpaPageManager.Instance.CheckLevelComplete(true);
            yes[1].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic", 1f, 0f);
        }
    }

    public void OnHoverCloth(CollisionTriggerTool tool)
    {
		// The clothes swap at the first touch. The tool is then disabled so further hovers do
		// nothing until HoverClothBack restores it.
		clothes.enabled = false;
		pajamas.enabled = true;
        if (tool.draggingTip)
        {
            Destroy(tool.draggingTip);
        }
		tool.enabled = false;
		tool.SetDragEnable(false);
        StartCoroutine(HoverClothBack(tool));
    }

	private void Tool0Back(UGUIDrag drager)
	{
		drager.OnTweenOverAction -= Tool0Back;
		BlockLayer.Remove(0);
		drager.enabled = false;

		if (!Level3SpaPageManager.Instance.STEP_1)
		{
			Level3SpaPageManager.Instance.quanpingParticle.Play();
			Level3SpaPageManager.Instance.STEP_1 = true;
			Level3SpaPageManager.Instance.CheckLevelComplete(true);
			yes[0].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic", 1f, 0f);
		}			
	}

	IEnumerator HoverClothBack(CollisionTriggerTool tool)
	{
		// After 0.1 s, input is blocked while the tool flies back. Tool0Back removes that block
		// when the return tween ends.
		yield return new WaitForSeconds(0.1f);
        BlockLayer.Show("BlockLayer2");
		tool.drager.OnTweenOverAction -= Tool0Back;
		tool.drager.OnTweenOverAction += Tool0Back;
		tool.drager.BackPosition();
		tool.SetDragEnable(true);
		tool.enabled = true;
	}
		
	public void OnHoverHair(CollisionTriggerTool tool)
	{
		m_hoverHairTick++;
		// Each call adds one tick. Every 90 ticks the hair sprite steps from Bhair_03 to Bhair_02
		// to Bhair_01. The whole job takes 180 calls and adds 180 × 0.0055 = 0.99 to
		// hairCompleteRate.
		hairCompleteRate += 0.0055f;

		if (m_hoverHairTick == 90)
		{
			m_hoverHairTick = 0;
			m_hairShowIndex--;
			if (m_hairShowIndex > 0)
			{
			string hairPath = "spa/Bhair_0" + m_hairShowIndex + ".png";
			StartCoroutine(LoadSpriteAndReplace(hairPath, hair, null));
                AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0f);
			// At the last sprite the collider is destroyed so no more hovers arrive. OnTool3Back
			// then waits for the tool's return.
			if (m_hairShowIndex == 1)
			{
                if (tool.draggingTip)
                {
                    Destroy(tool.draggingTip);
                }
                tool.drager.OnTweenOverAction -= OnTool3Back;
                tool.drager.OnTweenOverAction += OnTool3Back;

                Destroy(tool.currentCollider);
			}
		}
		}
	}

    private void OnTool3Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool3Back;
        drager.enabled = false;

        if (!Level3SpaPageManager.Instance.STEP_4)
        {
            Level3SpaPageManager.Instance.quanpingParticle.Play();
            Level3SpaPageManager.Instance.STEP_4 = true;
            Level3SpaPageManager.Instance.CheckLevelComplete(true);
            yes[3].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic", 1f, 0f);
        }
    }

	public void OnHoverEye(CollisionTriggerTool tool)
	{        
        // Input and the tool stay locked through the whole water animation. The innermost
        // completion below releases them.
        BlockLayer.Show("BlockLayer2");
        tool.HideDraggingTip();
        tool.SetDragEnable(false);
        tool.enabled = false;
        var eyeDragTarget = tool.drager.dragTarget;
        var offset = tool.drager.orginToTriggerOffset;
		// The tool lifts over 0.3 s to 0.5 units above the eye, corrected by the drager's
		// origin-to-trigger offset.
		eyeDragTarget.DOMove(tool.currentCollider.transform.position + offset + Vector3.up * 0.5f, 0.3f)
            .OnComplete(() =>
                {
                    var water = Instantiate(waterPrefab);
                    water.SetParent(this.transform);
                    water.localScale = Vector3.one;
                    water.position = tool.drager.triggerPos.position;
                    var waterRenderer = water.GetComponent<SpriteRenderer>();
                    waterRenderer.color = new Color(1, 1, 1, 0);

                    // The drop fades in over 0.2 s, holds 0.6 s and fades out over 0.2 s, matching
                    // its 1 s flight to the eye. It is destroyed at 1.2 s.
                    var waterSeq = DOTween.Sequence();
                    waterSeq.Append(waterRenderer.DOFade(1, 0.2f));
                    waterSeq.AppendInterval(0.6f);
                    waterSeq.Append(waterRenderer.DOFade(0, 0.2f));
                    waterSeq.Play();
                    AudioManager.Instance.PlaySoundEffect("Tool/waterDrop", 1f, 0f);

                   water.DOMove(tool.currentCollider.transform.position, 1f).OnComplete(() =>
                        {
                            var eyeRenderer = tool.currentCollider.GetComponent<SpriteRenderer>();
                            // The eye overlay goes to half alpha, then clear, over 1 s. Its EyeRed
                            // child fades between 0.2 s and 0.8 s.
                            var eyeSeq = DOTween.Sequence();
                            eyeSeq.Append(eyeRenderer.DOFade(0.5f, 0.2f));
                            eyeSeq.AppendInterval(0.6f);
                            eyeSeq.Append(eyeRenderer.DOFade(0, 0.2f));
                            eyeSeq.Play();
                            tool.currentCollider.transform.Find("EyeRed").GetComponent<SpriteRenderer>().DOFade(0, 0.6f).SetDelay(0.2f);

                            //red done, res reset, clear eye
                            eyeSeq.OnComplete(() =>
                            {
                                Level3SpaPageManager.Instance.togetherParticle.transform.position = tool.currentCollider.transform.position;
                                Level3SpaPageManager.Instance.togetherParticle.Play();
                                AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0f);
                                Destroy(tool.currentCollider.gameObject);
                                m_EyeCount++;
                                // After the second eye, OnTool2Back is hooked, so the tool's next
                                // return grants step 3.
                                if (m_EyeCount == 2)
                                {
                                    tool.drager.OnTweenOverAction -= OnTool2Back;
                                    tool.drager.OnTweenOverAction += OnTool2Back;
                                }
                                tool.drager.BackPosition();
                                tool.SetDragEnable(true);
                                tool.enabled = true;
                                BlockLayer.Remove(0);
                            });

                        });
                    Destroy(water.gameObject, 1.2f);
                });
	}

	private void OnTool2Back(UGUIDrag drager)
	{
		drager.OnTweenOverAction -= OnTool2Back;
		drager.enabled = false;

		if (!Level3SpaPageManager.Instance.STEP_3)
		{
			Level3SpaPageManager.Instance.quanpingParticle.Play();
			Level3SpaPageManager.Instance.STEP_3 = true;
			Level3SpaPageManager.Instance.CheckLevelComplete(true);
			yes[2].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic", 1f, 0f);
		}			
	}


    public void OnTool4Complete(ScribbleCleanTool tool)
    {
        // The scribble tool stops responding at once, but its reward waits until the drager's next
        // return tween ends.
        tool.enabled = false;
        var drager = tool.drager;
        Level3SpaPageManager.Instance.togetherParticle.transform.position = faceDiry.transform.position;
        Level3SpaPageManager.Instance.togetherParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0f);
        drager.OnTweenOverAction += (obj) => {
            if (!Level3SpaPageManager.Instance.STEP_5)
            {
                Level3SpaPageManager.Instance.quanpingParticle.Play();
                Level3SpaPageManager.Instance.STEP_5 = true;
                Level3SpaPageManager.Instance.CheckLevelComplete(true);
                yes[4].gameObject.SetActive(true);
                AudioManager.Instance.PlaySoundEffect("UI/magic", 1f, 0f);
                drager.enabled = false;
            }
        };
        // The makeup overlay is removed as soon as the scrubbing completes.
        Destroy(makeupDirty.gameObject);
    }


    public void OnTool5Complete(FoamTool tool)
    {
        tool.drager.OnTweenOverAction -= OnTool5Back;
        tool.drager.OnTweenOverAction += OnTool5Back;
        m_Tool5Com = true;
        // Unity's null check skips the fade if faceDiry has already been destroyed.
        if (faceDiry)
        {
            faceDiry.DOFade(0, 0.5f);
        }

        // The small sparkle plays at a fixed world position, not at the tool.
        Level3SpaPageManager.Instance.quanpingsmallParticle.transform.position = new Vector3(0.71f, 1.7f, 0);
        Level3SpaPageManager.Instance.quanpingsmallParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0f);
    }

    private void OnTool5Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool5Back;
        drager.enabled = false;

        // On return, the foam tool is swapped for its sibling Tool7. The hand hint then loops from
        // Tool7 to a fixed point.
        var go = drager.transform.parent.Find("Tool7").gameObject;
        go.SetActive(true);
        drager.gameObject.SetActive(false);

        Level3SpaPageManager.Instance.uiController.ShowHandTip(go.transform.position, new Vector3(0.68f, 0.89f, 0), 2f);
    }

    public void CheckTool6Complete()
    {
        // Step 6 requires the foam step first. foamTool is reset whether or not the step was
        // granted.
        if (m_Tool5Com && !Level3SpaPageManager.Instance.STEP_6)
        {
            Level3SpaPageManager.Instance.quanpingParticle.Play();
            Level3SpaPageManager.Instance.STEP_6 = true;
            Level3SpaPageManager.Instance.CheckLevelComplete(true);
            yes[5].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic", 1f, 0f);
        }
        foamTool.ResetStatus();
    }

    public void OnTool6Complete(FoamCleanTool tool)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny", 1f, 0f);
        if (tool.draggingTip)
        {
            Destroy(tool.draggingTip);
        }
        // This is the same one-shot hook as the other tools. OnTool6Back runs CheckTool6Complete
        // when the tool returns.
        tool.drager.OnTweenOverAction -= OnTool6Back;
        tool.drager.OnTweenOverAction += OnTool6Back;
    }

    private void OnTool6Back(UGUIDrag drager)
    {
        drager.OnTweenOverAction -= OnTool6Back;
        drager.enabled = false;

        CheckTool6Complete();
    }

}
