/*
 * Plays the Level 6 story page from start to finish in the test host. The page's scene objects are
 * built in code, and the test waits for its preloaded background. It then clicks skip through five
 * spoken lines and lets the last line play by itself. A final skip finishes the level and hands
 * over to the Loading2 ending, which runs until MapPage is active. TestScene, Messenger,
 * Loading.current, PlayerPrefs and UnlockManager are static and shared with other tests, so all of
 * them are reset or seeded first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Level6Tests
{
    [Fact]
    public void StoryPlaysThroughToTheEnding()
    {
        TestScene.Reset();
        Messenger.Cleanup();
        Loading.current = null;
        // Registers the Loading2 prefab so the level's ending can load it from Resources later in
        // the test.
        LoadingTests.RegisterLoading2();
        PlayerPrefs.SetInt("StyleIndex", 3);
        // Seeded at 2 so the final assert can show the completion count going up by exactly one,
        // to 3.
        PlayerPrefs.SetInt("lv_complete_count", 2);
        UnlockManager.currentLv = 6;
        // Declared outside the setup callback because the button is created inside it and the test
        // needs it for clicks afterwards.
        Button skip = null;
        Level6PageManager page = TestScene.Create<Level6PageManager>("Level6", p =>
        {
            p.preLoadTextures = new[] { new BasePageManager.Asset { path = "bg/schoolbg.png", folder = BasePageManager.AssetPath.StreamingAssets, type = BasePageManager.AssetType.Sprite } };
            p.bg = TestScene.Create<SpriteRenderer>("Bg", null, p.transform);
            p.lisa = TestScene.Create<Animator>("Lisa", null, p.transform).transform;
            p.jack = TestScene.Create<Animator>("Jack", null, p.transform).transform;
            p.talkUI = TestScene.Create<RectTransform>("TalkUI", null, p.transform);
            // The dialogue box starts hidden, and every line below asserts it is active, so the
            // page itself must turn it on.
            p.talkUI.gameObject.SetActive(false);
            p.arrow1 = TestScene.Create<RectTransform>("Arrow1", null, p.talkUI);
            p.arrow2 = TestScene.Create<RectTransform>("Arrow2", null, p.talkUI);
            p.text = TestScene.Create<Text>("Text", null, p.talkUI);
            // Parented to the canvas rather than the page, and wired straight to OnClickSkip, so a
            // host click reaches the page's skip handler.
            skip = TestScene.Create<Button>("Skip", b => b.onClick.AddListener(p.OnClickSkip), TestScene.canvas.transform);
            p.btnSkip = skip.transform;
            p.levelfinishParticle = TestScene.Create<ParticleSystem>("Finish", null, p.transform);
        });
        Animator lisa = page.lisa.GetComponent<Animator>(), jack = page.jack.GetComponent<Animator>();
        // Finds the AudioManager source whose clip has the given name; First throws if no source
        // ever got that clip, which fails the test.
        AudioSource Voice(string name) { return AudioManager.Instance.GetComponents<AudioSource>().First(s => s.clip != null && s.clip.name == name); }

        // RunUntil returns false if the condition is still unmet after 1 simulated second.
        Assert.True(Host.RunUntil(() => page.bg.sprite != null, 1f));
        Assert.Equal(new[] { "breathe13", "breathe" }, new[] { lisa.currentState, jack.currentState });
        Assert.Contains("salon2.0_core_animation", ModuleManager.Instance.events);
        // A skip before the dialogue starts must not play the common button sound, which the
        // assert checks after 2.5 s.
        Host.Click(skip.gameObject);
        Host.RunSeconds(2.5f);
        Assert.DoesNotContain("button_common", AudioSource.played);

        // Each line: Jack's and Lisa's states, who speaks (arrow1 = Lisa), the voice, how the text starts.
        var lines = new[]
        {
            ("Level6_1", "breathe13", false, "jack1", "Hey Lisa"),
            ("breathe", "Level6_13", true, "lisa1", "Where did"),
            ("breathe", "Level6_23", true, "lisa2", "Jack, just"),
            ("Level6_2", "breathe13", false, "jack2", "Are you"),
            ("breathe", "Level6_33", true, "lisa3", "Yes!! I am"),
        };
        for (int i = 0; i < lines.Length; i++)
        {
            var (jackState, lisaState, lisaSpeaks, voice, text) = lines[i];
            // From the second line on, a skip must stop the previous voice at once, and 0.5 s
            // later the next line is showing.
            if (i > 0)
            {
                Host.Click(skip.gameObject);
                Assert.False(Voice(lines[i - 1].Item4).isPlaying);
                Host.RunSeconds(0.5f);
            }
            Assert.True(page.talkUI.gameObject.activeSelf);
            Assert.Equal((jackState, lisaState), (jack.currentState, lisa.currentState));
            // Exactly one arrow is visible: arrow1 when Lisa speaks, arrow2 otherwise.
            Assert.Equal((lisaSpeaks, !lisaSpeaks), (page.arrow1.gameObject.activeSelf, page.arrow2.gameObject.activeSelf));
            Assert.True(Voice(voice).isPlaying);
            Assert.StartsWith(text, page.text.text);
        }
        // No click here: after the fifth line the sixth plays by itself within 6.5 s, ending with
        // Lisa's lisa4 voice.
        Host.RunSeconds(6.5f);
        Assert.Equal("Level6_43", lisa.currentState);
        Assert.EndsWith("wishes & GOOD! BYE!", page.text.text);
        Assert.Equal("lisa4", AudioSource.played.Last());

        Host.Click(skip.gameObject);
        Host.Step();
        Assert.False(page.talkUI.gameObject.activeSelf);
        Assert.Contains("MagicWand", AudioSource.played);
        Assert.True(page.levelfinishParticle.isPlaying);
        Assert.True(Host.RunUntil(() => Loading2.Instance != null, 4f));
        // Finishing resets the level to 1 in both UnlockManager and PlayerPrefs and raises
        // lv_complete_count from 2 to 3.
        Assert.Equal((1, 1, 3), (UnlockManager.currentLv, PlayerPrefs.GetInt("CurrentLv"), PlayerPrefs.GetInt("lv_complete_count")));
        // The reference is kept so the last check can use Unity's bool conversion to see that this
        // instance was destroyed.
        Loading2 ending = Loading2.Instance;

        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MapPage", 20f));
        Assert.Equal("Stay tuned to our next App!", ending.text4.text);
        // Only sounds whose names start with "end" are compared, and they must have played in this
        // order.
        Assert.Equal(new[] { "end1", "end2", "end3", "end4" }, AudioSource.played.Where(n => n.StartsWith("end")));
        Assert.True(Host.RunUntil(() => !ending, 2f));
    }
}
