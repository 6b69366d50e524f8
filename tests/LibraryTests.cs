/*
 * Tests the motion library, the group list and their saved files against a running editor. Svp
 * writes a one-frame motion file into the player's Humanoid folders, and Pick answers a file
 * dialog with a path before clicking the button that opens it. Restart reloads Main so that
 * start-up work such as C file generation runs again. The library grid and group grid are read
 * through their private UIGrid fields, and context menus are reached with a right press followed
 * by a click on an entry under main.dcl.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LibraryTests : GameTest
{
    MotionLibTable Lib => Find<MotionLibTable>();
    MotionGroup Mg => main.mg;
    MotionList Ml => main.motionList;
    string CDir => dir + "/Motions/Humanoid/CFile/";

    string Svp(string name, string robot = "Humanoid", string kind = "Custom")
    {
        string p = dir + "/Motions/Humanoid/" + kind + "/" + name + ".svp";
        // The single frame holds the six angles 30..80, run time 200 and wait 0. These are the
        // values the C file and group assertions below expect.
        File.WriteAllText(p, "{\"robotName\":\"" + robot + "\",\"motorNum\":\"6\",\"funcName\":\"" + name +
            "\",\"Frame\":[{\"motion\":\"30,40,50,60,70,80\",\"runTime\":\"200\",\"waitTime\":\"0\",\"jpgStr\":\"\"}]}");
        // The pause keeps the write times of files created one after another apart, which the
        // sort-by-time test relies on.
        Thread.Sleep(20);
        return p;
    }

    void Pick(string path, GameObject button)
    {
        Paths(path);
        UICamera.Click(button);
        Frames(3);
    }

    void Restart()
    {
        SceneManager.LoadSceneAsync("Main");
        Main old = main;
        // Waits for a Main instance different from the one before the reload, so the old scene's
        // object is not mistaken for the new one.
        Until(() => (main = Find<Main>()) != old);
        Frames(3);
    }

    string[] LibNames => Field<UIGrid>(Lib, "grid").GetChildList().Select(t => t.name).ToArray();
    GameObject LibItem(string name) => Child(Field<UIGrid>(Lib, "grid"), name);
    MotionGroupItem[] Groups => Field<UIGrid>(Mg, "grid").GetChildList().Select(t => t.GetComponent<MotionGroupItem>()).ToArray();
    string[] GroupNames => Groups.Select(g => g.GetProjectName()).ToArray();
    bool Shown(string d) => Child(main.dcl, d).activeInHierarchy;
    int[] Real(Motion m) => main.motorList.GetRealAngles(m.GetAngles());

    void Tab(string name)
    {
        Click(Lib, name);
        Frames(60);
    }

    static void RightClick(GameObject go)
    {
        Input.SetMouseButton(1, true);
        UICamera.Press(go, true);
        Input.SetMouseButton(1, false);
        UICamera.Press(go, false);
        Engine.Frame();
    }

    /// <summary>
    /// Two presses two frames apart, with the left button held, count as a double click.
    /// </summary>
    static void DoubleClick(GameObject go)
    {
        Input.SetMouseButton(0, true);
        UICamera.Press(go, true);
        Frames(2);
        UICamera.Press(go, true);
        Input.SetMouseButton(0, false);
        Frames(3);
    }

    void GroupMenu(MotionGroupItem g, string button)
    {
        RightClick(Child(g, "bg"));
        Click(main.dcl, "GroupRightClickMenu/" + button);
        Frames(3);
    }

    [Fact]
    public void TabsSwitchBetweenBaseAndCustomMotions()
    {
        Svp("jump");
        Tab("User_Def_Icon");
        Assert.Equal(new[] { "jump" }, LibNames);
        Tab("Default_Icon");
        Assert.Equal(new[] { "bow", "wave" }, LibNames.OrderBy(n => n));
    }

    [Fact]
    public void StartWritesCFileOfEveryMotion()
    {
        Svp("jump");
        Restart();
        // Custom motions get C files named "<name>_rmb…" and base motions "<name>_rma…"; each is
        // polled because the writing happens after start-up.
        Until(() => Directory.GetFiles(CDir, "jump_rmb*.c").Length == 1 && Directory.GetFiles(CDir, "bow_rma*.c").Length == 1);
        string c = Directory.GetFiles(CDir, "jump_rmb*.c")[0];
        // Dropping the seven characters of "jump_rm" leaves the array name: "jump_rmb1" gives
        // "b1".
        string n = Path.GetFileNameWithoutExtension(c).Substring(7);
        Until(() => File.ReadAllText(c).Length > 0);
        // The second row is the frame: the six angles, then the run time 200 and the wait 0,
        // padded to eight columns.
        Assert.Equal("const unsigned short " + n + "[2][8] = {\n{2,8,0,0,0,0,0,0},\n{30,40,50,60,70,80,200,0}\n};", File.ReadAllText(c));
        Svp("bow");//a custom motion named as a base one gets a C file of its own
        Restart();
        Until(() => Directory.GetFiles(CDir, "bow_rmb*.c").Length == 1);
        // An emptied C file must be written again on the next start.
        File.WriteAllText(c, "");
        Restart();
        Until(() => File.ReadAllText(c).Length > 0);
    }

    [Fact]
    public void DoubleClickLoadsLibraryMotionAndRightClickDeletesIt()
    {
        string p = Svp("jump");
        Tab("User_Def_Icon");
        // Marking the list as changed forces the save prompt before the library motion replaces
        // it.
        Ml.IsChanged = true;
        DoubleClick(LibItem("jump"));
        Assert.True(Shown("SaveConfirm"));
        Assert.Empty(Ml.Motions);
        Click(main.dcl, "SaveConfirm/No");
        Frames(3);
        Assert.Equal(new[] { 30, 40, 50, 60, 70, 80 }, Real(Ml.Motions.Single()));
        Assert.Equal(p, Ml.motionFilePath);
        Assert.Equal(LibItem("jump").GetComponent<MotionLib>(), Ml.CurrentLib);
        // The window title must follow the loaded motion's name.
        Assert.Equal("机器人动作编辑器 - jump", Field<UILabel>(Find<Title>(), "titleLab").text);
        RightClick(LibItem("jump"));
        Click(main.dcl, "LibRightClickMenu/ItemPart/Delete");
        Click(main.dcl, "LibRightClickMenu/ConfirmPart/ConfirmDelete");
        Frames(3);
        Assert.False(File.Exists(p));
        Assert.Empty(LibNames);
    }

    [Fact]
    public void GroupsAddDragRemoveCopyPasteAndInsert()
    {
        string jump = Svp("jump");
        // Trace: Add gives [jump], and dragging wave gives [jump, w]. Wave shows under its
        // translated name.
        Pick(jump, Child(Mg, "Add"));
        UICamera.Drag(LibItem("wave"), new Vector2(5, 5), Mg.gameObject);
        Frames(3);
        string w = Language.GetString("wave");
        Assert.Equal(new[] { "jump", w }, GroupNames);
        RightClick(Child(Groups[0], "bg"));
        // Before any Copy, the paste entry of the group menu has its collider disabled.
        Assert.False(Child(main.dcl, "GroupRightClickMenu/PastAfter").GetComponent<BoxCollider>().enabled);
        GroupMenu(Groups[0], "Copy");
        GroupMenu(Groups[1], "PastAfter");
        GroupMenu(Groups[0], "PastPrevious");
        // Copying jump, pasting after w and pasting before the first gives [jump, jump, w, jump].
        Assert.Equal(new[] { "jump", "jump", w, "jump" }, GroupNames);
        RightClick(Child(Groups[2], "bg"));
        // InsertAfter on Groups[2] also opens a file dialog, which answers jump, giving five
        // groups.
        Pick(jump, Child(main.dcl, "GroupRightClickMenu/InsertAfter"));
        Assert.Equal(new[] { "jump", "jump", w, "jump", "jump" }, GroupNames);
        GroupMenu(Groups[1], "Delete");
        Input.SetMouseButton(0, true);
        UICamera.Press(Child(Groups[1], "bg"), true);
        Input.SetMouseButton(0, false);
        // The menu Delete removes the second jump. Pressing w and then the Delete button removes
        // it too, leaving three jumps.
        Click(Mg, "Delete");
        Assert.Equal(new[] { "jump", "jump", "jump" }, GroupNames);
        Assert.Equal(new[] { 30, 40, 50, 60, 70, 80 }, main.motorList.GetRealAngles(Groups[2].GetMts()[0].angles));
    }

    [Fact]
    public void RunSendsGroupsToRobotUntilStopped()
    {
        Pick(dir + "/Motions/Humanoid/Base/bow.svp", Child(Mg, "Add"));
        Pick(Svp("jump"), Child(Mg, "Add"));
        Click(Find<MotionTools>(), "Connect");
        Click(Mg, "Run");
        Assert.Equal(Motion.runColor, Child(Groups[0], "bg").GetComponent<UISprite>().color);
        // The robot must reach bow's pose and then jump's pose (30..80), and the stop button hides
        // when the run ends.
        Until(() => robot.Angle(1) == 60 && robot.Angle(6) == 40);
        Until(() => robot.Angle(1) == 30 && robot.Angle(6) == 80);
        Until(() => !Child(Mg, "StopGroup").activeSelf);
        Click(Mg, "Run");
        Until(() => robot.Angle(1) == 60);
        Click(Mg, "StopGroup");
        Frames(60);
        // After Stop, the robot must stay at the first group's pose through 60 further frames.
        Assert.Equal(60, robot.Angle(1));
        Assert.False(Child(Mg, "StopGroup").activeSelf);
        Assert.All(Groups, g => Assert.Equal(Motion.norColor, Child(g, "bg").GetComponent<UISprite>().color));
    }

    [Fact]
    public void DoubleClickGroupLoadsItsFramesAfterSaveConfirm()
    {
        Pick(dir + "/Motions/Humanoid/Base/wave.svp", Child(Mg, "Add"));
        Ml.IsChanged = true;
        DoubleClick(Child(Groups[0], "bg"));
        Assert.True(Shown("SaveConfirm"));
        Click(main.dcl, "SaveConfirm/No");
        Frames(3);
        // Double-clicking a group loads the group's own frames into the list; the third frame is
        // checked in real motor angles.
        Assert.Equal(new[] { 170, 140, 90, 90, 90, 90 }, Real(Ml.Motions[2]));
        Assert.Equal(Groups[0], Ml.CurrentMgi);
    }

    [Fact]
    public void SavingLibraryMotionRefreshesGroupsOfItsFile()
    {
        string p = Svp("jump");
        Pick(p, Child(Mg, "Add"));
        Tab("User_Def_Icon");
        DoubleClick(LibItem("jump"));
        UIInput t = Ml.Motions[0].runTimeLab.GetComponent<UIInput>();
        t.value = "900";
        t.Submit();
        Click(Find<MotionTools>(), "SaveFile");
        Frames(3);
        Assert.Contains("\"runTime\":\"900\"", File.ReadAllText(p));
        // Saving the loaded library motion must also update the group built from the same file.
        Assert.Equal(900, Groups[0].GetMts()[0].times[0]);

        Tab("Default_Icon");//jump's grid item now shows a base motion
        GameObject other = Field<UIGrid>(Lib, "grid").transform.GetChild(0).gameObject;
        string otherFile = other.GetComponent<MotionLib>().FilePath, before = File.ReadAllText(otherFile);
        t.value = "300";
        t.Submit();
        Click(Find<MotionTools>(), "SaveFile");
        Frames(3);
        Assert.Contains("\"runTime\":\"300\"", File.ReadAllText(p));
        // Switching tabs reuses jump's grid item for a base motion. Saving again must still write
        // jump's file and leave the other file and its frame count untouched.
        Assert.Equal(before, File.ReadAllText(otherFile));
        DoubleClick(other);
        Assert.Equal(JsonUtility.FromJson<MotionData>(before).Frame.Length, Ml.Motions.Count);
    }

    [Fact]
    public void SavingAGroupDraggedFromTheLibraryGivesItTheSavedFile()
    {
        UICamera.Drag(LibItem("wave"), Vector2.zero, Mg.gameObject);
        Frames(3);
        DoubleClick(Child(Groups[0], "bg"));
        UIInput t = Ml.Motions[0].runTimeLab.GetComponent<UIInput>();
        t.value = "700";
        t.Submit();
        Click(Find<MotionTools>(), "SaveFile");
        // Saving a group that came from the base library asks for a name. The group must then
        // point at the new file in the user folder.
        Field<UIInput>(Child(main.dcl, "InputName").GetComponent<InputNameDialog>(), "input").value = "mywave";
        Click(main.dcl, "InputName/OK");
        Frames(3);
        Assert.Equal(MotionLibTable.UserLibDir + "/mywave.svp", Groups[0].FilePath);
        Assert.Equal(700, Groups[0].GetMts()[0].times[0]);
    }

    [Fact]
    public void CustomOrderIsNaturalOrByChosenTimeAndBaseByTime()
    {
        Svp("walk10");
        Svp("walk2");
        Svp("aa", kind: "Base");
        Tab("User_Def_Icon");
        // Custom motions default to natural order, where 2 comes before 10. Sorting by time puts
        // walk10 first because it was written first.
        Assert.Equal(new[] { "walk2", "walk10" }, LibNames);
        RightClick(Child(Lib, "libs"));
        Click(main.dcl, "LibRightClickMenu/SortPart/SortByTime");
        Frames(3);
        Assert.Equal(new[] { "walk10", "walk2" }, LibNames);
        Tab("Default_Icon");
        // The base motion "aa" was written last, so under time order it ends up last.
        Assert.Equal("aa", LibNames.Last());
    }

    [Fact]
    public void OtherRobotsFileIsRefusedAndExistingCFileRewritten()
    {
        Pick(Svp("alien", "Other"), Child(Mg, "Add"));
        // A file made for another robot adds no group and shows the file error message.
        Assert.Empty(Groups);
        Assert.Equal(Language.GetString("showMsgErrFile"), Field<UILabel>(Child(main.dcl, "ShowMsg").GetComponent<ShowMsgDialog>(), "msg").text);
        File.WriteAllText(CDir + "jump_rmb1.c", "old");
        Svp("jump");
        Restart();
        // An existing C file must be rewritten under its own name "b1" rather than joined by a
        // second jump file.
        Until(() => File.ReadAllText(CDir + "jump_rmb1.c").StartsWith("const unsigned short b1[2][8]"));
        Assert.Single(Directory.GetFiles(CDir, "jump_*"));
    }
}
