/*
 * Drives three demo scenes through the Play harness. Commands sent with Play.Do click GUI buttons,
 * tap canvas buttons or drag pointers, and the tests read back the active scene, the captured log
 * lines, the screen text and the cross-platform input axes.
 */
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

public class DemoTests
{
    [Fact]
    public void UmengMenusSwitchScenesAndAnUnknownSceneLogsTheEngineError()
    {
        Play.Start("UmengDemo");
        Play.Do("gui AnalyticsEntry");
        Assert.Equal("AnalyticsEntry", SceneManager.GetActiveScene().name);
        // Waits a moment so the line that the entry scene logs as it starts can reach the log
        // before it is checked.
        Play.Wait(0.1f);
        Assert.Contains("[Umeng] Analytics.Start()", Play.Log);
        Play.Do("gui Dplus");
        Assert.Contains(Play.Log, l => l.StartsWith("[Error] Scene 'Dplus' couldn't be loaded"));
        Play.Do("gui back");
        Assert.Equal("UmengDemo", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SdkExampleButtonsReachTheDeviceAndTheReviewCheckAnswers()
    {
        Play.Start("ZYSDKExample");
        Play.Do("click Canvas/ShowTriangleAdButton", "click Canvas/CheckSecondReviewButton");
        Assert.Contains("[Android] com.garnoto.zysdk.unity.ZYSDKU3D.ShowAdTriangle(1)", Play.Log);
        Assert.Contains("Canvas/OutputText: 当前不处于复查状态", Play.Screen());
    }

    [Fact]
    public void APageDragSnapsToTheNextPageAndTheJoystickMovesItsAxes()
    {
        Play.Start("ComponentsExample");
        // The press at x 500 and release at x 300 drag the page view 200 units to the left, and it
        // snaps to the second page. The two-second wait lets the snap finish before the page marks
        // are read.
        Play.Do("down Canvas/PageView 500 640", "drag Canvas/PageView 300 640", "up Canvas/PageView 300 640", "wait 2");
        Assert.Contains("toggle Canvas/PageMarks/Mark2: on", Play.Screen());
        Assert.Contains("toggle Canvas/PageMarks/Mark1: off", Play.Screen());

        Play.Do("down Canvas/Joystick 300 200", "drag Canvas/Joystick 500 200");
        Assert.True(CrossPlatformInputManager.GetAxis("Horizontal") > 0.5f);
        Play.Do("up Canvas/Joystick 500 200");
        Assert.Equal(0f, CrossPlatformInputManager.GetAxis("Horizontal"));
    }
}
