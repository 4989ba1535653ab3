using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level4Tests
{
    Level4PageManager p; Level4PageUIController u; Level4PageViewController v; Level4PageStoryController st;
    Button skip; Button[] types; ToolIconButton[] icons; CollisionTriggerTool dryer, cotton, zone; FoamCleanTool shower1, shower2;
    SpriteRenderer[] hairs, eyes, pimples; Transform face, wind; BoxCollider2D hair, zoneBox; GameObject foamPrefab;

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(Transform parent, float x = 0, float y = 0, bool active = true) where T : Component { return Go(typeof(T).Name, parent, x, y, active).AddComponent<T>(); }

    static SpriteRenderer[] Spots(int n, float x, float y, float dx, float dy)
    {
        return Enumerable.Range(0, n).Select(i =>
        {
            SpriteRenderer s = Add<SpriteRenderer>(null, x + i * dx, y + i * dy);
            s.gameObject.AddComponent<CircleCollider2D>().radius = 0.2f;
            return s;
        }).ToArray();
    }

    static T Tool<T>(string name, Transform bar, float y, params Component[] cols) where T : BaseTool
    {
        GameObject go = Go(name, bar, -7, y);
        go.AddComponent<UGUIDrag>().triggerPos = Go("Trigger", go.transform, -7, y).transform;
        T tool = go.AddComponent<T>();
        tool.tool_default_Image = go.AddComponent<Image>();
        if (tool is CollisionTriggerTool c) c.colliders = cols.Select(x => x.GetComponent<Collider2D>()).ToArray();
        return tool;
    }

    /// <summary>An EventTrigger entry on the tool, as the scene wires BeginDrag/EndDrag.</summary>
    static void On(Component tool, EventTriggerType id, Object target, string method, object arg = null)
    {
        EventTrigger t = tool.GetComponent<EventTrigger>() ?? tool.gameObject.AddComponent<EventTrigger>();
        var e = new EventTrigger.Entry { eventID = id };
        if (arg == null) e.callback.AddPersistentListener(target, method); else e.callback.AddPersistentListener(target, method, arg);
        t.triggers.Add(e);
    }

    FoamTool Foam(string name, float y, int index, string done)
    {
        FoamTool f = Tool<FoamTool>(name, u.firstBar, y);
        f.checkData = ScriptableObject.CreateInstance<ScribbleCheckData>();
        f.checkData.checkPoints = new List<Vector2> { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(0, 0.5f), new Vector2(0.5f, 0.5f) };
        (f.checkData.gridSize, f.foamPrefab, f.foamAddContainer) = (new Vector2(30, 30), foamPrefab.transform, face);
        (f.onAddComplete = new UnityEvent()).AddPersistentListener(v, done, f);
        On(f, EventTriggerType.BeginDrag, u, "ToolProcessStart", index);
        On(f, EventTriggerType.EndDrag, u, "ToolProcessEnd");
        return f;
    }

    FoamCleanTool Shower(string name, float y, FoamTool foam, string done)
    {
        FoamCleanTool s = Tool<FoamCleanTool>(name, u.firstBar, y);
        s.foamTools = new[] { foam };
        (s.onCleanComplete = new UnityEvent()).AddPersistentListener(v, done, s);
        s.gameObject.SetActive(false);
        return s;
    }

    /// <summary>The Level4 scene's objects, each tool and button wired to its handler as the scene wires it.</summary>
    void Build()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
        BasePageManager.sharedData.Clear();
        BasePageManager.loadedSprite.Clear();
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        Resources.Register("Foam", foamPrefab = new GameObject("Foam"));
        GameObject water = new GameObject("Water", typeof(SpriteRenderer));
        Resources.Register("Water", water);
        TestScene.canvas.transform.localScale = Vector3.one * 0.01f;
        Transform r = new GameObject("Level4").transform, ui = Go("UI", TestScene.canvas.transform).transform;
        r.gameObject.SetActive(false);
        ui.gameObject.SetActive(false);

        p = r.gameObject.AddComponent<Level4PageManager>();
        p.preLoadTextures = new[] { "bg/lisabg.png", "spa/facedirty.png", "spa/wet1.png", "spa/wet2.png", "spa/wet3.png" }.Select(path => new BasePageManager.Asset
            { path = path, folder = BasePageManager.AssetPath.StreamingAssets, type = BasePageManager.AssetType.Sprite }).ToArray();
        (p.levelfinishParticle, p.togetherParticle, p.quanpingParticle, p.quanpingsmallParticle) = (Add<ParticleSystem>(r), Add<ParticleSystem>(r), Add<ParticleSystem>(r), Add<ParticleSystem>(r));

        st = p.storyController = Add<Level4PageStoryController>(r);
        (st.lisa, st.delia, st.phoebe1) = (Add<Animator>(r).transform, Add<Animator>(r).transform, Add<SkeletonAnimation>(r));
        st.talkUI = Add<RectTransform>(ui, active: false);
        (st.arrow1, st.arrow2, st.arrow3, st.text) = (Add<RectTransform>(st.talkUI), Add<RectTransform>(st.talkUI), Add<RectTransform>(st.talkUI), Add<Text>(st.talkUI));
        st.btnSkip = (skip = Add<Button>(st.talkUI)).transform;
        skip.onClick.AddPersistentListener(st, "OnClickSkip");

        u = p.uiController = Add<Level4PageUIController>(ui, active: false);
        (u.btnMap, u.btnMoregame, u.btnPhoto) = (Add<RectTransform>(ui), Add<RectTransform>(ui), Add<RectTransform>(ui));
        u.btnNext = Add<RectTransform>(ui, active: false);
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        (u.firstBar, u.secondBar, u.thirdBar) = (Add<RectTransform>(ui), Add<RectTransform>(ui), Add<RectTransform>(ui));
        (u.firstBar.anchoredPosition, u.secondBar.anchoredPosition, u.thirdBar.anchoredPosition) = (new Vector2(-90, 0), new Vector2(-150, 0), new Vector2(-150, 0));
        Go("BarBg", u.firstBar);
        u.content = Add<RectTransform>(u.thirdBar);
        u.handTip = Add<RectTransform>(ui, active: false);
        Add<Image>(u.handTip);
        u.process = Add<Scrollbar>(ui, active: false);

        v = p.viewController = Add<Level4PageViewController>(r);
        (v.bg, v.faceDiry, v.wet1, v.wet2, v.wet3) = (Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r));
        v.wet1.color = v.wet2.color = v.wet3.color = new Color(1, 1, 1, 0);
        (v.lisaSpa, v.lisaMakeup) = (Go("LisaSpa", r, -5).transform, Go("LisaMakeup", r, active: false).transform);
        v.initRough = Go("InitRouge", v.lisaMakeup).transform;
        v.shin = Enumerable.Range(0, 6).Select(i => Add<SpriteRenderer>(v.lisaMakeup)).ToArray();
        v.waterPrefab = water.transform;
        v.yes = Enumerable.Range(0, 11).Select(i => Go("Yes" + i, ui, active: false).transform).ToArray();
        v.lipAnim = Add<SkeletonAnimation>(r, active: false);
        v.lipMat = new Material(Shader.Find("Sprites/Default")) { mainTexture = new Texture2D(2, 2) };

        // The first bar: foam tool1 and its shower (Tool8), the dryer (Tool9, progress 7, wind while dragged), foam (Tool5) and
        // its shower (Tool7), tweezers, cotton swab, pimple tool and the cream (Tool4) it brings.
        Transform bar = u.firstBar;
        face = Go("Face", r, 2, 2).transform;
        u.tool1 = Foam("Tool1", 3, 1, "OnTool1Complete");
        shower1 = Shower("Tool8", 2.5f, u.tool1, "OnTool8Complete");
        hair = Add<BoxCollider2D>(r, 6, 3);
        dryer = Tool<CollisionTriggerTool>("Tool9", bar, 2, hair);
        dryer.onHoverCollisionsEvt.AddPersistentListener(v, "OnDiyerHair", dryer);
        wind = Go("Wind", dryer.transform, active: false).transform;
        On(dryer, EventTriggerType.BeginDrag, u, "ToolProcessStart", 7);
        On(dryer, EventTriggerType.BeginDrag, v, "OnDiyerStart", wind);
        On(dryer, EventTriggerType.EndDrag, u, "ToolProcessEnd");
        On(dryer, EventTriggerType.EndDrag, v, "OnDiyerEnd", wind);
        dryer.gameObject.SetActive(false);
        v.foamTool = Foam("Tool5", 1, 2, "OnTool5Complete");
        shower2 = Shower("Tool7", 0.5f, v.foamTool, "OnTool6Complete");
        v.tweezerTool = Tool<TweezersTool>("Tweezers", bar, 0, hairs = Spots(2, 2, 0, 1, 0));
        v.tweezerTool.onToolEndEvt.AddPersistentListener(v, "OnTweezerEnd");
        cotton = Tool<CollisionTriggerTool>("Cotton", bar, -1, eyes = Spots(5, 9, -3, 0, 1));
        cotton.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverCotton", cotton);
        v.pimpletool = Tool<PimpleTool>("Pimple", bar, -2, pimples = Spots(5, 3, -2, 1, 0));
        v.pimpletool.onPimpleRemoved.AddPersistentListener(v, "OnPimpleComplete", v.pimpletool);
        RenderTexturePainter cream = Add<RenderTexturePainter>(r, 4, -3);
        (cream.canvasWidth, cream.canvasHeight, cream.penTex) = (32, 32, new Texture2D(16, 16));
        cream.penTex.SetPixels(Enumerable.Repeat(Color.white, 256).ToArray());
        cream.gameObject.AddComponent<PaintCompleteChecker>();
        v.creamtool = Tool<ScribbleTool>("Tool4", bar, -3);
        v.creamtool.painterCanvas = cream;
        (v.creamtool.onScribbleComplete = new UnityEvent()).AddPersistentListener(v, "OnCreamComplete", v.creamtool);
        v.creamtool.gameObject.SetActive(false);

        // The second bar: the zone tool over the face's four points; the third: six type buttons and the list of eight colours.
        zoneBox = Add<BoxCollider2D>(r, 3, 3);
        for (int i = 0; i < 4; i++) Go("Point", zoneBox.transform, 3 + i % 2 * 0.5f, 3 + i / 2 * 0.5f);
        zone = Tool<CollisionTriggerTool>("Zone", u.secondBar, 0, zoneBox);
        zone.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverZone", zone);
        types = Enumerable.Range(0, 6).Select(t =>
        {
            Button b = Add<Button>(u.thirdBar);
            b.onClick.AddPersistentListener(v, "OnRefreshButton", t);
            return b;
        }).ToArray();
        icons = Enumerable.Range(1, 8).Select(i =>
        {
            Transform item = Go("Item", u.content).transform;
            Go("select", item, active: false);
            ToolIconButton icon = Add<Image>(item).gameObject.AddComponent<ToolIconButton>();
            icon.gameObject.AddComponent<Button>();
            icon.id = "Level4_list0_btn" + 2 * i;
            if (i > 6) icon.lockType = ToolIconButton.LockType.Video;
            icon.onClickEvent.AddPersistentListener(v, "ChangeShin", i);
            return icon;
        }).ToArray();
        v.makeupButton = icons.Select(i => i.GetComponent<Button>()).ToArray();
        u.gameObject.SetActive(true);
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    static PointerEventData Press(Component tool) { PointerEventData d = Host.PointerDown(tool.gameObject); Host.Step(); return d; }

    /// <summary>Moves the pressed pointer through the world points (5 frames each), holding some frames at each.</summary>
    static void Move(PointerEventData d, int hold, params Vector3[] path)
    {
        foreach (Vector3 to in path)
        {
            Vector2 from = d.position, end = Camera.main.WorldToScreenPoint(to);
            for (int i = 1; i <= 5; i++) { Host.PointerMove(d, Vector2.Lerp(from, end, i / 5f)); Host.Step(); }
            Host.RunFrames(hold);
        }
    }

    /// <summary>Rubs the pressed pointer back and forth by a pixel, <paramref name="n"/> drag frames.</summary>
    static void Rub(PointerEventData d, int n)
    {
        for (int i = 0; i < n; i++) { Host.PointerMove(d, d.position + new Vector2(i % 2 == 0 ? 1 : -1, 0)); Host.Step(); }
    }

    static void Release(PointerEventData d, float wait = 0.5f) { Host.PointerUp(d); Host.RunSeconds(wait); }

    static void Drag(Component tool, float wait, params Vector3[] path) { PointerEventData d = Press(tool); Move(d, 0, path); Release(d, wait); }

    static Vector3[] FacePoints = { new Vector3(2, 2), new Vector3(2.5f, 2), new Vector3(2, 2.5f), new Vector3(2.5f, 2.5f) };

    int Magic { get { return AudioSource.played.Count(n => n == "magic"); } }

    bool Shown(int i) { return v.yes[i].gameObject.activeSelf; }

    [Fact]
    public void LevelPlaysFromStoryThroughSpaAndMakeupToTheMap()
    {
        Build();
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f));
        Assert.Same(BasePageManager.loadedSprite["spa/wet3.png"], v.wet3.sprite);
        Assert.Same(BasePageManager.loadedSprite["spa/facedirty.png"], v.faceDiry.sprite);
        Assert.Contains("salon2.0_core_makeup", ModuleManager.Instance.events);

        // The story: Phoebe and Delia slide in, then seven lines by skip clicks.
        Animator lisa = st.lisa.GetComponent<Animator>(), delia = st.delia.GetComponent<Animator>();
        Assert.True(Host.RunUntil(() => st.talkUI.gameObject.activeSelf, 3f));
        Assert.Equal((2.01f, 0.4f), ((float)System.Math.Round(st.phoebe1.transform.localPosition.x, 2), (float)System.Math.Round(st.delia.localPosition.x, 2)));
        string[] lines =
        {
            "speak Level4_1 LV.4-1-Morning Lisa2 23 phoebe1 Morn", "Level4_1 breathe2 breathe2 1 lisa1 Morn",
            "speak breathe2 LV.4-2-We know 3 phoebe2 We k", "speak breathe2 LV.4-3-You will go to school tomorrow 3 phoebe3 You ",
            "Level4_2 breathe2 breathe2 1 lisa2 ....", "speak Level4_2 breathe2 2 delia2 Don’", "speak breathe2 LV.4-4-First comes first 3 phoebe4 Firs",
        };
        for (int i = 0; i < lines.Length; i++)
        {
            if (i > 0) Host.Click(skip.gameObject);
            string arrows = string.Concat(new[] { st.arrow1, st.arrow2, st.arrow3 }.Select((a, k) => a.gameObject.activeSelf ? (k + 1).ToString() : ""));
            string said = string.Join(" ", lisa.currentState, delia.currentState, st.phoebe1.AnimationName, arrows, AudioSource.played.Last());
            Host.RunSeconds(1.5f);
            Assert.Equal(lines[i], said + " " + st.text.text.Substring(0, 4));
        }
        Host.RunSeconds(3f);
        Assert.Equal("LV.4-5-Let me see how I can make right", st.phoebe1.AnimationName);
        Host.Click(skip.gameObject);
        Assert.False(st.talkUI.gameObject.activeSelf || st.lisa.gameObject.activeSelf || st.delia.gameObject.activeSelf || st.phoebe1.gameObject.activeSelf);
        Host.RunSeconds(2.5f);
        Assert.Equal((0.95, 85f, -60f), (System.Math.Round(v.lisaSpa.localPosition.x, 3), u.firstBar.anchoredPosition.x, u.btnMap.anchoredPosition.y));

        // Foam tool1 (progress 1), then its shower: the wet layers show and the dryer comes.
        PointerEventData d = Press(u.tool1);
        Move(d, 0, FacePoints[0], FacePoints[1]);
        Assert.Equal(0.5f / 0.95f, u.process.size, 3);
        Move(d, 0, FacePoints[2], FacePoints[3]);
        Release(d);
        Assert.True(shower1.gameObject.activeSelf && !u.tool1.gameObject.activeSelf && !u.process.gameObject.activeSelf);
        Drag(shower1, 3f, FacePoints);
        Assert.Equal((1f, 1f, 1f), (v.wet1.color.a, v.wet2.color.a, v.wet3.color.a));
        Assert.True(dryer.gameObject.activeSelf && !shower1.gameObject.activeSelf);

        // Step 1: the dryer; every 90 hovers a wet layer fades, the progress following; the third ends it.
        d = Press(dryer);
        Move(d, 0, hair.transform.position);
        Rub(d, 89);
        Host.RunSeconds(1.1f);
        Assert.True(wind.gameObject.activeSelf);
        Assert.Equal((0f, 1f), (v.wet3.color.a, v.wet2.color.a));
        Assert.Equal(90 * 0.0037f, u.process.size, 4);
        Rub(d, 180);
        Release(d, 1.1f);
        Assert.Equal((0f, 0f), (v.wet2.color.a, v.wet1.color.a));
        Assert.True(Shown(0) && !hair && !dryer.drager.enabled && !wind.gameObject.activeSelf);

        // Step 2: foam (progress 2) then its shower Tool7.
        d = Press(v.foamTool);
        Move(d, 0, FacePoints[0], FacePoints[1]);
        Assert.Equal(v.foamTool.completePecent, u.process.size);
        Move(d, 0, FacePoints[2], FacePoints[3]);
        Release(d, 1f);
        Assert.Equal(0f, v.faceDiry.color.a, 3);
        Assert.True(shower2.gameObject.activeSelf && u.handTip.gameObject.activeSelf && !v.foamTool.gameObject.activeSelf);
        Drag(shower2, 0.5f, FacePoints);
        Assert.True(Shown(1) && face.childCount == 0);

        // Step 3: tweezers held over two hairs; step 4: the cotton swab on five eyes.
        d = Press(v.tweezerTool);
        Move(d, 101, hairs[0].transform.position, hairs[1].transform.position);
        Release(d);
        Assert.True(Shown(2) && !hairs[0] && !hairs[1]);
        foreach (SpriteRenderer eye in eyes)
        {
            d = Press(cotton);
            Move(d, 0, eye.transform.position);
            Host.RunSeconds(1.4f);
            Release(d);
            Assert.False(eye);
        }
        Assert.True(Shown(3) && p.togetherParticle.isPlaying);
        Assert.Equal(5, AudioSource.played.Count(n => n == "waterDrop"));

        // Step 5: five pimples bring the cream (Tool4); the cream done fades out and its way back marks it.
        Drag(v.pimpletool, 0.6f, pimples.Select(x => x.transform.position).ToArray());
        Assert.True(pimples.All(x => !x) && v.creamtool.gameObject.activeSelf && !v.pimpletool.gameObject.activeSelf);
        Drag(v.creamtool, 2f, new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.Select(y => new Vector3(4 + x * 0.08f, -3 + y * 0.08f))).ToArray());
        Assert.True(Shown(4) && v.creamtool.painterCanvas.canvasAlpha < 0.02f);
        Assert.Equal(5, Magic);

        // The spa done: the second bar and the makeup Lisa; the zone tool opens the third bar.
        Assert.True(v.lisaMakeup.gameObject.activeSelf && !v.lisaSpa.gameObject.activeSelf && !u.firstBar.gameObject.activeSelf);
        Assert.Contains("It’s my turn now!", AudioSource.played);
        Assert.Equal(85f, u.secondBar.anchoredPosition.x);
        Drag(zone, 3f, zoneBox.transform.position);
        Assert.Equal((-90f, 85f), (u.secondBar.anchoredPosition.x, u.thirdBar.anchoredPosition.x));

        // The makeup: each type renames and reloads the list; a colour of each marks its step.
        for (int t = 0; t < 6; t++)
        {
            Host.Click(types[t].gameObject);
            Host.RunFrames(9);
            Sprite before = v.shin[t].sprite;
            Host.Click(icons[t].gameObject);
            Host.Step();
            Assert.True(v.shin[t].sprite != null && v.shin[t].sprite != before && Shown(5 + t));
        }
        Assert.Equal(Enumerable.Range(1, 8).Select(i => "Level4_list5_btn" + 2 * i), icons.Select(i => i.id));
        Assert.All(v.makeupButton, b => Assert.Equal((32f, 32f), (b.GetComponent<RectTransform>().sizeDelta.x, b.GetComponent<RectTransform>().sizeDelta.y)));
        Assert.True(p.STEP_1 && p.STEP_6 && icons[5].transform.parent.Find("select").gameObject.activeSelf && !v.initRough.gameObject.activeSelf);
        Assert.Equal(11, Magic);

        // Complete: next button, map level 5; next plays the lips with rouge 6, then LoadingPage for the map.
        Assert.True(u.btnNext.gameObject.activeSelf);
        Assert.Equal((5, 5), (UnlockManager.instance.GetUnlockMapLevel(), BasePageManager.sharedData["UnlockedMap"]));
        Host.Click(u.btnNext.gameObject);
        Host.Step();
        Assert.True(v.lipAnim.gameObject.activeSelf && !v.shin[5].gameObject.activeSelf && p.levelfinishParticle.isPlaying && !u.btnNext.gameObject.activeSelf);
        Assert.Equal(32, v.lipMat.mainTexture.width);
        Assert.Equal("lisa3", AudioSource.played.Last());
        Host.RunSeconds(2.3f);
        Assert.Equal("lisa4", AudioSource.played.Last());
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 4.5f));
        Assert.Equal((5, 5, "MapPage"), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), UnlockManager.loadingScenes));
    }

    [Fact]
    public void SpaToolsWaitForTheirCountsAndStepsMarkOnce()
    {
        Build();
        Host.RunSeconds(0.2f);
        p.OnStart();
        Host.RunSeconds(2.5f);

        // One hair, one eye, four pimples: no step and the tools stay; the second hair in a later drag marks step 3.
        PointerEventData d = Press(v.tweezerTool);
        Move(d, 101, hairs[0].transform.position);
        Release(d);
        d = Press(cotton);
        Move(d, 0, eyes[0].transform.position);
        Host.RunSeconds(1.4f);
        Release(d);
        Drag(v.pimpletool, 0.6f, pimples.Take(4).Select(x => x.transform.position).ToArray());
        Assert.False(Shown(2) || Shown(3) || v.creamtool.gameObject.activeSelf || hairs[0] || eyes[0]);
        Assert.True(v.tweezerTool.drager.enabled && cotton.drager.enabled && v.pimpletool.gameObject.activeSelf && pimples[4]);
        d = Press(v.tweezerTool);
        Move(d, 101, hairs[1].transform.position);
        Release(d);
        Assert.True(Shown(2) && !v.tweezerTool.drager.enabled);

        // The shower's way back before the foam is done marks nothing; after it, twice marks once.
        v.CheckTool6Complete();
        Assert.False(Shown(1));
        v.OnTool5Complete(v.foamTool);
        v.CheckTool6Complete();
        v.CheckTool6Complete();
        Assert.True(Shown(1) && u.firstBar.gameObject.activeSelf && v.lisaSpa.gameObject.activeSelf);
        Assert.Equal(2, Magic);
    }

    [Fact]
    public void ListReappliesLocksPerTypeAndEachTypeMarksOnce()
    {
        Build();
        PlayerPrefs.SetInt("UnlockMapLevel", 6);
        UnlockManager.instance.SaveById("Level4_list2_btn16"); // colour 8 unlocked by video for type 2 only
        Host.RunSeconds(0.2f);
        GameObject Lock(int i) { return icons[i].transform.Find("lockImg").gameObject; }
        bool Selected(int i) { return icons[i].transform.parent.Find("select").gameObject.activeSelf; }
        Assert.True(Lock(7).activeSelf && !v.makeupButton[7].enabled);

        Host.Click(types[2].gameObject);
        Host.RunFrames(9);
        Assert.True(!Lock(7).activeSelf && v.makeupButton[7].enabled && Lock(6).activeSelf);
        Host.Click(icons[7].gameObject);
        Host.Click(icons[0].gameObject);
        Assert.True(p.STEP_3 && Shown(7) && Selected(0) && !Selected(7) && v.initRough.gameObject.activeSelf);
        Assert.Equal(1, Magic);

        Host.Click(types[3].gameObject);
        Assert.True(Lock(7).activeSelf && !v.makeupButton[7].enabled && !Selected(0));
        Assert.Equal("Level4_list3_btn16", icons[7].id);

        // The sixth type last: the level completes without raising a map level already past 5.
        p.STEP_1 = p.STEP_2 = p.STEP_4 = p.STEP_5 = true;
        Host.Click(types[5].gameObject);
        Host.Click(icons[1].gameObject);
        Assert.True(p.STEP_6 && !v.initRough.gameObject.activeSelf && u.btnNext.gameObject.activeSelf);
        Assert.Equal(6, UnlockManager.instance.GetUnlockMapLevel());
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
    }
}
