/*
 * Plays the third spa level, mostly through pointer drags. Build sets up the page, the UI and view
 * controllers, the tear, eye and hair targets, and an erasable dirty-makeup painter under inactive
 * parents, then activates them. The main test performs the six steps in order: clothes, tears, eye
 * drops, hair, makeup erasing, and foam with shower. Along the way it checks the progress bar,
 * check marks, magic sounds, the face swap and map loading. The second test sets steps 1 to 5
 * directly to show that showering without foam completes nothing and that step 6 counts once. It
 * also shows that a saved map level above 4 is left alone and that UnlockedMap is then not stored.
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

public class Level3Tests
{
    Level3SpaPageManager p; Level3SpaPageUIController u; Level3SpaPageViewController v;
    CollisionTriggerTool clothes, tear, drops, hair; FoamCleanTool shower; SpriteRenderer[] tears, eyes; Transform face;

    /// <summary>
    /// The position is set after parenting, so x and y are world coordinates. Objects under a
    /// RectTransform get one themselves.
    /// </summary>
    static GameObject Go(Transform parent, float x = 0, float y = 0, bool on = true, string name = "o")
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        go.SetActive(on);
        return go;
    }

    /// <summary>
    /// A is Go followed by adding the component, with the same defaults.
    /// </summary>
    static T A<T>(Transform parent, float x = 0, float y = 0, bool on = true, string name = "o") where T : Component { return Go(parent, x, y, on, name).AddComponent<T>(); }

    /// <summary>
    /// A sprite with a 0.2-radius circle collider, used as a tear or eye target.
    /// </summary>
    static SpriteRenderer Spot(Transform parent, float x, float y)
    {
        SpriteRenderer s = A<SpriteRenderer>(parent, x, y);
        s.gameObject.AddComponent<CircleCollider2D>().radius = 0.2f;
        return s;
    }

    // Drag begin/end go to the progress bar (index > 0) and the show animation.
    T Tool<T>(float y, int index, string hover = null, string anim = null, params Component[] cols) where T : BaseTool
    {
        // Each tool sits under the first bar at world x -7, with its UGUIDrag trigger point at the
        // same spot.
        GameObject go = Go(u.firstBar, -7, y);
        UGUIDrag drag = go.AddComponent<UGUIDrag>();
        drag.triggerPos = Go(go.transform, -7, y).transform;
        T tool = go.AddComponent<T>();
        tool.tool_default_Image = go.AddComponent<Image>();
        if (tool is CollisionTriggerTool c)
        {
            // Colliders are read from whatever components are passed, so sprites or boxes can be
            // targets. Hovering calls the named view method with the tool.
            c.colliders = cols.Select(x => x.GetComponent<Collider2D>()).ToArray();
            c.onHoverCollisionsEvt.AddPersistentListener(v, hover, c);
        }
        EventTrigger.Entry begin = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag }, end = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
        // Only tools with index > 0 start the progress bar. Clothes, drops and the shower use 0,
        // so they show no bar.
        if (index > 0) begin.callback.AddPersistentListener(u, "ToolProcessStart", index);
        if (anim != null) begin.callback.AddPersistentListener(u, anim, drag);
        end.callback.AddPersistentListener(u, "ToolProcessEnd");
        go.AddComponent<EventTrigger>().triggers.AddRange(new[] { begin, end });
        return tool;
    }

    void Build()
    {
        TestScene.Reset();
        Loading.current = null;
        BasePageManager.sharedData.Clear(); BasePageManager.loadedSprite.Clear(); BasePageManager.loadedTexture2D.Clear();
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        TestScene.canvas.transform.localScale = Vector3.one * 0.01f;
        Transform r = Go(null, on: false).transform, ui = Go(TestScene.canvas.transform, on: false).transform;

        p = r.gameObject.AddComponent<Level3SpaPageManager>();
        // All four assets are readable. The dirty makeup loads as a Texture2D for painting, and
        // the rest load as sprites.
        p.preLoadTextures = new[] { "bg/lisabg.png", "spa/Bhair_03.png", "spa/facedirty.png", "spa/dirtymakeup.png" }.Select(path => new BasePageManager.Asset
            { path = path, readable = true, type = path.Contains("makeup") ? BasePageManager.AssetType.Texture2D : BasePageManager.AssetType.Sprite }).ToArray();
        (p.levelfinishParticle, p.togetherParticle, p.quanpingParticle, p.quanpingsmallParticle) = (A<ParticleSystem>(r), A<ParticleSystem>(r), A<ParticleSystem>(r), A<ParticleSystem>(r));

        u = p.uiController = A<Level3SpaPageUIController>(ui);
        (u.btnMap, u.btnMoregame, u.btnPhoto, u.btnNext) = (A<RectTransform>(ui), A<RectTransform>(ui), A<RectTransform>(ui), A<RectTransform>(ui, on: false));
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        u.firstBar = A<RectTransform>(ui);
        u.firstBar.anchoredPosition = new Vector2(-90, 0);
        A<Image>(u.handTip = A<RectTransform>(ui, on: false));
        u.process = A<Scrollbar>(ui, on: false);

        v = p.viewController = A<Level3SpaPageViewController>(r);
        (v.bg, v.lisa) = (A<SpriteRenderer>(r), Go(r, -5).transform);
        (v.face, v.cryFace, v.lip, v.lip2) = (Go(r, on: false).transform, Go(r).transform, Go(r).transform, Go(r).transform);
        (v.hair, v.faceDiry, v.clothes, v.pajamas) = (A<SpriteRenderer>(r), A<SpriteRenderer>(r), A<SpriteRenderer>(r), A<SpriteRenderer>(r));
        v.pajamas.enabled = false;
        v.waterPrefab = new GameObject("Water", typeof(SpriteRenderer)).transform;
        v.yes = Enumerable.Range(0, 6).Select(i => Go(ui, on: false).transform).ToArray();
        (v.lipAni, v.lipAni2) = (A<SkeletonAnimation>(r, on: false), A<SkeletonAnimation>(r, on: false));
        RenderTexturePainter dirty = v.makeupDirty = A<RenderTexturePainter>(r, 6, -1); // 32 px canvas: 0.32 units
        dirty.gameObject.AddComponent<PaintCompleteChecker>();
        (dirty.paintType, dirty.isAutoInit, dirty.penTex) = (RenderTexturePainter.PaintType.Earaser, false, new Texture2D(16, 16));
        // 256 white pixels fill the 16x16 pen.
        dirty.penTex.SetPixels(Enumerable.Repeat(Color.white, 256).ToArray());

        // Two tears at y 1 and two eyes at y 3, with x 1 and 3 for each pair.
        tears = new[] { Spot(r, 1, 1), Spot(r, 3, 1) };
        eyes = new[] { Spot(r, 1, 3), Spot(r, 3, 3) };
        // Each eye gets an EyeRed child whose alpha the drops fade to 0.
        foreach (SpriteRenderer e in eyes) A<SpriteRenderer>(e.transform, e.transform.position.x, 3, name: "EyeRed");
        // The hair zone is a default-size box at (6, 3). The body is a 2x2 box at (2, -3), where
        // the clothes land.
        BoxCollider2D hairZone = A<BoxCollider2D>(r, 6, 3), body = A<BoxCollider2D>(r, 2, -3);
        body.size = Vector2.one * 2;
        face = Go(r, 8, -3).transform;

        // Progress indices are 0 for clothes, 2 for tear, 0 for drops, 4 for hair, 5 for the
        // scribble cleaner and 6 for foam.
        clothes = Tool<CollisionTriggerTool>(-3, 0, "OnHoverCloth", null, body);
        tear = Tool<CollisionTriggerTool>(-2, 2, "OnHoverTear", "Tool1ShowAnim", tears);
        A<Image>(tear.transform, -7, -2, name: "Paper");
        drops = Tool<CollisionTriggerTool>(-1, 0, "OnHoverEye", "Tool2ShowAnim", eyes);
        Go(drops.transform, -7, -1, name: "Gai");
        hair = Tool<CollisionTriggerTool>(0, 4, "OnHoverHair", null, hairZone);
        // The scribble cleaner erases the dirty painter at (6, -1) and reports through
        // OnTool4Complete.
        ScribbleCleanTool clean = u.tool5 = Tool<ScribbleCleanTool>(1, 5);
        clean.painterCanvas = dirty;
        (clean.onCleanComplete = new UnityEvent()).AddPersistentListener(v, "OnTool4Complete", clean);
        FoamTool foam = v.foamTool = Tool<FoamTool>(2, 6);
        foam.checkData = ScriptableObject.CreateInstance<ScribbleCheckData>();
        foam.checkData.checkPoints = Enumerable.Range(0, 4).Select(i => new Vector2(i % 2 * 0.5f, i / 2 * 0.5f)).ToList();
        foam.checkData.gridSize = new Vector2(30, 30);
        (foam.foamPrefab, foam.foamAddContainer, foam.onAddComplete) = (new GameObject("Foam").transform, face, new UnityEvent());
        foam.onAddComplete.AddPersistentListener(v, "OnTool5Complete", foam);
        (shower = Tool<FoamCleanTool>(3, 0)).name = "Tool7";
        (shower.foamTools, shower.onCleanComplete) = (new[] { foam }, new UnityEvent());
        // The shower, named Tool7, clears the foam tool's foam, reports through OnTool6Complete,
        // and waits inactive until foaming ends.
        shower.onCleanComplete.AddPersistentListener(v, "OnTool6Complete", shower);
        shower.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        r.gameObject.SetActive(true);
    }

    static void Rub(PointerEventData d, int n) // n drag frames, a hover each
    {
        // Alternating +1 and -1 pixel moves keep the pointer in place while still producing
        // movement; four frames go +1, -1, +1, -1 for a net of 0.
        for (int i = 0; i < n; i++) { Host.PointerMove(d, d.position + new Vector2(i % 2 == 0 ? 1 : -1, 0)); Host.Step(); }
    }

    /// <summary>
    /// Counts "magic" plays, one per completed step.
    /// </summary>
    int Magic { get { return AudioSource.played.Count(n => n == "magic"); } }

    [Fact]
    public void LevelPlaysThroughSixStepsToTheMap()
    {
        Build();
        // Loading sets the hair and dirty face from the shared sprites and sizes the painter's
        // canvas to the loaded makeup texture.
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f));
        Assert.Equal(new[] { v.hair.sprite, v.faceDiry.sprite }, new[] { "spa/Bhair_03.png", "spa/facedirty.png" }.Select(k => BasePageManager.loadedSprite[k]));
        Assert.Equal(BasePageManager.loadedTexture2D["spa/dirtymakeup.png"].width, v.makeupDirty.canvasTexture.width);
        Assert.Contains("salon2.0_core_cleanup", ModuleManager.Instance.events);
        Assert.True(v.lipAni.gameObject.activeSelf && !v.lip.gameObject.activeSelf);
        // Ten seconds covers the story, which plays voices "1" and "2" once each, in order, before
        // the UI slides in.
        Host.RunSeconds(10f);
        Assert.Equal(new[] { "1", "2" }, AudioSource.played.Where(n => n == "1" || n == "2"));
        Assert.Equal((95, 85f, -60f), (Mathf.RoundToInt(v.lisa.localPosition.x * 100), u.firstBar.anchoredPosition.x, u.btnMap.anchoredPosition.y));

        // Clothes held on the body for 0.6 s complete step 1: pajamas on, clothes off, check mark
        // shown and particle playing.
        PointerEventData d = Press(clothes);
        Move(d, new Vector3(2, -3));
        Host.RunSeconds(0.6f);
        Release(d);
        Assert.True(p.STEP_1 && v.yes[0].gameObject.activeSelf && v.pajamas.enabled && !v.clothes.enabled && p.quanpingParticle.isPlaying);

        // Tears: 91 hovers take one; released after one the step waits.
        d = Press(tear);
        Move(d, tears[0].transform.position);
        Rub(d, 85);
        // After one move and 85 rubs the first tear still exists and the bar shows
        // tearCompleteRate. Ten more rubs destroy it, but releasing with one tear left leaves step
        // 2 open and hides the bar.
        Assert.True(tears[0]);
        Assert.Equal(v.tearCompleteRate, u.process.size);
        Rub(d, 10);
        Release(d);
        Assert.False(tears[0] || p.STEP_2 || u.process.gameObject.activeSelf);
        // The second tear takes one move and 95 rubs, which completes step 2 and disables the tear
        // tool's dragger.
        d = Press(tear);
        Move(d, tears[1].transform.position);
        Rub(d, 95);
        Release(d);
        Assert.True(p.STEP_2 && v.yes[1].gameObject.activeSelf && !tear.drager.enabled);

        // Each eye needs the drops held for 2.2 s to fade its red to 0. After another 0.6 s and a
        // release the eye object is destroyed, and the two eyes complete step 3.
        foreach (SpriteRenderer eye in eyes)
        {
            SpriteRenderer red = eye.transform.Find("EyeRed").GetComponent<SpriteRenderer>();
            d = Press(drops);
            Move(d, eye.transform.position);
            Host.RunSeconds(2.2f);
            Assert.Equal(0f, red.color.a, 2);
            Host.RunSeconds(0.6f);
            Release(d);
            Assert.False(eye);
        }
        Assert.True(p.STEP_3 && v.yes[2].gameObject.activeSelf);

        // One move and 95 rubs switch the hair to Bhair_02 with the bar at hairCompleteRate.
        // Ninety more switch it to Bhair_01 and complete step 4.
        d = Press(hair);
        Move(d, new Vector3(6, 3));
        Rub(d, 95);
        Assert.Equal(("spa/Bhair_02.png", v.hairCompleteRate), (v.hair.sprite.texture.name, u.process.size));
        Rub(d, 90);
        Release(d);
        Assert.Equal("spa/Bhair_01.png", v.hair.sprite.texture.name);
        Assert.True(p.STEP_4 && v.yes[3].gameObject.activeSelf);

        // The painter's 32 px canvas spans 0.32 units around (6, -1). A first point near its
        // corner erases 10 to 90 percent, which the bar mirrors, and two more points finish the
        // job and destroy the painter.
        d = Press(u.tool5);
        Move(d, new Vector3(6.05f, -0.95f));
        Assert.InRange(u.tool5.completePecent, 0.1f, 0.9f);
        Assert.Equal(u.tool5.completePecent, u.process.size);
        Move(d, new Vector3(6.1f, -1.1f), new Vector3(5.9f, -1.1f));
        Release(d);
        Assert.True(p.STEP_5 && v.yes[4].gameObject.activeSelf && !v.makeupDirty);

        // Foam and shower work as in level 1 over the four check points around face at (8, -3),
        // with the bar following the foam tool's completePecent.
        Vector3[] points = v.foamTool.checkData.checkPoints.Select(c => face.position + (Vector3)c).ToArray();
        d = Press(v.foamTool);
        Move(d, points[0], points[1]);
        Assert.Equal(v.foamTool.completePecent, u.process.size);
        Move(d, points[2], points[3]);
        Release(d, 1f);
        Assert.True(shower.gameObject.activeSelf && u.handTip.gameObject.activeSelf);
        Assert.Equal(0f, v.faceDiry.color.a, 3);
        d = Press(shower);
        Move(d, points);
        Release(d);
        Assert.True(p.STEP_6 && v.yes[5].gameObject.activeSelf);
        // All six steps have played magic once each.
        Assert.Equal(6, Magic);

        // Completion swaps in the clean face, shows Next and unlocks map 4. Half a second later
        // the first bar is hidden.
        Assert.True(v.face.gameObject.activeSelf && !v.cryFace.gameObject.activeSelf && u.btnNext.gameObject.activeSelf);
        Assert.Equal((4, 4), (UnlockManager.instance.GetUnlockMapLevel(), BasePageManager.sharedData["UnlockedMap"]));
        Host.RunSeconds(0.5f);
        Assert.False(u.firstBar.gameObject.activeSelf);
        // Next plays the second lip animation and voice "3". Within 4 s LoadingPage opens with
        // level 4 saved and MapPage as the target.
        Host.Click(u.btnNext.gameObject);
        Host.Step();
        Assert.True(v.lipAni2.gameObject.activeSelf && !v.lip2.gameObject.activeSelf && p.levelfinishParticle.isPlaying);
        Assert.Contains("3", AudioSource.played);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 4f));
        Assert.Equal((4, 4, "MapPage"), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), UnlockManager.loadingScenes));
    }

    [Fact]
    public void ShowerWithoutFoamMarksNothingAndStepsCountOnce()
    {
        Build();
        // Ten seconds lets the story finish first. Then the saved map unlock is set to 5, above
        // this level's 4.
        Host.RunSeconds(10f);
        PlayerPrefs.SetInt("UnlockMapLevel", 5);
        p.STEP_1 = p.STEP_2 = p.STEP_3 = p.STEP_4 = p.STEP_5 = true;
        // Without foam, checking the shower completes nothing, shows no Next and plays no magic.
        v.CheckTool6Complete();
        Assert.False(p.STEP_6 || p.CheckLevelComplete() || u.btnNext.gameObject.activeSelf);
        Assert.Equal(0, Magic);

        // Once foam is complete, two checks mark step 6 a single time.
        v.OnTool5Complete(v.foamTool);
        v.CheckTool6Complete();
        v.CheckTool6Complete();
        Assert.True(p.STEP_6 && u.btnNext.gameObject.activeSelf);
        // Exactly one magic plays. The saved 5 is kept, and UnlockedMap is not written to
        // sharedData.
        Assert.Equal((1, 5), (Magic, UnlockManager.instance.GetUnlockMapLevel()));
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
    }
}
