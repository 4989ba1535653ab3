/*
 * Drives each tool with pointer presses, moves and releases sent through Host, then checks tool
 * positions, sprites, counted events and the alpha of painted pixels. Every test starts from
 * TestScene.Reset and builds its tools with Make. Make places each tool under the canvas and gives
 * it a drag component and the Def sprite, and the test's own wiring runs before the tool is
 * activated. Painters get 100 by 100 canvases and a white pen texture of the given size. A
 * Host.Step after all wiring comes before the first press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using PT = RenderTexturePainter.PaintType;

public class ToolTests
{
    /// <summary>
    /// Two separate sprites that assertions compare by reference: Make puts Def on every tool, and
    /// some tests set Used as the tool's in-use sprite.
    /// </summary>
    static readonly Sprite Def = new Sprite(), Used = new Sprite();
    /// <summary>
    /// Projects a point on the z = 0 plane to screen pixels through the main camera, so the tests
    /// can give pointer positions in world units.
    /// </summary>
    static Vector2 S(float x, float y) { return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)); }
    /// <summary>
    /// Passes when the component lies within 0.001 world units of (x, y, 0).
    /// </summary>
    static void At(float x, float y, Component c) { Assert.True(Vector3.Distance(new Vector3(x, y, 0), c.transform.position) < 1e-3f); }
    /// <summary>
    /// Alpha of the pixel at (x, y) in the painter's canvas texture; the paint test reads erasing
    /// and coverage from this value.
    /// </summary>
    static float A(RenderTexturePainter r, int x, int y) { return r.canvasTexture.GetPixel(x, y).a; }

    /// <summary>
    /// Presses at Host's default point on the component's object and then moves through the given
    /// points; the pointer stays down for the caller to move on or release.
    /// </summary>
    static PointerEventData Drag(Component c, params float[] xy) { return Move(Host.PointerDown(c.gameObject), xy); }
    static PointerEventData Move(PointerEventData p, params float[] xy)
    {
        // xy is read as x, y pairs, so it needs an even count. Each pair is one jump and one
        // Host.Step, with none of the five-step interpolation that TestScene.Move does.
        for (int i = 0; i < xy.Length; i += 2) { Host.PointerMove(p, S(xy[i], xy[i + 1])); Host.Step(); }
        return p;
    }

    /// <summary>
    /// Square texture of size × size filled with one colour, used for pen and makeup source
    /// textures.
    /// </summary>
    static Texture2D Tex(int size, Color c) { Texture2D t = new Texture2D(size, size); t.SetPixels(Enumerable.Repeat(c, size * size).ToArray()); return t; }
    /// <summary>
    /// Adds a listener that counts calls and returns a reader for that count, so asserts see how
    /// often the event fired after wiring.
    /// </summary>
    static Func<int> Count(UnityEvent e) { int n = 0; e.AddListener(() => n++); return () => n; }

    /// <summary>
    /// With sprite false the tool gets a UGUIDrag whose triggerPos is its own transform, plus an
    /// Image that becomes the default image; the cast assumes T derives from BaseTool. With sprite
    /// true it gets a SpriteDrag and a SpriteRenderer instead. The caller's wire runs last, while
    /// the object is still inactive.
    /// </summary>
    static T Make<T>(float x, float y, Action<T> wire, bool sprite = false) where T : Component
    {
        return TestScene.Create<T>("tool", t => {
            t.transform.position = new Vector3(x, y, 0);
            if (sprite) { t.gameObject.AddComponent<SpriteDrag>(); t.gameObject.AddComponent<SpriteRenderer>().sprite = Def; }
            else
            {
                t.gameObject.AddComponent<UGUIDrag>().triggerPos = t.transform;
                Image i = t.gameObject.AddComponent<Image>();
                i.sprite = Def;
                (t as BaseTool).tool_default_Image = i;
            }
            wire(t);
        }, TestScene.canvas.transform);
    }

    /// <summary>
    /// A target spot in world space: a CircleCollider2D plus a SpriteRenderer showing s, or no
    /// sprite by default.
    /// </summary>
    static Collider2D Col(float x, float y, Sprite s = null)
    {
        GameObject go = new GameObject("spot");
        go.transform.position = new Vector3(x, y, 0);
        go.AddComponent<SpriteRenderer>().sprite = s;
        return go.AddComponent<CircleCollider2D>();
    }

    static RenderTexturePainter Painter(float x, float y, PT type, int pen)
    {
        return TestScene.Create<RenderTexturePainter>("painter", r => {
            r.transform.position = new Vector3(x, y, 0);
            r.paintType = type;
            r.canvasWidth = r.canvasHeight = 100;
            r.penTex = Tex(pen, Color.white);
            r.gameObject.AddComponent<PaintCompleteChecker>();
        });
    }

    /// <summary>
    /// dynamic lets one helper wire both FoamTool and SpriteFoamTool. It sets four check points at
    /// x = 0, 1, 2, 3 on y = 0, a completion rate of 0.75, and new foams are added under box.
    /// </summary>
    static void Foam(dynamic f, Transform box)
    {
        ScribbleCheckData d = ScriptableObject.CreateInstance<ScribbleCheckData>();
        d.checkPoints = Enumerable.Range(0, 4).Select(i => new Vector2(i, 0)).ToList();
        d.gridSize = new Vector2(50, 50);
        f.checkData = d; f.foamPrefab = new GameObject("foam").transform; f.foamAddContainer = box; f.addFoamCompleteRate = 0.75f;
    }

    [Fact]
    public void DragKeepsOffsetTweensBackAndHonoursDisable()
    {
        TestScene.Reset();
        GameObject tip = new GameObject("tip");
        // tip is the object the tool shows while it is being dragged.
        EarserTool t = Make<EarserTool>(-3, 0, e => { e.tool_used_sprite = Used; e.draggingTip = tip; });
        Func<int> starts = Count(TestScene.ToolEvent(t, "m_OnToolStart")), ends = Count(TestScene.ToolEvent(t, "m_OnToolEnd"));
        Host.Step();

        // The press is at x −2.5, half a unit right of the tool at −3, and the pointer then moves
        // to (0, 1). The tool ends at (−0.5, 1) because the press offset is kept.
        PointerEventData p = Move(Host.PointerDown(t.gameObject, S(-2.5f, 0)), 0, 1);
        Assert.True(starts() == 1 && tip.activeSelf && t.tool_default_Image.sprite == Used);
        At(-0.5f, 1, t);
        Host.PointerUp(p);
        Assert.True(ends() == 1 && !tip.activeSelf);
        // Within half a second after release the tool has tweened back to (−3, 0) and shows Def
        // again.
        Host.RunSeconds(0.5f);
        At(-3, 0, t);
        Assert.Same(Def, t.tool_default_Image.sprite);

        // While dragging is disabled, a press and move leaves the tool at its start.
        t.SetDragEnable(false);
        Host.PointerUp(Drag(t, 0, 1));
        At(-3, 0, t);
        t.SetDragEnable(true);
        p = Drag(t, 0, 1);
        At(0, 1, t);
        t.SetDragEnable(false); // disabled while dragged: it stays, and the drag still ends on release
        Host.PointerUp(Move(p, 1, 1));
        At(0, 1, t);
        Assert.True(ends() == 2 && !tip.activeSelf);
        t.SetDragEnable(true);
        Drag(t, 1, 1);
        t.gameObject.SetActive(false); // hidden while dragged: no release reaches it
        // Deactivating the tool mid-drag raises the third end event by itself.
        Assert.Equal(3, ends());
    }

    [Fact]
    public void FoamIsAddedOverCheckPointsAndTheShowerCleansIt()
    {
        TestScene.Reset();
        Transform box = new GameObject("foams").transform;
        FoamTool foam = Make<FoamTool>(0, -3, f => { Foam(f, box); f.tool_used_sprite = Used; });
        FoamCleanTool shower = Make<FoamCleanTool>(0, -4, s => s.foamTools = new[] { foam });
        Func<int> added = Count(foam.onAddComplete), cleaned = Count(shower.onCleanComplete);
        Host.Step();

        // Points (0, 0), (0, 0.1) and (1, 0) give a foamCount of 2, so repeated points near x 0
        // add no second foam. Progress is 2 of 4 check points, 0.5, divided by the 0.75 rate,
        // about 0.667.
        PointerEventData p = Drag(foam, 0, 0, 0, 0.1f, 1, 0);
        Assert.Equal(2, foam.foamCount);
        Assert.Equal(0.5f / 0.75f, foam.completePecent, 3);
        // Covering x 2 and 3 as well fires onAddComplete once and leaves all four foams in box.
        Host.PointerUp(Move(p, 2, 0, 3, 0));
        Assert.True(added() == 1 && box.childCount == 4);

        // Pressing the shower returns the foam tool's image to Def.
        p = Drag(shower, 0, 0);
        Assert.Same(Def, foam.tool_default_Image.sprite);
        Move(p, 1, 0, 2, 0);
        // No clean event yet while the foam at x 3 is still there; passing it completes cleaning
        // and sets foamCount to 0.
        Assert.Equal(0, cleaned());
        Host.PointerUp(Move(p, 3, 0));
        Assert.True(cleaned() == 1 && foam.foamCount == 0);

        // This adds one foam at x 0. With keepStatus true, ResetStatus keeps it; with keepStatus
        // false, the count and, within half a second, the box are emptied.
        Host.PointerUp(Drag(foam, 0, 0));
        foam.keepStatus = true;
        foam.ResetStatus();
        Assert.Equal(1, foam.foamCount);
        foam.keepStatus = false;
        foam.ResetStatus();
        Host.RunSeconds(0.5f);
        Assert.Equal(0, foam.foamCount + box.childCount);
    }

    [Fact]
    public void PaintToolsPaintEraseAndReportCompletionOnce()
    {
        TestScene.Reset();
        // E, M and K use the Earaser type and C uses Scribble. Pens are 10, 10, 50 and 100 pixels
        // on 100-pixel canvases.
        RenderTexturePainter E = Painter(-4, 0, PT.Earaser, 10), M = Painter(-2, 0, PT.Earaser, 10);
        RenderTexturePainter C = Painter(0, 0, PT.Scribble, 50), K = Painter(2, 0, PT.Earaser, 100);
        EarserTool er = Make<EarserTool>(-4, -3, e => e.painterCanvas = new[] { E });
        MakeupTool mk = Make<MakeupTool>(-2, -3, m => { m.painterCanvas = M; m.sourceTex = Tex(100, Color.red); m.penTex = Tex(10, Color.white); });
        CreamTool cr = Make<CreamTool>(0, -3, c => c.painterCanvas = C);
        ScribbleCleanTool sc = Make<ScribbleCleanTool>(2, -3, c => c.painterCanvas = K);
        Func<int> creamDone = Count(cr.onScribbleComplete), cleanDone = Count(sc.onCleanComplete);
        Host.Step();

        // A press 0.3 units off the painter's centre lands 30 pixels from pixel 50. The two
        // presses erase (20, 80) and (80, 20) and leave the centre opaque.
        Host.PointerUp(Drag(er, -4.3f, 0.3f));
        Host.PointerUp(Drag(er, -3.7f, -0.3f));
        Assert.True(A(E, 20, 80) == 0 && A(E, 80, 20) == 0 && A(E, 50, 50) == 1);

        // While the makeup tool is held the centre pixel is transparent. After release it holds
        // the red source colour, and pixel (10, 10) has blue 1.
        PointerEventData p = Drag(mk, -2, 0);
        Assert.Equal(0, A(M, 50, 50));
        Host.PointerUp(p);
        Assert.True(M.canvasTexture.GetPixel(50, 50) == Color.red && M.canvasTexture.GetPixel(10, 10).b == 1);

        // The first cream stroke raises canvasAlpha from 0.2 to 1. After those points the test
        // expects 0.5 / 0.9 progress and no completion.
        C.canvasAlpha = 0.2f;
        p = Drag(cr, -0.5f, -0.25f, 0.5f, -0.25f);
        Assert.True(C.canvasAlpha == 1 && creamDone() == 0);
        Assert.Equal(0.5f / 0.9f, cr.completePecent, 3);
        // More points finish the cream, and 110 frames later the canvas alpha has faded below
        // 0.05.
        Host.PointerUp(Move(p, -0.5f, 0.25f, 0.5f, 0.25f, 0, 0.3f));
        Assert.True(creamDone() == 1);
        Host.RunFrames(110);
        Assert.True(C.canvasAlpha < 0.05f);

        // One short stroke with the 100-pixel pen clears K's centre and gives completePecent 1
        // with a single onCleanComplete.
        Host.PointerUp(Drag(sc, 2, 0, 2.1f, 0));
        Assert.True(A(K, 50, 50) == 0 && sc.completePecent == 1 && cleanDone() == 1);
    }

    [Fact]
    public void CollisionToolsHoverOwnCollidersAndRemoveThem()
    {
        TestScene.Reset();
        // a and b are t's targets; other at (−2, 2) is a spot outside every tool's list.
        Collider2D a = Col(1, 0), b = Col(3, 0), other = Col(-2, 2);
        Collider2D s1 = Col(-4, 0, Used), s2 = Col(-4, 1, Def), L = Col(0, 0), R = Col(1, 0), H = Col(3, 0), P1 = Col(5, 0);
        CottonSwabTool sw = Make<CottonSwabTool>(-4, -3, c => { c.douYin = Used; c.colliders = new[] { s1, s2 }; });
        EyeMaskTool em = Make<EyeMaskTool>(0, -3, e => { e.colliders = new[] { L, R }; e.tool_used_sprite = Used; });
        TweezersTool tw = Make<TweezersTool>(3, -3, c => c.colliders = new[] { H });
        PimpleTool pm = Make<PimpleTool>(5, -3, c => c.colliders = new[] { P1 });
        ParticleSystem hover = new GameObject("h").AddComponent<ParticleSystem>();
        CollisionTriggerTool t = Make<CollisionTriggerTool>(-3, -2, c => { c.colliders = new[] { a, b }; c.sendHoverEvtOnce = true; c.hoverParticle = hover; });
        Func<int> hovers = Count(t.onHoverCollisionsEvt), ends = Count(TestScene.ToolEvent(t, "m_OnToolEnd"));
        Func<int> drops = Count(em.OnDropEyeMask), pops = Count(pm.onPimpleRemoved);
        Host.Step();
        // Before any drag, the tool's colliders are disabled.
        Assert.False(a.enabled);

        // Pressing and reaching other enables a and b but fires no hover.
        PointerEventData p = Drag(t, -2, 2);
        Assert.True(a.enabled && b.enabled && hovers() == 0);
        // Reaching a fires one hover, sets currentCollider to a and plays the particle. Leaving
        // stops the particle. Because sendHoverEvtOnce is set, b at (3, 0) adds no second hover.
        Move(p, 1, 0);
        Assert.True(hovers() == 1 && t.currentCollider == a && hover.isPlaying);
        Move(p, 2, 1);
        Assert.False(hover.isPlaying);
        Move(p, 3, 0);
        Assert.Equal(1, hovers());
        Host.PointerUp(p);
        Assert.True(!a.enabled && ends() == 1);

        // The swab passes s1, whose sprite is douYin, and s2. After 1.5 seconds only s1 has been
        // destroyed.
        Host.PointerUp(Drag(sw, -4, 0, -4, 1));
        Host.RunSeconds(1.5f);
        Assert.True(s1 == null && s2 != null);

        // The eye mask is dropped over L only: L gets one child and loses its collider and
        // renderer, and the tool can no longer be dragged. ResetStatus removes the child within
        // 0.6 seconds.
        Host.PointerUp(Drag(em, 0, 0, 1, 0));
        Assert.True(drops() == 1 && L.transform.childCount == 1 && R.transform.childCount == 0);
        Assert.False(em.drager.canDrag || L.enabled || L.GetComponent<SpriteRenderer>().enabled);
        em.ResetStatus();
        Host.RunSeconds(0.6f);
        Assert.Equal(0, L.transform.childCount);

        // While the tweezers are held on H, the completion count stays 0 through this 98-frame run
        // and reaches 1 on the next Step. H is destroyed only 0.6 seconds later.
        p = Drag(tw, 3, 0);
        Host.RunFrames(98);
        Assert.True(H != null && tw.m_CompleteNum == 0);
        Host.Step();
        Assert.True(H != null && tw.m_CompleteNum == 1); // fades out first
        Host.RunSeconds(0.6f);
        Assert.True(H == null);

        // A short move over the pimple fires onPimpleRemoved once, and P1 is gone after 0.6
        // seconds.
        Host.PointerUp(Drag(pm, 5, 0, 5, 0.1f));
        Host.RunSeconds(0.6f);
        Assert.True(pops() == 1 && P1 == null);
    }

    [Fact]
    public void SpriteToolsWorkThenGoBackAndComplete()
    {
        TestScene.Reset();
        Transform box = new GameObject("foams").transform;
        RenderTexturePainter A1 = Painter(-3, 2, PT.Scribble, 100), B1 = Painter(3, 2, PT.Scribble, 100);
        // The last argument true makes Make build sprite tools, so these use SpriteDrag rather
        // than UGUIDrag.
        SpriteFoamTool ft = Make<SpriteFoamTool>(0, -3, f => { Foam(f, box); }, true);
        SpriteFoamCleanTool ct = Make<SpriteFoamCleanTool>(0, -4, c => { c.foamTool = ft; c.maxY = 0.2f; }, true);
        SpriteScribbleTool st = Make<SpriteScribbleTool>(0, -2, s => s.painters = new[] { A1, B1 }, true);
        List<float> progress = new List<float>(), scribbled = new List<float>();
        int foamed = 0, cleaned = 0, done = 0;
        ft.onProgress = progress.Add; ft.onComplete = () => foamed++; ct.onComplete = () => cleaned++;
        st.onProgress = scribbled.Add; st.onComplete = () => done++;
        Host.Step();

        // Moving over x 1, 2 and 3 reports progress 0.5, 0.75 and 1. onComplete waits for the
        // 0.4-second run, after which box holds three foams.
        PointerEventData p = Drag(ft, 0, 0);
        Host.PointerUp(Move(p, 1, 0, 2, 0, 3, 0));
        Assert.True(progress.SequenceEqual(new[] { 0.5f, 0.75f, 1f }) && foamed == 0);
        Host.RunSeconds(0.4f);
        Assert.True(foamed == 1 && box.childCount == 3);

        // The pointer is at y 1, but maxY holds the cleaner at y 0.2.
        p = Drag(ct, 0, 1);
        At(0, 0.2f, ct);
        Host.PointerUp(Move(p, 1, 1, 2, 1));
        Host.RunSeconds(0.4f);
        Assert.True(cleaned == 1 && box.childCount == 0);

        // One press on A1 reports 0.6 and does not complete. Covering B1 too completes, and within
        // 0.4 seconds the tool is back at (0, −2).
        p = Drag(st, -3, 2);
        Assert.True(done == 0);
        Assert.Equal(0.6f, scribbled.Single(), 3);
        Host.PointerUp(Move(p, 3, 2, 3, 2.1f));
        Assert.Equal(1, done);
        Host.RunSeconds(0.4f);
        At(0, -2, st);
    }
}
