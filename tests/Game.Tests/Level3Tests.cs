using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level3Tests
{
    Level3SpaPageManager p; Level3SpaPageUIController u; Level3SpaPageViewController v;
    CollisionTriggerTool clothesTool, tearTool, eyeTool, hairTool; FoamCleanTool shower;
    SpriteRenderer[] tears, eyes; Transform face;

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent, float x = 0, float y = 0, bool active = true) where T : Component { return Go(name, parent, x, y, active).AddComponent<T>(); }

    static SpriteRenderer Spot(string name, Transform parent, float x, float y)
    {
        SpriteRenderer s = Add<SpriteRenderer>(name, parent, x, y);
        s.gameObject.AddComponent<CircleCollider2D>().radius = 0.2f;
        return s;
    }

    /// <summary>A first-bar tool; BeginDrag/EndDrag wired through an EventTrigger to the progress bar (index) and to <paramref name="showAnim"/>.</summary>
    T Tool<T>(string name, float y, int index, string showAnim = null, params Component[] cols) where T : BaseTool
    {
        GameObject go = Go(name, u.firstBar, -7, y);
        UGUIDrag drag = go.AddComponent<UGUIDrag>();
        drag.triggerPos = Go("Trigger", go.transform, -7, y).transform;
        T tool = go.AddComponent<T>();
        tool.tool_default_Image = go.AddComponent<Image>();
        if (tool is CollisionTriggerTool c) c.colliders = cols.Select(x => x.GetComponent<Collider2D>()).ToArray();
        EventTrigger trigger = go.AddComponent<EventTrigger>();
        var begin = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
        var end = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
        if (index > 0) begin.callback.AddPersistentListener(u, "ToolProcessStart", index);
        if (showAnim != null) begin.callback.AddPersistentListener(u, showAnim, drag);
        end.callback.AddPersistentListener(u, "ToolProcessEnd");
        trigger.triggers.AddRange(new[] { begin, end });
        return tool;
    }

    /// <summary>The Level3 scene's objects, each tool event wired to its handler as the scene wires it.</summary>
    void Build()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
        BasePageManager.sharedData.Clear();
        BasePageManager.loadedSprite.Clear();
        BasePageManager.loadedTexture2D.Clear();
        Resources.Register("BlockLayer2", new GameObject("BlockLayer2", typeof(RectTransform)));
        GameObject water = new GameObject("Water", typeof(SpriteRenderer));
        Resources.Register("Water", water);
        GameObject foamPrefab = new GameObject("Foam");
        Resources.Register("Foam", foamPrefab);
        TestScene.canvas.transform.localScale = Vector3.one * 0.01f;
        Transform r = new GameObject("Level3").transform, ui = Go("UI", TestScene.canvas.transform).transform;
        r.gameObject.SetActive(false);
        ui.gameObject.SetActive(false);

        p = r.gameObject.AddComponent<Level3SpaPageManager>();
        p.preLoadTextures = new[] { "bg/lisabg.png", "spa/Bhair_03.png", "spa/facedirty.png", "spa/dirtymakeup.png" }.Select(path => new BasePageManager.Asset
            { path = path, readable = true, type = path.Contains("makeup") ? BasePageManager.AssetType.Texture2D : BasePageManager.AssetType.Sprite }).ToArray();
        p.levelfinishParticle = Add<ParticleSystem>("Finish", r);
        p.togetherParticle = Add<ParticleSystem>("Together", r);
        p.quanpingParticle = Add<ParticleSystem>("Quanping", r);
        p.quanpingsmallParticle = Add<ParticleSystem>("QuanpingSmall", r);

        u = p.uiController = Add<Level3SpaPageUIController>("UICtrl", ui, active: false);
        u.btnMap = Add<RectTransform>("Map", ui);
        u.btnMoregame = Add<RectTransform>("More", ui);
        u.btnPhoto = Add<RectTransform>("Photo", ui);
        u.btnNext = Add<RectTransform>("Next", ui, active: false);
        u.btnNext.gameObject.AddComponent<Button>().onClick.AddPersistentListener(u, "OnClickNext");
        u.firstBar = Add<RectTransform>("FirstBar", ui);
        u.firstBar.anchoredPosition = new Vector2(-90, 0);
        Go("BarBg", u.firstBar);
        u.handTip = Add<RectTransform>("HandTip", ui, active: false);
        Add<Image>("Hand", u.handTip);
        u.process = Add<Scrollbar>("Process", ui, active: false);

        v = p.viewController = Add<Level3SpaPageViewController>("View", r);
        v.bg = Add<SpriteRenderer>("Bg", r);
        v.lisa = Go("Lisa", r, -5).transform;
        v.face = Go("Face", r, active: false).transform;
        v.cryFace = Go("CryFace", r).transform;
        v.lip = Go("Lip", r).transform;
        v.lip2 = Go("Lip2", r).transform;
        v.hair = Add<SpriteRenderer>("Hair", r);
        v.faceDiry = Add<SpriteRenderer>("FaceDirty", r);
        v.clothes = Add<SpriteRenderer>("Clothes", r);
        (v.pajamas = Add<SpriteRenderer>("Pajamas", r)).enabled = false;
        v.waterPrefab = water.transform;
        v.yes = Enumerable.Range(0, 6).Select(i => Go("Yes" + i, ui, active: false).transform).ToArray();
        v.lipAni = Add<SkeletonAnimation>("LipAni", r, active: false);
        v.lipAni2 = Add<SkeletonAnimation>("LipAni2", r, active: false);
        GameObject dirty = Go("MakeupDirty", r, 6, -1, false);
        v.makeupDirty = dirty.AddComponent<RenderTexturePainter>();
        v.makeupDirty.paintType = RenderTexturePainter.PaintType.Earaser;
        v.makeupDirty.isAutoInit = false;
        v.makeupDirty.penTex = new Texture2D(16, 16);
        v.makeupDirty.penTex.SetPixels(Enumerable.Repeat(Color.white, 256).ToArray());
        dirty.AddComponent<PaintCompleteChecker>();
        dirty.SetActive(true);

        tears = new[] { Spot("Tear1", r, 1, 1), Spot("Tear2", r, 3, 1) };
        eyes = new[] { Spot("EyeL", r, 1, 3), Spot("EyeR", r, 3, 3) };
        foreach (SpriteRenderer e in eyes) Add<SpriteRenderer>("EyeRed", e.transform, e.transform.position.x, 3);
        BoxCollider2D hairZone = Add<BoxCollider2D>("HairZone", r, 6, 3), body = Add<BoxCollider2D>("Body", r, 2, -3);
        body.size = Vector2.one * 2;
        face = Go("FoamZone", r, 8, -3).transform;

        clothesTool = Tool<CollisionTriggerTool>("Tool0", -3, 0, null, body);
        clothesTool.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverCloth", clothesTool);
        tearTool = Tool<CollisionTriggerTool>("Tool1", -2, 2, "Tool1ShowAnim", tears);
        tearTool.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverTear", tearTool);
        Go("Paper", tearTool.transform, -7, -2).AddComponent<Image>();
        eyeTool = Tool<CollisionTriggerTool>("Tool2", -1, 0, "Tool2ShowAnim", eyes);
        eyeTool.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverEye", eyeTool);
        Go("Gai", eyeTool.transform, -7, -1);
        hairTool = Tool<CollisionTriggerTool>("Tool3", 0, 4, null, hairZone);
        hairTool.onHoverCollisionsEvt.AddPersistentListener(v, "OnHoverHair", hairTool);
        ScribbleCleanTool clean = u.tool5 = Tool<ScribbleCleanTool>("Tool4", 1, 5);
        clean.painterCanvas = v.makeupDirty;
        (clean.onCleanComplete = new UnityEvent()).AddPersistentListener(v, "OnTool4Complete", clean);
        FoamTool foam = v.foamTool = Tool<FoamTool>("Tool5", 2, 6);
        foam.checkData = ScriptableObject.CreateInstance<ScribbleCheckData>();
        foam.checkData.checkPoints = new List<Vector2> { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(0, 0.5f), new Vector2(0.5f, 0.5f) };
        foam.checkData.gridSize = new Vector2(30, 30);
        foam.foamPrefab = foamPrefab.transform;
        foam.foamAddContainer = face;
        (foam.onAddComplete = new UnityEvent()).AddPersistentListener(v, "OnTool5Complete", foam);
        shower = Tool<FoamCleanTool>("Tool7", 3, 0);
        shower.foamTools = new[] { foam };
        (shower.onCleanComplete = new UnityEvent()).AddPersistentListener(v, "OnTool6Complete", shower);
        shower.gameObject.SetActive(false);
        u.gameObject.SetActive(true);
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

    /// <summary>Rubs the pressed pointer back and forth by a pixel, <paramref name="n"/> drag frames.</summary>
    static void Rub(PointerEventData d, int n)
    {
        for (int i = 0; i < n; i++) { Host.PointerMove(d, d.position + new Vector2(i % 2 == 0 ? 1 : -1, 0)); Host.Step(); }
    }

    static void Release(PointerEventData d, float wait = 0.5f) { Host.PointerUp(d); Host.RunSeconds(wait); }

    int Magic { get { return AudioSource.played.Count(n => n == "magic"); } }

    [Fact]
    public void LevelPlaysThroughSixStepsToTheMap()
    {
        Build();
        Assert.True(Host.RunUntil(() => v.bg.sprite != null, 1f));
        Assert.Same(BasePageManager.loadedSprite["spa/Bhair_03.png"], v.hair.sprite);
        Assert.Same(BasePageManager.loadedSprite["spa/facedirty.png"], v.faceDiry.sprite);
        Assert.True(v.makeupDirty.isInited && v.makeupDirty.canvasTexture.width == BasePageManager.loadedTexture2D["spa/dirtymakeup.png"].width);
        Assert.Contains("salon2.0_core_cleanup", ModuleManager.Instance.events);
        Assert.True(v.lipAni.gameObject.activeSelf && !v.lip.gameObject.activeSelf);
        Host.RunSeconds(10f);
        Assert.Equal(new[] { "1", "2" }, AudioSource.played.Where(n => n == "1" || n == "2"));
        Assert.Equal((95, 85f, -60f), (Mathf.RoundToInt(v.lisa.localPosition.x * 100), u.firstBar.anchoredPosition.x, u.btnMap.anchoredPosition.y));

        // STEP_1: clothes over the body swap for pajamas, then the tool goes back by itself.
        PointerEventData d = Press(clothesTool);
        Move(d, new Vector3(2, -3));
        Host.RunSeconds(0.6f);
        Release(d);
        Assert.True(p.STEP_1 && v.yes[0].gameObject.activeSelf && v.pajamas.enabled && !v.clothes.enabled && p.quanpingParticle.isPlaying);

        // STEP_2: 91 rubs take a tear; released after one the step waits; then the second.
        d = Press(tearTool);
        Move(d, tears[0].transform.position);
        Rub(d, 85);
        Assert.True(tears[0] && u.process.gameObject.activeSelf);
        Assert.Equal(v.tearCompleteRate, u.process.size);
        Rub(d, 10);
        Assert.False(tears[0]);
        Release(d);
        Assert.False(p.STEP_2 || u.process.gameObject.activeSelf);
        d = Press(tearTool);
        Move(d, tears[1].transform.position);
        Rub(d, 95);
        Release(d);
        Assert.True(p.STEP_2 && v.yes[1].gameObject.activeSelf && !tears[1] && !tearTool.drager.enabled);

        // STEP_3: the drops clear each red eye; the tool comes back after each.
        foreach (SpriteRenderer eye in eyes)
        {
            SpriteRenderer red = eye.transform.Find("EyeRed").GetComponent<SpriteRenderer>();
            d = Press(eyeTool);
            Move(d, eye.transform.position);
            Host.RunSeconds(2.2f);
            Assert.Equal(0f, red.color.a, 2);
            Host.RunSeconds(0.6f);
            Release(d);
            Assert.False(eye);
        }
        Assert.True(p.STEP_3 && v.yes[2].gameObject.activeSelf);

        // STEP_4: every 90 hovers the next hair; at the last the collider goes.
        d = Press(hairTool);
        Move(d, new Vector3(6, 3));
        Rub(d, 95);
        Assert.Equal("spa/Bhair_02.png", v.hair.sprite.texture.name);
        Assert.Equal(v.hairCompleteRate, u.process.size);
        Rub(d, 90);
        Release(d);
        Assert.Equal("spa/Bhair_01.png", v.hair.sprite.texture.name);
        Assert.True(p.STEP_4 && v.yes[3].gameObject.activeSelf && !hairTool.colliders[0]);

        // STEP_5: scrubbing the dirty makeup away.
        d = Press(u.tool5);
        Move(d, new Vector3(6.05f, -0.95f));
        Assert.True(u.tool5.completePecent > 0 && u.tool5.completePecent < 1);
        Assert.Equal(u.tool5.completePecent, u.process.size);
        Move(d, new Vector3(6.1f, -1.1f), new Vector3(5.9f, -1.1f));
        Release(d);
        Assert.True(p.STEP_5 && v.yes[4].gameObject.activeSelf && !v.makeupDirty);

        // STEP_6: foam, then the shower beside it.
        Vector3[] points = { new Vector3(8, -3), new Vector3(8.5f, -3), new Vector3(8, -2.5f), new Vector3(8.5f, -2.5f) };
        d = Press(v.foamTool);
        Move(d, points[0], points[1]);
        Assert.Equal(v.foamTool.completePecent, u.process.size);
        Move(d, points[2], points[3]);
        Release(d, 1f);
        Assert.True(shower.gameObject.activeSelf && u.handTip.gameObject.activeSelf && !v.foamTool.gameObject.activeSelf);
        Assert.Equal(0f, v.faceDiry.color.a, 3);
        d = Press(shower);
        Move(d, points);
        Release(d);
        Assert.True(p.STEP_6 && v.yes[5].gameObject.activeSelf && face.childCount == 0);
        Assert.Equal(6, Magic);

        // Complete: smiling face, next button, map level 4; next goes to LoadingPage for the map.
        Assert.True(v.face.gameObject.activeSelf && !v.cryFace.gameObject.activeSelf && u.btnNext.gameObject.activeSelf);
        Assert.Equal((4, 4), (UnlockManager.instance.GetUnlockMapLevel(), BasePageManager.sharedData["UnlockedMap"]));
        Host.RunSeconds(0.5f);
        Assert.False(u.firstBar.gameObject.activeSelf);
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
        Host.RunSeconds(10f);
        PlayerPrefs.SetInt("UnlockMapLevel", 5);
        p.STEP_1 = p.STEP_2 = p.STEP_3 = p.STEP_4 = p.STEP_5 = true;

        v.CheckTool6Complete();
        Assert.False(p.STEP_6 || p.CheckLevelComplete() || u.btnNext.gameObject.activeSelf);
        Assert.Equal(0, Magic);

        v.OnTool5Complete(v.foamTool);
        v.CheckTool6Complete();
        v.CheckTool6Complete();
        Assert.True(p.STEP_6 && u.btnNext.gameObject.activeSelf);
        Assert.Equal(1, Magic);
        Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());
        Assert.False(BasePageManager.sharedData.ContainsKey("UnlockedMap"));
    }
}
