/*
 * Checks how the game's page and view classes preload assets, swap Spine attachment textures,
 * split animation event strings and throttle page sounds, all running against the engine stubs.
 * xUnit creates a new instance for each test, so the constructor's TestScene.Reset runs before
 * every test. Each test builds objects through TestScene or plain GameObjects and then advances
 * time with Host. The assertions read back the static BasePageManager dictionaries and the static
 * AudioSource.played log, which hold the played clip names without their folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;
using Asset = BasePageManager.Asset;
using AP = BasePageManager.AssetPath;
using AT = BasePageManager.AssetType;

public class AssetTests
{
    /// <summary>
    /// A GamePageManager whose Init and OnLoadingRemoved overrides do nothing, so only the members
    /// that a test calls act on the page.
    /// </summary>
    class ProbePage : GamePageManager
    {
        protected override void Init() { }
        protected override void OnLoadingRemoved() { }
    }

    /// <summary>
    /// Wraps BaseView's LoadSpriteAndReplace and LoadTexture in public methods, so that tests can
    /// start them as coroutines on the view.
    /// </summary>
    class ProbeView : BaseView
    {
        public IEnumerator Replace(string url, SpriteRenderer sr, Action<Texture2D> cb) { return LoadSpriteAndReplace(url, sr, cb); }
        public IEnumerator Load(string url, Action<Texture2D> cb) { return LoadTexture(url, cb); }
    }

    /// <summary>
    /// A sprite covering the whole texture with its pivot at the bottom-left corner; for example, a
    /// 4x4 texture gives the rect (0,0,4,4).
    /// </summary>
    static Sprite Whole(Texture2D t) { return Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero); }

    /// <summary>
    /// Follows the attachment's AtlasRegion to its page's rendererObject; the cast throws if the
    /// RendererObject is not an AtlasRegion.
    /// </summary>
    static Material Mat(Attachment a) { return (Material)((AtlasRegion)a.RendererObject).page.rendererObject; }

    public AssetTests()
    {
        TestScene.Reset();
    }

    [Fact]
    public void PagePreloadFillsAndReleases()
    {
        Sprite a = Whole(new Texture2D(4, 4)), held = Whole(new Texture2D(2, 2));
        Texture2D b = new Texture2D(4, 4), sheet = new Texture2D(8, 4);
        Resources.Register("tex/a", a);
        Resources.Register("tex/b", b);
        // A sprite over the right half of the 8x4 sheet; its name becomes the key suffix in the
        // "sheet/s2" assertion below.
        Sprite s2 = Sprite.Create(sheet, new Rect(4, 0, 4, 4), Vector2.zero);
        s2.name = "s2";
        Resources.Register("sheet", new SpriteSheet { sprites = new[] { Whole(sheet), s2 } });
        // An entry that is already present: the later assertions expect preloading to keep this
        // sprite, but expect the page's destruction to destroy it anyway.
        BasePageManager.loadedSprite["bg/door1.png"] = held;
        ProbePage page = TestScene.Create<ProbePage>("Page");
        page.bgMusic = Resources.Load<AudioClip>("Music/bgm");
        page.preLoadTextures = new[]
        {
            new Asset { path = "tex/b", folder = AP.Resources, type = AT.Texture2D, cache = true },
            new Asset { path = "sheet", folder = AP.Resources, type = AT.Sprites },
            new Asset { path = "bg/room.png", pivot = new Vector2(0, 1), warpMode = BasePageManager.Wrap.Repeat },
            new Asset { path = "bg/light.png", type = AT.Texture2D, cache = true },
            new Asset { path = "bg/none.png" },
            new Asset { path = "bg/door1.png" },
        };
        page.AddPreloadAssets(new List<Asset> { new Asset { path = "tex/a", folder = AP.Resources } });
        // The page must report preLoaded within the limit passed to RunUntil, and it must have
        // played its bgMusic, which is logged as "bgm".
        Assert.True(Host.RunUntil(() => page.preLoaded, 1) && AudioSource.played.Contains("bgm"));

        var ls = BasePageManager.loadedSprite;
        var lt = BasePageManager.loadedTexture2D;
        var cached = BasePageManager.cachedTexture2D;
        Assert.Same(a, ls["tex/a"]);
        Assert.Same(b, cached["tex/b"]);
        // A Sprites asset stores the sheet's texture under its own path and stores each sprite
        // under "path/spriteName".
        Assert.Same(sheet, lt["sheet"]);
        Assert.Same(s2, ls["sheet/s2"]);
        Texture2D room = lt["bg/room.png"];
        Assert.Equal(TextureWrapMode.Repeat, room.wrapMode);
        // The normalized pivot (0,1) is stored in pixels, as (0 * width, 1 * height), so it equals
        // (0, room.height).
        Assert.Equal(new Vector2(0, room.height), ls["bg/room.png"].pivot);
        // A missing file leaves no entry, and a cached Texture2D asset goes into cachedTexture2D
        // rather than cachedSprite.
        Assert.False(ls.ContainsKey("bg/none.png") || BasePageManager.cachedSprite.ContainsKey("bg/light.png"));
        Assert.Same(held, ls["bg/door1.png"]);

        UnityEngine.Object.DestroyImmediate(page.gameObject);
        // Destroying the page empties the loaded dictionaries and destroys their objects,
        // including the entry filled in beforehand. The two cached textures (tex/b and
        // bg/light.png) survive until DestroyCached is called.
        Assert.True(ls.Count == 0 && lt.Count == 0 && cached.Count == 2 && !room && !held && b);
        page.DestroyCached();
        Assert.True(cached.Count == 0 && !b);
    }

    [Fact]
    public void ViewPreloadsAndReplacesSprites()
    {
        Sprite a = Whole(new Texture2D(4, 4));
        Resources.Register("tex/a", a);
        ProbeView view = new GameObject("View").AddComponent<ProbeView>();
        view.preLoadTextures = new[]
        {
            new Asset { path = "tex/a", folder = AP.Resources },
            new Asset { path = "bg/room.png", type = AT.Texture2D },
            new Asset { path = "bg/none.png" },
        };
        view.StartPreLoad();
        Assert.True(Host.RunUntil(() => view.isPreloaded, 1));
        Assert.Same(a, view.loadedSprite["tex/a"]);
        Texture2D room = view.loadedTexture2D["bg/room.png"];
        // A view keeps its own dictionaries, so its preloads never reach
        // BasePageManager.loadedSprite.
        Assert.False(view.loadedSprite.ContainsKey("bg/none.png") || BasePageManager.loadedSprite.ContainsKey("tex/a"));

        SpriteRenderer sr = new GameObject("sr").AddComponent<SpriteRenderer>();
        var got = new List<Texture2D>();
        view.StartCoroutine(view.Replace("bg/door2.png", sr, got.Add));
        view.StartCoroutine(view.Load("bg/door3.png", got.Add));
        // Two frames are enough for both coroutines to finish. The callbacks fill got in the order
        // the coroutines were started, and the texture that LoadTexture returns carries its URL as
        // its name.
        Host.RunFrames(2);
        Assert.Same(got[0], sr.sprite.texture);
        Assert.Equal("bg/door3.png", got[1].name);
        view.StartCoroutine(view.Replace("bg/none.png", sr, got.Add));
        Host.RunFrames(2);
        // Replacing from a missing file calls back with null, clears the renderer's sprite and
        // destroys the texture it showed before.
        Assert.True(got.Count == 3 && got[2] == null && !sr.sprite && !got[0]);

        UnityEngine.Object.DestroyImmediate(view.gameObject);
        Assert.True(view.loadedTexture2D.Count == 0 && !room);
    }

    [Fact]
    public void ClothesAndSkinsSwapTextures()
    {
        SkeletonAnimation sk = new GameObject("Lisa").AddComponent<SkeletonAnimation>();
        RegionAttachment src = new RegionAttachment("necklace1")
        { Path = "n1", Width = 40, Height = 30, X = 3, Y = 4, Rotation = 15, ScaleX = 2, ScaleY = 0.5f, offset = new float[] { 1 } };
        // The slot starts holding the source attachment; ChangeClothes is expected to swap in a
        // copy of it.
        Slot slot = sk.skeleton.AddSlot("切图/necklace1", src);
        slot.Visible = false; // no necklace worn yet
        TestScene.Create<ChangeClothes>("Clothes", c => c.anim1 = sk);
        Host.RunFrames(2);
        RegionAttachment dest = (RegionAttachment)slot.Attachment;
        Func<RegionAttachment, object[]> region = r => new object[] { r.Name, r.Path, r.Width, r.Height, r.X, r.Y, r.Rotation, r.ScaleX, r.ScaleY, r.offset };
        // The copy keeps every listed geometry field of the source, including the offset array.
        Assert.Equal(region(src), region(dest));
        Material m = Mat(dest);
        Texture tex = m.mainTexture;
        Assert.Equal(new WWW(ResManager.streamingAssetPath + "dress/necklace/9.png").texture.width, tex.width);
        Assert.True(slot.Visible);
        // After mainTexture is cleared, one Host.Step is expected to put the same texture back on
        // the material.
        m.mainTexture = null;
        Host.Step();
        Assert.Same(tex, m.mainTexture);

        Texture2D t1 = new Texture2D(4, 4), t2 = new Texture2D(8, 8);
        // Restores the source attachment, so that ChangeSkin starts from the same state
        // ChangeClothes did.
        slot.Attachment = src;
        ChangeSkin skin = TestScene.Create<ChangeSkin>("Skin", c =>
        {
            c.anim1 = sk;
            c.sprite1 = Whole(t1);
            c.sprite2 = Whole(t2);
            c.anim = c.gameObject.AddComponent<SkeletonAnimator>();
        });
        Host.RunSeconds(2.1f);
        m = Mat(slot.Attachment);
        Assert.Same(t1, m.mainTexture);
        Host.RunSeconds(1f);
        // About a second later the material shows the second texture, and the first one has been
        // destroyed.
        Assert.True(m.mainTexture == t2 && !t1);

        MeshAttachment mesh = new MeshAttachment("skirt")
        { Path = "sk", Bones = new[] { 1 }, Edges = new[] { 2 }, Triangles = new[] { 0 }, Vertices = new[] { 1f }, RegionUVs = new[] { 0f }, WorldVerticesLength = 6, HullLength = 3 };
        Slot meshSlot = skin.anim.skeleton.AddSlot("skirt", mesh);
        m = skin.ChangeMeshSkin("skirt", t2);
        MeshAttachment md = (MeshAttachment)meshSlot.Attachment;
        Func<MeshAttachment, object[]> fields = a => new object[] { a.Name, a.Path, a.Bones, a.Edges, a.Triangles, a.Vertices, a.RegionUVs, a.WorldVerticesLength, a.HullLength };
        // ChangeMeshSkin copies the mesh fields onto the new attachment and returns the material
        // that the attachment now uses; slot names that are not found give null from both change
        // methods.
        Assert.Equal(fields(mesh), fields(md));
        Assert.True(Mat(md) == m && m.mainTexture == t2);
        Assert.True(skin.ChangeMeshSkin("none", t2) == null && skin.ChangeRegionSkin("none", t2) == null);
    }

    [Fact]
    public void AnimEventSplitsItsString()
    {
        AnimEvent ae = TestScene.Create<AnimEvent>("Bone");
        // This call comes before any handler is subscribed, so it must not throw and it records
        // nothing.
        ae.OnAnimEvent(new AnimationEvent { stringParameter = "jump$x$y" });
        var got = new List<EventData>();
        ae.onDragonBoneEvent += got.Add;
        foreach (string s in new[] { "jump$left$UI/boing", "jump", "jump$$UI/boing", "" })
            ae.OnAnimEvent(new AnimationEvent { stringParameter = s, intParameter = 1, floatParameter = 2 });
        // The string is split on '$' into event name, string parameter and sound. Missing or empty
        // parts become empty strings, so "jump" gives "jump||", and the int and float parameters
        // pass through unchanged.
        Assert.Equal(new[] { "jump|left|UI/boing|1|2", "jump|||1|2", "jump||UI/boing|1|2", "|||1|2" },
            got.Select(d => string.Join("|", d.eventName, d.stringParam, d.sound, d.intParam, d.floatParam)));
    }

    [Fact]
    public void PageSoundsPlayEveryThirdCall()
    {
        ProbePage page = TestScene.Create<ProbePage>("Page");
        var played = AudioSource.played;
        for (int i = 0; i < 4; i++)
            page.PlayRandomSound();

        page.PlayAudio("UI/x");
        page.PlayAudio("UI/y", false);
        page.PlayRandomSound();
        // By these assertions, the four calls add two entries to the log, and the PlayRandomSound
        // call after the two PlayAudio calls adds none.
        Assert.Equal(new[] { "x", "y" }, played.Skip(2));
        page.PlayRandomSound();
        page.ResetSoundRandCount();
        page.PlayRandomSound();
        // The following call, the reset and one more call add two entries between them, bringing
        // the log to six.
        Assert.Equal(6, played.Count);

        page.SetSounds(new[] { "s/a", "s/b" });
        played.Clear();
        for (int i = 0; i < 8; i++)
            page.PlayRandomSoundImmediately();
        // With two sounds to choose from, no clip plays twice in a row over eight calls.
        Assert.DoesNotContain(true, played.Zip(played.Skip(1), (x, y) => x == y));
        page.SetSounds(new[] { "s/c" });
        page.PlayRandomSoundImmediately();
        page.PlayRandomSoundImmediately();
        // With only one sound set, the same clip is allowed to repeat.
        Assert.Equal(new[] { "c", "c" }, played.Skip(8));
        page.StopSound();
        Assert.False(page.GetComponent<AudioSource>().isPlaying);
    }
}
