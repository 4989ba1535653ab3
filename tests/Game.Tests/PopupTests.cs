using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupTests
{
    /// <summary>A child UI object (RectTransform) under parent holding T.</summary>
    internal static T Ui<T>(Component parent, string name) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() != null ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    /// <summary>A prefab as the project holds it: built and wired inactive, registered under its Resources path.</summary>
    static void Prefab<T>(string path, Action<T> wire) where T : Component
    {
        GameObject go = new GameObject(path, typeof(RectTransform));
        go.SetActive(false);
        wire(go.AddComponent<T>());
        Resources.Register(path, go);
        go.SetActive(true);
    }

    static BasePageManager.Asset[] Sprites(params string[] paths)
    {
        return paths.Select(p => new BasePageManager.Asset { path = p, type = BasePageManager.AssetType.Sprite }).ToArray();
    }

    static void Reset()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
    }

    static void Click(Component c, string path) { Host.Click(c.transform.Find(path).gameObject); }

    [Fact]
    public void GameTipShowsTheTipAndClosesOnceOnClick()
    {
        Reset();
        Prefab<GameTipPopUpController>("GameTipAlertPop", p => {
            p.mask = p.gameObject.AddComponent<Image>();
            p.container = Ui<RectTransform>(p, "Container");
            p.word = Ui<Text>(p.container, "Word");
            Ui<Button>(p.container, "Close").onClick.AddPersistentListener(p, "OnClickClose");
        });
        int popups = 0, calls = 0;
        Messenger.AddListener("event_popup", () => popups++);
        GameTipPopUpController tip = GameTipPopUpController.CreateAlert();
        tip.Show("Wash her face first", () => calls++);
        Assert.Equal(TestScene.canvas.transform, tip.transform.parent);
        Assert.Equal(1, popups);
        Assert.Equal("Wash her face first", tip.word.text);
        Host.RunSeconds(0.6f);
        Assert.Equal(0.5f, tip.mask.color.a, 2);
        Assert.Equal(1f, tip.container.localScale.x, 2);

        Click(tip, "Container/Close");
        Click(tip, "Container/Close");
        Assert.Equal(0, calls);
        Host.RunSeconds(0.4f);
        Assert.Equal(1, calls);
        Assert.True(tip == null);
        Assert.Equal(1, AudioSource.played.Count(c => c == "pop_up_close"));
    }

    [Fact]
    public void QuitConfirmAnswersTheFirstChoiceOnly()
    {
        Reset();
        Prefab<ConfirmPopUpController>("ConfirmPopUp", p => {
            p.mask = p.gameObject.AddComponent<Image>();
            p.container = Ui<RectTransform>(p, "Container");
            p.word = Ui<Text>(p.container, "Word");
            Ui<Button>(p.container, "No").onClick.AddPersistentListener(p, "OnClickNo");
            Ui<Button>(p.container, "Yes").onClick.AddPersistentListener(p, "OnClickYes");
        });
        List<bool> answers = new List<bool>();
        ConfirmPopUpController confirm = ConfirmPopUpController.CreateAlert();
        confirm.Show(ConfirmPopUpController.PopupType.Quit_Game, answers.Add);
        Assert.Equal("Are you sure you want to quit the game?", confirm.word.text);
        Host.RunSeconds(0.6f);
        Click(confirm, "Container/No");
        Click(confirm, "Container/Yes");
        Host.RunSeconds(0.4f);
        Assert.Equal(new[] { false }, answers);
        Assert.True(confirm == null);
    }

    [Fact]
    public void RateUsShowsItsSpritesSwapsPagesRatesAndResetsTheCount()
    {
        Reset();
        PlayerPrefs.SetInt("lv_complete_count", 3);
        Prefab<RateUsPopUp>("RateUsPopUp", p => {
            p.preLoadTextures = Sprites(new[] { "RateBg", "BtnRate", "BtnNotNow", "BtnWhy", "RateText1", "RateText2" }.Select(n => "comm/rate/" + n + ".png").ToArray());
            p.container = Ui<RectTransform>(p, "Container");
            p.contain1 = Ui<RectTransform>(p.container, "Page1");
            p.contain2 = Ui<RectTransform>(p.container, "Page2");
            p.contain2.localScale = Vector3.zero;
            p.bg1 = Ui<Image>(p.contain1, "Bg");
            p.text1 = Ui<Image>(p.contain1, "Text");
            p.btnRateus1 = Ui<Image>(p.contain1, "Rate");
            p.btnWhy = Ui<Image>(p.contain1, "Why");
            p.bg2 = Ui<Image>(p.contain2, "Bg");
            p.text2 = Ui<Image>(p.contain2, "Text");
            p.btnRateus2 = Ui<Image>(p.contain2, "Rate");
            p.btnNotNow = Ui<Image>(p.contain2, "NotNow");
            p.btnWhy.gameObject.AddComponent<Button>().onClick.AddPersistentListener(p, "OnPopUpSecond");
            p.btnRateus2.gameObject.AddComponent<Button>().onClick.AddPersistentListener(p, "OnClickRateUs");
        });
        RateUsPopUp rate = BasePopUp.Show<RateUsPopUp>("RateUsPopUp");
        Host.Step();
        Assert.True(Host.RunUntil(() => rate.enabled, 2));
        Assert.Same(rate.loadedSprite["comm/rate/BtnWhy.png"], rate.btnWhy.sprite);
        Assert.Same(rate.loadedSprite["comm/rate/RateText2.png"], rate.text2.sprite);
        Assert.Same(rate.loadedSprite["comm/rate/RateBg.png"], rate.bg2.sprite);

        Click(rate, "Container/Page1/Why");
        Host.RunSeconds(1f);
        Assert.Equal(0f, rate.contain1.localScale.x, 3);
        Host.RunSeconds(1f);
        Assert.Equal(1f, rate.contain2.localScale.x, 3);

        Click(rate, "Container/Page2/Rate");
        Host.RunSeconds(0.4f);
        Assert.Equal(1, PlayerPrefs.GetInt("rate_us"));
        Assert.Contains("rateUs", PluginManager.Instance.internalSDk.events);
        Assert.Equal(0, PlayerPrefs.GetInt("lv_complete_count"));
        Assert.True(rate == null);
    }

    [Fact]
    public void PresentBoxOpensAfterTheAnimationGivesARewardAndGoesToTheMap()
    {
        Reset();
        Prefab<Loading>("Loading", l => { });
        Sprite placeholder = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
        Prefab<PresentPopupController>("PresentPopup", p => {
            p.preLoadTextures = Sprites(new[] { "bg", "choose", "box1_2", "box2_2", "box3_2", "box1_1", "box2_1", "box3_1" }.Select(n => "comm/box/" + n + ".png").ToArray());
            p.gameObject.AddComponent<Animator>().enabled = false;
            p.container = Ui<RectTransform>(p, "Container");
            p.bg = Ui<Image>(p.container, "bg");
            p.title = Ui<Image>(p.container, "title");
            Image[] boxes = new[] { "box1", "box2", "box3" }.Select(n => Ui<Image>(p.container, n)).ToArray();
            foreach (Image box in boxes)
            {
                Button b = box.gameObject.AddComponent<Button>();
                b.interactable = false;
                b.onClick.AddPersistentListener(p, "OnClickBox", box);
            }
            p.box1 = boxes[0]; p.box2 = boxes[1]; p.box3 = boxes[2];
            p.reward = Ui<Image>(p.container, "reward");
            p.reward.sprite = placeholder;
            p.paticle = Ui<ParticleSystem>(p.container, "particle");
            p.datas = new[] { new PresentPopupController.Data { lv = "4", id = "lv4_mirror", img = "mirror" } };
        });
        int completed = 0;
        PresentPopupController present = BasePopUp.Show<PresentPopupController>("PresentPopup");
        present.OnComplete = () => completed++;
        Assert.True(Host.RunUntil(() => present.GetComponent<Animator>().enabled, 2));
        Assert.Same(present.loadedSprite["comm/box/box2_2.png"], present.box2.sprite);
        Click(present, "Container/box2");
        Assert.Same(present.loadedSprite["comm/box/box2_2.png"], present.box2.sprite);

        present.SendMessage("OnAnimComplete");
        Click(present, "Container/box2");
        Assert.Same(present.loadedSprite["comm/box/box2_1.png"], present.box2.sprite);
        Assert.All(new[] { present.box1, present.box2, present.box3 }, b => Assert.False(b.GetComponent<Button>().interactable));
        Assert.True(PlayerPrefs.HasKey("lv4_mirror"));

        Assert.True(Host.RunUntil(() => Loading.current != null, 8));
        Assert.Equal("MapPage", Loading.current.nextScene);
        Assert.Equal(1, completed);
        Assert.Same(placeholder, present.reward.sprite);
        Assert.True(present.paticle.isPlaying);
    }

    [Fact]
    public void StoryBoardShowsItsImagesAndClosesWhenTheSoundTimeEnds()
    {
        Reset();
        Prefab<StoryBoardPopup>("StoryBoardPopup", p => {
            p.preLoadTextures = new BasePageManager.Asset[0];
            p.container = Ui<RectTransform>(p, "Container");
            p.bg = Ui<RawImage>(p.container, "Bg");
            p.txtInfo = Ui<RawImage>(p.container, "Text");
        });
        StoryBoardPopup board = StoryBoardPopup.ShowStoyBoard("bg/lisabg.png", "comm/rate/RateText1.png", "Sound/story1", 0.5f);
        Host.Step();
        Assert.True(Host.RunUntil(() => board.enabled, 2));
        Assert.Same(board.loadedTexture2D["bg/lisabg.png"], board.bg.texture);
        Assert.Equal(32f, board.txtInfo.rectTransform.sizeDelta.x);
        AudioSource voice = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == "story1");
        Assert.True(voice.isPlaying);

        Host.RunSeconds(0.55f);
        Assert.False(voice.isPlaying);
        Host.RunSeconds(0.35f);
        Assert.True(board == null);
    }

    [Fact]
    public void ScreenShotCapturesWithoutTheAnchorsAndSavesItsPng()
    {
        Reset();
        Screen.width = 108;
        Screen.height = 192;
        GameObject plate = Ui<RectTransform>(TestScene.canvas.transform, "plate").gameObject;
        ScreenShotPopUP shot = TestScene.Create<ScreenShotPopUP>("ScreenShot", s => {
            s.mask = s.gameObject.AddComponent<Image>();
            s.container = Ui<RectTransform>(s, "Container");
            s.pic = Ui<RawImage>(s.container, "Pic");
            Ui<Button>(s.container, "Download").onClick.AddPersistentListener(s, "OnClickDownload");
            Ui<Button>(s.container, "Close").onClick.AddPersistentListener(s, "OnClickClose");
        }, TestScene.canvas.transform);
        Host.Step();
        Assert.False(plate.activeSelf);
        Host.Step();
        Assert.True(plate.activeSelf);
        Host.RunSeconds(0.7f);
        Assert.Equal(1f, shot.transform.localScale.x);
        Assert.Equal(169, shot.pic.texture.height);

        Click(shot, "Container/Download");
        string file = PluginManager.Instance.sharePlugin.savedFiles.Single();
        Assert.Equal("Girl Friends To Breakup.png", Path.GetFileName(file));
        byte[] png = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        Assert.Equal(169, (png[22] << 8) | png[23]);

        Click(shot, "Container/Close");
        Host.RunSeconds(0.7f);
        Assert.True(shot == null);
    }

    [Fact]
    public void TalkUIShowsEachSideRunsNextOnceAndHides()
    {
        Reset();
        TalkUIController talk = TestScene.Create<TalkUIController>("Talk", t => {
            t.leftBg = Ui<RectTransform>(t, "LeftBg");
            Ui<Image>(t.leftBg, "Bubble");
            t.rightBg = Ui<RectTransform>(t, "RightBg");
            Ui<Image>(t.rightBg, "Bubble");
            t.leftTxt = Ui<RectTransform>(t, "LeftTxt");
            t.rightTxt = Ui<RectTransform>(t, "RightTxt");
            t.leftIcon = Ui<RectTransform>(t, "LeftIcon");
            t.rightIcon = Ui<RectTransform>(t, "RightIcon");
            t.btnNext = Ui<RectTransform>(t, "Next");
            t.btnNext.localScale = Vector3.one * 0.8f;
            t.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(t, "OnClickNext");
        }, TestScene.canvas.transform);
        talk.ShowLeft("comm/rate/RateText1.png", "Sound/lisa1");
        Host.RunSeconds(1f);
        Assert.NotNull(talk.leftBg.GetChild(0).GetComponent<Image>().sprite);
        Assert.Equal(1f, talk.leftBg.localScale.x, 2);
        Assert.Equal(307f, talk.rightTxt.anchoredPosition.x, 1);
        Assert.Equal(-238f, talk.leftIcon.anchoredPosition.x, 1);
        Assert.Contains("lisa1", AudioSource.played);

        talk.ShowRight("comm/rate/RateText2.png", "Sound/jack1");
        Assert.False(talk.leftBg.gameObject.activeSelf);
        Assert.False(talk.rightTxt.gameObject.activeSelf);
        Host.RunSeconds(1f);
        Assert.Equal(-1f, talk.rightBg.localScale.x, 2);
        Assert.Equal(-307f, talk.leftTxt.anchoredPosition.x, 1);
        Assert.Equal(238f, talk.rightIcon.anchoredPosition.x, 1);
        Assert.Contains("jack1", AudioSource.played);

        int next = 0;
        talk.onNext = () => next++;
        talk.ShowNextBtn();
        Host.RunSeconds(0.5f);
        Assert.Equal(0.8f, talk.btnNext.localScale.x, 1);
        Host.Click(talk.btnNext.gameObject);
        talk.OnClickNext();
        Assert.Equal(1, next);
        Assert.False(talk.btnNext.gameObject.activeSelf);

        talk.Hide();
        Host.RunSeconds(0.6f);
        Assert.False(talk.leftTxt.gameObject.activeSelf);
        Assert.False(talk.rightIcon.gameObject.activeSelf);
        Assert.Equal(0f, talk.rightBg.localScale.x, 2);
    }
}
