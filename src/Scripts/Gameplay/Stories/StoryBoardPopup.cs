/*
 * Shows a timed story-board popup: a background image and a text image loaded through the
 * BasePopUp preload list, plus music. The popup closes itself after soundTime seconds.
 * ShowStoryBoard creates it and assigns the URLs and sound that Start, OnStart and OnShow read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class StoryBoardPopup : BasePopUp
{
    public RawImage bg;
    public RawImage txtInfo;

    [HideInInspector]
    public string bgUrl;
    [HideInInspector]
    public string txtInfoUrl;
    [HideInInspector]
    public string sound;
    [HideInInspector]
    public float soundTime;

    protected override IEnumerator Start()
    {
        // Both URLs are appended to any preload list already set, so bgUrl and txtInfoUrl need to
        // be assigned before Start runs.
        List<BasePageManager.Asset> assets = new List<BasePageManager.Asset>(preLoadTextures);
        assets.Add(new BasePageManager.Asset()
        {
            path = bgUrl,
            type = BasePageManager.AssetType.Texture2D
        });

        assets.Add(new BasePageManager.Asset()
        {
            path = txtInfoUrl,
            type = BasePageManager.AssetType.Texture2D
        });

        preLoadTextures = assets.ToArray();

        // The base coroutine is returned rather than yielded, so it loads the extended list.
        return base.Start();
    }

    protected override void OnStart()
    {
        // The background is applied only when its texture is in the loaded set, while the text
        // image is indexed directly.
        if (loadedTexture2D.ContainsKey(bgUrl))
        {
            bg.texture = loadedTexture2D[bgUrl];
        }

        txtInfo.texture = loadedTexture2D[txtInfoUrl];
        txtInfo.SetNativeSize();

        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        AudioManager.Instance.PlayMusic(sound);

        Invoke("Close", soundTime);
    }

    public static StoryBoardPopup ShowStoryBoard(string bgurl, string txtInfoUrl, string sound, float soundTime)
    {
        var p = Show<StoryBoardPopup>("StoryBoardPopup");

        p.bgUrl = bgurl;
        p.txtInfoUrl = txtInfoUrl;
        p.sound = sound;
        p.soundTime = soundTime;

        return p;
    }

    public override void Close()
    {
        // Cancelling the pending timed Close keeps an early manual close from being followed by a
        // second Close.
        CancelInvoke("Close");
        base.Close();

        AudioManager.Instance.StopMusicByPath(sound);
    }
}
