/*
 * Drives the motion editor's robot link end to end through its UI, with button clicks, slider
 * poses and frame steps, then checks the 3D joints, the angle labels and what the robot device
 * object recorded. The helper properties look up private fields and child objects each time they
 * are read, so every assert sees current state. Motors are picked by list index here but by id on
 * the robot, where index i is id i+1.
 */
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class RobotLinkTests : GameTest
{
    MotionTools Tools => Find<MotionTools>();
    UILabel Power => Field<UILabel>(Tools, "powerLab");
    string Sprite => Child(Tools, "Connect").GetComponent<UIButton>().normalSprite;
    float Battery => Child(Tools, "Power").GetComponent<UIWidget>().alpha;
    Motor M(int i) => main.motorList.GetMotorList()[i];
    Vector3 Joint(int i) => M(i).GetNode().axisTransform.localEulerAngles;

    /// <summary>
    /// Setting the slider alone moves nothing yet; the frame lets the motor react before joints,
    /// labels or the robot are checked.
    /// </summary>
    void Pose(int i, float v)
    {
        M(i).slider.value = v;
        Engine.Frame();
    }

    [Fact]
    public void PosingAMotorTurnsJointShowsAndSendsAngleAndSelectsIt()
    {
        Click(Tools, "Connect");
        // Slider 0.75 gives label 135 and joint 45, since the joint angle is the label minus 90
        // (135-90).
        Pose(0, 0.75f);
        Assert.Equal(45, Joint(0).x, 2);
        Assert.Equal("135", M(0).motorAngleLab.text);
        Assert.Equal(135, robot.Angle(1));
        // Two adds and one subtract from 90 give 91, and joint z follows as 91-90 = 1.
        Click(M(1), "add");
        Click(M(1), "add");
        Click(M(1), "subtract");
        Assert.Equal("91", M(1).motorAngleLab.text);
        Assert.Equal(1, Joint(1).z, 2);
        Assert.Equal(91, robot.Angle(2));
        // Only one motor row is highlighted at a time, through its background alpha.
        Assert.Equal(0, M(0).bg.alpha);
        Click(M(2));
        Assert.Equal(1, M(2).bg.alpha);
        Assert.Equal(0, M(1).bg.alpha);
    }

    [Fact]
    public void ConnectButtonTogglesLinkSpritesAndBattery()
    {
        Click(Tools, "Connect");
        Assert.Equal("Connect", Sprite);
        // The battery widget shows only after a power reading arrives, and Frame(1) lets its alpha
        // catch up.
        Until(() => Power.text == "100%");
        Engine.Frame(1);
        Assert.Equal(1, Battery);
        Click(Tools, "Connect");
        Assert.Equal("Disconnect", Sprite);
        Engine.Frame(1);
        Assert.Equal(0, Battery);
        // After disconnecting, the pose still moves the model, but the robot keeps its starting
        // 90.
        Pose(0, 1);
        Assert.Equal(90, robot.Angle(1));
    }

    [Fact]
    public void BatteryDrainsWithMovesAndTurnsRedWhenLow()
    {
        Click(Tools, "Connect");
        // The 25 alternating clicks (13 adds, 12 subtracts) end at 91, and the move count alone
        // brings the battery down to 97%.
        for (int i = 0; i < 25; i++)
            Click(M(0), i % 2 == 0 ? "add" : "subtract");
        Until(() => Power.text == "97%");
        Assert.Equal(Color.black, Field<UISprite>(Tools, "power").color);
        // Writes the device's private battery reading directly, and the label follows on a later
        // poll.
        typeof(Robot.RobotDevice).GetField("battery", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(robot, 340.0);
        Until(() => Power.text == "11%");
        Color c = Field<UISprite>(Tools, "power2").color;
        Assert.Equal(Color.red, new Color(c.r, c.g, c.b));
        Assert.Equal(0, Power.alpha);//the flash's hidden half
        typeof(Robot.RobotDevice).GetField("battery", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(robot, 420.0);
        Thread.Sleep(2000);//the link asks for the battery after a second's quiet
        Engine.Frame();
        // The restored reading brings back the full label, a steady alpha and the black sprite.
        Assert.Equal("100%", Power.text);
        Assert.Equal(1, Power.alpha);
        Assert.Equal(Color.black, Field<UISprite>(Tools, "power").color);
    }

    [Fact]
    public void NoDeviceOrUnplugLeavesLinkDownAndSendsAreDropped()
    {
        robot.Plugged = false;
        Click(Tools, "Connect");
        // With no device, connecting fails and the sprite stays empty instead of taking either
        // state.
        Assert.Empty(Sprite);
        Pose(0, 1);
        Assert.Equal("180", M(0).motorAngleLab.text);
        Assert.Equal(90, robot.Angle(1));
        robot.Plugged = true;
        Click(Tools, "Connect");
        Assert.Equal("Connect", Sprite);
        Pose(0, 0.75f);
        robot.Plugged = false;
        // The link notices the unplug by itself, so the test waits for the sprite instead of
        // stepping a fixed count.
        Until(() => Sprite == "Disconnect");
        Engine.Frame(1);
        Assert.Equal(0, Battery);
        // This pose is dropped, so the robot keeps the 135 sent before the unplug.
        Pose(0, 0);
        Assert.Equal(135, robot.Angle(1));
    }

    [Fact]
    public void OutageOfSelectedMotorAndOfAllReachTheRobot()
    {
        Click(Tools, "Connect");
        // Clicking a motor's add also selects it, so Outage hits index 1 (robot id 2) and id 1
        // stays powered.
        Click(M(0), "add");
        Click(M(1), "add");
        Click(main.motorList, "Outage");
        Assert.False(robot.Powered(2));
        Assert.True(robot.Powered(1));
        Click(Tools, "AllOutage");
        Assert.False(robot.Powered(1));
    }

    [Fact]
    public void ResetPutsModelAtOriginAndSendsOriginPlusOffset()
    {
        Click(Tools, "Connect");
        // The offset changes only what is sent: after the reset the label reads 90 but id 1 gets
        // 90+5 = 95, and id 2, with no offset, gets 90.
        M(0).Offset = 5;
        Pose(0, 1);
        Pose(1, 0.2f);
        Click(Tools, "Reset");
        Frames(10);
        Assert.Equal(0, Joint(0).x, 2);
        Assert.Equal(0, Joint(1).z, 2);
        Assert.Equal("90", M(0).motorAngleLab.text);
        Assert.Equal(95, robot.Angle(1));
        Assert.Equal(90, robot.Angle(2));
    }

    [Fact]
    public void ReadBringsRobotAnglesIntoSlidersWithinRange()
    {
        Click(Tools, "Connect");
        M(0).Offset = 5;
        // Preloads the robot's angles for ids 1, 2, 3 and 5 so Read has data; id 5 is index 4.
        main.hc.Hid_SendMotorData(new[] { 65, 250, -20, 10 }, 0, new[] { 1, 2, 3, 5 });
        Click(Tools, "Read");
        // Read takes away the offset and clamps to 0..180: 65-5 = 60, 250 becomes 180, -20 becomes
        // 0.
        Until(() => M(0).motorAngleLab.text == "60");
        Assert.Equal("180", M(1).motorAngleLab.text);
        Assert.Equal("0", M(2).motorAngleLab.text);
        Assert.Equal("30", M(4).motorAngleLab.text);
        // Euler angles come back in 0..360, so label 60 gives joint 60-90 = -30, read as 330 and
        // shifted by 360.
        Assert.Equal(-30, Joint(0).x > 180 ? Joint(0).x - 360 : Joint(0).x, 2);
    }
}
