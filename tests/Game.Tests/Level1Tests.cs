using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level1Tests
{
    Level1SpaPageManager p; Level1SpaPageUIController u; Level1SpaPageViewController v; Level1BagController bag; Level1CakeController cake;
    FoamCleanTool shower; CollisionTriggerTool clothes; Button skip; SpriteRenderer[] hairs; Transform face;

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(Transform parent, float x = 0, float y = 0, bool active = true) where T : Component { return Go(typeof(T).Name, parent, x, y, active).AddComponent<T>(); }

    static T Tool<T>(string name, Transform parent, float x, float y, params Collider2D[] cols) where T : BaseTool
    {
        GameObject go = Go(name, parent, x, y);
        go.AddComponent<UGUIDrag>().triggerPos = Go("Trigger", go.transform, x, y).transform;
        T tool = go.AddComponent<T>();
        tool.tool_default_Image = go.AddComponent<Image>();
        if (tool is CollisionTriggerTool c) c.colliders = cols;
        return tool;
    }

    static BoxCollider2D Zone(Transform parent, float x, float y, float size)
    {
        BoxCollider2D b = Add<BoxCollider2D>(parent, x, y);
        b.size = Vector2.one * size;
        return b;
    }

    // The Level1 scene's objects, each tool event wired to its handler as the scene wires it.
    void Build()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
        BasePageManager.sharedData.Clear();
        BasePageManager.loadedSprite.Clear();
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        GameObject foamPrefab = new GameObject("Foam");
        Resources.Register("Foam", foamPrefab); // the foam prefab, an asset
        TestScene.canvas.transform.localScale = Vector3.one * 0.01f; // camera-space canvas: 100 px a unit
        Transform r = new GameObject("Level1").transform, ui = Go("UI", TestScene.canvas.transform).transform;
        r.gameObject.SetActive(false);
        ui.gameObject.SetActive(false);

        p = r.gameObject.AddComponent<Level1SpaPageManager>();
        p.preLoadTextures = new[] { "bg/lisabg.png", "bg/popbg1.png", "spa/facedirty.png" }.Select(path => new BasePageManager.Asset
            { path = path, folder = BasePageManager.AssetPath.StreamingAssets, type = BasePageManager.AssetType.Sprite }).ToArray();
        (p.bg, p.bagBg, p.cakeBg) = (Add<SpriteRenderer>(r), Add<Image>(ui), Add<Image>(ui));
        (p.levelfinishParticle, p.quanpingParticle, p.quanpingsmallParticle) = (Add<ParticleSystem>(r), Add<ParticleSystem>(r), Add<ParticleSystem>(r));

        Level1SpaPageStoryController st = p.storyController = Add<Level1SpaPageStoryController>(r);
        (st.lisa, st.talkUI, st.btnSkip) = (Add<Animator>(r).transform, Add<RectTransform>(ui), (skip = Add<Button>(ui)).transform);
        st.text = Add<Text>(st.talkUI);
        skip.onClick.AddPersistentListener(st, "OnClickSkip");

        u = p.uiController = Add<Level1SpaPageUIController>(ui);
        (u.btnMap, u.btnMoregame, u.btnPhoto, u.firstBar) = (Add<RectTransform>(ui), Add<RectTransform>(ui), Add<RectTransform>(ui), Add<RectTransform>(ui));
        u.btnNext = Add<RectTransform>(ui, active: false);
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        u.firstBar.anchoredPosition = new Vector2(-90, 0);
        Go("BarBg", u.firstBar);
        u.handTip = Add<RectTransform>(ui, active: false);
        Add<Image>(u.handTip);
        u.process = Add<Scrollbar>(ui, active: false);

        v = p.viewController = Add<Level1SpaPageViewController>(r);
        (v.lisa, v.initRough) = (Go("LisaView", r, -5).transform, Go("InitRouge", r).transform);
        (v.faceDiry, v.clothes, v.pajamas, v.lip) = (Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r));
        v.clothes.enabled = false;
        v.rouge = Enumerable.Range(1, 8).Select(i =>
        {
            Button b = Add<Image>(ui).gameObject.AddComponent<Button>();
            b.onClick.AddPersistentListener(v, "ChangeLip", i);
            Go("select", b.transform, active: false);
            return b;
        }).ToArray();
        v.yes = Enumerable.Range(0, 6).Select(i => Go("Yes" + i, ui, active: false).transform).ToArray();
        v.lipAnim = Add<SkeletonAnimation>(r, active: false);
        v.lipMat = new Material(Shader.Find("Sprites/Default")) { mainTexture = new Texture2D(2, 2) };

        // The first bar: foam over the face's check points (a progress bar while dragged), the shower (Tool7) beside it, tweezers, clothes, bag, cake.
        Transform bar = u.firstBar;
        face = Go("Face", r, 2, 2).transform;
        FoamTool foam = v.foamTool = Tool<FoamTool>("Tool5", bar, -7, 3);
        foam.checkData = ScriptableObject.CreateInstance<ScribbleCheckData>();
        foam.checkData.checkPoints = new List<Vector2> { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(0, 0.5f), new Vector2(0.5f, 0.5f) };
        (foam.checkData.gridSize, foam.foamPrefab, foam.foamAddContainer) = (new Vector2(30, 30), foamPrefab.transform, face);
        (foam.onAddComplete = new UnityEvent()).AddPersistentListener(v, "OnTool5Complete", foam);
        EventTrigger trigger = foam.gameObject.AddComponent<EventTrigger>();
        foreach (var (id, method) in new[] { (EventTriggerType.BeginDrag, "ToolProcessStart"), (EventTriggerType.EndDrag, "ToolProcessEnd") })
        {
            trigger.triggers.Add(new EventTrigger.Entry { eventID = id });
            trigger.triggers.Last().callback.AddPersistentListener(u, method);
        }
        shower = Tool<FoamCleanTool>("Tool7", bar, -7, 2);
        shower.foamTools = new[] { foam };
        (shower.onCleanComplete = new UnityEvent()).AddPersistentListener(v, "OnTool6Complete", shower);
        shower.gameObject.SetActive(false);
        hairs = new[] { 2.5f, 1.5f }.Select(x => Add<SpriteRenderer>(r, x, 3.5f)).ToArray();
        v.tweezerTool = Tool<TweezersTool>("Tweezers", bar, -7, 1, hairs.Select(h => { var c = h.gameObject.AddComponent<CircleCollider2D>(); c.radius = 0.2f; return (Collider2D)c; }).ToArray());
        v.tweezerTool.onToolEndEvt.AddPersistentListener(v, "OnTweezerEnd");
        clothes = Tool<CollisionTriggerTool>("Tool0", bar, -7, 0, Zone(r, 2, -1, 2));
        clothes.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverCloth", clothes);

        // The bag and cake popups: a tool over the zone opens each; the parts go in by their own tools (the cake's each in its slot).
        bag = p.BagUI = Add<Level1BagController>(ui);
        cake = Add<Level1CakeController>(ui);
        (RectTransform, RectTransform[], RectTransform[], Image, Button, Transform, CollisionTriggerTool) Popup(MonoBehaviour c, int n, float y, string open, string put)
        {
            var tool = Tool<CollisionTriggerTool>("Tool", bar, -7, y, Zone(r, 6, 2 * y, 1));
            tool.onHoverCollisionsEvt.AddPersistentListener(c, open, tool);
            RectTransform box = Add<RectTransform>(ui);
            Collider2D inside = Zone(box, 0, 0, 100);
            return (box, Enumerable.Range(0, n).Select(i => Add<RectTransform>(box, active: false)).ToArray(), Enumerable.Range(0, n).Select(i =>
            {
                CollisionTriggerTool t = Tool<CollisionTriggerTool>("Item", Go("Slot", box, active: n == 4 || i == 0).transform, i - 4, -3.5f, inside);
                t.onHoverCollisionsEvt.AddPersistentListener(c, put, i);
                if (n == 9) t.onToolEndEvt.AddPersistentListener(c, "OnToolEnd", i);
                return t.GetComponent<RectTransform>();
            }).ToArray(), Add<Image>(ui, active: false), Add<Button>(ui), Go("Hand", ui, active: false).transform, tool);
        }
        (bag.container, bag.part, bag.tool, bag.mask, bag.btn, bag.handTip, bag.dragTool) = Popup(bag, 4, -1, "OnHoverBagZone", "OnPutInBag");
        (cake.container, cake.part, cake.tool, cake.mask, cake.btn, cake.handTip, cake.dragTool) = Popup(cake, 9, -2, "OnHoverCakeZone", "OnPutInPlate");
        (bag.bag = bag.container.GetChild(0).gameObject.AddComponent<Animator>()).enabled = false;
        bag.container.localScale = cake.container.localScale = Vector3.zero;
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    static PointerEventData Press(Component tool) { PointerEventData d = Host.PointerDown(tool.gameObject); Host.Step(); return d; }

    // Moves the pressed pointer through the world points (5 frames each), holding some frames at each.
    static void Move(PointerEventData d, int hold, params Vector3[] path)
    {
        foreach (Vector3 p in path)
        {
            Vector2 from = d.position, to = Camera.main.WorldToScreenPoint(p);
            for (int i = 1; i <= 5; i++) { Host.PointerMove(d, Vector2.Lerp(from, to, i / 5f)); Host.Step(); }
            Host.RunFrames(hold);
        }
    }

    static void Release(PointerEventData d, float wait = 0.5f) { Host.PointerUp(d); Host.RunSeconds(wait); }

    static void Drag(Component tool, Vector3 to, float wait = 0.5f) { PointerEventData d = Press(tool); Move(d, 0, to); Release(d, wait); }

    bool Blocked { get { return TestScene.canvas.transform.Cast<Transform>().Any(t => t.name.StartsWith("BlockLayer2")); } }

    [Fact]
    public void LevelPlaysFromStoryThroughSixStepsToTheMap()
    {
        Build();
        Assert.True(Host.RunUntil(() => p.bg.sprite != null, 1f));
        Assert.True(p.bagBg.sprite != null && p.bagBg.sprite == p.cakeBg.sprite);
        Assert.Same(BasePageManager.loadedSprite["spa/facedirty.png"], v.faceDiry.sprite);
        Assert.Contains("salon2.0_core_spa", ModuleManager.Instance.events);

        Animator lisa = p.storyController.lisa.GetComponent<Animator>();
        string[] lines = { "I am Lisa.", " He is a football", "I baked a cake", "It’s time for me" };
        Assert.True(Host.RunUntil(() => lisa.currentState == "Level1_1", 2f));
        for (int i = 1; i <= 4; i++)
        {
            if (i > 1) Host.Click(skip.gameObject);
            Assert.Equal(("Level1_" + i, i.ToString()), (lisa.currentState, AudioSource.played.Last()));
            Host.RunSeconds(2.5f);
            Assert.StartsWith(lines[i - 1], p.storyController.text.text);
        }
        Host.Click(skip.gameObject);
        Assert.False(lisa.gameObject.activeSelf || p.storyController.talkUI.gameObject.activeSelf);
        Host.RunSeconds(0.2f);
        Assert.True(Blocked);
        Host.RunSeconds(2.5f);
        Assert.False(Blocked);
        Assert.Equal((0.95, 85f, -60f), (System.Math.Round(v.lisa.localPosition.x, 3), u.firstBar.anchoredPosition.x, u.btnMap.anchoredPosition.y));

        // STEP_1: foam over the face, the progress bar following it; then the shower.
        Vector3[] points = { new Vector3(2, 2), new Vector3(2.5f, 2), new Vector3(2, 2.5f), new Vector3(2.5f, 2.5f) };
        PointerEventData d = Press(v.foamTool);
        Move(d, 0, points[0], points[1]);
        Assert.True(u.process.gameObject.activeSelf);
        Assert.Equal(0.5f / 0.95f, u.process.size, 3);
        Move(d, 0, points[2], points[3]);
        Release(d, 1f);
        Assert.False(u.process.gameObject.activeSelf || v.foamTool.gameObject.activeSelf || p.STEP_1);
        Assert.Equal(0f, v.faceDiry.color.a, 3);
        Assert.True(shower.gameObject.activeSelf && u.handTip.gameObject.activeSelf);
        d = Press(shower);
        Move(d, 0, points);
        Release(d);
        Assert.True(p.STEP_1 && v.yes[0].gameObject.activeSelf && p.quanpingParticle.isPlaying);
        Assert.Equal(0, face.childCount);

        // STEP_2: tweezers held over each hair; STEP_3: clothes over the body; STEP_4: rouge 3.
        d = Press(v.tweezerTool);
        Move(d, 101, hairs[0].transform.position, hairs[1].transform.position);
        Assert.False(p.STEP_2 || hairs[0] || hairs[1]);
        Release(d);
        Assert.True(p.STEP_2 && v.yes[1].gameObject.activeSelf);
        Drag(clothes, new Vector3(2, -1));
        Assert.True(p.STEP_3 && v.yes[2].gameObject.activeSelf && v.clothes.enabled && !v.pajamas.enabled);
        Sprite lip = v.lip.sprite;
        Host.Click(v.rouge[2].gameObject);
        Host.Step();
        Assert.True(p.STEP_4 && v.yes[3].gameObject.activeSelf && !v.initRough.gameObject.activeSelf);
        Assert.True(v.rouge[2].transform.Find("select").gameObject.activeSelf && v.lip.sprite != null && v.lip.sprite != lip);

        // STEP_5: the bag popup, four parts in; STEP_6: the cake popup, nine parts in the order they unlock.
        Drag(bag.dragTool, bag.dragTool.colliders[0].transform.position, 1.5f);
        Assert.Equal(1f, bag.container.localScale.x, 3);
        foreach (RectTransform item in bag.tool) Drag(item, Vector3.zero);
        Assert.True(p.STEP_5 && v.yes[4].gameObject.activeSelf && bag.bag.enabled);
        Host.RunSeconds(2.5f);
        Assert.Equal(0f, bag.container.localScale.x, 3);
        Drag(cake.dragTool, cake.dragTool.colliders[0].transform.position, 1.5f);
        Assert.Equal(1f, cake.container.localScale.x, 3);
        foreach (string shown in new[] { "0", "12", "234", "34", "4", "56", "678", "78", "8" })
        {
            Assert.Equal(shown, string.Concat(Enumerable.Range(0, 9).Where(i => cake.tool[i].gameObject.activeInHierarchy)));
            Drag(cake.tool[shown[0] - '0'], Vector3.zero);
        }
        Assert.True(p.STEP_6 && v.yes[5].gameObject.activeSelf);
        Assert.Equal(6, AudioSource.played.Count(n => n == "magic"));

        // Complete: next button, map level 2; next plays the lip animation, then LoadingPage for the map.
        Assert.True(u.btnNext.gameObject.activeSelf);
        Assert.Equal((2, 2), (UnlockManager.instance.GetUnlockMapLevel(), BasePageManager.sharedData["UnlockedMap"]));
        Texture lipTex = v.lipMat.mainTexture;
        Host.Click(u.btnNext.gameObject);
        Host.Step();
        Assert.True(v.lipAnim.gameObject.activeSelf && !v.lip.gameObject.activeSelf && p.levelfinishParticle.isPlaying);
        Assert.NotSame(lipTex, v.lipMat.mainTexture);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 4f));
        Assert.Equal((2, 2, "MapPage"), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), UnlockManager.loadingScenes));
    }

    [Fact]
    public void StepDoneTwiceCountsOnceAndFiveStepsDoNotCompleteTheLevel()
    {
        Build();
        PlayerPrefs.SetInt("UnlockMapLevel", 3);
        for (int k = 0; k < 6; k++)
        {
            for (int j = 0; j < 6; j++) typeof(GamePageManager).GetField("STEP_" + (j + 1)).SetValue(p, j != k);
            Assert.False(p.CheckLevelComplete());
        }
        p.STEP_4 = p.STEP_5 = false;
        p.STEP_6 = true;

        Host.Click(v.rouge[0].gameObject);
        Host.Click(v.rouge[1].gameObject);
        Assert.Single(AudioSource.played, "magic");
        Assert.False(v.rouge[0].transform.Find("select").gameObject.activeSelf);
        Assert.True(v.rouge[1].transform.Find("select").gameObject.activeSelf && p.STEP_4);
        Assert.False(u.btnNext.gameObject.activeSelf);

        for (int i = 0; i < 4; i++) bag.OnPutInBag(i);
        Assert.True(u.btnNext.gameObject.activeSelf);
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
    }
}
