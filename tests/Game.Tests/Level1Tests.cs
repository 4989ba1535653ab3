/*
 * Plays the first spa level end to end. Build assembles the page, story, UI, view, six tools and
 * the bag and cake popups by hand under an inactive root and an inactive UI parent, wiring
 * persistent listeners exactly as serialized data would. It activates both parents last, so Unity
 * runs Awake and OnEnable only after every field is set. The main test clicks through the story,
 * performs each step with pointer drags from TestScene's Press, Move and Release, checks progress,
 * check marks and sounds, and ends on map loading. The second test sets the STEP flags by
 * reflection to check that completion needs all six and that a higher saved map level is kept.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestScene;

public class Level1Tests
{
    /// <summary>
    /// These fields are shared: Build fills them and the tests read them.
    /// </summary>
    Level1SpaPageManager p; Level1SpaPageUIController u; Level1SpaPageViewController v; Level1BagController bag; Level1CakeController cake;
    FoamCleanTool shower; CollisionTriggerTool clothes; Button skip; SpriteRenderer[] hairs; Transform face;

    /// <summary>
    /// Objects under a RectTransform get one themselves. The position is set after parenting, so x
    /// and y are world coordinates whatever the canvas scale is.
    /// </summary>
    static GameObject Go(Transform parent, float x = 0, float y = 0, bool active = true, string name = "o")
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(Transform parent, float x = 0, float y = 0, bool active = true) where T : Component { return Go(parent, x, y, active).AddComponent<T>(); }

    /// <summary>
    /// Each tool sits under the first bar at world x -7. Its UGUIDrag trigger point is a child at
    /// the same spot, and collision tools receive their target colliders.
    /// </summary>
    T Tool<T>(float y, params Collider2D[] cols) where T : BaseTool
    {
        GameObject go = Go(u.firstBar, -7, y);
        go.AddComponent<UGUIDrag>().triggerPos = Go(go.transform, -7, y).transform;
        T tool = go.AddComponent<T>();
        tool.tool_default_Image = go.AddComponent<Image>();
        if (tool is CollisionTriggerTool c) c.colliders = cols;
        return tool;
    }

    /// <summary>
    /// A square box collider with side length size, centred at world (x, y).
    /// </summary>
    static BoxCollider2D Zone(Transform parent, float x, float y, float size)
    {
        BoxCollider2D b = Add<BoxCollider2D>(parent, x, y);
        b.size = Vector2.one * size;
        return b;
    }

    void Build()
    {
        TestScene.Reset();
        Loading.current = null;
        BasePageManager.sharedData.Clear();
        BasePageManager.loadedSprite.Clear();
        // Registers the BlockLayer2 prefab under its name so it can be loaded through Resources.
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        // A 0.01 canvas scale keeps UI children in the same world range as the scene objects, so a
        // single pointer position can reach both.
        TestScene.canvas.transform.localScale = Vector3.one * 0.01f;
        Transform r = Go(null, active: false).transform, ui = Go(TestScene.canvas.transform, active: false).transform;

        p = r.gameObject.AddComponent<Level1SpaPageManager>();
        // The three assets leave type at its default and carry only a path.
        p.preLoadTextures = new[] { "bg/lisabg.png", "bg/popbg1.png", "spa/facedirty.png" }.Select(path => new BasePageManager.Asset { path = path }).ToArray();
        (p.bg, p.bagBg, p.cakeBg) = (Add<SpriteRenderer>(r), Add<Image>(ui), Add<Image>(ui));
        (p.levelfinishParticle, p.quanpingParticle, p.quanpingsmallParticle) = (Add<ParticleSystem>(r), Add<ParticleSystem>(r), Add<ParticleSystem>(r));

        var st = p.storyController = Add<Level1SpaPageStoryController>(r);
        (st.lisa, st.talkUI) = (Add<Animator>(r).transform, Add<RectTransform>(ui));
        st.text = Add<Text>(st.talkUI);
        skip = Add<Button>(ui);
        // A persistent listener, like one stored in a scene, makes the skip button call the story
        // controller's OnClickSkip.
        skip.onClick.AddPersistentListener(st, "OnClickSkip");

        u = p.uiController = Add<Level1SpaPageUIController>(ui);
        (u.btnMap, u.btnMoregame, u.btnPhoto, u.firstBar) = (Add<RectTransform>(ui), Add<RectTransform>(ui), Add<RectTransform>(ui), Add<RectTransform>(ui));
        u.btnNext = Add<RectTransform>(ui, active: false);
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        u.firstBar.anchoredPosition = new Vector2(-90, 0);
        u.handTip = Add<RectTransform>(ui, active: false);
        Add<Image>(u.handTip);
        u.process = Add<Scrollbar>(ui, active: false);

        v = p.viewController = Add<Level1SpaPageViewController>(r);
        (v.lisa, v.initRough) = (Go(r, -5).transform, Go(r).transform);
        (v.faceDiry, v.clothes, v.pajamas, v.lip) = (Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r));
        v.clothes.enabled = false;
        // Eight rouge buttons each call ChangeLip with their 1-based index and carry an inactive
        // "select" child. The test clicks rouge[1] and rouge[2], which are lips 2 and 3.
        v.rouge = Enumerable.Range(1, 8).Select(i =>
        {
            Button b = Add<Image>(ui).gameObject.AddComponent<Button>();
            b.onClick.AddPersistentListener(v, "ChangeLip", i);
            Go(b.transform, active: false, name: "select");
            return b;
        }).ToArray();
        // Six check marks, one per step, each expected to turn active when its step completes.
        v.yes = Enumerable.Range(0, 6).Select(i => Go(ui, active: false).transform).ToArray();
        v.lipAnim = Add<SkeletonAnimation>(r, active: false);
        v.lipMat = new Material(Shader.Find("Sprites/Default"));

        face = Go(r, 2, 2).transform;
        FoamTool foam = v.foamTool = Tool<FoamTool>(3);
        foam.checkData = ScriptableObject.CreateInstance<ScribbleCheckData>();
        // Integer division gives the offsets i%2*0.5 and i/2*0.5, that is (0,0), (0.5,0), (0,0.5)
        // and (0.5,0.5) from face at (2,2).
        foam.checkData.checkPoints = Enumerable.Range(0, 4).Select(i => new Vector2(i % 2 * 0.5f, i / 2 * 0.5f)).ToList();
        (foam.checkData.gridSize, foam.foamPrefab, foam.foamAddContainer) = (new Vector2(30, 30), new GameObject("Foam").transform, face);
        (foam.onAddComplete = new UnityEvent()).AddPersistentListener(v, "OnTool5Complete", foam);
        EventTrigger trigger = foam.gameObject.AddComponent<EventTrigger>();
        // Beginning and ending a foam drag call ToolProcessStart and ToolProcessEnd on the UI
        // controller, so the progress bar shows only while foaming.
        foreach (var (id, method) in new[] { (EventTriggerType.BeginDrag, "ToolProcessStart"), (EventTriggerType.EndDrag, "ToolProcessEnd") })
        {
            trigger.triggers.Add(new EventTrigger.Entry { eventID = id });
            trigger.triggers.Last().callback.AddPersistentListener(u, method);
        }
        // The shower is named Tool7, clears the foam tool's foam, and stays inactive until foaming
        // ends.
        shower = Tool<FoamCleanTool>(2);
        shower.name = "Tool7";
        shower.foamTools = new[] { foam };
        (shower.onCleanComplete = new UnityEvent()).AddPersistentListener(v, "OnTool6Complete", shower);
        shower.gameObject.SetActive(false);
        // Two hairs at (2.5, 3.5) and (1.5, 3.5), each with a 0.2-radius circle collider as a
        // tweezer target.
        hairs = new[] { 2.5f, 1.5f }.Select(x => Add<SpriteRenderer>(r, x, 3.5f)).ToArray();
        v.tweezerTool = Tool<TweezersTool>(1, hairs.Select(h => { var c = h.gameObject.AddComponent<CircleCollider2D>(); c.radius = 0.2f; return (Collider2D)c; }).ToArray());
        // ToolEvent reaches the tweezer's m_OnToolEnd event so its end can call OnTweezerEnd.
        TestScene.ToolEvent(v.tweezerTool, "m_OnToolEnd").AddPersistentListener(v, "OnTweezerEnd");
        // The clothes target is a 2x2 box at (2, -1), which is where the test drags the clothes
        // tool.
        clothes = Tool<CollisionTriggerTool>(0, Zone(r, 2, -1, 2));
        clothes.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverCloth", clothes);

        bag = p.BagUI = Add<Level1BagController>(ui);
        cake = Add<Level1CakeController>(ui);
        // Wires the bag and the cake the same way through dynamic. The drag tool's drop zone is a
        // 1-unit box at (6, 2y), and there are n parts and n tool slots. Each slot's parent starts
        // active only if n is 4 or it is the first slot, so the bag shows all four tools while the
        // cake shows only slot 0.
        void Popup(dynamic c, int n, float y, string open)
        {
            CollisionTriggerTool tool = c.dragTool = Tool<CollisionTriggerTool>(y, Zone(r, 6, 2 * y, 1));
            tool.onHoverCollisionsEvt.AddPersistentListener((MonoBehaviour)c, open, tool);
            RectTransform box = c.container = Add<RectTransform>(ui);
            c.part = Enumerable.Range(0, n).Select(i => Add<RectTransform>(box, active: false)).ToArray();
            c.tool = Enumerable.Range(0, n).Select(i => Add<RectTransform>(Go(box, active: n == 4 || i == 0).transform)).ToArray();
            c.mask = Add<Image>(ui, active: false);
            c.btn = Add<Button>(ui);
            c.handTip = Go(ui, active: false).transform;
        }
        Popup(bag, 4, -1, "OnHoverBagZone");
        Popup(cake, 9, -2, "OnHoverCakeZone");
        (bag.bag = bag.container.GetChild(0).gameObject.AddComponent<Animator>()).enabled = false;
        // Both popups start at zero scale. The test expects 1 when a popup opens and 0 again after
        // the bag finishes.
        bag.container.localScale = cake.container.localScale = Vector3.zero;
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    /// <summary>
    /// Drag is one press, one move to the target and a release after 1.5 s.
    /// </summary>
    static void Drag(Component tool, Vector3 to) { PointerEventData d = Press(tool); Move(d, 0, to); Release(d, 1.5f); }

    [Fact]
    public void LevelPlaysFromStoryThroughSixStepsToTheMap()
    {
        Build();
        // Loading sets the background and the dirty face sprite from the shared registry and logs
        // the level's module event.
        Assert.True(Host.RunUntil(() => p.bg.sprite != null, 1f));
        Assert.Same(BasePageManager.loadedSprite["spa/facedirty.png"], v.faceDiry.sprite);
        Assert.Contains("salon2.0_core_spa", ModuleManager.Instance.events);

        Animator lisa = p.storyController.lisa.GetComponent<Animator>();
        Host.RunSeconds(1.5f);
        for (int i = 1; i <= 4; i++)
        {
            if (i > 1) Host.Click(skip.gameObject);
            Assert.Equal(("Level1_" + i, i.ToString()), (lisa.currentState, AudioSource.played.Last()));
        }
        // The fifth skip ends the story and hides lisa and the talk box. 2.7 s later the view and
        // buttons have slid to their play positions, with lisa at 0.95 after rounding.
        Host.Click(skip.gameObject);
        Assert.False(lisa.gameObject.activeSelf || p.storyController.talkUI.gameObject.activeSelf);
        Host.RunSeconds(2.7f);
        Assert.Equal((0.95, 85f, -60f), (System.Math.Round(v.lisa.localPosition.x, 3), u.firstBar.anchoredPosition.x, u.btnMap.anchoredPosition.y));

        // STEP_1: foam, the progress bar following it, then the shower.
        Vector3[] points = v.foamTool.checkData.checkPoints.Select(c => face.position + (Vector3)c).ToArray();
        // Two of the four check points give a bar size of 0.5/0.95, about 0.526, so the bar is
        // completion scaled by 1/0.95.
        PointerEventData d = Press(v.foamTool);
        Move(d, 0, points[0], points[1]);
        Assert.Equal(0.5f / 0.95f, u.process.size, 3);
        Move(d, 0, points[2], points[3]);
        Release(d, 1f);
        // Releasing after 1 s hides the bar but does not yet mark step 1. The dirty face has faded
        // fully, and the shower and hand tip appear.
        Assert.False(u.process.gameObject.activeSelf || p.STEP_1);
        Assert.Equal(0f, v.faceDiry.color.a, 3);
        Assert.True(shower.gameObject.activeSelf && u.handTip.gameObject.activeSelf);
        // Showering over all four points completes step 1, shows its check mark and plays the
        // full-screen particle.
        d = Press(shower);
        Move(d, 0, points);
        Release(d);
        Assert.True(p.STEP_1 && v.yes[0].gameObject.activeSelf && p.quanpingParticle.isPlaying);

        // STEP_2: tweezers over each hair; STEP_3: clothes; STEP_4: rouge 2 then 3 (counted once).
        d = Press(v.tweezerTool);
        Move(d, 101, hairs[0].transform.position, hairs[1].transform.position);
        Release(d);
        Assert.True(p.STEP_2 && v.yes[1].gameObject.activeSelf);
        Drag(clothes, new Vector3(2, -1));
        Assert.True(p.STEP_3 && v.yes[2].gameObject.activeSelf && v.clothes.enabled && !v.pajamas.enabled);
        // Rouge 2 and then 3 complete step 4 only once and show the lip sprite. Choosing 3 clears
        // the select mark on 2.
        Host.Click(v.rouge[1].gameObject);
        Host.Click(v.rouge[2].gameObject);
        Host.Step();
        Assert.True(p.STEP_4 && v.yes[3].gameObject.activeSelf && !v.initRough.gameObject.activeSelf && v.lip.sprite != null);
        Assert.False(v.rouge[1].transform.Find("select").gameObject.activeSelf);

        // STEP_5: the bag popup; STEP_6: the cake popup, its parts in as they unlock.
        Drag(bag.dragTool, bag.dragTool.colliders[0].transform.position);
        // Dragging onto the bag zone opens the bag popup. Putting in all four items completes step
        // 5 and starts the bag animator, and 2.5 s later the popup has closed.
        Assert.Equal(1f, bag.container.localScale.x, 3);
        for (int i = 0; i < 4; i++) bag.OnPutInBag(i);
        Assert.True(p.STEP_5 && v.yes[4].gameObject.activeSelf && bag.bag.enabled);
        Host.RunSeconds(2.5f);
        Assert.Equal(0f, bag.container.localScale.x, 3);
        Drag(cake.dragTool, cake.dragTool.colliders[0].transform.position);
        Assert.Equal(1f, cake.container.localScale.x, 3);
        // Each string lists the cake slots visible before a placement. Placing the first listed
        // slot hides it and may reveal the next group: after 0, slots 1 and 2 show; after 1, slots
        // 2 to 4 show; after 8, none are left.
        foreach (string shown in new[] { "0", "12", "234", "34", "4", "56", "678", "78", "8" })
        {
            Assert.Equal(shown, string.Concat(Enumerable.Range(0, 9).Where(i => cake.tool[i].gameObject.activeInHierarchy)));
            cake.OnPutInPlate(shown[0] - '0');
            cake.OnToolEnd(shown[0] - '0');
        }
        Assert.True(p.STEP_6 && v.yes[5].gameObject.activeSelf && u.btnNext.gameObject.activeSelf);
        // Each of the six steps plays "magic" once.
        Assert.Equal(6, AudioSource.played.Count(n => n == "magic"));

        // Next plays the lip animation, then the map.
        Assert.Equal((2, 2), (UnlockManager.instance.GetUnlockMapLevel(), BasePageManager.sharedData["UnlockedMap"]));
        // The map unlock reaches 2 as soon as all steps are done. Next then plays the lip
        // animation and particles, and within 4 s LoadingPage opens with level 2 saved and MapPage
        // as the target.
        Host.Click(u.btnNext.gameObject);
        Host.Step();
        Assert.True(v.lipAnim.gameObject.activeSelf && !v.lip.gameObject.activeSelf && p.levelfinishParticle.isPlaying);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 4f));
        Assert.Equal((2, 2, "MapPage"), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), UnlockManager.loadingScenes));
    }

    [Fact]
    public void LevelCompletesOnlyWithAllSixStepsAndKeepsAHigherMapLevel()
    {
        Build();
        PlayerPrefs.SetInt("UnlockMapLevel", 3);
        for (int k = 0; k <= 6; k++)
        {
            // Reflection sets STEP_1 to STEP_6 true except index k. For k = 6 none is false, so
            // only that pass completes, and the saved map level 3 is not lowered.
            for (int j = 0; j < 6; j++) typeof(GamePageManager).GetField("STEP_" + (j + 1)).SetValue(p, j != k);
            Assert.Equal(k == 6, p.CheckLevelComplete());
        }
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
    }
}
