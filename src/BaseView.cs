/*
 * Per-view version of the page preloader. It loads BasePageManager.Asset entries into this
 * instance's own dictionaries and raises OnPreloaded when every entry has finished. Loading
 * follows the same counter scheme: StartPreLoad starts one LoadAsset coroutine per entry, and the
 * coroutine that brings m_loadIndex up to m_loadTotal calls PreLoadComplete. The cache flag is
 * ignored here, and everything loaded is destroyed in OnDestroy. Two protected coroutines fetch
 * single images from StreamingAssets on demand. They hand back the texture through a callback and
 * keep it out of the dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseView : MonoBehaviour
{
    [Header("预加载的资源")]
    public BasePageManager.Asset[] preLoadTextures;
    /// <summary>
    /// Incremented by each LoadAsset coroutine as it ends, and compared against m_loadTotal.
    /// </summary>
    private int m_loadIndex;
    private int m_loadTotal;

    private bool m_IsPreLoaded;

    /// <summary>
    /// Instance dictionaries, keyed like BasePageManager's, so each view owns and frees its own
    /// assets.
    /// </summary>
    public Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
    public Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();

    public bool isPreloaded
    {
        get
        {
            return m_IsPreLoaded;
        }
    }

    /// <summary>
    /// Raised once PreLoadComplete runs. It fires immediately inside StartPreLoad when there are no
    /// entries, so subscribe before calling StartPreLoad.
    /// </summary>
    public event Action OnPreloaded;

    /// <summary>
    /// 开始预加载
    /// </summary>
    public virtual void StartPreLoad()
    {
        // An empty or null list goes straight to completion.
        if (preLoadTextures != null && preLoadTextures.Length > 0)
        {
            m_loadTotal = preLoadTextures.Length;
            foreach (BasePageManager.Asset item in preLoadTextures)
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
    /// 预加载具体资源
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    private IEnumerator LoadAsset(BasePageManager.Asset asset)
    {
        if (asset.folder == BasePageManager.AssetPath.Resources)
        {
            switch (asset.type)
            {
                case BasePageManager.AssetType.Sprite:
                    // Every entry goes to the loaded dictionaries, whatever its cache flag says.
                    if (!loadedSprite.ContainsKey(asset.path))
                    {
                        ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);
                        yield return rr;
                        if (rr.isDone)
                        {
                            loadedSprite[asset.path] = rr.asset as Sprite;
                        }
                    }
                    break;
                case BasePageManager.AssetType.Texture2D:
                    if (!loadedTexture2D.ContainsKey(asset.path))
                    {
                        ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);
                        yield return rr;
                        if (rr.isDone)
                        {
                            loadedTexture2D[asset.path] = rr.asset as Texture2D;
                        }
                    }

                    break;
                // Slices are keyed "path/spriteName", and the sheet texture is taken from the
                // first slice and stored under the path.
                case BasePageManager.AssetType.Sprites:
                    if (!loadedTexture2D.ContainsKey(asset.path))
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
            // Counted whether or not anything was loaded.
            m_loadIndex++;
        }
        else
        {
            bool check = true;
            // Sprites entries keep check true, so they are fetched but not stored by the switch
            // below.
            if (asset.type == BasePageManager.AssetType.Texture2D)
            {
                if (loadedTexture2D.ContainsKey(asset.path))
                {
                    check = false;
                }
            }
            else if (asset.type == BasePageManager.AssetType.Sprite)
            {
                if (loadedSprite.ContainsKey(asset.path))
                {
                    check = false;
                }
            }

            if (check)
            {
                WWW www = new WWW(ResManager.streamingAssetPath + asset.path);
                yield return www;
                if (www.error == null || www.error.Length == 0)
                {
                    switch (asset.type)
                    {
                        case BasePageManager.AssetType.Sprite:
                        case BasePageManager.AssetType.Texture2D:
                            Texture2D t = null;
                            if (asset.readable)
                            {
                                t = www.texture;
                            }
                            else
                            {
                                t = www.textureNonReadable;
                            }
                            // Repeat only when asked for, otherwise clamp. Filtering is always
                            // bilinear.
                            t.wrapMode = asset.warpMode == BasePageManager.Wrap.Repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
                            t.filterMode = FilterMode.Bilinear;
                            // The texture is stored even for Sprite entries, so OnDestroy destroys
                            // it alongside the sprite.
                            loadedTexture2D[asset.path] = t;
                            if (asset.type == BasePageManager.AssetType.Sprite)
                            {
                                // The sprite spans the full texture at 100 pixels per unit, with
                                // the entry's pivot and mesh type.
                                Sprite s = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), asset.pivot, 100, 0, asset.meshType);
                                loadedSprite[asset.path] = s;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // On a failed download the error is printed, the count still advances, and
                    // completion can still happen.
                    print(www.error);
                }
                www.Dispose();
            }

            m_loadIndex++;
        }
        // The final finisher waits 0.1 seconds, then completes. For example, with two entries, the
        // second one to finish sees 2 == 2.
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

    protected virtual void PreLoadComplete()
    {
        m_IsPreLoaded = true;
        if (OnPreloaded != null)
        {
            OnPreloaded();
        }
    }

    /// <summary>
    /// 组件销毁时加载回的资源
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Only full-texture sprites are destroyed. Slices of a sheet are skipped, and the sheet
        // texture itself goes in the loop below.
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
        loadedSprite.Clear();
        loadedTexture2D.Clear();
    }

    /// <summary>
    /// 在线加载自定义图片，不添加到缓存中
    /// </summary>
    /// <param name="url"></param>
    /// <param name="sr"></param>
    /// <param name="callBack">是否加载成功</param>
    /// <returns></returns>
    protected IEnumerator LoadSpriteAndReplace(string url, SpriteRenderer sr, Action<Texture2D> callBack = null)
    {
        // URL is the StreamingAssets prefix joined to url. The resulting texture is not put in
        // loadedTexture2D, so OnDestroy will not free it.
        WWW www = new WWW(ResManager.streamingAssetPath + url);
        yield return www;
        if (www.isDone)
        {

            if (sr != null)
            {
                // The current sprite and its texture are destroyed before replacement, unless the
                // sprite is packed or has no texture. In those cases the reference is only
                // cleared.
                if (sr.sprite != null && !sr.sprite.packed && sr.sprite.texture != null)
                {
                    DestroyImmediate(sr.sprite.texture, false);
                    DestroyImmediate(sr.sprite, false);
                }
                else
                {
                    sr.sprite = null;
                }
            }

            // The old sprite is removed before this success check, so a failed download leaves the
            // renderer without a sprite.
            if (www.error == null || www.error.Length == 0)
            {
                Texture2D t = www.textureNonReadable;
                t.wrapMode = TextureWrapMode.Clamp;
                if (sr != null)
                {
                    // Full-rect, centred sprite at 100 pixels per unit.
                    sr.sprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
                }
                // Naming the texture after its url lets it be identified later.
                t.name = url;
                if (callBack != null)
                {
                    callBack(t);
                }
            }
            else
            {
                if (callBack != null)
                {
                    // A null argument tells the caller the download failed.
                    callBack(null);
                }
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Same download as LoadSpriteAndReplace without touching any renderer. The caller receives the
    /// texture, or null on error, and keeps ownership of it.
    /// </summary>
    protected IEnumerator LoadTexture(string url, Action<Texture2D> callBack = null)
    {
        WWW www = new WWW(ResManager.streamingAssetPath + url);
        yield return www;
        if (www.isDone)
        {
            if (www.error == null || www.error.Length == 0)
            {
                Texture2D t = www.textureNonReadable;
                t.wrapMode = TextureWrapMode.Clamp;
                t.name = url;
                if (callBack != null)
                {
                    callBack(t);
                }
            }
            else
            {
                if (callBack != null)
                {
                    callBack(null);
                }
            }
        }
        www.Dispose();
    }

}
