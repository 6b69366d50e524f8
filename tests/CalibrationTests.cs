/*
 * Tests the Calibration dialog opened from MotionTools, which lists the six motors with an offset,
 * fixed angle, minimum and maximum each. Open can click Connect first, so edits and writes reach
 * the simulated robot; rows come from the dialog's private grid. Edit clicks a row, then submits
 * typed values into the fixed-angle input and, when given, the minimum input. Row joins the four
 * labels, so "10 100 80 100" is offset 10, fixed 100, min 80, max 100. The offset is the fixed
 * angle minus the original 90.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CalibrationTests : GameTest
{
    Calibration cal;
    CalibrationItem[] rows;

    void Open(bool connect = false)
    {
        if (connect)
            Click(Find<MotionTools>(), "Connect");
        Click(Find<MotionTools>(), "Calibration");
        Frames(2);
        cal = Find<Calibration>();
        rows = Field<UIGrid>(cal, "grid").GetChildList().Select(t => t.GetComponent<CalibrationItem>()).ToArray();
    }

    static void Type(UIInput i, int v)
    {
        i.value = v.ToString();
        i.Submit();
    }

    void Edit(int row, int fix, int min = 0)
    {
        Click(rows[row]);
        Type(cal.fixedAngleLab, fix);
        if (min > 0)
            Type(cal.minLab, min);
    }

    string Row(int i) => $"{rows[i].fixAngle.text} {rows[i].fixedAngle.text} {rows[i].min.text} {rows[i].max.text}";
    Motor M(int i) => main.motorList.GetMotorList()[i];
    float Confirm => Field<UIPanel>(cal, "confirmDialog").alpha;

    [Fact]
    public void OpenListsMotorsAndLinksPictureOnce()
    {
        // SetFixData(95, 70, 110) on motor 1 shows in the second row as offset 5, that is 95 - 90.
        M(1).SetFixData(95, 70, 110);
        Open();
        Assert.Equal(6, rows.Length);
        Assert.Equal("1 左肩 90", rows[0].id.text + " " + rows[0].motorName.text + " " + rows[0].oriAngle.text);
        Assert.Equal("0 90 75 105", Row(0));
        Assert.Equal("5 95 70 110", Row(1));
        // Row backgrounds alternate, alpha 0 on even rows and 1 on odd ones.
        Assert.Equal(new[] { 0f, 1, 0, 1, 0, 1 }, rows.Select(r => Field<UISprite>(r, "bg").alpha));
        Click(cal, "Cancel");
        // Reopening after Cancel still lists six rows and keeps a single child under modelPic, so
        // a second open adds no second picture.
        Open();
        Assert.Equal(6, rows.Length);
        Assert.Equal(1, Field<Transform>(cal, "modelPic").childCount);
    }

    [Fact]
    public void RowOrPictureSelectsAndAgainDeselects()
    {
        Open();
        Click(rows[0]);
        Click(rows[1]);
        // Selecting row 1 removes the highlight from row 0; the ID label shows the row index plus
        // one.
        Assert.Equal("0 1", rows[0].highLightBg.alpha + " " + rows[1].highLightBg.alpha);
        Assert.Equal("ID:2", cal.idLab.text);
        Assert.Same(Resources.Load("Pic/ModelPic/Humanoid/LeftElbow"), cal.picModel.mainTexture);
        GameObject head = Field<Transform>(cal, "modelPic").GetComponentsInChildren<UITexture>().First(t => t.name == "Head").gameObject;
        // Clicking the Head picture selects motor 6. Clicking it again deselects it, clears the ID
        // and shows the "no" picture.
        UICamera.Click(head);
        Assert.Equal("ID:6", cal.idLab.text);
        Assert.Equal(1, rows[5].highLightBg.alpha);
        UICamera.Click(head);
        Assert.Equal("ID:", cal.idLab.text);
        Assert.Equal(0, rows[5].highLightBg.alpha);
        Assert.Same(Resources.Load("Pic/ModelPic/Humanoid/no"), cal.picModel.mainTexture);
    }

    [Fact]
    public void TypedValuesAndSliderSetRowAndRobot()
    {
        Open(true);
        // The robot numbers motors from 1, so row 0 is robot motor 1.
        Edit(0, 100, 80);
        Type(cal.maxLab, 100);
        Assert.Equal("10 100 80 100", Row(0));
        Assert.Equal(100, robot.Angle(1));
        // Slider 0 moves the fixed angle to the minimum 80, giving offset -10, and the robot
        // follows.
        cal.slider.value = 0;
        Assert.Equal("-10 80 80 100", Row(0));
        Assert.Equal(80, robot.Angle(1));
    }

    [Fact]
    public void ResetAndResetAll()
    {
        Open();
        Edit(1, 100);
        Edit(0, 80, 70);
        // ResetData resets only the selected row 0 and refills the inputs; row 1 keeps its edit
        // until ResetAll.
        Click(cal, "ResetData");
        Assert.Equal("0 90 75 105", Row(0));
        Assert.Equal("90 75 105", cal.fixedAngleLab.value + " " + cal.minLab.value + " " + cal.maxLab.value);
        Assert.Equal("10 100 75 105", Row(1));
        Click(cal, "ResetAll");
        Assert.Equal("0 90 75 105", Row(1));
    }

    [Fact]
    public void SaveToFileAndLoadBack()
    {
        Open();
        Edit(0, 100, 80);
        Paths(dir + "/cal");
        Click(cal, "SaveToPC");
        Frames(3);
        string xml = File.ReadAllText(dir + "/cal.xml");
        Assert.Contains("num=\"6\"", xml);
        // Row 0 is saved with offset 10 and min 80, but max stays 105 since Edit set no maximum.
        Assert.Contains("<Motor offset=\"10\" minAdjustAngle=\"80\" maxAdjustAngle=\"105\" />", xml);
        Click(cal, "ResetAll");
        Paths(dir + "/cal.xml");
        Click(cal, "LoadFromPC");
        Frames(3);
        Assert.Equal("10 100 80 105", Row(0));
    }

    [Fact]
    public void WriteReadAndDoCalibrationUseRobot()
    {
        Open(true);
        Edit(2, 95);
        Edit(0, 100, 80);
        Click(cal, "WriteToRCU");
        // WriteToRCU sends the rows to the robot: motor 1 gets offset 10 and range 80 to 105, and
        // motor 3 gets offset 5. The app's first motor also takes offset 10.
        Assert.Equal("10 80 105 5", $"{robot.Offset(1)} {robot.Min(1)} {robot.Max(1)} {robot.Offset(3)}");
        Assert.Equal(10, M(0).Offset);
        Click(cal, "ResetAll");
        // The read answers only after some frames, so Until waits. Offsets 10 and 5 come back,
        // while min and max keep the reset 75 and 105.
        Click(cal, "ReadFromRCU");
        Until(() => Row(0) == "10 100 75 105" && Row(2) == "5 95 75 105");
        Click(cal, "ResetAll");
        Click(cal, "DoCalibration");
        Until(() => Row(2) == "5 95 75 105");
    }

    [Fact]
    public void OkAsksConfirmYesWritesNoDoesNotMotorsSendOffset()
    {
        Open(true);
        Edit(0, 100);
        // With a change, OK shows the confirm panel. No closes the dialog and leaves offset 10 on
        // the app's motor, but writes nothing to the robot.
        Click(cal, "OK");
        Assert.True(Confirm == 1 && cal.gameObject.activeSelf);
        Click(cal, "ConfirmNo");
        Assert.True(Confirm == 0 && !cal.gameObject.activeInHierarchy);
        Assert.Equal("10 75 0", $"{M(0).Offset} {M(0).FixMinAngle} {robot.Offset(1)}");
        Open();
        Edit(1, 95);
        // Yes writes offset 5 to both the app's motor and the robot, and the motor's slider at 1
        // then reaches the robot as 185.
        Click(cal, "OK");
        Click(cal, "ConfirmYes");
        Assert.False(cal.gameObject.activeInHierarchy);
        Assert.Equal("5 5", $"{M(1).Offset} {robot.Offset(2)}");
        M(1).slider.value = 1;
        Assert.Equal(185, robot.Angle(2));
    }

    [Fact]
    public void TypedValuesOutsideRangeComeInside()
    {
        Open();
        // With no row selected, a typed value changes nothing.
        Type(cal.fixedAngleLab, 200);
        Assert.Equal("0 90 75 105", Row(0));
        // Typed values are clamped. 200 becomes the max 105 (offset 15) and 10 the min 75 (offset
        // -15). A min of -3 shows as 0, min 500 stops at 104, one below the max, and max 1 stays
        // 105. Max 400 stops at 360.
        Edit(0, 200);
        Assert.Equal("15 105 75 105", Row(0));
        Type(cal.fixedAngleLab, 10);
        Assert.Equal("-15 75 75 105", Row(0));
        Type(cal.minLab, -3);
        Assert.Equal("0", cal.minLab.value);
        Type(cal.minLab, 500);
        Type(cal.maxLab, 1);
        Assert.Equal("-15 75 104 105", Row(0));
        Type(cal.maxLab, 400);
        Assert.Equal("360", rows[0].max.text);
    }

    [Fact]
    public void LoadLeavesRowsForOtherCountOrMissingFile()
    {
        Open();
        // A file for five motors is not applied, nor is a missing file, so row 0 keeps its
        // defaults.
        File.WriteAllText(dir + "/five.xml", "<Root name=\"adjust\" num=\"5\"><Motor offset=\"20\" minAdjustAngle=\"1\" maxAdjustAngle=\"2\" /></Root>");
        foreach (string f in new[] { "/five.xml", "/none.xml" })
        {
            Paths(dir + f);
            Click(cal, "LoadFromPC");
            Frames(3);
            Assert.Equal("0 90 75 105", Row(0));
        }
    }

    [Fact]
    public void OkWithoutChangesHidesCancelLeavesMotors()
    {
        Open();
        // OK with no changes closes without the confirm panel; Cancel after an edit closes and
        // leaves motor 0's offset at 0.
        Click(cal, "OK");
        Assert.True(Confirm == 0 && !cal.gameObject.activeInHierarchy);
        Open();
        Edit(0, 100);
        Click(cal, "Cancel");
        Assert.True(Confirm == 0 && !cal.gameObject.activeInHierarchy);
        Assert.Equal(0, M(0).Offset);
    }
}
