/*
 * Tests popup controllers by building their prefabs in code and driving them through clicks and
 * simulated time. Wire creates a child object named after each public field and assigns it, so
 * hierarchy paths such as "container/word" match field names. Button adds persistent listeners by
 * method name. Prefab registers an object with Resources for the static factories. Sprites builds
 * preload lists whose paths are the keys of the loaded sprite dictionaries. xUnit makes a new
 * instance for each test, so the constructor resets the shared scene before every one.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupTests
{
    /// <summary>
    /// For each name, looks up the public field, makes a child of parent with that name and assigns
    /// either a component of the field's type already on it (such as its RectTransform) or a newly
    /// added one; an unknown name makes GetField return null and the SetValue call throw.
    /// </summary>
    internal static void Wire(Component c, Component parent, params string[] fields)
    {
        foreach (string f in fields)
        {
            var field = c.GetType().GetField(f);
            GameObject go = new GameObject(f, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            field.SetValue(c, go.GetComponent(field.FieldType) ?? go.AddComponent(field.FieldType));
        }
    }

    static void Button(Component c, string field, string method)
    {
        // Reads the already wired field, so Wire must have run for it first, and adds a Button
        // whose click calls the named method on c.
        Component target = (Component)c.GetType().GetField(field).GetValue(c);
        target.gameObject.AddComponent<Button>().onClick.AddPersistentListener(c, method);
    }

    static void Prefab<T>(string path, Action<T> wire) where T : Component
    {
        // The component is added and wired only after registration, but before any factory loads
        // the path.
        GameObject go = new GameObject(path, typeof(RectTransform));
        Resources.Register(path, go);
        wire(go.AddComponent<T>());
    }

    static BasePageManager.Asset[] Sprites(string folder, params string[] names)
    {
        // Joins folder, name and ".png", e.g. "comm/rate/" and "RateText2" give
        // "comm/rate/RateText2.png", the key looked up later.
        return names.Select(n => new BasePageManager.Asset { path = folder + n + ".png" }).ToArray();
    }

    /// <summary>
    /// Find resolves the path below c; a missing child makes this throw.
    /// </summary>
    static void Click(Component c, string path) { Host.Click(c.transform.Find(path).gameObject); }

    public PopupTests()
    {
        TestScene.Reset();
    }

    [Fact]
    public void GameTipShowsAndClosesOnce()
    {
        Prefab<GameTipPopUpController>("GameTipAlertPop", p => {
            Wire(p, p, "mask", "container");
            Wire(p, p.container, "word");
            Button(p, "word", "OnClickClose");
        });
        int popups = 0, calls = 0;
        // Show must raise event_popup once.
        Messenger.AddListener("event_popup", () => popups++);
        GameTipPopUpController tip = GameTipPopUpController.CreateAlert();
        tip.Show("Tip", () => calls++);
        Assert.Equal(TestScene.canvas.transform, tip.transform.parent);
        Assert.Equal(1, popups);
        Assert.Equal("Tip", tip.word.text);
        // Waits for the show to settle, then clicks twice; the callback runs once and the popup is
        // destroyed within 0.4 s.
        Host.RunSeconds(0.6f);
        Click(tip, "container/word");
        Click(tip, "container/word");
        Host.RunSeconds(0.4f);
        Assert.Equal(1, calls);
        Assert.False(tip);
    }

    [Fact]
    public void RateUsSwapsPagesAndRates()
    {
        PlayerPrefs.SetInt("lv_complete_count", 3);
        RateUsPopUp rate = TestScene.Create<RateUsPopUp>("RateUsPopUp", p => {
            p.preLoadTextures = Sprites("comm/rate/", "RateBg", "BtnRate", "BtnNotNow", "BtnWhy", "RateText1", "RateText2");
            Wire(p, p, "container");
            Wire(p, p.container, "contain1", "contain2");
            Wire(p, p.contain1, "bg1", "text1", "btnRateus1", "btnWhy");
            Wire(p, p.contain2, "bg2", "text2", "btnRateus2", "btnNotNow");
            // The second page starts at scale 0, and the Why button grows it to 1 within 2 s.
            p.contain2.localScale = Vector3.zero;
            Button(p, "btnWhy", "OnPopUpSecond");
            Button(p, "btnRateus2", "OnClickRateUs");
        }, TestScene.canvas.transform);
        Host.Step();
        // The popup enables itself only after its preload completes, and then text2 holds the
        // preloaded sprite.
        Assert.True(Host.RunUntil(() => rate.enabled, 2));
        Assert.Same(rate.loadedSprite["comm/rate/RateText2.png"], rate.text2.sprite);

        Click(rate, "container/contain1/btnWhy");
        Host.RunSeconds(2f);
        Assert.Equal(1f, rate.contain2.localScale.x, 3);

        Click(rate, "container/contain2/btnRateus2");
        Host.RunSeconds(0.4f);
        // Rating sets rate_us, sends rateUs to the internal SDK, resets the completion count from
        // 3 to 0 and closes the popup.
        Assert.Equal(1, PlayerPrefs.GetInt("rate_us"));
        Assert.Contains("rateUs", PluginManager.Instance.internalSDk.events);
        Assert.Equal(0, PlayerPrefs.GetInt("lv_complete_count"));
        Assert.False(rate);
    }

    [Fact]
    public void PresentBoxGivesRewardThenMap()
    {
        // An empty Loading prefab is registered so the popup's move to MapPage can create one.
        Prefab<Loading>("Loading", l => { });
        Sprite placeholder = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
        PresentPopupController present = TestScene.Create<PresentPopupController>("PresentPopup", p => {
            p.preLoadTextures = Sprites("comm/box/", "bg", "choose", "box1_2", "box2_2", "box3_2", "box1_1", "box2_1", "box3_1");
            p.gameObject.AddComponent<Animator>().enabled = false;
            Wire(p, p, "container");
            Wire(p, p.container, "bg", "title", "box1", "box2", "box3", "reward", "paticle");
            foreach (Image box in new[] { p.box1, p.box2, p.box3 })
            {
                Button button = box.gameObject.AddComponent<Button>();
                button.onClick.AddPersistentListener(p, "OnClickBox", box);
                button.interactable = false;
            }
            p.reward.sprite = placeholder;
            p.datas = new[] { new PresentPopupController.Data { id = "lv4_mirror", img = "mirror" } };
        }, TestScene.canvas.transform);
        int completed = 0;
        present.OnComplete = () => completed++;
        // The animator is enabled once preloading finishes, which marks the boxes as ready.
        Assert.True(Host.RunUntil(() => present.GetComponent<Animator>().enabled, 2));
        Click(present, "container/box2");
        Assert.Same(present.loadedSprite["comm/box/box2_2.png"], present.box2.sprite);

        // Ends the box animation by hand, after which a second click shows the box2_1 sprite,
        // disables every button and stores lv4_mirror.
        present.SendMessage("OnAnimComplete");
        Click(present, "container/box2");
        Assert.Same(present.loadedSprite["comm/box/box2_1.png"], present.box2.sprite);
        Assert.DoesNotContain(present.GetComponentsInChildren<Button>(), b => b.interactable);
        Assert.True(PlayerPrefs.HasKey("lv4_mirror"));

        // Within 8 s a loading to MapPage is current, OnComplete has run once and the reward image
        // is still the placeholder.
        Assert.True(Host.RunUntil(() => Loading.current != null, 8));
        Assert.Equal("MapPage", Loading.current.nextScene);
        Assert.Equal(1, completed);
        Assert.Same(placeholder, present.reward.sprite);
    }

    [Fact]
    public void StoryBoardClosesAfterSoundTime()
    {
        Prefab<StoryBoardPopup>("StoryBoardPopup", p => {
            Wire(p, p, "container");
            Wire(p, p.container, "bg", "txtInfo");
        });
        // The last argument is the sound time, 0.5 s here, after which the voice stops and the
        // board closes.
        StoryBoardPopup board = StoryBoardPopup.ShowStoryBoard("bg/lisabg.png", "comm/rate/RateText1.png", "Sound/story1", 0.5f);
        Host.Step();
        Assert.True(Host.RunUntil(() => board.enabled, 2));
        Assert.Same(board.loadedTexture2D["bg/lisabg.png"], board.bg.texture);
        Assert.Equal(32f, board.txtInfo.rectTransform.sizeDelta.x);
        AudioSource voice = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip && s.clip.name == "story1");
        Assert.True(voice.isPlaying);
        // A second board opened while the first is showing must still load its own textures.
        StoryBoardPopup second = StoryBoardPopup.ShowStoryBoard("bg/lisabg.png", "comm/rate/RateText1.png", "Sound/story2", 5);

        // At 0.55 s the first voice has stopped, and by 0.9 s the first board is destroyed.
        Host.RunSeconds(0.55f);
        Assert.False(voice.isPlaying);
        Host.RunSeconds(0.35f);
        Assert.False(board);
        Assert.True(second.bg.texture && second.txtInfo.texture);
    }

    [Fact]
    public void ScreenShotCapturesAndSavesPng()
    {
        // A 108 by 192 portrait screen.
        Screen.width = 108;
        Screen.height = 192;
        GameObject plate = new GameObject("plate");
        plate.transform.SetParent(TestScene.canvas.transform);
        Func<ScreenShotPopUP> open = () => TestScene.Create<ScreenShotPopUP>("ScreenShot", s => {
            Wire(s, s, "mask", "container");
            Wire(s, s.container, "pic");
            Button(s, "pic", "OnClickDownload");
            Button(s, "container", "OnClickClose");
        }, TestScene.canvas.transform);
        ScreenShotPopUP shot = open();
        Click(shot, "container/pic"); // before the picture is ready: nothing to save yet
        // The plate is hidden for the capture frame and shown again on the next one.
        Host.Step();
        Assert.False(plate.activeSelf);
        Host.Step();
        Assert.True(plate.activeSelf);
        Host.RunSeconds(0.7f);

        // Once the picture is ready, one click saves exactly one file.
        Click(shot, "container/pic");
        string file = PluginManager.Instance.sharePlugin.savedFiles.Single();
        Assert.Equal("Girl Friends To Breakup.png", Path.GetFileName(file));
        byte[] png = File.ReadAllBytes(file);
        // PNG stores the image height big-endian in bytes 20 to 23, so this reads its low 16 bits.
        Assert.Equal(159, (png[22] << 8) | png[23]);

        Click(shot, "container");
        Host.RunSeconds(0.7f);
        Assert.False(shot);

        Screen.width = 192; // a landscape screen keeps the same ratio
        Screen.height = 108;
        shot = open();
        Host.RunSeconds(0.7f);
        // The screen is swapped to landscape, and the picture's width is checked after the same
        // 0.7 s wait.
        Assert.Equal(73, shot.pic.texture.width);
    }

    [Fact]
    public void TalkUISidesNextAndHide()
    {
        TalkUIController talk = TestScene.Create<TalkUIController>("Talk", t => {
            Wire(t, t, "leftBg", "rightBg", "leftTxt", "rightTxt", "leftIcon", "rightIcon", "btnNext");
            new GameObject("Bubble", typeof(Image)).transform.SetParent(t.leftBg);
            new GameObject("Bubble", typeof(Image)).transform.SetParent(t.rightBg);
            Button(t, "btnNext", "OnClickNext");
        });
        // The left side puts the loaded sprite into the first child of leftBg, scales leftBg to 1
        // and plays the voice.
        talk.ShowLeft("comm/rate/RateText1.png", "Sound/lisa1");
        Host.RunSeconds(1f);
        Assert.NotNull(talk.leftBg.GetChild(0).GetComponent<Image>().sprite);
        Assert.Equal(1f, talk.leftBg.localScale.x, 2);
        Assert.Contains("lisa1", AudioSource.played);

        // The right text is hidden at once and shown later, and rightBg ends mirrored with x scale
        // -1.
        talk.ShowRight("comm/rate/RateText2.png", "Sound/jack1");
        Assert.False(talk.rightTxt.gameObject.activeSelf);
        Host.RunSeconds(1f);
        Assert.Equal(-1f, talk.rightBg.localScale.x, 2);
        Assert.Equal(-307f, talk.leftTxt.anchoredPosition.x, 1);

        int next = 0;
        talk.onNext = () => next++;
        talk.ShowNextBtn();
        Host.RunSeconds(0.5f);
        // A button click and a direct call together fire onNext only once and leave the button
        // hidden.
        Click(talk, "btnNext");
        talk.OnClickNext();
        Assert.Equal(1, next);
        Assert.False(talk.btnNext.gameObject.activeSelf);

        // After hiding, the text objects are off within 0.6 s.
        talk.Hide();
        Host.RunSeconds(0.6f);
        Assert.False(talk.leftTxt.gameObject.activeSelf);
    }
}
