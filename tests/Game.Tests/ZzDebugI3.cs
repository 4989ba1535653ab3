using UnityEngine;
using Xunit;
public class ZzDebugI3
{
    [Fact]
    public void Dbg()
    {
        TestScene.Reset();
        TestScene.Create<HomePageManager>("HomePage");
        new HomePageTests().PageAdsPauseTimeReportCrossPromoFollowResumeAndStopOnDestroy();
    }
}
