/*
 * Attached to a Button, this plays a click sound and tweens the assigned ScrollRect by 0.1 of its
 * normalized range over 0.4 seconds in the chosen direction. Start registers the click listener,
 * so a Button must be on the same GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScrollButtonController : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Direction direction;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClickBtn);
    }

    void OnClickBtn()
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common");

        // If the ScrollRect is missing or disabled, scrolling is skipped, but the sound has
        // already played.
        if (scrollRect && scrollRect.enabled)
        {
            if (direction == Direction.LeftBtn)
            {
                if (scrollRect.horizontalNormalizedPosition > 0)
                {
                    // The guard checks only the current position, so from 0.05 the target is
                    // -0.05.
                    scrollRect.DOHorizontalNormalizedPos(scrollRect.horizontalNormalizedPosition - 0.1f, 0.4f, false);
                }
            }
            else if (direction == Direction.RightBtn)
            {
                if (scrollRect.horizontalNormalizedPosition < 1)
                {
                    scrollRect.DOHorizontalNormalizedPos(scrollRect.horizontalNormalizedPosition + 0.1f, 0.4f, false);
                }
            }

            else if (direction == Direction.TopBtn)
            {
                if (scrollRect.verticalNormalizedPosition > 0)
                {
                    scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition - 0.1f, 0.4f, false);
                }
            }
            else if (direction == Direction.DownBtn)
            {
                if (scrollRect.verticalNormalizedPosition < 1)
                {
                    scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition + 0.1f, 0.4f, false);
                }
            }
        }
    }

    /// <summary>
    /// Set in the inspector. TopBtn lowers verticalNormalizedPosition and DownBtn raises it.
    /// </summary>
    public enum Direction
    {
        LeftBtn = 0,
        RightBtn = 1,
        TopBtn = 2,
        DownBtn = 3
    }
}
