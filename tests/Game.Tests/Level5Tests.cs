/*
 * Builds a level-five page in code under a canvas scaled to 0.0088 world units per pixel, then
 * plays it with pointer gestures and stepped time. The page has manager, story, UI and view
 * controllers, and four drag tools. Style, Cloth and Dress popups are registered as prefab
 * resources and are found under the canvas during play. Build must run first in each test: it
 * resets the scene, marks Level5 video-unlocked, and activates the UI root before the page root.
 * Tool hovers call named UI or view handlers. The tests follow measuring, cutting, sewing and
 * three dress lists to the map, and check that each style's piece count finishes its dress.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestScene;

public class Level5Tests
{
    Level5PageManager p; Level5PageUIController u; Level5PageViewController v; Level5PageStoryController s;
    Button skip; Button[] types; Transform lisa; CollisionTriggerTool tape;
    /// <summary>
    /// Style s (1–4) needs Pieces[s - 1] pieces, so style 3 has five.
    /// </summary>
    static readonly int[] Pieces = { 3, 3, 5, 4 };

    // Objects at local (x, y): pixels under the canvas (0.0088 world units each).
    static T A<T>(Transform parent, float x = 0, float y = 0, bool on = true, string n = "o") where T : Component
    {
        GameObject go = parent is RectTransform ? new GameObject(n, typeof(RectTransform)) : new GameObject(n);
        go.transform.SetParent(parent, false);
        // The position is local, so under the canvas x and y are pixels: 100 px is 0.88 world
        // units.
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(on);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static RectTransform R(Transform parent, float x = 0, float y = 0, bool on = true) { return A<RectTransform>(parent, x, y, on); }

    static bool On(Component c) { return c.gameObject.activeSelf; }

    /// <summary>
    /// Local x in hundredths, rounded, so positions compare as ints: 2.01 reads 201.
    /// </summary>
    static int X(Transform t) { return Mathf.RoundToInt(t.localPosition.x * 100); }

    static T[] N<T>(int n, System.Func<int, T> make) { return Enumerable.Range(0, n).Select(make).ToArray(); }

    /// <summary>
    /// The default radius of 20 is pixels under the canvas but world units under the plain root.
    /// </summary>
    static Collider2D Spot(Transform parent, float x, float y, float r = 20, string n = "o") { var c = A<CircleCollider2D>(parent, x, y, n: n); c.radius = r; return c; }

    // A drag tool whose hover over cols calls target.method(tool), as the scene wires it.
    static CollisionTriggerTool Tool(Transform parent, float x, float y, Object target, string method, params Collider2D[] cols)
    {
        // cols is stored as given, so the scissors can later carry an array of eight empty
        // entries.
        var t = A<UGUIDrag>(parent, x, y).gameObject.AddComponent<CollisionTriggerTool>();
        t.colliders = cols;
        t.onHoverCollisionsEvt.AddPersistentListener(target, method, t);
        return t;
    }

    /// <summary>
    /// The object stays inactive while wire runs, so the component does not wake half-wired. It is
    /// registered under path and then reactivated as a root outside the canvas.
    /// </summary>
    static void Prefab<T>(string path, System.Action<T> wire) where T : Component
    {
        GameObject go = new GameObject(path, typeof(RectTransform));
        go.SetActive(false);
        wire(go.AddComponent<T>());
        Resources.Register(path, go);
        go.SetActive(true);
    }

    /// <summary>
    /// Zero scale keeps the popup invisible at first; the main test expects scale one once it
    /// opens.
    /// </summary>
    static RectTransform Container(Transform popup) { var c = R(popup); c.localScale = Vector3.zero; return c; }

    void Build()
    {
        TestScene.Reset();
        Loading.current = null;
        UnlockManager.instance.SaveMapSceneUnlocked("Level5"); // its video watched today
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        // Gives the 0.0088 world units per canvas pixel that the position checks multiply by.
        TestScene.canvas.transform.localScale = Vector3.one * 0.0088f;
        Transform r = new GameObject("Level5").transform, ui = R(TestScene.canvas.transform, on: false);
        r.gameObject.SetActive(false);
        p = r.gameObject.AddComponent<Level5PageManager>();
        p.preLoadTextures = new[] { "bg/tailorbg.png", "bg/popbg2.png" }.Select(x => new BasePageManager.Asset { path = x }).ToArray();
        (p.quanpingParticle, p.levelfinishParticle) = (A<ParticleSystem>(r), A<ParticleSystem>(r));
        Collider2D zone = Spot(r, 0, 0, 1);
        // The zone's four children lie at x = -1.5 to 1.5 in steps of 1, with y alternating 0 and
        // 1.
        for (int i = 0; i < 4; i++) A<Transform>(zone.transform, i - 1.5f, i % 2);

        s = p.storyController = A<Level5PageStoryController>(r);
        (s.lisa, s.phoebe, s.delia) = (A<Animator>(r).transform, A<Animator>(r, 6).transform, A<Animator>(r, 7).transform);
        s.talkUI = R(ui, on: false);
        (s.arrow1, s.arrow2, s.arrow3, s.text) = (R(s.talkUI), R(s.talkUI), R(s.talkUI), A<Text>(s.talkUI));
        s.btnSkip = (skip = A<Button>(ui)).transform;
        skip.onClick.AddPersistentListener(s, "OnClickSkip");

        v = p.viewController = A<Level5PageViewController>(r);
        v.bg = A<SpriteRenderer>(r);
        lisa = v.lisa = A<Transform>(r, -5);
        lisa.gameObject.tag = "Player";
        v.initClothes = A<Transform>(lisa);
        v.shin = new[] { A<SpriteRenderer>(lisa), A<SpriteRenderer>(lisa), A<SpriteRenderer>(lisa) };

        u = p.uiController = A<Level5PageUIController>(ui);
        (u.btnMap, u.btnMoregame, u.btnPhoto, u.btnNext) = (R(ui), R(ui), R(ui), R(ui, on: false));
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        u.firstBar = R(ui, -90);
        A<Transform>(u.firstBar);
        // content is the list parent inside the second bar, which starts at x = -150.
        u.content = R(u.secondBar = R(ui, -150));
        (u.plateBtn, u.PlateUI, u.MeasureUI) = (R(ui, on: false), R(ui), R(ui, on: false));
        Collider2D mark = Spot(u.MeasureUI, 0, 0);
        (u.prompt1, u.prompt2, u.tapeHead, u.TapeMask) = (R(u.MeasureUI), (RectTransform)mark.transform, R(u.MeasureUI), R(u.MeasureUI));
        // The tape at (92, 5) calls OnHoverMeasure once per hover of the mark, and its BeginDrag
        // calls OnStartMeasure.
        tape = Tool(u.MeasureUI, 92, 5, u, "OnHoverMeasure", mark);
        (tape.sendHoverEvtOnce, u.tapeBox) = (true, (RectTransform)tape.transform);
        var begin = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
        begin.callback.AddPersistentListener(u, "OnStartMeasure");
        tape.gameObject.AddComponent<EventTrigger>().triggers.Add(begin);
        u.yes = N(6, i => A<Transform>(ui, on: false));
        (u.textTitle, u.textValue) = (N(5, i => A<Text>(u.PlateUI)), N(5, i => A<Text>(u.PlateUI)));
        // Five prompt starts at x = -200, with y from -300 rising by 150 (i = 4 gives (-200,
        // 300)). Each target lies 400 px to the right.
        u.fromPos = N(5, i => new Vector3(-200, 150 * i - 300));
        u.toPos = u.fromPos.Select(x => x + new Vector3(400, 0)).ToArray();
        (u.strTitle, u.strValue) = (N(5, i => "Size" + i), N(5, i => 80 + i + "cm"));
        string[] zones = { "OnHoverTapeZone", "OnHoverStyleZone", "OnHoverClothZone", "OnHoverZone" };
        // Four tools down the first bar, at y = 300, 100, -100 and -300, all over the zone. The
        // first three report to the UI controller and the last to the view.
        u.Tools = N(4, i => Tool(u.firstBar, -600, 300 - 200 * i, i < 3 ? u : v, zones[i], zone).GetComponent<UGUIDrag>());
        // The scissors and needle tools start disabled.
        u.Tools[1].enabled = u.Tools[2].enabled = false;
        A<Transform>(u.Tools[2].transform, n: "Image");
        types = N(3, i => A<Button>(u.secondBar));
        for (int i = 0; i < 3; i++) types[i].onClick.AddPersistentListener(v, "OnRefreshButton", i);
        v.iconButton = N(8, i =>
        {
            Transform item = A<Transform>(u.content);
            A<Transform>(item, on: false, n: "select");
            Button b = A<Image>(item).gameObject.AddComponent<Button>();
            b.onClick.AddPersistentListener(v, "ChangeShin", i + 1);
            var icon = b.gameObject.AddComponent<ToolIconButton>();
            // Only the eighth icon is video-locked and has an id; the list type later renames that
            // id.
            if (i == 7) (icon.lockType, icon.id) = (ToolIconButton.LockType.Video, "Level5_list0_btn16");
            return b;
        });

        // The Style popup has buttons Style1–4 calling SetStyle(n). Each of four cut rects holds
        // point1–8 at x = -350 to 350 in 100 px steps, plus line1–4 and cloth1–4. The scissors
        // start hidden.
        Prefab<Level5StyleController>("Style", c =>
        {
            c.bg = A<Image>(c.container = Container(c.transform));
            c.style = A<Transform>(c.container).gameObject;
            for (int i = 1; i <= 4; i++) A<Button>(c.style.transform, n: "Style" + i).onClick.AddPersistentListener(c, "SetStyle", i);
            c.cut = N(4, i =>
            {
                var cut = R(c.container, on: false);
                for (int k = 1; k <= 8; k++) Spot(cut, 100 * k - 450, 0, n: "point" + k);
                for (int k = 1; k <= 4; k++) { A<Transform>(cut, n: "line" + k); A<Transform>(cut, n: "cloth" + k); }
                return cut;
            });
            CollisionTriggerTool scissors = Tool(c.container, 0, 300, c, "OnHoverCut");
            (scissors.colliders, c.scissors) = (new Collider2D[8], (RectTransform)scissors.transform);
            scissors.gameObject.SetActive(false);
        });
        // For style i, the Cloth popup has Pieces[i] rows at y = 200 - 100k. Each row has a hidden
        // slot image at x = 300 and a piece at x = -500 that calls OnPutInCloth over it.
        Prefab<Level5ClothController>("Cloth", c =>
        {
            c.bg = A<Image>(c.container = Container(c.transform));
            c.bgm2 = Resources.Load<AudioClip>("Level5/bgm2");
            c.clothes = N(4, i =>
            {
                var style = R(c.container, on: false);
                for (int k = 0; k < Pieces[i]; k++)
                {
                    Collider2D slot = Spot(style, 300, 200 - 100 * k, n: "Slot" + k);
                    slot.gameObject.AddComponent<Image>().enabled = false;
                    Tool(style, -500, 200 - 100 * k, c, "OnPutInCloth", slot).name = "Piece" + k;
                }
                return style;
            });
        });
        Prefab<Level5DressController>("Dress", c => c.clothes = N(4, i => A<Transform>(c.transform, on: false)));
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    /// <summary>
    /// The pointer is lifted with PointerUp before wait seconds pass.
    /// </summary>
    static void DragTo(Component tool, Vector3 to, float wait) { PointerEventData d = Press(tool); Move(d, to); Host.PointerUp(d); Host.RunSeconds(wait); }

    // Puts the open Cloth popup's pieces in one by one: the dresses Lisa has after each.
    int[] Sew(int style)
    {
        // Drags each PieceK onto SlotK and records how many dress controllers Lisa has after each
        // drop. Style 3 expects {0, 0, 0, 0, 1}.
        Transform c = TestScene.canvas.GetComponentInChildren<Level5ClothController>().clothes[style - 1];
        return Enumerable.Range(0, Pieces[style - 1]).Select(k =>
        {
            DragTo(c.Find("Piece" + k), c.Find("Slot" + k).position, 0.1f);
            return lisa.GetComponentsInChildren<Level5DressController>().Length;
        }).ToArray();
    }

    [Fact]
    public void LevelPlaysFromTheStoryThroughSixStepsToTheMap()
    {
        Build();
        // The necklace list is type 1, so later only type 1 enables the eighth icon.
        UnlockManager.instance.SaveById("Level5_list1_btn16"); // the necklace list's 8th icon unlocked by video
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f) && ModuleManager.Instance.events.Contains("salon2.0_core_uniform_design"));
        Host.RunSeconds(2.2f);
        Assert.Equal((201, 40, "Level5_1", "phoebe1", true), (X(s.phoebe), X(s.delia), s.phoebe.GetComponent<Animator>().currentState, AudioSource.played.Last(), On(s.talkUI)));
        Host.Click(skip.gameObject);
        Host.RunSeconds(2.5f);
        Assert.False(On(s.lisa) || On(s.phoebe) || On(s.delia) || On(s.talkUI));
        // After the story, Lisa is at local x 0.07 and the first bar has slid to 85.
        Assert.Equal((7, 85f), (X(lisa), u.firstBar.anchoredPosition.x));

        // STEP_1: the tape over the zone starts measuring; five points, each typing its value.
        DragTo(u.Tools[0], Vector3.zero, 2.2f);
        Assert.True(!u.Tools[0].enabled && On(u.MeasureUI));
        for (int i = 0; i < 5; i++)
        {
            // The prompts sit at the i-th pixel positions times the canvas scale.
            Assert.Equal((u.fromPos[i] * 0.0088f, u.toPos[i] * 0.0088f), (u.prompt1.position, u.prompt2.position));
            PointerEventData d = Press(tape);
            Move(d, u.prompt2.position);
            Assert.InRange(u.TapeMask.sizeDelta.x, 340f, 355f); // 400 px less the tape's end while dragging
            Host.PointerUp(d);
            Host.RunSeconds(1.5f);
            Assert.Equal(u.strValue[i], u.textValue[i].text);
        }
        Assert.True(p.STEP_1 && On(u.yes[0]) && On(u.plateBtn) && u.Tools[1].enabled);
        Assert.False(On(u.MeasureUI) || On(u.Tools[0]));

        // STEP_2: the scissors open the Style popup; style 3 cut along its points, each pair flying a cloth piece.
        DragTo(u.Tools[1], Vector3.zero, 1.8f);
        Level5StyleController style = TestScene.canvas.GetComponentInChildren<Level5StyleController>();
        Assert.Equal((Vector3.one, BasePageManager.loadedSprite["bg/popbg2.png"]), (style.container.localScale, style.bg.sprite));
        Host.Click(style.style.transform.Find("Style3").gameObject);
        Host.Step();
        Transform cut = style.cut[2];
        Vector3 Point(int k) => cut.Find("point" + k).position;
        PointerEventData c = Press(style.scissors);
        Move(c, Point(1), Point(2));
        // The first pair of points hides line1 and reveals line2.
        Assert.Equal((false, true), (On(cut.Find("line1")), On(cut.Find("line2"))));
        Move(c, Point(3), Point(4), Point(5), Point(6), Point(7), Point(8));
        Host.PointerUp(c);
        Host.RunSeconds(1.1f);
        Assert.DoesNotContain(Enumerable.Range(1, 4), k => On(cut.Find("cloth" + k)));
        Assert.True(p.STEP_2 && On(u.yes[1]) && !u.Tools[1].enabled && u.Tools[2].enabled && !On(u.Tools[2].transform.Find("Image")));
        Host.RunSeconds(0.2f);
        // The popup has been destroyed, so the reference compares false.
        Assert.False(style);

        // STEP_3: the needle opens the Cloth popup for style 3; its five pieces put the dress on Lisa.
        DragTo(u.Tools[2], Vector3.zero, 1.8f);
        Assert.Equal(new[] { 0, 0, 0, 0, 1 }, Sew(3));
        Assert.True(On(lisa.GetComponentInChildren<Level5DressController>().clothes[2]) && !On(v.initClothes));
        Assert.True(p.STEP_3 && On(u.yes[2]) && PlayerPrefs.GetInt("StyleIndex") == 3 && AudioSource.played.Contains("bgm2"));

        // STEP_4..6: the second bar; each list renames and relocks its icons, loads them (blank placeholders: a new
        // sprite each, none for a wrong path) and dresses one layer.
        DragTo(u.Tools[3], Vector3.zero, 1.3f);
        Assert.Equal((-90f, 85f), (u.firstBar.anchoredPosition.x, u.secondBar.anchoredPosition.x));
        // Each pair is a list type and the 1-based icon clicked in it; type 1 uses the eighth
        // icon, which its video save unlocked.
        foreach (var (type, icon) in new[] { (0, 1), (1, 8), (2, 2) })
        {
            Sprite old = v.iconButton[7].image.sprite;
            Host.Click(types[type].gameObject);
            Host.RunSeconds(0.3f);
            Assert.Equal(("Level5_list" + type + "_btn16", type == 1), (v.iconButton[7].GetComponent<ToolIconButton>().id, v.iconButton[7].enabled));
            Assert.True(v.iconButton[7].image.sprite != null && v.iconButton[7].image.sprite != old);
            Host.Click(v.iconButton[icon - 1].gameObject);
            Host.RunSeconds(0.1f);
            Assert.True(v.shin[type].sprite != null && On(u.yes[3 + type]));
        }
        // The map unlock reaches level 6.
        Assert.True(p.STEP_6 && On(u.btnNext) && UnlockManager.instance.GetUnlockMapLevel() == 6);

        // The end story: Lisa in style 3, four lines over skips, then the loading page for the map.
        Host.Click(u.btnNext.gameObject);
        Host.RunSeconds(2.1f);
        // The second bar returns to -150, and the story Lisa replaces the view Lisa.
        Assert.True(u.secondBar.anchoredPosition.x == -150 && !On(lisa) && On(s.lisa));
        Assert.Equal(("Level5_13", "lisa1"), (s.lisa.GetComponent<Animator>().currentState, AudioSource.played.Last()));
        // Each skip plays the next voice; the fourth plays MagicWand.
        foreach (string voice in new[] { "phoebe2", "delia1", "phoebe3", "MagicWand" })
        {
            Host.Click(skip.gameObject);
            Host.RunSeconds(0.5f);
            Assert.Equal(voice, AudioSource.played.Last());
        }
        Assert.True(p.levelfinishParticle.isPlaying && !On(s.talkUI));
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
            // The style index is set directly and the Cloth popup opened without the earlier
            // steps.
            p.styleIndex = style;
            Level5ClothController.Show().ShowClothUI();
            Host.RunSeconds(1.3f);
            // Every piece but the last leaves style - 1 dresses from earlier styles, and the last
            // adds one: style 2 gives {1, 1, 2}.
            Assert.Equal(Enumerable.Repeat(style - 1, Pieces[style - 1] - 1).Append(style), Sew(style));
            // The newest dress shows the cloth of the current style.
            Assert.True(On(lisa.GetComponentsInChildren<Level5DressController>().Last().clothes[style - 1]));
            Host.RunSeconds(1.3f);
        }
    }
}
