/*
 * Plays the Level 2 cutscene as a tap-driven dialogue between the Spine characters lisa and
 * phoebe1 and the Animator on lisa2, then unlocks map level 3 and returns to the map. Once the
 * scene lock closes, ShowAnim starts and plays one step chosen by m_step. Each tap on skip runs
 * OnClickSkip, which stops that coroutine and starts ShowAnim again, so the next step plays. The
 * steps and the skip handler share m_step, m_skip and m_showAnim. Sprites for the door view load
 * in step 1 and are destroyed in step 11.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Spine.Unity;
using UnityEngine.SceneManagement;
using DG.Tweening;
public class Level2PageManager : GamePageManager
{
    [Space()]
    public SpriteRenderer bg1;
    /// <summary>
    /// bg2, the three doors, room and Light get their sprites at runtime from OnStartLoadTexture
    /// and lose them again in OnRemoveTexture; bg1 is set in Init.
    /// </summary>
    [Space()]
    public SpriteRenderer bg2;
    [Space()]
    public SpriteRenderer door1;
    [Space()]
    public SpriteRenderer door2;
    [Space()]
    public SpriteRenderer door3;
    [Space()]
    public SpriteRenderer room;
    [Space()]
    public SpriteRenderer Light;
    //前景
    public Transform lisa1;
    public Transform lisa2;
    public Transform jack;
    /// <summary>
    /// These two containers are swapped as whole groups: step 8 hides container1 and shows
    /// container2, and step 11 swaps them back.
    /// </summary>
    public Transform container1;
    public Transform container2;

    public AudioClip bgm2;

    public SkeletonAnimation lisa;
    public SkeletonAnimation phoebe1;
    public Transform btnSkip;
    public RectTransform talkUI;
    /// <summary>
    /// ShowAnim hides all three arrows at the start of every step. It then shows arrow1 for lisa's
    /// Spine lines and arrow2 for phoebe1's lines and lisa2's Animator lines; arrow3 is only ever
    /// hidden.
    /// </summary>
    public RectTransform arrow1;
    public RectTransform arrow2;
    public RectTransform arrow3;
    public Text text;


    private Animator lisaAni1;
    /// <summary>
    /// Fetched in Init from lisa2; steps 8 to 10 play it by state name rather than through Spine.
    /// </summary>
    private Animator lisaAni2;
    private Animator phoebeAni;

    /// <summary>
    /// Gate for OnClickSkip. It is false until a step's line has started, and OnClickSkip clears it
    /// before it restarts ShowAnim, so taps during a step's opening wait or a second tap before the
    /// next line begins are ignored.
    /// </summary>
    bool m_skip = false;
    /// <summary>
    /// The step the next ShowAnim call will play, from 1 to 18. Most branches raise it before their
    /// first yield, so a skip in the middle of a line still moves on to the next step.
    /// </summary>
    int m_step = 1;
    /// <summary>
    /// The running ShowAnim enumerator, kept so OnClickSkip can stop exactly this coroutine before
    /// it starts a fresh one.
    /// </summary>
    IEnumerator m_showAnim;

    protected override void Init()
    {
        // The room background comes from sprites preloaded by the base class, keyed by path; the
        // door-view sprites load later.
        bg1.sprite = loadedSprite["bg/Jackroombg.png"];
        lisaAni2 = lisa2.GetComponent<Animator>();

        // Both characters start on a looping idle so they breathe until their first line.
        lisa.loop = true;
        lisa.AnimationName = "breathe1";
        phoebe1.loop = true;
        phoebe1.AnimationName = "breathe1";

    }

    protected override void OnLoadingRemoved()
    {
		ModuleManager.Instance.EnterModule("salon2.0_core_animation", false );
		// ShowAnim starts only from this callback, after the module is entered and the scene lock
		// has been shown.
		ShowSceneLock("Level2", () =>
        {
            // The enumerator must be stored here because OnClickSkip calls StopCoroutine on
            // m_showAnim.
            StartCoroutine(m_showAnim = ShowAnim());
        });
    }

    /// <summary>
    /// Each call runs a single branch for the current m_step. It hides the arrows, shows the
    /// speaker's arrow, types the line, plays the voice clip and the non-looping Spine clip, and
    /// then returns the speaker to idle once the wait has passed. Whether the next step comes after
    /// a tap or after a wait depends only on OnClickSkip.
    /// </summary>
    IEnumerator ShowAnim()
    {
        arrow1.gameObject.SetActive(false);
        arrow2.gameObject.SetActive(false);
        arrow3.gameObject.SetActive(false);

        if (m_step == 1)
        {
            // m_skip is still false here, so the skip button does nothing for roughly the first
            // two seconds.
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(2f);
            // Loading starts here so the door-view sprites are likely in place before step 8 shows
            // container2.
            OnStartLoadTexture();
            m_step = 2;
            talkUI.gameObject.SetActive(true);
            // Setting loop to false before the clip name plays the line once. After the wait, loop
            // is set back to true on the idle.
            lisa.loop = false;
            lisa.AnimationName = "LV.2-1-Hey! Phoebe!";
            arrow1.gameObject.SetActive(true);
            text.DOText("Hey, Phoebe!!", 1f);

            m_skip = true;
            AudioManager.Instance.PlayMusic("Level2/lisa1");

            yield return new WaitForSeconds(1.5f);
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
        }
        else if (m_step == 2)
        {
            // Each later step first forces the previous speaker back to idle and stops that
            // speaker's clips, because a skip may have cut them off in the middle of a line.
            m_step = 3;
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/lisa1");
            // The text types over 6 seconds, while the voice is split into two clips that play 4
            // seconds and then 2.8 seconds apart.
            text.DOText("Hi, Lisa. Oh my girl! What are you \nwearing?! Why don’t you wear the\n dress I picked for you!!!",6f);
            m_skip = true;
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-1-Hi,Lisa";
            arrow2.gameObject.SetActive(true);
            AudioManager.Instance.PlayMusic("Level2/phoebe1");
            yield return new WaitForSeconds(4f);
            phoebe1.AnimationName = "LV.2-2-Why don't you wear the dress";
            AudioManager.Instance.PlayMusic("Level2/phoebe2");

            yield return new WaitForSeconds(2.8f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 3)
        {
            m_step = 4;
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/phoebe1");
            AudioManager.Instance.StopMusicByPath("Level2/phoebe2");
            arrow1.gameObject.SetActive(true);
            text.DOText("I spent too much time to bake this\n cake!! Don’t have time!",3f);
            m_skip = true;
            lisa.loop = false;
            lisa.AnimationName = "LV.2-2-I spent too much time";
            AudioManager.Instance.PlayMusic("Level2/lisa2");

            yield return new WaitForSeconds(3f);
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
        }
        else if (m_step == 4)
        {
            m_step = 5;
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/lisa2");
            arrow2.gameObject.SetActive(true);
            text.DOText("Gosh!! It’s Jack’s birthday! You should dress like a super star to shut other \npeople off!! You know!",6f);
            m_skip = true;
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-3-Gosh! It's Jack's birthday";
            AudioManager.Instance.PlayMusic("Level2/phoebe3");
            yield return new WaitForSeconds(5.7f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 5)
        {
            m_step = 6;
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/phoebe3");
            arrow1.gameObject.SetActive(true);
            text.DOText("ok ok I am sorry…...Where is jack? \nI need to give him the cake!", 5.5f );
            m_skip = true;
            lisa.loop = false;
            lisa.AnimationName = "LV.2-3-ok ok I am sorry";
            AudioManager.Instance.PlayMusic("Level2/lisa3");
            yield return new WaitForSeconds(3.2f);
            lisa.AnimationName = "LV.2-4-Where is Jack";
            AudioManager.Instance.PlayMusic("Level2/lisa4");
            yield return new WaitForSeconds(2.5f);
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
        }
        else if (m_step == 6)
        {
            m_step = 7;
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/lisa3");
            AudioManager.Instance.StopMusicByPath("Level2/lisa4");

            arrow2.gameObject.SetActive(true);
            text.DOText(" I saw him went upstairs 10 min ago. \nProbably in his room.",4f);
            m_skip = true;
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-4-I saw him went upstairs";
            AudioManager.Instance.PlayMusic("Level2/phoebe4");
            yield return new WaitForSeconds(4.1f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 7)
        {
            m_step = 8;
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/phoebe4");
            arrow1.gameObject.SetActive(true);
            text.DOText("Ok. See you later!",1.5f );
            m_skip = true;
            lisa.loop = false;
            lisa.AnimationName = "LV.2-5-ok.see you later!";
            AudioManager.Instance.PlayMusic("Level2/lisa5");
            yield return new WaitForSeconds(2.5f);
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
        }


        else if (m_step == 8)
        {
            m_step = 9;
            lisa.loop = true;
            lisa.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/lisa5");
            // From here the door view is on screen and the Spine characters are hidden with
            // container1. Steps 8 and 9 start their lines with no wait and stay until the next
            // tap.
            container1.gameObject.SetActive(false);
            container2.gameObject.SetActive(true);
            AudioManager.Instance.PlayBgMusic(bgm2);
            arrow2.gameObject.SetActive(true);
            text.DOText("Oh, the door is not close. I can heard \nJack’s voice. He is in the room. ", 4f);
            m_skip = true;
            lisaAni2.Play("Level2_6");
            AudioManager.Instance.PlayMusic("Level2/lisa6");
        }
        else if (m_step == 9)
        {
            m_step = 10;
            AudioManager.Instance.StopMusicByPath("Level2/lisa6");
            container1.gameObject.SetActive(false);
            container2.gameObject.SetActive(true);
            AudioManager.Instance.PlayBgMusic(bgm2);
            arrow2.gameObject.SetActive(true);
            text.DOText("But seems with another person.", 3f);
            m_skip = true;

            lisaAni2.Play("Level2_7");
            AudioManager.Instance.PlayMusic("Level2/lisa7");
        }
        else if (m_step == 10)
        {
            m_step = 11;
            AudioManager.Instance.StopMusicByPath("Level2/lisa7");
            talkUI.gameObject.SetActive(false);
            // The zoom to 1.5 takes 0.2 seconds, then door1 and door2 each fade out over 0.1
            // seconds in turn, 0.4 seconds in all. The move on Y runs beside the sequence rather
            // than inside it. m_skip stays false through the 1.2-second wait, so taps are ignored
            // during the zoom.
            Sequence seq = DOTween.Sequence();
            seq.Append(container2.DOScale(1.5f, 0.2f));
            seq.Append(door1.DOFade(0f, 0.1f));
            seq.Append(door2.DOFade(0f, 0.1f));
            seq.Play();
            container2.DOLocalMoveY(-1.5f, 0.2f);
            yield return new WaitForSeconds(1.2f);
            talkUI.gameObject.SetActive(true);

            arrow2.gameObject.SetActive(true);
            text.DOText("OMG!! It’s Jack & Barbara! What are \nthey doing?!!! Are they kissing?!!!!", 7f);
            m_skip = true;
            lisaAni2.Play("Level2_8");
            AudioManager.Instance.PlayMusic("Level2/lisa8");
            // lisa9 starts 4 seconds into the 7-second typing of the line, replacing lisa8 in the
            // Animator.
            yield return new WaitForSeconds(4f);
            lisaAni2.Play("Level2_9");
            AudioManager.Instance.PlayMusic("Level2/lisa9");

        }
        else if (m_step == 11)
        {
            m_step = 12;
            AudioManager.Instance.StopMusicByPath("Level2/lisa8");
            AudioManager.Instance.StopMusicByPath("Level2/lisa9");
            // Back to the first view. The door-view sprites are no longer shown, so their textures
            // are freed at this point.
            container1.gameObject.SetActive(true);
            container2.gameObject.SetActive(false);
            OnRemoveTexture();
            arrow2.gameObject.SetActive(true);
            text.DOText("Lisa, what’s going on? Why are you \ncrying?!",3.5f );
            m_skip = true;
            lisa.loop = true;
            // From here lisa idles on breathe4 instead of breathe1, and every later step restores
            // breathe4.
            lisa.AnimationName = "breathe4";
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-5-Lisa,What's going on";
            AudioManager.Instance.PlayMusic("Level2/phoebe5");
            yield return new WaitForSeconds(2.8f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 12)
        {
            m_step = 13;
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/phoebe5");
            arrow1.gameObject.SetActive(true);
            text.DOText("I saw Jack kissing Barbara in his \nroom…..", 9f );
            m_skip = true;
            lisa.loop = false;
            lisa.AnimationName = "LV.2-10-I saw jack is kissing";
            AudioManager.Instance.PlayMusic("Level2/lisa10");
            yield return new WaitForSeconds(9.1f);
            lisa.loop = true;
            lisa.AnimationName = "breathe4";
        }
        else if (m_step == 13)
        {
            m_step = 14;
            lisa.loop = true;
            lisa.AnimationName = "breathe4";
            AudioManager.Instance.StopMusicByPath("Level2/lisa10");
            arrow2.gameObject.SetActive(true);
            text.DOText("OMG, how can he do that!!!", 2.5f);
            m_skip = true;
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-6-OMG how can he do that";
            AudioManager.Instance.PlayMusic("Level2/phoebe6");
            yield return new WaitForSeconds(2.6f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 14)
        {
            m_step = 15;
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/phoebe6");
            arrow1.gameObject.SetActive(true);
            text.DOText("I looked like a fool!! Please help me to throw this cake away! I want to go \nhome now.", 6f);
            m_skip = true;
            lisa.loop = false;
            lisa.AnimationName = "LV.2-11-I look like a fool";
            AudioManager.Instance.PlayMusic("Level2/lisa11");
            yield return new WaitForSeconds(3f);
            lisa.loop = false;
            lisa.AnimationName = "LV.2-12-Please help me to";
            AudioManager.Instance.PlayMusic("Level2/lisa12");
            yield return new WaitForSeconds(4f);
            lisa.loop = true;
            lisa.AnimationName = "breathe4";
        }
        else if (m_step == 15)
        {
            m_step = 16;
            lisa.loop = true;
            lisa.AnimationName = "breathe4";
            AudioManager.Instance.StopMusicByPath("Level2/lisa11");
            AudioManager.Instance.StopMusicByPath("Level2/lisa12");
            arrow2.gameObject.SetActive(true);
            text.DOText("Ok. Ok. Do you want me to go with \nyou?", 3f);
            m_skip = true;
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-7-OK,OK Do you want me to go";
            AudioManager.Instance.PlayMusic("Level2/phoebe7");
            yield return new WaitForSeconds(2.8f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 16)
        {
            m_step = 17;
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
            AudioManager.Instance.StopMusicByPath("Level2/phoebe7");
            arrow1.gameObject.SetActive(true);
            text.DOText("No No thanks. I just want to be alone \nnow.", 4f);
            m_skip = true;
            lisa.loop = false;
            lisa.AnimationName = "LV.2-13-NO no thanks";
            AudioManager.Instance.PlayMusic("Level2/lisa13");
            yield return new WaitForSeconds(4.7f);
            lisa.loop = true;
            lisa.AnimationName = "breathe4";
        }
        else if (m_step == 17)
        {
            m_step = 18;
            lisa.loop = true;
            lisa.AnimationName = "breathe4";
            AudioManager.Instance.StopMusicByPath("Level2/lisa13");
            arrow2.gameObject.SetActive(true);
            text.DOText("Ok, I will call you tomorrow.", 2f);
            m_skip = true;
            phoebe1.loop = false;
            phoebe1.AnimationName = "LV.2-8-OK,I will call you";
            AudioManager.Instance.PlayMusic("Level2/phoebe8");
            yield return new WaitForSeconds(2f);
            phoebe1.loop = true;
            phoebe1.AnimationName = "breathe1";
        }
        else if (m_step == 18)
        {
            AudioManager.Instance.StopMusicByPath("Level2/phoebe8");
            // The unlock level is only ever raised: a player already at level 5 stays at 5, and
            // one at level 2 moves to 3.
            if (UnlockManager.instance.GetUnlockMapLevel() < 3)
            {
                sharedData["UnlockedMap"] = 3;
                UnlockManager.instance.SetMapLevel(3);
            }
            // This last step neither changes m_step nor sets m_skip. Skip taps therefore stay
            // ignored while the particle plays.
            talkUI.gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("UI/MagicWand");
            levelfinishParticle.Play();
            yield return new WaitForSeconds(3.5f);
            OnClickNext();
        }
    }
    /// <summary>
    /// Advances the dialogue by one step, but only while m_skip is set.
    /// </summary>
    public void OnClickSkip()
    {
        if (m_skip)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            // DOKill(false) stops the typing tween without jumping to its full text. A zero-length
            // DOText then blanks the box so the next line types onto empty text.
            text.DOKill(false);
            text.DOText(" ", 0f);
            m_skip = false;
            // The old coroutine is stopped first so that two runs never drive the same characters
            // and clips at once.
            StopCoroutine(m_showAnim);
            StartCoroutine(m_showAnim = ShowAnim());
        }


    }

    /// <summary>
    /// Sets the current level to 3 and saves it, names MapPage as the scene to load, and then opens
    /// the loading scene, which is expected to read UnlockManager.loadingScenes.
    /// </summary>
    public void OnClickNext()
    {//加载下一关
        int currentLevel = 3;
        UnlockManager.currentLv = currentLevel;
        UnlockManager.instance.SaveCurrentlv();
        UnlockManager.loadingScenes = "MapPage";
        SceneManager.LoadScene("LoadingPage");
    }
    /// <summary>
    /// Starts six independent loads from streaming assets, one for each door-view renderer. They
    /// run at the same time, so the sprites can arrive in any order.
    /// </summary>
    public void OnStartLoadTexture()
    {
        string url = ResManager.streamingAssetPath + "bg/Jackdoorbg.png";
        StartCoroutine(LoadTexture(url, bg2));
        url = ResManager.streamingAssetPath + "bg/door1.png";
        StartCoroutine(LoadTexture(url, door1));
        url = ResManager.streamingAssetPath + "bg/door2.png";
        StartCoroutine(LoadTexture(url, door2));
        url = ResManager.streamingAssetPath + "bg/door3.png";
        StartCoroutine(LoadTexture(url, door3));
        url = ResManager.streamingAssetPath + "bg/room.png";
        StartCoroutine(LoadTexture(url, room));
        url = ResManager.streamingAssetPath + "bg/light.png";
        StartCoroutine(LoadTexture(url, Light));
    }
    /// <summary>
    /// Frees the six runtime sprites and their textures. It relies on each renderer still holding
    /// the sprite that LoadTexture created.
    /// </summary>
    public void OnRemoveTexture()
    {
        // The texture is destroyed before its sprite because it is reached through sprite.texture,
        // which must still be valid.
        DestroyImmediate(bg2.sprite.texture, false);
        DestroyImmediate(bg2.sprite, false);
        DestroyImmediate(door1.sprite.texture, false);
        DestroyImmediate(door1.sprite, false);
        DestroyImmediate(door2.sprite.texture, false);
        DestroyImmediate(door2.sprite, false);
        DestroyImmediate(door3.sprite.texture, false);
        DestroyImmediate(door3.sprite, false);
        DestroyImmediate(room.sprite.texture, false);
        DestroyImmediate(room.sprite, false);
        DestroyImmediate(Light.sprite.texture, false);
        DestroyImmediate(Light.sprite, false);

    }
    /// <summary>
    /// 通过url来使用WWW获取texture
    /// </summary>
    IEnumerator LoadTexture(string url, SpriteRenderer sr, Action callBack = null)
    {
        //用完WWW要Dispose否则加载的资源会一直存在直到场景被destroy
        WWW www = new WWW(url);
        yield return www;
        // After yielding on WWW the request has finished, so this branch runs once the download is
        // complete.
        if (www.isDone)
        {
            // Only a sprite that is not packed and has a texture is destroyed. A packed sprite
            // shares an atlas texture that other sprites may still be using.
            if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
            {
                DestroyImmediate(sr.sprite.texture, false);
                DestroyImmediate(sr.sprite, false);
            }
            Texture2D t = www.textureNonReadable;
            // The rect covers the whole texture, so a 1024×768 image gives Rect(0, 0, 1024, 768),
            // and the pivot is its center.
            sr.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f);
        }
        // The callback runs after the sprite has been assigned. None of the calls in this class
        // pass one.
        if (callBack != null)
        {
            callBack();
        }
        www.Dispose();
    }

    private void OnDisable()
    {
    }
}
