/*
 * Plays the second level's cutscene one line at a time with the skip button. For each line it
 * checks the voice, the speaker's animation or the Animator state, the arrow and the fully typed
 * text. Midway it checks the door zoom that ignores skip, the swap between the two containers, the
 * music change and the release of door sprites. At the end it checks the map unlock at 3 and the
 * move to the loading page. The page is built from unparented objects made by Make.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level2Tests
{
    /// <summary>
    /// Makes an unparented object with a RectTransform. GetComponent comes first so that
    /// RectTransform or Transform returns the existing component.
    /// </summary>
    static T Make<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Returns the AudioManager source whose clip carries this name. First throws if no such source
    /// exists, which fails the test.
    /// </summary>
    static AudioSource Voice(string clip) { return AudioManager.Instance.GetComponents<AudioSource>().First(s => s.clip && s.clip.name == clip); }

    [Fact]
    public void StoryPlaysBySkipClicksToTheMapLoading()
    {
        TestScene.Reset();
        // Clears Messenger and the current Loading before the page is created.
        Messenger.Cleanup();
        Loading.current = null;
        Time.timeScale = 20; // every line types out within its one-second voice
        Button skip = Make<Button>("BtnSkip");
        Level2PageManager p = TestScene.Create<Level2PageManager>("Level2", m =>
        {
            m.preLoadTextures = new[] { new BasePageManager.Asset { path = "bg/Jackroombg.png" } };
            m.bg1 = Make<SpriteRenderer>("bg1"); m.bg2 = Make<SpriteRenderer>("bg2"); m.room = Make<SpriteRenderer>("room");
            m.door1 = Make<SpriteRenderer>("d1"); m.door2 = Make<SpriteRenderer>("d2"); m.door3 = Make<SpriteRenderer>("d3"); m.Light = Make<SpriteRenderer>("light");
            m.container1 = Make<Transform>("c1"); m.container2 = Make<Transform>("c2"); m.container2.gameObject.SetActive(false);
            m.lisa2 = Make<Animator>("lisa2").transform; m.bgm2 = Resources.Load<AudioClip>("Music/bgm2");
            m.lisa = Make<SkeletonAnimation>("lisa"); m.phoebe1 = Make<SkeletonAnimation>("phoebe");
            m.talkUI = Make<RectTransform>("talk"); m.talkUI.gameObject.SetActive(false);
            m.arrow1 = Make<RectTransform>("a1"); m.arrow2 = Make<RectTransform>("a2"); m.arrow3 = Make<RectTransform>("a3");
            m.text = Make<Text>("text"); m.levelfinishParticle = Make<ParticleSystem>("fx");
            skip.onClick.AddListener(m.OnClickSkip);
        });
        SkeletonAnimation lisa = p.lisa, ph = p.phoebe1;
        Animator ani = p.lisa2.GetComponent<Animator>();

        // Within 0.5 s the background comes from the shared registry, and both characters idle on
        // a looping breathe1.
        Assert.True(Host.RunUntil(() => p.bg1.sprite != null, 0.5f));
        Assert.Same(BasePageManager.loadedSprite["bg/Jackroombg.png"], p.bg1.sprite);
        Assert.True(lisa.loop && ph.loop && lisa.AnimationName == "breathe1" && ph.AnimationName == "breathe1");
        Assert.Contains("salon2.0_core_animation", ModuleManager.Instance.events);

        var lines = new (SkeletonAnimation who, string anim, int arrow, string voice, string text)[]
        {
            (lisa, "LV.2-1-Hey! Phoebe!", 1, "lisa1", "Hey, Phoebe!!"),
            (ph, "LV.2-1-Hi,Lisa", 2, "phoebe1", "Hi, Lisa. Oh my girl! What are you \nwearing?! Why don’t you wear the\n dress I picked for you!!!"),
            (lisa, "LV.2-2-I spent too much time", 1, "lisa2", "I spent too much time to bake this\n cake!! Don’t have time!"),
            (ph, "LV.2-3-Gosh! It's Jack's birthday", 2, "phoebe3", "Gosh!! It’s Jack’s birthday! You should dress like a super star to shut other \npeople off!! You know!"),
            (lisa, "LV.2-3-ok ok I am sorry", 1, "lisa3", "ok ok I am sorry…...Where is jack? \nI need to give him the cake!"),
            (ph, "LV.2-4-I saw him went upstairs", 2, "phoebe4", " I saw him went upstairs 10 min ago. \nProbably in his room."),
            (lisa, "LV.2-5-ok.see you later!", 1, "lisa5", "Ok. See you later!"),
            (null, "Level2_6", 2, "lisa6", "Oh, the door is not close. I can heard \nJack’s voice. He is in the room. "),
            (null, "Level2_7", 2, "lisa7", "But seems with another person."),
            (null, "Level2_8", 2, "lisa8", "OMG!! It’s Jack & Barbara! What are \nthey doing?!!! Are they kissing?!!!!"),
            (ph, "LV.2-5-Lisa,What's going on", 2, "phoebe5", "Lisa, what’s going on? Why are you \ncrying?!"),
            (lisa, "LV.2-10-I saw jack is kissing", 1, "lisa10", "I saw Jack kissing Barbara in his \nroom….."),
            (ph, "LV.2-6-OMG how can he do that", 2, "phoebe6", "OMG, how can he do that!!!"),
            (lisa, "LV.2-11-I look like a fool", 1, "lisa11", "I looked like a fool!! Please help me to throw this cake away! I want to go \nhome now."),
            (ph, "LV.2-7-OK,OK Do you want me to go", 2, "phoebe7", "Ok. Ok. Do you want me to go with \nyou?"),
            (lisa, "LV.2-13-NO no thanks", 1, "lisa13", "No No thanks. I just want to be alone \nnow."),
            (ph, "LV.2-8-OK,I will call you", 2, "phoebe8", "Ok, I will call you tomorrow."),
        };
        Texture2D doorTex = null;
        for (int i = 0; i < lines.Length; i++)
        {
            var l = lines[i];
            if (i == 0) Assert.True(Host.RunUntil(() => p.talkUI.gameObject.activeSelf, 0.5f));
            else { Host.Click(skip.gameObject); Host.Step(); }
            if (i == 9)
            {
                Assert.False(p.talkUI.gameObject.activeSelf);
                Host.Click(skip.gameObject); // not skippable while the door zooms: ignored
                Host.RunSeconds(0.1f);
                Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), p.container2.localScale);
                Assert.Equal(-1.5f, p.container2.localPosition.y, 3);
                Assert.True(p.door1.color.a == 0 && p.door2.color.a == 0 && p.door3.color.a == 1);
            }
            // Each line's voice is the last one played and is still playing, and the previous
            // line's voice has stopped.
            Assert.Equal(l.voice, AudioSource.played.Last());
            Assert.True(Voice(l.voice).isPlaying);
            if (i > 0) Assert.False(Voice(lines[i - 1].voice).isPlaying);
            // Skeleton lines must play the named animation without looping, while null-speaker
            // lines check lisa2's Animator state.
            if (l.who) Assert.True(l.who.AnimationName == l.anim && !l.who.loop, l.anim);
            else Assert.Equal(l.anim, ani.currentState);
            Assert.True(p.arrow1.gameObject.activeSelf == (l.arrow == 1) && p.arrow2.gameObject.activeSelf == (l.arrow == 2), l.anim);
            if (i == 0)
            {
                foreach (SpriteRenderer sr in new[] { p.bg2, p.door1, p.door2, p.door3, p.room, p.Light }) Assert.True(sr.sprite && sr.sprite.texture, sr.name);
                doorTex = p.door1.sprite.texture;
            }
            if (i == 7) Assert.True(!p.container1.gameObject.activeSelf && p.container2.gameObject.activeSelf && AudioSource.played.Contains("bgm2"));
            if (i == 10) Assert.True(p.container1.gameObject.activeSelf && !p.container2.gameObject.activeSelf && !p.bg2.sprite && !p.door1.sprite && !doorTex);
            // Half a second is enough for the text to type out fully at this time scale.
            Host.RunSeconds(0.5f);
            Assert.Equal(l.text, p.text.text);
        }

        // A skip after the last line stops its voice, unlocks map 3 and plays MagicWand with
        // particles. Within 0.5 s LoadingPage opens with level 3 saved and MapPage as the target.
        Host.Click(skip.gameObject);
        Host.Step();
        Assert.False(Voice("phoebe8").isPlaying);
        Assert.Equal(3, UnlockManager.instance.GetUnlockMapLevel());
        Assert.Equal(3, BasePageManager.sharedData["UnlockedMap"]);
        Assert.False(p.talkUI.gameObject.activeSelf);
        Assert.Equal("MagicWand", AudioSource.played.Last());
        Assert.True(p.levelfinishParticle.isPlaying);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "LoadingPage", 0.5f));
        Assert.True(UnlockManager.currentLv == 3 && PlayerPrefs.GetInt("CurrentLv") == 3 && UnlockManager.loadingScenes == "MapPage");
    }
}
