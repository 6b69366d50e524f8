/*
 * Drives the Build view through the GameTest helpers. Each test opens it from the Toolbar's Build
 * button, clicks its buttons or moves its slider, and runs frames. It then checks the "n / 5" step
 * label, part positions and alpha, which objects are active, and the camera's angles and distance.
 * Part reads the view's private allComponents dictionary by part number. Dist reads
 * closestDistance on the free-look camera's ProtectCameraFromWallClip, so every zoom change is
 * checked there.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityStandardAssets.Cameras;
using Xunit;

public class BuildViewTests : GameTest
{
    Build b;

    /// <summary>
    /// The 20 frames let the parts load before a test looks at step 0;
    /// AutoPlayRunsToTheEndAndPauses skips this wait on purpose to click Play during loading.
    /// </summary>
    void Open()
    {
        Click(Find<Toolbar>(), "Build");
        b = Find<Build>();
        Frames(20);
    }

    Components Part(int n) => Field<Dictionary<int, Components>>(b, "allComponents")[n];
    string Step => b.stepLab.text;
    float Dist => b.freeLookCamera.GetComponent<ProtectCameraFromWallClip>().closestDistance;
    float X(int n) => Part(n).transform.localPosition.x;
    /// <summary>
    /// Steps in 0.1-second frames, so Run(2.5f) advances simulated time by about 2.5 seconds over
    /// about 25 frames; float rounding of s can add one frame.
    /// </summary>
    static void Run(float s) { for (; s > 0; s -= 0.1f) Engine.Frame(0.1f); }
    /// <summary>
    /// The scroll axis is held for one frame only, then 5 frames let the distance settle; a notch
    /// of 1 brings Dist from 3 to 2 and -1 puts it back.
    /// </summary>
    static void Wheel(float v) { Input.SetAxis("Mouse ScrollWheel", v); Engine.Frame(); Input.SetAxis("Mouse ScrollWheel", 0); Frames(5); }

    [Fact]
    public void OpenShowsStepZeroAndCloseBringsBackTheModel()
    {
        GameObject model = Find<ModelViewControl>().gameObject, cam = Camera.main.gameObject;
        string m = dir + "/StreamingAssets/Build/Humanoid.m";//another model's parts, a camera of distance only
        File.WriteAllText(m, File.ReadAllText(m).Replace("<Type>Humanoid</Type>", "<Type>Other</Type>").Replace("<Camera>5,0,15</Camera>", "<Camera>5</Camera>"));
        // Every part prefab of the Other model is registered as an empty GameObject named after
        // the part, so the rewritten model can load.
        foreach (string t in new[] { "Body", "Servo", "Arm", "Head" })
            Resources.Register("Model/Other/Build/Prefab/" + t, () => new GameObject(t));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Open runs under de-DE, whose decimal separator is a comma; finally puts the culture back
        // even if Open throws.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Open(); } finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal("0 / 5", Step);
        // Step 0 shows the whole model: part 2 sits at x -0.5 and part 6 is already active.
        Assert.Equal(-0.5f, X(2));
        Assert.True(Part(6).gameObject.activeInHierarchy);
        Assert.True(b.freeLookCamera.gameObject.activeSelf);
        // The model view and main camera are hidden while the build view shows, and Close brings
        // both back.
        Assert.False(model.activeSelf || cam.activeSelf);
        Click(b, "Close");
        Assert.False(b.gameObject.activeInHierarchy || b.freeLookCamera.gameObject.activeSelf);
        Assert.True(model.activeSelf && cam.activeSelf);
    }

    [Fact]
    public void StepsPlayTheirPartsFadeOtherGroupsAndTurnTheCamera()
    {
        Open();
        UILabel msg = Field<UILabel>(b, "msgLab");
        Click(b, "Next");
        Assert.Equal("1 / 5", Step);
        Assert.Equal("放好身体", msg.text);
        Click(b, "Next");
        // The second Next hides part 2 and replays it. After 20 frames it is still between -1.49
        // and -0.51, with the camera at yaw 45 and the pivot at pitch 20. After 30 more frames it
        // lands at -0.5 with distance 3.
        Assert.False(Part(2).gameObject.activeSelf);
        Frames(20);
        Assert.Equal(45, b.freeLookCamera.localEulerAngles.y, 1);
        Assert.Equal(20, b.pivot.localEulerAngles.x, 1);
        Assert.InRange(X(2), -1.49f, -0.51f);
        Frames(30);
        Assert.Equal(-0.5f, X(2), 3);
        Assert.Equal(3, Dist, 2);
        Assert.Equal("装上两个舵机", msg.text);
        Assert.Equal("舵机 x2", b.showComponents.infoLab.text);
        Click(b, "Next");
        Frames(50);
        // At step 3 parts of other groups fade to alpha 0.2 while part 4 shows fully; Previous
        // restores part 1 to 1 and hides part 4 again.
        Assert.Equal(0.2f, Part(1).currentAlpha, 2);
        Assert.Equal(1f, Part(4).currentAlpha, 2);
        Click(b, "Previous");
        Frames(50);
        Assert.Equal("2 / 5", Step);
        Assert.Equal(1f, Part(1).currentAlpha, 2);
        Assert.False(Part(4).gameObject.activeSelf);
        // Replay restarts the current step, so part 2 is mid-move again right after the click.
        Click(b, "Replay");
        Assert.InRange(X(2), -1.49f, -0.51f);
        Click(b, "Last");
        Assert.Equal("5 / 5", Step);
        Assert.True(Part(4).gameObject.activeSelf && Part(6).gameObject.activeSelf);
        Click(b, "First");
        Assert.Equal("0 / 5", Step);
    }

    [Fact]
    public void AutoPlayRunsToTheEndAndPauses()
    {
        Click(Find<Toolbar>(), "Build");
        b = Find<Build>();
        Click(b, "Play");//while the parts still load
        Frames(20);
        // That early Play leaves the step at 0; the next Play goes to step 1 at once.
        Assert.Equal("0 / 5", Step);
        Assert.True(b.freeLookCamera.gameObject.activeSelf);
        Click(b, "Play");
        Assert.Equal("1 / 5", Step);
        Run(2.5f);
        // Play again pauses, and the step reached after 2.5 s holds for 5 more seconds. Resumed
        // for 10 s, it reaches 5 / 5 and the auto button's sprite no longer contains 暂停.
        Click(b, "Play");
        string at = Step;
        Assert.NotEqual("1 / 5", at);
        Run(5);
        Assert.Equal(at, Step);
        Click(b, "Play");
        Run(10);
        Assert.Equal("5 / 5", Step);
        Assert.DoesNotContain("暂停", b.auto.spriteName);
    }

    [Fact]
    public void SliderSeeksAndWheelAndZoomChangeTheDistance()
    {
        Open();
        // 0.6 of five steps seeks to step 3, where part 5 is shown and part 6 not yet.
        b.slider.value = 0.6f;
        Frames(60);
        Assert.Equal("3 / 5", Step);
        Assert.True(Part(5).gameObject.activeSelf);
        Assert.False(Part(6).gameObject.activeSelf);
        Assert.Equal(3, Dist, 2);
        Wheel(1);
        Assert.Equal(2, Dist, 2);
        Wheel(-1);
        Assert.Equal(3, Dist, 2);
        // ZoomOut and ZoomIn each move the distance by 1, from 3 to 4 and back.
        Click(b, "ZoomOut");
        Assert.Equal(4, Dist, 2);
        Click(b, "ZoomIn");
        Assert.Equal(3, Dist, 2);
    }

    [Fact]
    public void EdgesDragTurnReopenAndTooltips()
    {
        Open();
        Vector3 target = b.cameraTarget.position;
        // Holding the left button with Mouse X at -10 for one frame turns the camera yaw to 330.
        Input.SetMouseButton(0, true);
        Input.SetAxis("Mouse X", -10);
        Engine.Frame();
        Input.SetMouseButton(0, false);
        Frames(2);
        Assert.Equal(330, b.freeLookCamera.localEulerAngles.y, 1);
        Click(b, "Next");
        Frames(4);
        // Four frames after Next the step's camera turn is under way, so the yaw lies between 331
        // and 359.
        Assert.InRange(b.freeLookCamera.localEulerAngles.y, 331, 359);
        // Previous from step 1 goes back to 0, where part 6 shows; a further Previous at 0 and
        // Next at 5 leave the step unchanged.
        Click(b, "Previous");
        Assert.Equal("0 / 5", Step);
        Assert.True(Part(6).gameObject.activeSelf);
        Click(b, "Previous");
        Assert.Equal("0 / 5", Step);
        Click(b, "Last");
        Click(b, "Next");
        Assert.Equal("5 / 5", Step);
        Click(b, "Close");
        // Reopening starts again at step 0 with the camera target where it was at first.
        Open();
        Assert.Equal("0 / 5", Step);
        Assert.Equal(target, b.cameraTarget.position);
        // Hovering Next shows its tooltip text 下一步.
        UICamera.Hover(Child(b, "Next"), true);
        Assert.Equal("下一步", Find<UITooltip>().text.text);
    }
}
