/*
 * Tests start-up, language switching and tooltips against the running scene. StartTests checks
 * what Main shows first, then reloads from Splash with a changed config file, culture and screen
 * size. LanguageTests switches the toolbar language and checks labels and library names.
 * TooltipTests hovers tools, a build window button and a library item dropped into the scene,
 * reading private UI fields by name and stepping frames before asserting.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    //the user32 stand-in's display: Splash asks its size through "user32", places the window through "user32.dll"
    [DllImport("user32")] static extern void SetScreenSize(int w, int h);
    /// <summary>
    /// Fills a four-entry array, of which only the last two entries are checked.
    /// </summary>
    [DllImport("user32.dll")] static extern void GetWindowPlace(int[] place);

    [Fact]
    public void SplashLeadsToMainWithMotorsModelLibraryAndLabels()
    {
        Assert.Equal("Humanoid", main.GetRobotName());
        var motors = main.motorList.GetMotorList();
        Assert.Equal(6, motors.Count);
        Assert.Equal("左肩", motors[0].motorNameLab.text);
        // Each motor starts at label 90 with no row selected, while GetMotorAngles reports 0 for
        // each.
        Assert.All(motors, m => Assert.Equal("90", m.motorAngleLab.text));
        Assert.All(motors, m => Assert.Equal(0, m.bg.alpha));
        Assert.Equal(0, Child(Find<MotionTools>(), "Power").GetComponent<UIWidget>().alpha);
        Assert.False(Child(Find<MotionTools>(), "Left/StopMotion").activeSelf);
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, main.motorList.GetMotorAngles());
        Assert.Equal(Quaternion.identity.eulerAngles, motors[5].GetNode().axisTransform.localEulerAngles);
        var lib = Field<UIGrid>(Find<MotionLibTable>(), "grid").GetChildList();
        // Sorted so the check does not depend on the grid's child order.
        Assert.Equal(new[] { "bow", "wave" }, lib.Select(t => t.name).OrderBy(n => n));
        Assert.Equal("文件", Field<UILabel>(Find<Language>(), "file").text);
        Assert.Equal("机器人动作编辑器", Field<UILabel>(Find<Title>(), "titleLab").text);

        string xml = dir + "/StreamingAssets/Robot.xml";
        // Rewrites the picture scale in the config that the reload reads, so the last assert
        // proves the new value was parsed.
        File.WriteAllText(xml, File.ReadAllText(xml).Replace("picScale=\"1,1,1\"", "picScale=\"0.5,0.5,0.5\""));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German culture uses a comma as decimal separator, so reading 0.5 correctly shows the
        // file is parsed whatever the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        SetScreenSize(1600, 1200);
        try
        {
            SceneManager.LoadSceneAsync("Splash");
            Main old = main;
            // Reloading Splash replaces Main, and waiting for a different, non-null instance keeps
            // the asserts off the old one.
            Until(() => (main = Find<Main>()) != old && main != null);
            int[] place = new int[4];
            GetWindowPlace(place);
            // 1440 by 810 is 16:9, with its width nine tenths of the 1600-wide screen.
            Assert.Equal(new[] { 1440, 810 }, place.Skip(2));
            Frames(3);
        }
        finally
        {
            // Restored in finally, so later tests run with the usual culture and a 1920 by 1080
            // screen even when an assert fails.
            CultureInfo.CurrentCulture = culture;
            SetScreenSize(1920, 1080);
        }
        Assert.Equal(Vector3.one * 0.5f, main.GetPicScale());
    }
}

public class LanguageTests : GameTest
{
    [Fact]
    public void SwitchingLanguageRelabelsEverythingAndBack()
    {
        // Adds a motion frame so Motions[0] exists for the run label check.
        Click(Find<MotionTools>(), "New");
        Toolbar bar = Find<Toolbar>();
        Click(bar, "English");
        // Relabelling shows only after frames pass.
        Frames(2);
        Assert.Equal("File", Field<UILabel>(Find<Language>(), "file").text);
        Assert.Equal("Left shoulder", main.motorList.GetMotorList()[0].motorNameLab.text);
        Assert.Equal("Run (ms)", Field<UILabel>(main.motionList.Motions[0], "runLab").text);
        Assert.Equal("Robot motion editor", Field<UILabel>(Find<Title>(), "titleLab").text);
        Assert.Contains("Wave", LibNames());
        Click(bar, "Chinese");
        Frames(2);
        Assert.Equal("文件", Field<UILabel>(Find<Language>(), "file").text);
        Assert.Contains("挥手", LibNames());
        // An unknown key yields an empty string.
        Assert.Equal(string.Empty, Language.GetString("no such key"));
    }

    static string[] LibNames()
    {
        // Reads each library item's displayed name label, which is what switching language
        // changes.
        return Field<UIGrid>(Find<MotionLibTable>(), "grid").GetChildList().Select(t => Field<UILabel>(t.GetComponent<MotionLib>(), "nameLab").text).ToArray();
    }
}

public class TooltipTests : GameTest
{
    [Fact]
    public void HoveringToolsBuildButtonsAndGroupsShowsTheirText()
    {
        UILabel tip = Field<UILabel>(Find<UITooltip>(), "text");
        GameObject add = Child(Find<MotionTools>(), "New");
        UICamera.Hover(add, true);
        Assert.Equal("添加动作帧", tip.text);
        UICamera.Hover(add, false);
        // Hovering off clears the text.
        Assert.Equal(string.Empty, tip.text);
        UICamera.Hover(Child(Find<MotionTools>(), "NewList"), true);
        Assert.Equal("新建", tip.text);

        Click(Find<Toolbar>(), "Build");
        UICamera.Hover(Child(Find<Build>(), "Next"), true);
        Assert.Equal("下一步", tip.text);
        Click(Find<Build>(), "Close");

        Transform wave = Field<UIGrid>(Find<MotionLibTable>(), "grid").GetChildList().First(t => t.name == "wave");
        // Dropping the wave library item onto main.mg adds an entry there, whose tooltip after
        // three frames is the library's displayed name.
        UICamera.Drag(wave.gameObject, Vector2.zero, main.mg.gameObject);
        Frames(3);
        UICamera.Hover(main.mg.GetMgis()[0].gameObject, true);
        Assert.Equal("挥手", tip.text);
    }
}
