using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level5Tests
{
    Level5PageManager p; Level5PageUIController u; Level5PageViewController v; Level5PageStoryController s;
    Button skip; Button[] types; Transform player; CollisionTriggerTool tapeBox;
    static readonly int[] Pieces = { 3, 3, 5, 4 };

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent, float x = 0, float y = 0, bool active = true) where T : Component { return Go(name, parent, x, y, active).AddComponent<T>(); }

    static CircleCollider2D Spot(string name, Transform parent, float x, float y, float r = 20)
    {
        CircleCollider2D c = Add<CircleCollider2D>(name, parent, x, y);
        c.radius = r;
        return c;
    }

    /// <summary>A drag tool whose hover over <paramref name="cols"/> calls target.method(tool), as the scene wires it.</summary>
    static CollisionTriggerTool Tool(string name, Transform parent, float x, float y, Object target, string method, params Collider2D[] cols)
    {
        GameObject go = Go(name, parent, x, y);
        go.AddComponent<UGUIDrag>();
        CollisionTriggerTool t = go.AddComponent<CollisionTriggerTool>();
        t.colliders = cols;
        t.onHoverCollisionsEvt.AddPersistentListener(target, method, t);
        return t;
    }

    static void Prefab<T>(string path, System.Action<T> wire) where T : Component
    {
        GameObject go = new GameObject(path, typeof(RectTransform));
        go.SetActive(false);
        wire(go.AddComponent<T>());
        Resources.Register(path, go);
        go.SetActive(true);
    }

    /// <summary>The Level5 scene (canvas at 0.0088 world units a pixel) and its Style, Cloth and Dress prefabs.</summary>
    void Build()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
        BasePageManager.sharedData.Clear();
        BasePageManager.loadedSprite.Clear();
        UnlockManager.instance.SaveMapSceneUnlocked("Level5"); // the scene's video watched today
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        TestScene.canvas.transform.localScale = Vector3.one * 0.0088f;
        Transform r = new GameObject("Level5").transform, ui = Go("UI", TestScene.canvas.transform, active: false).transform;
        r.gameObject.SetActive(false);

        p = r.gameObject.AddComponent<Level5PageManager>();
        p.preLoadTextures = new[] { "bg/tailorbg.png", "bg/popbg2.png" }.Select(x => new BasePageManager.Asset { path = x }).ToArray();
        p.quanpingParticle = Add<ParticleSystem>("Quanping", r);
        p.levelfinishParticle = Add<ParticleSystem>("Finish", r);
        CircleCollider2D zone = Spot("Zone", r, 0, 0, 1);
        for (int i = 0; i < 4; i++) Go("Mark", zone.transform, i % 2 == 0 ? 0 : 2 - i, i % 2 == 0 ? 1 - i : 0);

        s = p.storyController = Add<Level5PageStoryController>("Story", r);
        s.lisa = Add<Animator>("StoryLisa", r).transform;
        s.phoebe = Add<Animator>("Phoebe", r, 6).transform;
        s.delia = Add<Animator>("Delia", r, 7).transform;
        s.talkUI = Add<RectTransform>("TalkUI", ui, active: false);
        s.arrow1 = Add<RectTransform>("Arrow1", s.talkUI);
        s.arrow2 = Add<RectTransform>("Arrow2", s.talkUI);
        s.arrow3 = Add<RectTransform>("Arrow3", s.talkUI);
        s.text = Add<Text>("Text", s.talkUI);
        skip = Add<Button>("Skip", ui);
        skip.onClick.AddPersistentListener(s, "OnClickSkip");
        s.btnSkip = skip.transform;

        v = p.viewController = Add<Level5PageViewController>("View", r);
        v.bg = Add<SpriteRenderer>("Bg", r);
        player = v.lisa = Go("Lisa", r, -5).transform;
        player.gameObject.tag = "Player";
        v.initClothes = Go("InitClothes", player).transform;
        v.shin = new[] { "Shoes", "Necklace", "Earrings" }.Select(n => Add<SpriteRenderer>(n, player)).ToArray();

        u = p.uiController = Add<Level5PageUIController>("UICtrl", ui);
        u.btnMap = Add<RectTransform>("Map", ui);
        u.btnMoregame = Add<RectTransform>("More", ui);
        u.btnPhoto = Add<RectTransform>("Photo", ui);
        u.btnNext = Add<RectTransform>("Next", ui, active: false);
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        u.firstBar = Add<RectTransform>("FirstBar", ui, -90);
        Go("BarBg", u.firstBar);
        u.secondBar = Add<RectTransform>("SecondBar", ui, -150);
        u.content = Add<RectTransform>("Content", u.secondBar);
        u.plateBtn = Add<RectTransform>("PlateBtn", ui, active: false);
        u.PlateUI = Add<RectTransform>("PlateUI", ui);
        u.MeasureUI = Add<RectTransform>("MeasureUI", ui, active: false);
        u.prompt1 = Add<RectTransform>("Prompt1", u.MeasureUI);
        Collider2D mark = Spot("Prompt2", u.MeasureUI, 0, 0);
        u.prompt2 = (RectTransform)mark.transform;
        u.tapeHead = Add<RectTransform>("TapeHead", u.MeasureUI);
        u.TapeMask = Add<RectTransform>("TapeMask", u.MeasureUI);
        tapeBox = Tool("TapeBox", u.MeasureUI, 92, 5, u, "OnHoverMeasure", mark);
        tapeBox.sendHoverEvtOnce = true;
        u.tapeBox = (RectTransform)tapeBox.transform;
        EventTrigger trigger = tapeBox.gameObject.AddComponent<EventTrigger>();
        trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag });
        trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.EndDrag });
        trigger.triggers[0].callback.AddPersistentListener(u, "OnStartMeasure");
        trigger.triggers[1].callback.AddPersistentListener(u, "OnEndMeasure");
        u.yes = Enumerable.Range(0, 6).Select(i => Go("Yes" + i, ui, active: false).transform).ToArray();
        u.textTitle = Enumerable.Range(0, 5).Select(i => Add<Text>("Title" + i, u.PlateUI)).ToArray();
        u.textValue = Enumerable.Range(0, 5).Select(i => Add<Text>("Value" + i, u.PlateUI)).ToArray();
        u.fromPos = Enumerable.Range(0, 5).Select(i => new Vector3(-200, 150 * i - 300)).ToArray();
        u.toPos = Enumerable.Range(0, 5).Select(i => new Vector3(200, 150 * i - 300)).ToArray();
        u.strTitle = new[] { "Chest", "Waist", "Hips", "Arm", "Length" };
        u.strValue = new[] { "86", "64", "90", "58", "100" };
        u.Tools = new[] { Tool("Tape", u.firstBar, -600, 300, u, "OnHoverTapeZone", zone), Tool("Scissors", u.firstBar, -600, 100, u, "OnHoverStyleZone", zone),
            Tool("Needle", u.firstBar, -600, -100, u, "OnHoverClothZone", zone), Tool("Zone", u.firstBar, -600, -300, v, "OnHoverZone", zone) }.Select(t => t.GetComponent<UGUIDrag>()).ToArray();
        u.Tools[1].enabled = u.Tools[2].enabled = false;
        Go("Image", u.Tools[2].transform);
        types = Enumerable.Range(0, 3).Select(i => Add<Button>("Type" + i, u.secondBar)).ToArray();
        for (int i = 0; i < 3; i++) types[i].onClick.AddPersistentListener(v, "OnRefreshButton", i);
        v.iconButton = Enumerable.Range(1, 8).Select(i =>
        {
            Transform item = Go("Item" + i, u.content).transform;
            Go("select", item, active: false);
            Button b = Add<Image>("Icon", item).gameObject.AddComponent<Button>();
            b.onClick.AddPersistentListener(v, "ChangeShin", i);
            ToolIconButton icon = b.gameObject.AddComponent<ToolIconButton>();
            if (i == 8) { icon.lockType = ToolIconButton.LockType.Video; icon.id = "Level5_list0_btn16"; }
            return b;
        }).ToArray();

        Prefab<Level5StyleController>("Style", c =>
        {
            c.container = Add<RectTransform>("Container", c.transform);
            c.container.localScale = Vector3.zero;
            c.bg = Add<Image>("Bg", c.container);
            c.style = Go("Styles", c.container);
            for (int i = 1; i <= 4; i++) Add<Button>("Style" + i, c.style.transform).onClick.AddPersistentListener(c, "SetStyle", i);
            c.cut = Enumerable.Range(1, 4).Select(i =>
            {
                RectTransform cut = Add<RectTransform>("Cut" + i, c.container, active: false);
                for (int k = 1; k <= 8; k++) Spot("point" + k, cut, 100 * k - 450, 0);
                for (int k = 1; k <= 4; k++) { Go("line" + k, cut); Go("cloth" + k, cut); }
                return cut;
            }).ToArray();
            CollisionTriggerTool scissors = Tool("Scissors", c.container, 0, 300, c, "OnHoverCut");
            scissors.colliders = new Collider2D[8];
            c.scissors = (RectTransform)scissors.transform;
            scissors.gameObject.SetActive(false);
        });
        Prefab<Level5ClothController>("Cloth", c =>
        {
            c.container = Add<RectTransform>("Container", c.transform);
            c.container.localScale = Vector3.zero;
            c.bg = Add<Image>("Bg", c.container);
            c.bgm2 = Resources.Load<AudioClip>("Level5/bgm2");
            c.clothes = Enumerable.Range(0, 4).Select(i =>
            {
                RectTransform style = Add<RectTransform>("Style" + (i + 1), c.container, active: false);
                for (int k = 0; k < Pieces[i]; k++)
                {
                    Image slot = Add<Image>("Slot" + k, style, 300, 200 - 100 * k);
                    slot.enabled = false;
                    slot.gameObject.AddComponent<CircleCollider2D>().radius = 20;
                    Tool("Piece" + k, style, -500, 200 - 100 * k, c, "OnPutInCloth", slot.GetComponent<Collider2D>());
                }
                return style;
            }).ToArray();
        });
        Prefab<Level5DressController>("Dress", c => c.clothes = Enumerable.Range(1, 4).Select(i => Go("Dress" + i, c.transform, active: false).transform).ToArray());
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    static PointerEventData Press(Component tool) { PointerEventData d = Host.PointerDown(tool.gameObject); Host.Step(); return d; }

    /// <summary>Moves the pressed pointer to each world point in 5 frames.</summary>
    static void Move(PointerEventData d, params Vector3[] path)
    {
        foreach (Vector3 to in path)
        {
            Vector2 from = d.position, end = Camera.main.WorldToScreenPoint(to);
            for (int i = 1; i <= 5; i++) { Host.PointerMove(d, Vector2.Lerp(from, end, i / 5f)); Host.Step(); }
        }
    }

    static void DragTo(Component tool, Vector3 to, float wait)
    {
        PointerEventData d = Press(tool);
        Move(d, to);
        Host.PointerUp(d);
        Host.RunSeconds(wait);
    }

    static T Popup<T>() where T : Component { return TestScene.canvas.GetComponentInChildren<T>(); }

    /// <summary>Puts the open Cloth popup's pieces of the chosen style in, one by one; how many dresses Lisa wears after each.</summary>
    int[] Sew(int style)
    {
        Transform pieces = Popup<Level5ClothController>().clothes[style - 1];
        return Enumerable.Range(0, Pieces[style - 1]).Select(k =>
        {
            DragTo(pieces.Find("Piece" + k), pieces.Find("Slot" + k).position, 0.1f);
            return player.GetComponentsInChildren<Level5DressController>().Length;
        }).ToArray();
    }

    [Fact]
    public void LevelPlaysFromTheStoryThroughSixStepsToTheMap()
    {
        Build();
        UnlockManager.instance.SaveById("Level5_list1_btn16"); // the necklace list's 8th icon unlocked by video
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f));
        Assert.Contains("salon2.0_core_uniform_design", ModuleManager.Instance.events);
        Host.RunSeconds(2.2f);
        Assert.Equal((201, 40), (Mathf.RoundToInt(s.phoebe.localPosition.x * 100), Mathf.RoundToInt(s.delia.localPosition.x * 100)));
        Assert.True(s.talkUI.gameObject.activeSelf && s.arrow3.gameObject.activeSelf);
        Assert.Equal(("Level5_1", "phoebe1"), (s.phoebe.GetComponent<Animator>().currentState, AudioSource.played.Last()));
        Host.Click(skip.gameObject);
        Host.RunSeconds(2.5f);
        Assert.False(s.lisa.gameObject.activeSelf || s.phoebe.gameObject.activeSelf || s.delia.gameObject.activeSelf || s.talkUI.gameObject.activeSelf);
        Assert.Equal((7, 85f), (Mathf.RoundToInt(player.localPosition.x * 100), u.firstBar.anchoredPosition.x));

        // STEP_1: the tape over the zone starts measuring; five points, each typing its value.
        DragTo(u.Tools[0], Vector3.zero, 2.2f);
        Assert.True(!u.Tools[0].enabled && u.MeasureUI.gameObject.activeSelf);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal((u.fromPos[i] * 0.0088f, u.toPos[i] * 0.0088f), (u.prompt1.position, u.prompt2.position));
            PointerEventData d = Press(tapeBox);
            Move(d, u.prompt2.position);
            Assert.InRange(u.TapeMask.sizeDelta.x, 340f, 355f);
            Host.PointerUp(d);
            Host.RunSeconds(1.5f);
            Assert.Equal(u.strValue[i], u.textValue[i].text);
        }
        Assert.Equal(4, AudioSource.played.Count(n => n == "tap_pointout"));
        Assert.True(p.STEP_1 && u.yes[0].gameObject.activeSelf && u.plateBtn.gameObject.activeSelf && u.Tools[1].enabled);
        Assert.False(u.MeasureUI.gameObject.activeSelf || u.Tools[0].gameObject.activeSelf);

        // STEP_2: the scissors open the Style popup; style 3 cut along its eight points, each pair flying a cloth piece.
        DragTo(u.Tools[1], Vector3.zero, 1.8f);
        Level5StyleController style = Popup<Level5StyleController>();
        Assert.Equal((Vector3.one, BasePageManager.loadedSprite["bg/popbg2.png"]), (style.container.localScale, style.bg.sprite));
        Host.Click(style.style.transform.Find("Style3").gameObject);
        Host.Step();
        Transform cut = style.cut[2];
        Assert.True(cut.gameObject.activeSelf && style.scissors.gameObject.activeSelf && !style.style.activeSelf);
        PointerEventData c = Press(style.scissors);
        Move(c, cut.Find("point1").position, cut.Find("point2").position);
        Assert.False(cut.Find("line1").gameObject.activeSelf);
        Assert.True(cut.Find("line2").gameObject.activeSelf && !p.STEP_2);
        Move(c, Enumerable.Range(3, 6).Select(k => cut.Find("point" + k).position).ToArray());
        Host.PointerUp(c);
        Host.RunSeconds(1.1f);
        Assert.All(Enumerable.Range(1, 4), k => Assert.False(cut.Find("cloth" + k).gameObject.activeSelf));
        Assert.True(p.STEP_2 && u.yes[1].gameObject.activeSelf && !u.Tools[1].enabled && u.Tools[2].enabled && !u.Tools[2].transform.Find("Image").gameObject.activeSelf);
        Host.RunSeconds(0.2f);
        Assert.False(style);

        // STEP_3: the needle opens the Cloth popup for style 3; its five pieces put the dress on Lisa.
        DragTo(u.Tools[2], Vector3.zero, 1.8f);
        Assert.Equal(new[] { 0, 0, 0, 0, 1 }, Sew(3));
        Assert.True(player.GetComponentInChildren<Level5DressController>().clothes[2].gameObject.activeSelf && !v.initClothes.gameObject.activeSelf);
        Assert.True(p.STEP_3 && u.yes[2].gameObject.activeSelf && !u.Tools[2].enabled);
        Assert.Equal(3, PlayerPrefs.GetInt("StyleIndex"));
        Assert.Contains("bgm2", AudioSource.played);
        Host.RunSeconds(1.3f);
        Assert.Null(Popup<Level5ClothController>());

        // STEP_4..6: the zone brings the second bar; each list renames and relocks its icons, loads them and dresses one layer.
        DragTo(u.Tools[3], Vector3.zero, 1.3f);
        Assert.Equal((-90f, 85f), (u.firstBar.anchoredPosition.x, u.secondBar.anchoredPosition.x));
        // (the files are blank placeholders: a loaded one shows as a new sprite; a wrong path loads none)
        foreach (var (type, icon) in new[] { (0, 1), (1, 8), (2, 2) })
        {
            Sprite iconSprite = v.iconButton[7].image.sprite;
            Host.Click(types[type].gameObject);
            Host.RunSeconds(0.3f);
            Assert.Equal("Level5_list" + type + "_btn16", v.iconButton[7].GetComponent<ToolIconButton>().id);
            Assert.Equal(type == 1, v.iconButton[7].enabled);
            Assert.True(v.iconButton[7].image.sprite != null && v.iconButton[7].image.sprite != iconSprite);
            Host.Click(v.iconButton[icon - 1].gameObject);
            Host.RunSeconds(0.1f);
            Assert.NotNull(v.shin[type].sprite);
            Assert.True(u.yes[3 + type].gameObject.activeSelf);
        }
        Assert.True(p.STEP_6 && u.btnNext.gameObject.activeSelf);
        Assert.Equal(6, UnlockManager.instance.GetUnlockMapLevel());

        // The end story: Lisa in style 3, four lines over skips, then the loading page for the map.
        Host.Click(u.btnNext.gameObject);
        Host.RunSeconds(2.1f);
        Assert.Equal(-150f, u.secondBar.anchoredPosition.x);
        Assert.True(!player.gameObject.activeSelf && s.lisa.gameObject.activeSelf && s.talkUI.gameObject.activeSelf);
        Assert.Equal(("Level5_13", "lisa1"), (s.lisa.GetComponent<Animator>().currentState, AudioSource.played.Last()));
        foreach (string voice in new[] { "phoebe2", "delia1", "phoebe3" })
        {
            Host.Click(skip.gameObject);
            Host.RunSeconds(0.5f);
            Assert.Equal(voice, AudioSource.played.Last());
        }
        Assert.Equal("breathe13", s.lisa.GetComponent<Animator>().currentState);
        Host.Click(skip.gameObject);
        Host.Step();
        Assert.True(p.levelfinishParticle.isPlaying && !s.talkUI.gameObject.activeSelf);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 4f));
        Assert.Equal((6, 6, "MapPage"), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), UnlockManager.loadingScenes));
    }

    [Fact]
    public void EachStyleIsSewnWithItsOwnNumberOfPieces()
    {
        Build();
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f));
        for (int style = 1; style <= 4; style++)
        {
            p.styleIndex = style;
            Level5ClothController.Show().ShowClothUI();
            Host.RunSeconds(1.3f);
            int[] dresses = Sew(style);
            Assert.Equal(Enumerable.Repeat(style - 1, Pieces[style - 1] - 1).Append(style), dresses);
            Assert.True(player.GetComponentsInChildren<Level5DressController>().Last().clothes[style - 1].gameObject.activeSelf);
            Host.RunSeconds(1.3f);
        }
    }
}
