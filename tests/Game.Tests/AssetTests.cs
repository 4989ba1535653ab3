using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
    // a page as a level makes it (preload from GamePageManager.Start); a popup reaching the view's protected loaders
    class ProbePage : GamePageManager
    {
        protected override void Init() { }
        protected override void OnLoadingRemoved() { }
    }

    class ProbePopUp : BasePopUp
    {
        public IEnumerator Replace(string url, SpriteRenderer sr, Action<Texture2D> cb) { return LoadSpriteAndReplace(url, sr, cb); }
        public IEnumerator Load(string url, Action<Texture2D> cb) { return LoadTexture(url, cb); }
    }

    static Sprite Whole(Texture2D t) { return Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f); }

    static void Reset()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
        BasePageManager.cachedSprite.Clear();
        BasePageManager.cachedTexture2D.Clear();
    }

    [Fact]
    public void PagePreloadFillsLoadedAndCachedAndReleasesOnLeave()
    {
        Reset();
        Sprite a = Whole(new Texture2D(4, 4)), held = Whole(new Texture2D(2, 2));
        Texture2D b = new Texture2D(4, 4), sheetTex = new Texture2D(8, 4);
        Resources.Register("tex/a", a);
        Resources.Register("tex/b", b);
        Resources.Register("sheet", new SpriteSheet { sprites = new[] { "s1", "s2" }.Select((n, i) =>
        { Sprite s = Sprite.Create(sheetTex, new Rect(i * 4, 0, 4, 4), Vector2.zero); s.name = n; return s; }).ToArray() });
        BasePageManager.loadedSprite["bg/door1.png"] = held;
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        ProbePage page = TestScene.Create<ProbePage>("Page", p =>
        {
            p.bgMusic = Resources.Load<AudioClip>("Music/bgm");
            p.preLoadTextures = new[]
            {
                new Asset { path = "tex/b", folder = AP.Resources, type = AT.Texture2D, cache = true },
                new Asset { path = "sheet", folder = AP.Resources, type = AT.Sprites },
                new Asset { path = "bg/room.png", pivot = new Vector2(0, 1), warpMode = BasePageManager.Wrap.Repeat },
                new Asset { path = "bg/light.png", type = AT.Texture2D, readable = true, cache = true },
                new Asset { path = "bg/none.png" },
                new Asset { path = "bg/door1.png" },
            };
            p.AddPreloadAssets(new List<Asset> { new Asset { path = "tex/a", folder = AP.Resources } });
        });
        Assert.Equal("tex/a", page.preLoadTextures[0].path);
        Assert.True(Host.RunUntil(() => AudioSource.played.Contains("bgm"), 1)); // completion plays bgMusic
        Console.SetOut(stdout);
        Assert.Contains("Couldn't open file", log.ToString());

        var ls = BasePageManager.loadedSprite; var lt = BasePageManager.loadedTexture2D;
        Assert.Same(a, ls["tex/a"]);
        Assert.Same(b, BasePageManager.cachedTexture2D["tex/b"]);
        Assert.Same(sheetTex, lt["sheet"]);
        Assert.Equal(new Rect(4, 0, 4, 4), ls["sheet/s2"].rect);
        Texture2D room = lt["bg/room.png"], light = BasePageManager.cachedTexture2D["bg/light.png"];
        Assert.Same(room, ls["bg/room.png"].texture);
        Assert.Equal(TextureWrapMode.Repeat, room.wrapMode);
        Assert.Equal(new Vector2(0, room.height), ls["bg/room.png"].pivot);
        Assert.Equal(TextureWrapMode.Clamp, light.wrapMode);
        Assert.False(ls.ContainsKey("bg/none.png") || lt.ContainsKey("tex/b") || BasePageManager.cachedSprite.ContainsKey("bg/light.png"));
        Assert.Same(held, ls["bg/door1.png"]);

        UnityEngine.Object.Destroy(page.gameObject);
        Host.Step();
        Assert.True(ls.Count == 0 && lt.Count == 0 && !room && !held && light && b);
        page.DestroyCached();
        Assert.True(BasePageManager.cachedTexture2D.Count == 0 && !light && !b);
    }

    [Fact]
    public void ViewPreloadsIntoItsOwnDictionariesAndReplacesSprites()
    {
        Reset();
        Sprite a = Whole(new Texture2D(4, 4));
        Resources.Register("tex/a", a);
        GameObject prefab = new GameObject("Pop", typeof(RectTransform));
        prefab.SetActive(false);
        ProbePopUp view = prefab.AddComponent<ProbePopUp>();
        view.container = new GameObject("container", typeof(RectTransform)).GetComponent<RectTransform>();
        view.container.SetParent(prefab.transform, false);
        view.preLoadTextures = new[]
        {
            new Asset { path = "tex/a", folder = AP.Resources },
            new Asset { path = "bg/room.png", type = AT.Texture2D, warpMode = BasePageManager.Wrap.Repeat },
            new Asset { path = "bg/none.png" },
        };
        Resources.Register("Pop", prefab);
        prefab.SetActive(true);

        view = BasePopUp.Show<ProbePopUp>("Pop");
        bool preloaded = false;
        view.OnPreloaded += () => preloaded = view.isPreloaded;
        Assert.True(Host.RunUntil(() => preloaded, 1));
        Assert.Same(a, view.loadedSprite["tex/a"]);
        Texture2D room = view.loadedTexture2D["bg/room.png"];
        Assert.Equal(TextureWrapMode.Repeat, room.wrapMode);
        Assert.False(view.loadedSprite.ContainsKey("bg/none.png") || BasePageManager.loadedSprite.ContainsKey("tex/a"));

        SpriteRenderer sr = new GameObject("sr").AddComponent<SpriteRenderer>();
        Texture2D old = new Texture2D(2, 2);
        sr.sprite = Whole(old);
        var got = new List<Texture2D>();
        view.StartCoroutine(view.Replace("bg/door2.png", sr, got.Add));
        view.StartCoroutine(view.Load("bg/door3.png", got.Add));
        Host.RunFrames(2);
        Assert.False(old);
        Assert.Same(got[0], sr.sprite.texture);
        Assert.True(got[0].name == "bg/door2.png" && got[1].name == "bg/door3.png" && got[0].wrapMode == TextureWrapMode.Clamp);
        view.StartCoroutine(view.Replace("bg/none.png", sr, got.Add));
        Host.RunFrames(2);
        Assert.True(got.Count == 3 && got[2] == null && !sr.sprite && !got[0]);

        UnityEngine.Object.Destroy(view.gameObject);
        Host.Step();
        Assert.True(view.loadedTexture2D.Count == 0 && !room);
    }

    [Fact]
    public void ClothesAndSkinsSwapTexturesIntoSlots()
    {
        Reset();
        SkeletonAnimation sk = new GameObject("Lisa").AddComponent<SkeletonAnimation>();
        RegionAttachment src = new RegionAttachment("necklace1")
        { Path = "n1", Width = 40, Height = 30, X = 3, Y = 4, Rotation = 15, ScaleX = 2, ScaleY = 0.5f, offset = new float[] { 1, 2, 3, 4, 5, 6, 7, 8 } };
        Slot slot = sk.skeleton.AddSlot("切图/necklace1", src);
        TestScene.Create<ChangeClothes>("Clothes", c => c.anim1 = sk);
        Host.RunFrames(2);
        RegionAttachment dest = (RegionAttachment)slot.Attachment;
        Assert.NotSame(src, dest);
        Assert.Equal(new object[] { "necklace1", "n1", 40f, 30f, 3f, 4f, 15f, 2f, 0.5f, src.offset },
            new object[] { dest.Name, dest.Path, dest.Width, dest.Height, dest.X, dest.Y, dest.Rotation, dest.ScaleX, dest.ScaleY, dest.offset });
        AtlasRegion region = (AtlasRegion)dest.RendererObject;
        Material m = (Material)region.page.rendererObject;
        Texture2D tex = (Texture2D)m.mainTexture;
        Assert.Equal(new WWW(ResManager.streamingAssetPath + "dress/necklace/9.png").texture.width, tex.width);
        Assert.False(slot.Visible);
        m.mainTexture = null;
        Host.Step();
        Assert.Same(tex, m.mainTexture);

        Texture2D t1 = new Texture2D(4, 4), t2 = new Texture2D(8, 8);
        slot.Attachment = src;
        ChangeSkin skin = TestScene.Create<ChangeSkin>("Skin", c =>
        {
            c.anim1 = sk; c.sprite1 = Whole(t1); c.sprite2 = Whole(t2);
            c.anim = c.gameObject.AddComponent<SkeletonAnimator>();
        });
        Host.RunSeconds(2.1f);
        m = (Material)((AtlasRegion)slot.Attachment.RendererObject).page.rendererObject;
        Assert.Same(t1, m.mainTexture);
        Host.RunSeconds(1f);
        Assert.True(m.mainTexture == t2 && !t1);

        MeshAttachment mesh = new MeshAttachment("skirt")
        { Path = "sk", Bones = new[] { 1 }, Edges = new[] { 2 }, Triangles = new[] { 0, 1, 2 }, Vertices = new[] { 1f }, RegionUVs = new[] { 0f, 1f }, WorldVerticesLength = 6, HullLength = 3 };
        Slot meshSlot = skin.anim.skeleton.AddSlot("skirt", mesh);
        m = skin.ChangeMeshSkin("skirt", t2);
        MeshAttachment md = (MeshAttachment)meshSlot.Attachment;
        Assert.Equal(new object[] { "skirt", "sk", mesh.Bones, mesh.Edges, mesh.Triangles, mesh.Vertices, mesh.RegionUVs, 6, 3, m },
            new object[] { md.Name, md.Path, md.Bones, md.Edges, md.Triangles, md.Vertices, md.RegionUVs, md.WorldVerticesLength, md.HullLength, ((AtlasRegion)md.RendererObject).page.rendererObject });
        Assert.Same(t2, m.mainTexture);
        Assert.Null(skin.ChangeMeshSkin("none", t2));
    }

    [Fact]
    public void AnimEventSplitsItsStringIntoNameParamAndSound()
    {
        Reset();
        AnimEvent ae = TestScene.Create<AnimEvent>("Bone");
        ae.SendMessage("OnAnimEvent", new AnimationEvent { stringParameter = "jump$x$y" }); // no listener: nothing happens
        var got = new List<EventData>();
        ae.onDragonBoneEvent += got.Add;
        foreach (string s in new[] { "jump$left$UI/boing", "jump", "jump$$UI/boing", "" })
            ae.SendMessage("OnAnimEvent", new AnimationEvent { stringParameter = s, intParameter = 2, floatParameter = 0.5f });
        Assert.Equal(new[] { "jump|left|UI/boing|2|0.5", "jump|||2|0.5", "jump||UI/boing|2|0.5", "|||2|0.5" },
            got.Select(d => string.Join("|", d.eventName, d.stringParam, d.sound, d.intParam, d.floatParam.ToString(System.Globalization.CultureInfo.InvariantCulture))));
    }

    [Fact]
    public void PageSoundsPlayRandomlyEveryRandCountthCall()
    {
        Reset();
        ProbePage page = TestScene.Create<ProbePage>("Page");
        Host.Step();
        var played = AudioSource.played;
        played.Clear();
        for (int i = 0; i < 4; i++) page.PlayRandomSound(); // plays on the first and the fourth call
        Assert.Equal(2, played.Count);
        Assert.True(played.All(n => n.StartsWith("common ")));

        page.PlayAudio("UI/x"); // counts: 1
        page.PlayAudio("UI/y", false);
        page.PlayRandomSound(); // 2: silent
        Assert.Equal(new[] { "x", "y" }, played.Skip(2));
        page.PlayRandomSound(); // 3: plays
        page.PlayRandomSound(); // 1: silent
        page.ResetSoundRandCount();
        page.PlayRandomSound(); // plays at once
        Assert.Equal(6, played.Count);

        page.SetSounds(new[] { "s/a", "s/b" });
        played.Clear();
        for (int i = 0; i < 8; i++) page.PlayRandomSoundImmediately();
        Assert.Equal(8, played.Count);
        Assert.True(played.Zip(played.Skip(1), (x, y) => x != y).All(d => d) && played.All(n => n == "a" || n == "b"));
        page.SetSounds(new[] { "s/c" });
        page.PlayRandomSoundImmediately();
        page.PlayRandomSoundImmediately();
        Assert.Equal(new[] { "c", "c" }, played.Skip(8));
        AudioSource source = page.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        page.StopSound();
        Assert.False(source.isPlaying);
    }
}
