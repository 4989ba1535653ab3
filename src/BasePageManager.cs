/*
 * Preloads a configurable list of images from Resources or StreamingAssets into static
 * dictionaries, then marks the page ready and starts its background music. StartPreLoad launches
 * one LoadAsset coroutine per Asset entry, and each coroutine counts itself finished in
 * m_loadIndex. The coroutine that brings the count up to m_loadTotal calls PreLoadComplete. Each
 * entry's cache flag picks its store. The loaded dictionaries are destroyed and emptied by
 * DestroyLoaded when the component is destroyed, while the cached ones stay until DestroyCached is
 * called. The dictionaries are static, so every BasePageManager and anything else in the process
 * sees the same entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//名称	BasePageManager
//描述	游戏页面资源加载及缓存管理基类
using UnityEngine.UI;

public class BasePageManager : MonoBehaviour
{
    /// <summary>
    /// Keys are the asset path, or "path/spriteName" for entries loaded as Sprites. DestroyLoaded
    /// empties this dictionary, and OnDestroy calls DestroyLoaded.
    /// </summary>
    public static Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();

    public static Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The cached pair survives OnDestroy, and in this file only DestroyCached empties it.
    /// </summary>
    public static Dictionary<string, Sprite> cachedSprite = new Dictionary<string, Sprite>();

    public static Dictionary<string, Texture2D> cachedTexture2D = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Resources entries load through the Resources API. StreamingAssets entries are fetched with
    /// WWW from ResManager.streamingAssetPath followed by the asset path.
    /// </summary>
    public enum AssetPath
    {
        StreamingAssets,
        Resources
    }

    /// <summary>
    /// Sprites loads every sprite found under the path, such as the slices of one sheet, rather
    /// than a single asset.
    /// </summary>
    public enum AssetType
    {
        Sprite,
        Texture2D,
        Sprites
    }

    /// <summary>
    /// Only textures fetched from StreamingAssets get this wrap mode. Resources assets keep their
    /// import settings.
    /// </summary>
    public enum Wrap
    {
        Clamp,
        Repeat
    }

    /// <summary>
    /// One preload entry, serializable so it can be edited as an element of preLoadTextures in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class Asset
    {
        public string path;

        public AssetPath folder;

        public AssetType type;

        /// <summary>
        /// meshType, readable, warpMode and pivot are only read on the StreamingAssets path.
        /// </summary>
        public SpriteMeshType meshType;

        public bool readable;

        /// <summary>
        /// True stores the result in cachedSprite/cachedTexture2D, and false stores it in
        /// loadedSprite/loadedTexture2D.
        /// </summary>
        public bool cache;

        public Wrap warpMode;

        /// <summary>
        /// Normalized pivot passed to Sprite.Create, where (0.5, 0.5) is the centre of the image.
        /// </summary>
        public Vector2 pivot = Vector2.one * 0.5f;
    }

    /// <summary>
    /// Static, so values put here outlive any single page instance.
    /// </summary>
    public static Dictionary<string, object> sharedData = new Dictionary<string, object>();

    public AudioClip bgMusic;

    [Header("预加载的资源")]
    public Asset[] preLoadTextures;

    /// <summary>
    /// Counts LoadAsset coroutines that have finished, whether the load succeeded, failed or was
    /// skipped.
    /// </summary>
    private int m_loadIndex;

    /// <summary>
    /// Set from the preLoadTextures length when StartPreLoad runs.
    /// </summary>
    private int m_loadTotal;

    /// <summary>
    /// 是否预加载完成
    /// </summary>
    private bool m_preLoaded;

    public bool preLoaded
    {
        get
        {
            return m_preLoaded;
        }
    }

    /// <summary>
    /// 开始预加载
    /// </summary>
    public virtual void StartPreLoad()
    {
        if (ResManager.Instance)
        {
        }
        // With nothing to load, completion happens at once, inside this call.
        if(preLoadTextures != null && preLoadTextures.Length > 0)
        {
            m_loadTotal = preLoadTextures.Length;
            // All coroutines start together and run interleaved. The order in which they finish
            // does not matter, because completion is decided by the shared counter.
            foreach(Asset item in preLoadTextures)
            {
                StartCoroutine(LoadAsset(item));
            }
        }
        else
        {
            PreLoadComplete();
        }
    }

    /// <summary>
    /// Puts the given assets ahead of the existing entries and also modifies the caller's list. It
    /// must run before StartPreLoad, which reads the array length into m_loadTotal.
    /// </summary>
    public void AddPreloadAssets(List<Asset> assets)
    {
        assets.AddRange(preLoadTextures);
        preLoadTextures = assets.ToArray();
    }

    /// <summary>
    /// 预加载具体资源
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    private IEnumerator LoadAsset(Asset asset)
    {
        // Resources branch. A path already present in the target dictionary is not reloaded but
        // still counts toward the total.
        if (asset.folder == AssetPath.Resources)
        {
            switch (asset.type)
            {
                case AssetType.Sprite:
                    if (asset.cache)
                    {
                        if (!cachedSprite.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);
                            yield return rr;
                            // If Resources finds nothing at the path, rr.asset is null, and null
                            // is stored under the key.
                            if (rr.isDone)
                            {
                                cachedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    } 
                    else if(!loadedSprite.ContainsKey(asset.path))
                    {
                        ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);
                        yield return rr;
                        if (rr.isDone)
                        {
                            loadedSprite[asset.path] = rr.asset as Sprite;
                        }
                    }
                    break;
                case AssetType.Texture2D:
                    if (asset.cache)
                    {
                        if (!cachedTexture2D.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);
                            yield return rr;
                            if (rr.isDone)
                            {
                                cachedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    }
                    else if (!loadedTexture2D.ContainsKey(asset.path))
                    {
                        ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);
                        yield return rr;
                        if (rr.isDone)
                        {
                            loadedTexture2D[asset.path] = rr.asset as Texture2D;
                        }
                    }

                    break;
                case AssetType.Sprites:
                    // For path "ui/icons" holding sprites "a" and "b", the keys "ui/icons/a" and
                    // "ui/icons/b" are added, and the texture of the first sprite is stored under
                    // "ui/icons". Whether to load is decided by the texture dictionary, not the
                    // sprite one.
                    if (asset.cache)
                    {
                        if(!cachedTexture2D.ContainsKey(asset.path))
                        {
                            Sprite[] sprites = Resources.LoadAll<Sprite>(asset.path);
                            for (int i = 0; i < sprites.Length; i++)
                            {
                                cachedSprite[asset.path + "/" + sprites[i].name] = sprites[i];
                            }
                            cachedTexture2D[asset.path] = sprites[0].texture;
                        }
                    }
                    else if (!loadedTexture2D.ContainsKey(asset.path))
                    {
                        Sprite[] sprites = Resources.LoadAll<Sprite>(asset.path);
                        for (int i = 0; i < sprites.Length; i++)
                        {
                            loadedSprite[asset.path + "/" + sprites[i].name] = sprites[i];
                        }
                        loadedTexture2D[asset.path] = sprites[0].texture;
                    }

                    break;
                default:
                    break;
            }
            // Counted here for every Resources entry, whichever case ran.
            m_loadIndex++;
        }
        else
        {
            // Skips the download when a Sprite or Texture2D entry already has its key in the
            // chosen dictionary. For Sprites the flag stays true, so the file is still fetched,
            // but the switch below stores nothing for that type.
            bool check = true;
            if (asset.cache)
            {
                if (asset.type == AssetType.Texture2D)
                {
                    if (cachedTexture2D.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite)
                {
                    if (cachedSprite.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
            }
            else
            {
                if (asset.type == AssetType.Texture2D)
                {
                    if (loadedTexture2D.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite)
                {
                    if (loadedSprite.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
            }
            if (check)
            {
                // The URL is the ResManager prefix joined directly to asset.path, so any separator
                // has to be part of one of them.
                WWW www = new WWW(ResManager.streamingAssetPath + asset.path);
                yield return www;
                // A null or empty error string counts as success.
                if (www.error == null || www.error.Length == 0)
                {
                    switch (asset.type)
                    {
                        case AssetType.Sprite:
                        case AssetType.Texture2D:
                            Texture2D t = null;
                            // readable selects the WWW texture copy whose pixels can be read from
                            // script. Otherwise the non-readable variant is used.
                            if(asset.readable)
                            {
                                t = www.texture;
                            }
                            else
                            {
                                t = www.textureNonReadable;
                            }
                            // Repeat only when asked for. Every other value clamps, and filtering
                            // is always bilinear.
                            t.wrapMode = asset.warpMode == Wrap.Repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
                            t.filterMode = FilterMode.Bilinear;
                            if(asset.cache)
                            {
                                cachedTexture2D[asset.path] = t;

                            } else
                            {
                                loadedTexture2D[asset.path] = t;
                            }
                            
                            // A Sprite entry also leaves its texture in the texture dictionary
                            // under the same path. The sprite covers the whole texture at 100
                            // pixels per unit with no extrusion.
                            if (asset.type == AssetType.Sprite)
                            {
                                Sprite s = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), asset.pivot, 100, 0, asset.meshType);
                                if (asset.cache)
                                {
                                    cachedSprite[asset.path] = s;

                                }
                                else
                                {
                                    loadedSprite[asset.path] = s;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // On failure only the error is printed and nothing is stored, but the counter
                    // below still advances, so preloading can still complete.
                    print(www.error);
                }
                www.Dispose();
            }

            // Counted for every StreamingAssets entry, including ones skipped because their key
            // was already present.
            m_loadIndex++;
        }
        // With three entries, whichever coroutine raises m_loadIndex to 3 waits 0.1 seconds and
        // then calls PreLoadComplete. The others just end.
        if (m_loadIndex == m_loadTotal)
        {
            yield return new WaitForSeconds(0.1f);
            PreLoadComplete();
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Subclasses overriding this should call the base so that preLoaded turns true and the music
    /// starts.
    /// </summary>
    protected virtual void PreLoadComplete()
    {
        m_preLoaded = true;
        // The clip, together with true, is handed to AudioManager.Instance.PlayBgMusic, and only
        // when a clip is assigned.
        if(bgMusic)
        {
            AudioManager.Instance.PlayBgMusic(bgMusic, true);
        }
    }

    protected virtual void OnDestroy()
    {
        DestroyLoaded();
    }

    /// <summary>
    /// Only sprites whose rect covers their whole texture are destroyed. A 64x64 slice of a 512x512
    /// sheet is skipped, and its sheet texture is destroyed through loadedTexture2D if it was
    /// stored there.
    /// </summary>
    public void DestroyLoaded()
    {
        foreach (var item in loadedSprite.Values)
        {
            if (item != null)
            {
                if (item.textureRect.width == item.texture.width && item.textureRect.height == item.texture.height)
                {
                    DestroyImmediate(item);
                }
            }
        }
        foreach (var item in loadedTexture2D.Values)
        {
            if (item != null)
            {
                DestroyImmediate(item);
            }
        }
        // Emptied after destroying, so later lookups miss and reload instead of returning
        // destroyed objects.
        loadedSprite.Clear();
        loadedTexture2D.Clear();
    }

    /// <summary>
    /// Same rule as DestroyLoaded, applied to the cached pair.
    /// </summary>
    public void DestroyCached()
    {
        foreach (var item in cachedSprite.Values)
        {
            if (item != null)
            {
                if (item.textureRect.width == item.texture.width && item.textureRect.height == item.texture.height)
                {
                    DestroyImmediate(item);
                }
            }
        }
        foreach (var item in cachedTexture2D.Values)
        {
            if (item != null)
            {
                DestroyImmediate(item);
            }
        }
        cachedSprite.Clear();
        cachedTexture2D.Clear();
    }

}
