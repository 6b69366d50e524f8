using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void SplashLeadsToMainWithMotorsModelLibraryAndLabels()
    {
        Assert.Equal("Humanoid", main.GetRobotName());
        var motors = main.motorList.GetMotorList();
        Assert.Equal(6, motors.Count);
        Assert.Equal("左肩", motors[0].motorNameLab.text);
        Assert.All(motors, m => Assert.Equal("90", m.motorAngleLab.text));
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, main.motorList.GetMotorAngles());
        Assert.Equal(Quaternion.identity.eulerAngles, motors[5].GetNode().axisTransform.localEulerAngles);
        var lib = Field<UIGrid>(Find<MotionLibTable>(), "grid").GetChildList();
        Assert.Equal(new[] { "bow", "wave" }, lib.Select(t => t.name).OrderBy(n => n));
        Assert.Equal("文件", Field<UILabel>(Find<Language>(), "file").text);
        Assert.Equal("机器人动作编辑器", Field<UILabel>(Find<Title>(), "titleLab").text);
    }
}
