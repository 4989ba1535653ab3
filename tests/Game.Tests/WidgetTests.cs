/*
 * Checks small UI widgets by running Host frames, clicks and simulated mouse input: the progress
 * bar, scroll step buttons, press scaling with sounds, the more-games bounce and an eye that
 * follows the held mouse. The constructor resets the scene before each test. Sounds are read back
 * from AudioSource.played.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WidgetTests
{
    public WidgetTests() { TestScene.Reset(); }

    [Fact]
    public void ProgressBarClampsAndSweeps()
    {
        ProgressBar bar = TestScene.Create<ProgressBar>("Progress", p => {
            PopupTests.Wire(p, p, "bar", "lights", "probar");
            p.lights.anchoredPosition = new Vector2(270, 0);
        });
        // Values are clamped to 0..1. Setting a value moves the lights to −270 at once, and they
        // sweep back to 270.
        bar.progress = 1.5f;
        Assert.Equal(1f, bar.progress);
        Assert.Equal(-270f, bar.lights.anchoredPosition.x);
        Host.RunSeconds(0.2f);
        // The targets fit bar x = 335 × progress and width = 30 + 337 × progress: 1 gives 335 and
        // 367, 0 gives 0 and 30, and 0.5 gives 167.5 and 183.5.
        Assert.Equal(335f, bar.bar.anchoredPosition.x, 1);
        Assert.Equal(367f, bar.probar.sizeDelta.x, 1);

        bar.progress = -0.2f;
        Host.RunSeconds(0.2f);
        Assert.Equal(0f, bar.bar.anchoredPosition.x, 1);
        Assert.Equal(30f, bar.probar.sizeDelta.x, 1);

        bar.progress = 0.5f;
        Host.RunSeconds(1.2f);
        Assert.Equal(167.5f, bar.bar.anchoredPosition.x, 1);
        Assert.Equal(183.5f, bar.probar.sizeDelta.x, 1);
        Assert.Equal(270f, bar.lights.anchoredPosition.x, 1);
    }

    [Fact]
    public void ScrollButtonsStepWithinEnds()
    {
        ScrollRect scroll = TestScene.Create<ScrollRect>("Scroll", s => {
            s.gameObject.AddComponent<RectTransform>();
            PopupTests.Wire(s, s, "content");
            s.content.sizeDelta = new Vector2(1100, 1100);
        });
        GameObject[] btn = new GameObject[4];
        for (int i = 0; i < 4; i++)
            btn[i] = TestScene.Create<ScrollButtonController>("Btn", b => {
                b.gameObject.AddComponent<Button>();
                b.scrollRect = scroll;
                // Buttons 0 to 3 take the enum values in index order, matching the left, right,
                // top and down labels below.
                b.direction = (ScrollButtonController.Direction)i;
            }).gameObject;
        Host.Step();
        scroll.horizontalNormalizedPosition = 0;
        scroll.verticalNormalizedPosition = 1;
        // From the starting ends, this pair leaves both positions unchanged. The next pair moves
        // each by 0.1 toward the other end.
        Host.Click(btn[0]); // left
        Host.Click(btn[3]); // down
        Host.RunSeconds(0.5f);
        Assert.Equal(0f, scroll.horizontalNormalizedPosition, 3);
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);

        Host.Click(btn[1]); // right
        Host.Click(btn[2]); // top
        Host.RunSeconds(0.5f);
        Assert.Equal(0.1f, scroll.horizontalNormalizedPosition, 3);
        Assert.Equal(0.9f, scroll.verticalNormalizedPosition, 3);

        // With the ScrollRect disabled, a click leaves the position at 0.1.
        scroll.enabled = false;
        Host.Click(btn[1]);
        Host.RunSeconds(0.5f);
        Assert.Equal(0.1f, scroll.horizontalNormalizedPosition, 3);
    }

    [Fact]
    public void TouchScaleOnlyWhenUsable()
    {
        int down = 0, click = 0;
        UITouchScale touch = TestScene.Create<UITouchScale>("Btn", t => {
            t.gameObject.AddComponent<Button>();
            t.onTouchDown = new UnityEvent();
            t.onTouchDown.AddListener(() => down++);
            t.onTouchClick = new UnityEvent();
            t.onTouchClick.AddListener(() => click++);
            t.downPlaySound = true;
        });
        Host.Step();
        // A press fires onTouchDown and plays button_common once because downPlaySound is set.
        // Within 0.1 seconds the scale grows above 1.1.
        PointerEventData press = Host.PointerDown(touch.gameObject);
        Assert.Equal(1, down);
        Assert.Equal(new[] { "button_common" }, AudioSource.played);
        Host.RunSeconds(0.1f);
        Assert.True(touch.transform.localScale.x > 1.1f);
        // Release fires the click with no second sound, and the scale is back at 1 within 0.5
        // seconds.
        Host.PointerUp(press);
        Assert.Equal(1, click);
        Assert.Single(AudioSource.played);
        Host.RunSeconds(0.5f);
        Assert.Equal(1f, touch.transform.localScale.x, 3);

        // With downPlaySound off, a full click still plays exactly one sound.
        touch.downPlaySound = false;
        Host.Click(touch.gameObject);
        Assert.Equal(2, AudioSource.played.Count);

        // A non-interactable Button or a disabled component ignores clicks, so the down, click and
        // sound counts stay at 2.
        touch.GetComponent<Button>().interactable = false;
        Host.Click(touch.gameObject);
        touch.GetComponent<Button>().interactable = true;
        touch.enabled = false;
        Host.Click(touch.gameObject);
        Assert.Equal(2, down);
        Assert.Equal(2, click);
        Assert.Equal(2, AudioSource.played.Count);
    }

    /// <summary>
    /// A one-frame left-button press at a world point, set through Input, drives MoreGameAnim in
    /// the test that follows.
    /// </summary>
    static void Press(Vector3 world)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        Input.SetMouseButton(0, true);
        Host.Step();
        Input.SetMouseButton(0, false);
    }

    [Fact]
    public void MoreGameBouncesFromBaseScale()
    {
        Vector3 at = new Vector3(2, 1, 0);
        MoreGameAnim more = TestScene.Create<MoreGameAnim>("MoreGame", m => {
            m.transform.position = at;
            m.transform.localScale = Vector3.one * 2;
            m.gameObject.AddComponent<BoxCollider2D>();
        });
        // A press off the collider and a press flagged as over UI play nothing.
        Press(Vector3.zero);
        InputUtil.isOnUI = true;
        Press(at);
        InputUtil.isOnUI = false;
        Assert.Empty(AudioSource.played);

        // Two presses 0.1 seconds apart push the scale above 2.1, then it settles at the base
        // scale of 2 with two sounds played.
        Press(at);
        Host.RunSeconds(0.1f);
        Press(at);
        Host.RunSeconds(0.17f);
        Assert.True(more.transform.localScale.x > 2.1f);
        Host.RunSeconds(0.3f);
        Assert.Equal(2f, more.transform.localScale.x, 3);
        Assert.Equal(new[] { "button_common", "button_common" }, AudioSource.played);
    }

    [Fact]
    public void EyeFollowsHeldMouseInBox()
    {
        EyeFollowMouse eye = TestScene.Create<EyeFollowMouse>("Eye", e => {
            e.radiusY = 0.5f;
            e.transform.localPosition = new Vector3(1, 1, 0);
        });
        // The mouse is held far away at (6, −4). From (1, 1), x moves by 1 and y by radiusY 0.5
        // toward it. After release the eye returns to (1, 1) within a second.
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(6, -4, 0));
        Input.SetMouseButton(0, true);
        Host.RunSeconds(3f);
        Assert.Equal(2f, eye.transform.localPosition.x, 2);
        Assert.Equal(0.5f, eye.transform.localPosition.y, 2);

        Input.SetMouseButton(0, false);
        Host.RunSeconds(1f);
        Assert.Equal(1f, eye.transform.localPosition.x, 2);
        Assert.Equal(1f, eye.transform.localPosition.y, 2);
    }
}
