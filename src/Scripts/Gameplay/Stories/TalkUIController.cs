/*
 * Drives a two-sided dialogue box. ShowLeft or ShowRight loads a speech image from streaming
 * assets and animates that side's background, text panel and icon into place. Hide animates them
 * out, and ShowNextBtn with OnClickNext provides a one-shot continue button. m_currPersion records
 * which side is on screen: a side change, or any show after Hide, runs Reset first and restarts
 * the entrance from off-screen. Repeating the same side only swaps the image and reruns the tweens
 * from wherever the elements are. The component's enabled flag gates OnClickNext and is set true
 * only by Reset.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TalkUIController : MonoBehaviour
{
    public RectTransform leftBg;
    public RectTransform rightTxt;
    public RectTransform leftIcon;
    public RectTransform rightBg;
    public RectTransform leftTxt;
    public RectTransform rightIcon;
    public RectTransform btnNext;
    public Action onNext;

    /// <summary>
    /// None after Reset or Hide. ShowLeft and ShowRight compare against it to decide whether the
    /// entrance starts from scratch.
    /// </summary>
    private Person m_currPersion = Person.None;
    /// <summary>
    /// The last soundUrl passed to ShowLeft or ShowRight, which StopSound stops; it is overwritten
    /// even with null.
    /// </summary>
    private string m_currentSound;
    private float m_btnNextSc;
    void Awake()
    {
        // The inspector scale is read before Reset hides the button, so ShowNextBtn can scale back
        // to it and pulse to 1.2x of it.
        m_btnNextSc = btnNext.localScale.x;
        Reset();
    }

    /// <summary>
    /// 重置清除
    /// </summary>
    public void Reset()
    {
        enabled = true;
        // Tweens are killed first so a pending slide-out or pulse cannot move or deactivate
        // elements after they are reset.
        leftBg.DOKill();
        rightTxt.DOKill();
        leftIcon.DOKill();
        rightBg.DOKill();
        leftTxt.DOKill();
        rightIcon.DOKill();
        btnNext.DOKill();

        m_currPersion = Person.None;

        leftBg.gameObject.SetActive(false);
        rightTxt.gameObject.SetActive(false);
        leftIcon.gameObject.SetActive(false);
        rightBg.gameObject.SetActive(false);
        leftTxt.gameObject.SetActive(false);
        rightIcon.gameObject.SetActive(false);
        btnNext.gameObject.SetActive(false);
    }

    /// <summary>
    /// 停止音乐
    /// </summary>
    public void StopSound()
    {
        if (!string.IsNullOrEmpty(m_currentSound))
        {
            AudioManager.Instance.StopMusicByPath(m_currentSound);
        }
    }

    /// <summary>
    /// 左边人物对话
    /// </summary>
    public void ShowLeft(string infoUrl, string soundUrl = null, bool showIcon = true)
    {
        m_currentSound = soundUrl;

        // Reset runs only on a side change, which also re-enables OnClickNext for the new
        // exchange.
        if (m_currPersion != Person.Left)
        {
            Reset();
        }

        //左边直接显示
        leftBg.gameObject.SetActive(true);
        if (m_currPersion != Person.Left)
        {
            leftBg.localScale = Vector3.zero;
        }

        //还没显示的just移动到目标位置
        rightTxt.gameObject.SetActive(true);

        if (m_currPersion != Person.Left)
        {
            // rightTxt starts off-screen at x 600 and slides to 307 after the background pops in.
            // leftIcon goes from -480 to -238.
            rightTxt.anchoredPosition = new Vector2(600, rightTxt.anchoredPosition.y);
        }

        //显示人物icon
        if (showIcon)
        {
            leftIcon.gameObject.SetActive(true);
            if (m_currPersion != Person.Left)
            {
                leftIcon.anchoredPosition = new Vector2(-480, leftIcon.anchoredPosition.y);
            }
        }

        var img = leftBg.GetChild(0).GetComponent<Image>();

        if (m_currPersion != Person.Left)
        {
            AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
        }

        // The entrance tweens run in the load callback. That callback also receives null when a
        // load fails, so the box still animates in, without a new image.
        StartCoroutine(LoadSpriteAndReplace(infoUrl, img, (obj) =>
        {
            leftBg.DOKill();
            leftBg.DOScale(1, 0.5f).SetEase(Ease.OutBack);


            rightTxt.DOKill();
            rightTxt.DOAnchorPosX(307, 0.3f).SetEase(Ease.OutBack).SetDelay(0.5f);

            if (showIcon)
            {
                leftIcon.DOKill();
                leftIcon.DOAnchorPosX(-238, 0.3f).SetEase(Ease.OutBack).SetDelay(0.5f);
            }

            if (!string.IsNullOrEmpty(soundUrl))
            {
                AudioManager.Instance.PlayMusic(soundUrl);
            }
        }));

        // The side is recorded before the load finishes, so a second call on the same side skips
        // Reset.
        m_currPersion = Person.Left;
    }

    /// <summary>
    /// 显示右边
    /// </summary>
    public void ShowRight(string infoUrl, string soundUrl, bool showIcon = true)
    {
        m_currentSound = soundUrl;

        if (m_currPersion != Person.Right)
        {
            Reset();
        }

        //右边直接显示
        rightBg.gameObject.SetActive(true);
        if (m_currPersion != Person.Right)
        {
            rightBg.localScale = Vector3.zero;
        }
        //如果还没显示过，就移动到目标位置
        leftTxt.gameObject.SetActive(true);

        if (m_currPersion != Person.Right)
        {
            leftTxt.anchoredPosition = new Vector2(-600, leftTxt.anchoredPosition.y);
        }

        //显示人物icon
        if (showIcon)
        {
            rightIcon.gameObject.SetActive(true);
            if (m_currPersion != Person.Right)
            {
                rightIcon.anchoredPosition = new Vector2(480, rightIcon.anchoredPosition.y);
            }
        }

        var img = rightBg.GetChild(0).GetComponent<Image>();

        if (m_currPersion != Person.Right)
        {
            AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
        }

        //加载头像大图片
        StartCoroutine(LoadSpriteAndReplace(infoUrl, img, (obj) =>
        {
            rightBg.DOKill();
            // rightBg scales to -1 on x, mirroring its art horizontally.
            rightBg.DOScale(new Vector3(-1, 1, 1), 0.5f).SetEase(Ease.OutBack);

            leftTxt.DOKill();
            leftTxt.DOAnchorPosX(-307, 0.3f).SetEase(Ease.OutBack).SetDelay(0.5f);

            if (showIcon)
            {
                rightIcon.DOKill();
                rightIcon.DOAnchorPosX(238, 0.3f).SetEase(Ease.OutBack).SetDelay(0.5f);
            }


            // Unlike ShowLeft, the music is played without checking soundUrl for empty.
            AudioManager.Instance.PlayMusic(soundUrl);
        }));

        m_currPersion = Person.Right;
    }

    /// <summary>
    /// 显示下一步按钮
    /// </summary>
    public void ShowNextBtn()
    {
        btnNext.gameObject.SetActive(true);
        btnNext.localScale = Vector3.zero;

        // After the pop-in, the button pulses between its base scale and 1.2x indefinitely, until
        // OnClickNext or Reset kills its tweens.
        btnNext.DOScale(m_btnNextSc, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            btnNext.DOScale(m_btnNextSc * 1.2f, 1f).SetLoops(-1, LoopType.Yoyo);
        });
    }

    /// <summary>
    /// 隐藏对话框
    /// </summary>
    public void Hide()
    {
        // Text panels and icons slide out and deactivate when done, while the backgrounds only
        // scale to zero and stay active.
        enabled = false;

        if (rightTxt.gameObject.activeSelf)
        {
            rightTxt.DOKill();
            rightTxt.DOAnchorPosX(600, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                rightTxt.gameObject.SetActive(false);
            });
        }

        if (leftTxt.gameObject.activeSelf)
        {
            leftTxt.DOKill();
            leftTxt.DOAnchorPosX(-600, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                leftTxt.gameObject.SetActive(false);
            });
        }

        if (rightIcon.gameObject.activeSelf)
        {
            rightIcon.DOKill();
            rightIcon.DOAnchorPosX(580, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                rightIcon.gameObject.SetActive(false);
            });
        }

        if (leftIcon.gameObject.activeSelf)
        {
            leftIcon.DOKill();
            leftIcon.DOAnchorPosX(-580, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                leftIcon.gameObject.SetActive(false);
            });
        }

        if (leftBg.gameObject.activeSelf)
        {
            leftBg.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
            leftBg.DOScale(0, 0.5f).SetEase(Ease.InBack);
        }

        if (rightBg.gameObject.activeSelf)
        {
            rightBg.DOKill();
            AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
            rightBg.DOScale(0, 0.5f).SetEase(Ease.InBack);
        }

        // Clearing the side makes the next ShowLeft or ShowRight run Reset and replay the full
        // entrance.
        m_currPersion = Person.None;
    }

    public void OnClickNext()
    {
        // One-shot: enabled and onNext are cleared after the callback, so repeated clicks do
        // nothing until Reset.
        if (enabled)
        {
            btnNext.DOKill();
            btnNext.gameObject.SetActive(false);

            if (onNext != null)
                onNext();

            enabled = false;
            onNext = null;
        }
    }

    /// <summary>
    /// 加载sprite并且替换
    /// </summary>
    protected IEnumerator LoadSpriteAndReplace(string url, Image img, System.Action<Texture2D> callBack = null)
    {
        // url is relative to ResManager.streamingAssetPath.
        WWW www = new WWW(ResManager.streamingAssetPath + url);
        yield return www;
        if (www.isDone)
        {
            if (img)
            {
                // An unpacked sprite with a texture is destroyed together with that texture before
                // replacement, to free it. Any other sprite is only detached.
                if (img.sprite && !img.sprite.packed && img.sprite.texture)
                {
                    DestroyImmediate(img.sprite.texture, false);
                    DestroyImmediate(img.sprite, false);
                }
                else
                {
                    img.sprite = null;
                }
            }

            if (string.IsNullOrEmpty(www.error))
            {
                // On success the sprite covers the whole texture with a centred pivot, and the
                // texture is named after url.
                Texture2D t = www.textureNonReadable;

                t.wrapMode = TextureWrapMode.Repeat;
                if (img)
                {
                    img.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f);
                    img.SetNativeSize();
                }
                t.name = url;

                if (callBack != null)
                {
                    callBack(t);
                }
            }
            else
            {
                if (callBack != null)
                {
                    callBack(null);
                }
            }
        }
        // The request is disposed whether the load succeeded or failed.
        www.Dispose();
    }

    private enum Person
    {
        None,
        Left,
        Right
    }
}
