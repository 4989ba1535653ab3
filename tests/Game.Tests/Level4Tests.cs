/*
 * Builds a whole level-four page in code and then plays it with simulated pointer gestures and
 * stepped time. The page has a manager, story, UI and view controllers, and every spa and makeup
 * tool, each wired by persistent listeners to named handlers on the view controller. The
 * constructor creates both roots inactive and activates them only after every reference is
 * assigned. The gesture helpers wrap press, move and release. The tests read progress from the
 * view's yes markers, the step flags, the progress bar and the count of played magic clips. They
 * cover a full play-through, counts a tool must reach before its step marks, and per-type icon
 * locks in the makeup list.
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

public class Level4Tests
{
    /// <summary>
    /// Handles kept from the constructor. hairs, eyes and pimples are the collider spots that the
    /// tweezers, cotton and pimple tools must cover.
    /// </summary>
    Level4PageManager p; Level4PageUIController u; Level4PageViewController v; Level4PageStoryController st;
    ToolIconButton[] icons; CollisionTriggerTool dryer, cotton, zone; FoamCleanTool shower1, shower2;
    SpriteRenderer[] hairs, eyes, pimples; Transform face, r, ui; BoxCollider2D hair, zoneBox; GameObject foam;

    /// <summary>
    /// Creates a named object under parent and gives it a RectTransform when the parent is one, so
    /// UI objects lay out under the canvas. An existing component of type T is reused, which is how
    /// Add&lt;Transform&gt; and Add&lt;RectTransform&gt; return the object's own transform.
    /// </summary>
    static T Add<T>(Transform parent, float x = 0, float y = 0, bool active = true, string name = "o") where T : Component
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        // The position is set in world space after parenting, so spots and tools sit where the
        // pointer moves regardless of their parent.
        go.transform.position = new Vector3(x, y, 0);
        // When active is false, the component below is added to an inactive object and does not
        // wake until it is activated.
        go.SetActive(active);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Builds an array from each index: N(3, i =&gt; i) gives {0, 1, 2}.
    /// </summary>
    static T[] N<T>(int n, System.Func<int, T> make) { return Enumerable.Range(0, n).Select(make).ToArray(); }

    /// <summary>
    /// Makes n scene-root targets in a line from (x, y), each step adding (dx, dy). Each target is
    /// a circle collider of radius 0.2 with a sprite renderer. For example, Spots(5, 3, -2, 1, 0)
    /// puts the pimples at x = 3, 4, 5, 6, 7 on y = -2. The renderers are returned so that tests
    /// can check them as Unity objects, which compare false once destroyed.
    /// </summary>
    static SpriteRenderer[] Spots(int n, float x, float y, float dx, float dy)
    {
        return N(n, i => { var c = Add<CircleCollider2D>(null, x + i * dx, y + i * dy); c.radius = 0.2f; return c.gameObject.AddComponent<SpriteRenderer>(); });
    }

    /// <summary>
    /// Puts a tool on a bar, the first by default, at world (-7, y). Its UGUIDrag trigger point is
    /// a child at the same place, and an Image serves as the tool's default image. For a
    /// CollisionTriggerTool, cols must be non-null, since the Collider2D of each entry is read
    /// without a check.
    /// </summary>
    T Tool<T>(string name, float y, Component[] cols = null, Transform bar = null) where T : BaseTool
    {
        GameObject go = Add<Transform>(bar ?? u.firstBar, -7, y, name: name).gameObject;
        go.AddComponent<UGUIDrag>().triggerPos = Add<Transform>(go.transform, -7, y);
        T tool = go.AddComponent<T>();
        tool.tool_default_Image = go.AddComponent<Image>();
        if (tool is CollisionTriggerTool c) c.colliders = cols.Select(x => x.GetComponent<Collider2D>()).ToArray();
        return tool;
    }

    // A foam tool over the face and its inactive shower.
    (FoamTool, FoamCleanTool) Foam(string name, string showerName, float y, string done, string cleaned)
    {
        // done and cleaned name view-controller methods that receive the foam tool and the shower,
        // respectively, as their argument.
        FoamTool f = Tool<FoamTool>(name, y);
        f.checkData = ScriptableObject.CreateInstance<ScribbleCheckData>();
        // The check points are the face points made relative to the face: (2.5, 2.5) becomes (0.5,
        // 0.5). Dragging through FacePoints therefore visits the same places.
        f.checkData.checkPoints = FacePoints.Select(x => (Vector2)(x - face.position)).ToList();
        (f.checkData.gridSize, f.foamPrefab, f.foamAddContainer) = (new Vector2(30, 30), foam.transform, face);
        (f.onAddComplete = new UnityEvent()).AddPersistentListener(v, done, f);
        // The shower sits half a unit below its foam tool and is linked to it through foamTools.
        FoamCleanTool s = Tool<FoamCleanTool>(showerName, y - 0.5f);
        s.foamTools = new[] { f };
        (s.onCleanComplete = new UnityEvent()).AddPersistentListener(v, cleaned, s);
        s.gameObject.SetActive(false);
        return (f, s);
    }

    /// <summary>
    /// xUnit builds a fresh instance per test, so each test gets a reset scene, cleared shared data
    /// and no current loading page. BlockLayer2 and Foam are registered as resources before any
    /// page component can wake.
    /// </summary>
    public Level4Tests()
    {
        TestScene.Reset();
        Loading.current = null;
        BasePageManager.sharedData.Clear();
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        Resources.Register("Foam", foam = new GameObject("Foam"));
        (r, ui) = (Add<Transform>(null, active: false), Add<RectTransform>(TestScene.canvas.transform, active: false));

        p = r.gameObject.AddComponent<Level4PageManager>();
        // Loaded as .png paths; the main test treats a sprite on v.bg as the sign that loading has
        // finished.
        string[] sprites = { "bg/lisabg", "spa/facedirty", "spa/wet1", "spa/wet2", "spa/wet3" };
        p.preLoadTextures = sprites.Select(x => new BasePageManager.Asset { path = x + ".png" }).ToArray();
        (p.levelfinishParticle, p.togetherParticle, p.quanpingParticle, p.quanpingsmallParticle) = (Add<ParticleSystem>(r), Add<ParticleSystem>(r), Add<ParticleSystem>(r), Add<ParticleSystem>(r));

        st = p.storyController = Add<Level4PageStoryController>(r);
        (st.lisa, st.delia, st.phoebe1) = (Add<Animator>(r).transform, Add<Animator>(r).transform, Add<SkeletonAnimation>(r));
        st.talkUI = Add<RectTransform>(ui, active: false);
        (st.arrow1, st.arrow2, st.arrow3, st.text) = (Add<RectTransform>(st.talkUI), Add<RectTransform>(st.talkUI), Add<RectTransform>(st.talkUI), Add<Text>(st.talkUI));

        u = p.uiController = Add<Level4PageUIController>(ui, active: false);
        // Of the nine rects, the first six start active. In order they become the map, more games
        // and photo buttons, the three bars, the next button and the hand tip; the ninth carries
        // the progress Scrollbar.
        RectTransform[] rects = N(9, i => Add<RectTransform>(ui, active: i < 6));
        (u.btnMap, u.btnMoregame, u.btnPhoto, u.firstBar, u.secondBar, u.thirdBar, u.btnNext, u.handTip) = (rects[0], rects[1], rects[2], rects[3], rects[4], rects[5], rects[6], rects[7]);
        (u.content, u.process) = (Add<RectTransform>(u.thirdBar), rects[8].gameObject.AddComponent<Scrollbar>());
        Add<Image>(u.handTip);

        v = p.viewController = Add<Level4PageViewController>(r);
        (v.bg, v.faceDiry, v.wet1, v.wet2, v.wet3) = (Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r), Add<SpriteRenderer>(r));
        // The wet layers start transparent; after the first shower the main test finds wet3
        // opaque.
        v.wet1.color = v.wet2.color = v.wet3.color = new Color(1, 1, 1, 0);
        (v.lisaSpa, v.lisaMakeup) = (Add<Transform>(r, -5), Add<Transform>(r, active: false));
        v.initRough = Add<Transform>(v.lisaMakeup);
        v.shin = N(6, i => Add<SpriteRenderer>(v.lisaMakeup));
        v.waterPrefab = Add<SpriteRenderer>(null).transform;
        // There are eleven step markers: 0–4 for the spa steps and 5–10 for the six makeup types,
        // as Shown reads them.
        v.yes = N(11, i => Add<Transform>(ui, active: false));
        v.lipAnim = Add<SkeletonAnimation>(r, active: false);
        // A real material lets the lip step set a main texture, which the main test expects to be
        // 32 pixels wide.
        v.lipMat = new Material(Shader.Find("Sprites/Default"));

        // The first bar: the spa tools in step order.
        face = Add<Transform>(r, 2, 2);
        (u.tool1, shower1) = Foam("Tool1", "Tool8", 3, "OnTool1Complete", "OnTool8Complete");
        // The dryer targets a box over the hair at (6, 3) and starts hidden.
        dryer = Tool<CollisionTriggerTool>("Tool9", 2, new[] { hair = Add<BoxCollider2D>(r, 6, 3) });
        dryer.onHoverCollisionsEvt.AddPersistentListener(v, "OnDiyerHair", dryer);
        dryer.gameObject.SetActive(false);
        (v.foamTool, shower2) = Foam("Tool5", "Tool7", 1, "OnTool5Complete", "OnTool6Complete");
        // The two hairs sit at (2, 0) and (3, 0).
        v.tweezerTool = Tool<TweezersTool>("Tweezers", 0, hairs = Spots(2, 2, 0, 1, 0));
        TestScene.ToolEvent(v.tweezerTool, "m_OnToolEnd").AddPersistentListener(v, "OnTweezerEnd");
        // The five eyes sit in a column at x = 9, from y = -3 to 1.
        cotton = Tool<CollisionTriggerTool>("Cotton", -1, eyes = Spots(5, 9, -3, 0, 1));
        cotton.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverCotton", cotton);
        v.pimpletool = Tool<PimpleTool>("Pimple", -2, pimples = Spots(5, 3, -2, 1, 0));
        v.pimpletool.onPimpleRemoved.AddPersistentListener(v, "OnPimpleComplete", v.pimpletool);
        // A 32×32 paint canvas at (4, -3) with an all-white 16×16 pen, whose 256 pixels are filled
        // on the next line.
        RenderTexturePainter cream = Add<RenderTexturePainter>(r, 4, -3);
        (cream.canvasWidth, cream.canvasHeight, cream.penTex) = (32, 32, new Texture2D(16, 16));
        cream.penTex.SetPixels(Enumerable.Repeat(Color.white, 256).ToArray());
        cream.gameObject.AddComponent<PaintCompleteChecker>();
        (v.creamtool = Tool<ScribbleTool>("Tool4", -3)).painterCanvas = cream;
        (v.creamtool.onScribbleComplete = new UnityEvent()).AddPersistentListener(v, "OnCreamComplete", v.creamtool);
        v.creamtool.gameObject.SetActive(false);

        // The second bar: the zone tool; the third: six types and eight colours (7 and 8 locked by video).
        zoneBox = Add<BoxCollider2D>(r, 3, 3);
        // Four children on a 2×2 grid half a unit apart, from i % 2 and i / 2: i = 3 gives (3.5,
        // 3.5).
        for (int i = 0; i < 4; i++) Add<Transform>(zoneBox.transform, 3 + i % 2 * 0.5f, 3 + i / 2 * 0.5f);
        zone = Tool<CollisionTriggerTool>("Zone", 0, new[] { zoneBox }, u.secondBar);
        zone.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverZone", zone);
        // Eight makeup icons, each in an item holding an inactive select child. Their ids run from
        // Level4_list0_btn2 to btn16 in steps of two (i = 7 gives 16), and the last two are
        // video-locked. A click calls ChangeShin with 1 to 8.
        icons = N(8, i =>
        {
            Transform item = Add<Transform>(u.content);
            Add<Transform>(item, active: false, name: "select");
            ToolIconButton icon = Add<Image>(item).gameObject.AddComponent<ToolIconButton>();
            (icon.id, icon.lockType) = ("Level4_list0_btn" + (2 * i + 2), i > 5 ? ToolIconButton.LockType.Video : ToolIconButton.LockType.None);
            icon.onClickEvent.AddPersistentListener(v, "ChangeShin", i + 1);
            return icon;
        });
        // makeupButton is index-aligned with icons.
        v.makeupButton = icons.Select(i => i.gameObject.AddComponent<Button>()).ToArray();
        // The UI controller is activated while its parent is still inactive, then the UI root,
        // then the page root, so nothing wakes before every field above is set.
        u.gameObject.SetActive(true);
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    /// <summary>
    /// Moves the pointer from d.position by -1 on even i and +1 on odd i, stepping one frame per
    /// move, so each move is a fresh hover on the same target.
    /// </summary>
    static void Rub(PointerEventData d, int n) { for (int i = 0; i < n; i++) { Host.PointerMove(d, d.position + new Vector2(i % 2 * 2 - 1, 0)); Host.Step(); } }

    static void Drag(Component tool, float wait, int hold, params Vector3[] path) { PointerEventData d = Press(tool); Move(d, hold, path); Release(d, wait); }

    /// <summary>
    /// Rests the pointer on the target for 1.4 seconds before releasing.
    /// </summary>
    static void Dab(Component tool, Component at) { PointerEventData d = Press(tool); Move(d, 0, at.transform.position); Host.RunSeconds(1.4f); Release(d); }

    static Vector3[] FacePoints = { new Vector3(2, 2), new Vector3(2.5f, 2), new Vector3(2, 2.5f), new Vector3(2.5f, 2.5f) };

    /// <summary>
    /// Counts played magic clips, one per marked step: the full run expects 11, five spa steps plus
    /// six makeup types.
    /// </summary>
    int Magic { get { return AudioSource.played.Count(n => n == "magic"); } }

    /// <summary>
    /// Reads activeSelf, so a marker counts as shown even while its parent is hidden.
    /// </summary>
    bool Shown(int i) { return v.yes[i].gameObject.activeSelf; }

    [Fact]
    public void LevelPlaysFromStoryThroughSpaAndMakeupToTheMap()
    {
        // Loading is done once the background has a sprite. By then the makeup event must already
        // be recorded.
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f));
        Assert.Contains("salon2.0_core_makeup", ModuleManager.Instance.events);

        // The story: seven lines by skips, then the spa.
        Assert.True(Host.RunUntil(() => st.talkUI.gameObject.activeSelf, 3f));
        Assert.Equal(("LV.4-1-Morning Lisa2", "phoebe1"), (st.phoebe1.AnimationName, AudioSource.played.Last()));
        // Six skips move from the first line to the seventh, which shows 1.5 seconds later.
        for (int i = 0; i < 6; i++) st.OnClickSkip();
        Host.RunSeconds(1.5f);
        Assert.Equal(("LV.4-4-First comes first", "phoebe4", "Firs"), (st.phoebe1.AnimationName, AudioSource.played.Last(), st.text.text.Substring(0, 4)));
        st.OnClickSkip();
        Assert.False(st.talkUI.gameObject.activeSelf || st.lisa.gameObject.activeSelf || st.phoebe1.gameObject.activeSelf);
        Host.RunSeconds(2.5f);

        // Foam Tool1 (progress 1), then its shower Tool8 brings the wet layers and the dryer.
        u.ToolProcessStart(1);
        // With progress started at 1, this one finished foam fills the bar to size 1.
        Drag(u.tool1, 0.5f, 0, FacePoints);
        Assert.Equal(1f, u.process.size);
        Drag(shower1, 3f, 0, FacePoints);

        // Step 1: the dryer (progress 7); every 90 hovers a wet layer fades; the third ends it.
        u.ToolProcessStart(7);
        PointerEventData d = Press(dryer);
        Move(d, 0, hair.transform.position);
        // The press-and-move and 88 rubs give 89 hovers, so wet3 is still opaque. The single rub
        // next makes 90, which fades wet3 and sets the bar to v.diyCompleteRate.
        Rub(d, 88);
        Host.RunSeconds(1.1f);
        Assert.Equal(1f, v.wet3.color.a);
        Rub(d, 1);
        Host.RunSeconds(1.1f);
        Assert.Equal((0f, 1f, v.diyCompleteRate), (v.wet3.color.a, v.wet2.color.a, u.process.size));
        // 180 more hovers bring the total to 270, the third fade. That ends the step, shows marker
        // 0 and disables the dryer's drag.
        Rub(d, 180);
        Release(d, 1.1f);
        Assert.True(Shown(0) && !dryer.drager.enabled);

        // Step 2: foam then its shower Tool7; 3: tweezers on two hairs; 4: the cotton swab on five eyes.
        Drag(v.foamTool, 1f, 0, FacePoints);
        // The second foam leaves the dirty face transparent to three decimals.
        Assert.Equal(0f, v.faceDiry.color.a, 3);
        Drag(shower2, 0.5f, 0, FacePoints);
        // The shower leaves no foam children on the face.
        Assert.True(Shown(1) && face.childCount == 0);
        Drag(v.tweezerTool, 0.5f, 101, hairs[0].transform.position, hairs[1].transform.position);
        Assert.True(Shown(2));
        foreach (SpriteRenderer eye in eyes) Dab(cotton, eye);
        Assert.True(Shown(3));

        // Step 5: five pimples bring the cream Tool4, which fades out once done.
        Drag(v.pimpletool, 0.6f, 0, pimples.Select(x => x.transform.position).ToArray());
        // Four pen points at (4 ± 0.08, -3 ± 0.08), the corners around the cream canvas, built by
        // pairing x and y from {-1, 1}.
        Drag(v.creamtool, 2f, 0, new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.Select(y => new Vector3(4 + x * 0.08f, -3 + y * 0.08f))).ToArray());
        Assert.True(Shown(4) && v.creamtool.painterCanvas.canvasAlpha < 0.02f);

        // The spa done: the makeup Lisa and the second bar, whose zone tool opens the third.
        Assert.True(v.lisaMakeup.gameObject.activeSelf && !u.firstBar.gameObject.activeSelf);
        Drag(zone, 3f, 0, zoneBox.transform.position);
        // The zone drag moves the second bar out to x = -90 and the third bar in to x = 85.
        Assert.Equal((-90f, 85f), (u.secondBar.anchoredPosition.x, u.thirdBar.anchoredPosition.x));

        // The makeup: each type renames and reloads the list; a colour of each marks its step.
        for (int t = 0; t < 6; t++)
        {
            v.OnRefreshButton(t);
            // Switching type renames and reloads the list; nine frames pass before the click.
            Host.RunFrames(9);
            Host.Click(icons[t].gameObject);
            Host.Step();
            Assert.True(v.shin[t].sprite != null && Shown(5 + t));
        }
        Assert.Equal(new Vector2(32, 32), v.makeupButton[7].GetComponent<RectTransform>().sizeDelta);
        // Eleven steps were marked, and the map unlock rose to 5, also stored under UnlockedMap in
        // shared data.
        Assert.Equal((11, 5, 5), (Magic, UnlockManager.instance.GetUnlockMapLevel(), BasePageManager.sharedData["UnlockedMap"]));

        // Next: the lips with rouge 6, then LoadingPage for the map.
        u.OnClickNext();
        Host.Step();
        Assert.True(v.lipAnim.gameObject.activeSelf);
        Assert.Equal((32, "lisa3"), (v.lipMat.mainTexture.width, AudioSource.played.Last()));
        // The LoadingPage scene must load within 7 seconds, with level 5 saved in memory and in
        // CurrentLv and MapPage queued.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 7f));
        Assert.Equal((5, 5, "MapPage"), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), UnlockManager.loadingScenes));
    }

    [Fact]
    public void SpaToolsWaitForTheirCountsAndStepsMarkOnce()
    {
        Host.RunSeconds(0.2f);
        // OnStart is called directly, so this test skips the story.
        p.OnStart();
        Host.RunSeconds(2.5f);

        // One hair, one eye, four pimples: no step and the tools stay; the second hair in a later drag marks step 3.
        Drag(v.tweezerTool, 0.5f, 101, hairs[0].transform.position);
        Dab(cotton, eyes[0]);
        Drag(v.pimpletool, 0.6f, 0, pimples.Take(4).Select(x => x.transform.position).ToArray());
        // hairs[0] and eyes[0] test false because destroyed Unity objects compare false. The
        // touched hair and eye are gone, yet their steps stay unmarked and the cotton stays
        // draggable.
        Assert.False(Shown(2) || Shown(3) || v.creamtool.gameObject.activeSelf || hairs[0] || eyes[0]);
        Assert.True(cotton.drager.enabled);
        Drag(v.tweezerTool, 0.5f, 101, hairs[1].transform.position);
        Assert.True(Shown(2) && !v.tweezerTool.drager.enabled);

        // The shower's way back before the foam is done marks nothing; after it, twice marks once.
        v.CheckTool6Complete();
        Assert.False(Shown(1));
        v.OnTool5Complete(v.foamTool);
        v.CheckTool6Complete();
        v.CheckTool6Complete();
        Assert.True(Shown(1) && u.firstBar.gameObject.activeSelf && v.lisaSpa.gameObject.activeSelf);
        // Two magic clips: one for the tweezers and one for the single shower mark.
        Assert.Equal(2, Magic);
    }

    [Fact]
    public void ListReappliesLocksPerTypeAndEachTypeMarksOnce()
    {
        // Setting the map unlock to 6 beforehand means completing this level must not write
        // UnlockedMap.
        PlayerPrefs.SetInt("UnlockMapLevel", 6);
        UnlockManager.instance.SaveById("Level4_list2_btn16"); // colour 8 unlocked by video for type 2 only
        Host.RunSeconds(0.2f);
        GameObject Lock(int i) { return icons[i].transform.Find("lockImg").gameObject; }
        bool Selected(int i) { return icons[i].transform.parent.Find("select").gameObject.activeSelf; }
        // Before any type is chosen, the eighth icon is locked and its button disabled.
        Assert.True(Lock(7).activeSelf && !v.makeupButton[7].enabled);

        v.OnRefreshButton(2);
        // Type 2's own video unlock opens icon 7, while icon 6 stays locked.
        Assert.True(!Lock(7).activeSelf && v.makeupButton[7].enabled && Lock(6).activeSelf);
        Host.Click(icons[7].gameObject);
        Host.Click(icons[0].gameObject);
        // The selection moves to the last icon clicked. Type 2 marks STEP_3 and marker 7, and the
        // initial rough shows.
        Assert.True(p.STEP_3 && Shown(7) && Selected(0) && !Selected(7) && v.initRough.gameObject.activeSelf);
        // Two clicks within one type mark only once.
        Assert.Equal(1, Magic);
        v.OnRefreshButton(3);
        // Type 3 relocks icon 7, clears the selection and renames the id to its own list.
        Assert.True(Lock(7).activeSelf && !v.makeupButton[7].enabled && !Selected(0) && icons[7].id == "Level4_list3_btn16");

        // The sixth type last: the level completes without raising a map level already past 5.
        p.STEP_1 = p.STEP_2 = p.STEP_4 = p.STEP_5 = true;
        // With STEP_6 still unset, the level is not complete and Next stays hidden.
        Assert.False(p.CheckLevelComplete() || u.btnNext.gameObject.activeSelf);
        v.OnRefreshButton(5);
        Host.Click(icons[1].gameObject);
        // The sixth type completes the level: Next shows and the initial rough hides.
        Assert.True(p.STEP_6 && !v.initRough.gameObject.activeSelf && u.btnNext.gameObject.activeSelf);
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
    }
}
