/*
 * Checks that the launch page, after about ten seconds, trims the no-ads string, targets HomePage
 * and then loads it with the saved level 4.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchPageLoadsHomePageAfterNetworkCheck()
    {
        TestScene.Reset();
        PlayerPrefs.SetInt("CurrentLv", 4);
        PlayerPrefs.Save();
        Host.Reset();
        TestScene.Create<LaunchPageManager>("Launch", m => m.ios_no_ads = " noads ");

        // At 9.9 s the scene is still LaunchPage with its target set, and within one more second
        // it becomes HomePage.
        Host.RunSeconds(9.9f);
        Assert.Equal("LaunchPage", SceneManager.GetActiveScene().name);
        Assert.Equal("HomePage", UnlockManager.loadingScenes);
        Assert.Equal("noads", UnlockManager.no_ads);

        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "HomePage", 1f));
        Assert.Equal(4, UnlockManager.currentLv);
    }
}
