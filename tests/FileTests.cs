/*
 * Tests saving, opening and exporting motion files, and the table editor, through the main motion
 * list. Two adds two motions given as offsets from 90, the first with run time 500 and wait time
 * 100. Files and the table hold absolute angles, so an offset of 10 is written as 100. Name types
 * into InputNameDialog and clicks OK. Read parses a saved .svp file as JSON into MotionData.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FileTests : GameTest
{
    MotionList ml => main.motionList;
    string Svp(string n) => Path.Combine(dir, n + ".svp");
    static MotionData Read(string f) => JsonUtility.FromJson<MotionData>(File.ReadAllText(f));
    static string[] Angles(IEnumerable<int[]> a) => a.Select(x => string.Join(",", x)).ToArray();

    void Two()
    {
        ml.NewMotion(new[] { 0, 10, -20, 0, 0, 5 }).SetTime(new[] { 500, 100 });
        // No times are set for this motion, yet it is saved with 500,100 as well.
        ml.NewMotion(new[] { 30, 0, 0, 0, -45, 0 });
        Frames(2);
    }

    InputNameDialog Name(string name)
    {
        InputNameDialog d = Find<InputNameDialog>();
        Field<UIInput>(d, "input").value = name;
        Click(d, "OK");
        Frames(3);
        return d;
    }

    [Fact]
    public void SaveFileWritesFramesAnglesTimesAndPictures()
    {
        Two();
        ml.motionFilePath = Svp("m");
        ml.IsChanged = true;
        Click(Find<MotionTools>(), "SaveFile");
        Frames(3);
        MotionData md = Read(Svp("m"));
        Assert.Equal("Humanoid", md.robotName);
        Assert.Equal(new[] { "90,100,70,90,90,95", "120,90,90,90,45,90" }, md.Frame.Select(f => f.motion));
        Assert.All(md.Frame, f => Assert.Equal("500,100", f.runTime + "," + f.waitTime));
        // Every frame carries a base64 picture that must decode to at least one byte.
        Assert.All(md.Frame, f => Assert.NotEmpty(System.Convert.FromBase64String(f.jpgStr)));
        // A successful save clears IsChanged.
        Assert.False(ml.IsChanged);
    }

    [Fact]
    public void SaveAsNamesANewCustomMotion()
    {
        Two();
        Click(Find<MotionTools>(), "SaveAs");
        Name("mine");
        // A named SaveAs writes into the user library and makes that file current, closing the
        // dialog layer.
        string f = MotionLibTable.UserLibDir + "/mine.svp";
        Assert.Equal(2, Read(f).Frame.Length);
        Assert.Equal(f, ml.motionFilePath);
        Assert.False(main.dcl.gameObject.activeSelf);
    }

    [Fact]
    public void InputNameRefusesExistingAndEmptyNames()
    {
        Two();
        Click(Find<MotionTools>(), "SaveAs");
        InputNameDialog d = Name("bow");
        // "bow" already exists, so the exists warning shows. " " and "a/b" are refused too, no
        // file is written and the dialog stays open.
        Assert.Equal(1, Field<UIWidget>(d, "exists").alpha);
        Name(" ");
        Name("a/b");
        Assert.Empty(Directory.GetFiles(MotionLibTable.UserLibDir));
        Assert.True(d.gameObject.activeInHierarchy);
        Click(d, "Cancel");
        Assert.False(main.dcl.gameObject.activeSelf);
    }

    [Fact]
    public void OpenLoadsASvpFile()
    {
        string f = dir + "/Motions/Humanoid/Base/bow.svp";
        Two();
        ml.IsChanged = true;
        Paths(f);
        Click(Find<Toolbar>(), "Open");
        // A changed list is asked about first and stays as it is until answered; No then loads
        // without saving.
        Assert.True(Find<SaveConfirmDialog>().gameObject.activeInHierarchy);
        Assert.Equal(2, ml.Motions.Count);
        Click(Find<SaveConfirmDialog>(), "No");
        Frames(3);
        // Loaded angles come back as offsets from 90, the second frame's times are 800 and 500,
        // and the title shows the file name without its extension.
        Assert.Equal(new[] { "0,0,0,0,0,0", "-30,0,30,0,0,-50" }, Angles(ml.Motions.Select(m => m.GetAngles())));
        Assert.Equal(new[] { 800, 500 }, ml.Motions[1].GetTime());
        Assert.Equal(f, ml.motionFilePath);
        Assert.Equal("机器人动作编辑器 - bow", Field<UILabel>(Find<Title>(), "titleLab").text);
    }

    [Fact]
    public void OpenRefusesAnotherRobotsFileAndCancelDoesNothing()
    {
        Two();
        // Swapping Humanoid for Dog makes the file another robot's. Opening it shows the
        // showMsgErrFile message and keeps the two motions.
        File.WriteAllText(Svp("x"), File.ReadAllText(dir + "/Motions/Humanoid/Base/bow.svp").Replace("Humanoid", "Dog"));
        Toolbar bar = Find<Toolbar>();
        // The empty second entry reaches the later SaveAs, which then keeps the path and writes no
        // file.
        Paths(Svp("x"), "");
        ml.IsChanged = true;
        Click(bar, "Open");
        Click(Find<SaveConfirmDialog>(), "No");
        Frames(3);
        ShowMsgDialog msg = Find<ShowMsgDialog>();
        Assert.True(msg.gameObject.activeInHierarchy);
        Assert.Equal(Language.GetString("showMsgErrFile"), Field<UILabel>(msg, "msg").text);
        Assert.Equal(2, ml.Motions.Count);
        Click(msg, "OK");
        Assert.False(main.dcl.gameObject.activeSelf);
        ml.motionFilePath = Svp("m");
        Click(bar, "SaveAs");
        Frames(3);
        Assert.Equal(Svp("m"), ml.motionFilePath);
        Assert.False(File.Exists(Svp("m")));
    }

    [Fact]
    public void NewAsksToSaveAChangedListThenClears()
    {
        Two();
        ml.motionFilePath = Svp("m");
        ml.IsChanged = true;
        Click(Find<Toolbar>(), "New");
        // Yes saves to the current path before clearing, and the path is then empty.
        Click(Find<SaveConfirmDialog>(), "Yes");
        Frames(3);
        Assert.Equal(2, Read(Svp("m")).Frame.Length);
        Assert.Empty(ml.Motions);
        Assert.Equal("", ml.motionFilePath);
    }

    [Fact]
    public void SaveConfirmNoSkipsSavingAndANamedSaveRunsTheWaitingActionAfter()
    {
        Toolbar bar = Find<Toolbar>();
        Two();
        ml.motionFilePath = Svp("n");
        ml.IsChanged = true;
        // No clears the list without writing the file.
        Click(bar, "New");
        Click(Find<SaveConfirmDialog>(), "No");
        Frames(2);
        Assert.Empty(ml.Motions);
        Assert.False(File.Exists(Svp("n")));
        Assert.False(main.dcl.gameObject.activeSelf);

        Two();
        ml.IsChanged = true;
        // Here Yes asks for a name. Cancelling it drops the waiting New, so a later named SaveAs
        // keeps both motions.
        Click(bar, "New");
        Click(Find<SaveConfirmDialog>(), "Yes");
        Click(Find<InputNameDialog>(), "Cancel");
        Click(Find<MotionTools>(), "SaveAs");
        Name("a");
        Assert.Equal(2, ml.Motions.Count);

        ml.motionFilePath = "";
        ml.IsChanged = true;
        // With the path cleared, Yes and the name b save b.svp and then run the waiting New, which
        // empties the list.
        Click(bar, "New");
        Click(Find<SaveConfirmDialog>(), "Yes");
        Name("b");
        Assert.Equal(2, Read(MotionLibTable.UserLibDir + "/b.svp").Frame.Length);
        Assert.Empty(ml.Motions);

        Two();
        // Since the test did not set IsChanged, New clears at once with no dialog.
        Click(bar, "New");
        Frames(2);
        Assert.Empty(ml.Motions);
        Assert.False(main.dcl.gameObject.activeSelf);
    }

    [Fact]
    public void SaveAsExportCAndMotionSetRoundTrip()
    {
        Two();
        Toolbar bar = Find<Toolbar>();
        MotionGroup mg = main.mg;
        string c = dir + "/c.c", set = dir + "/set.json";
        Paths(Svp("s"), c, Svp("s"), set, set);
        Click(bar, "SaveAs");
        Frames(3);
        Assert.Equal(Svp("s"), ml.motionFilePath);
        Assert.Equal(2, Read(Svp("s")).Frame.Length);
        Click(bar, "ExportC");
        // The header row {3,8,...} gives 3 rows (header plus 2 frames) by 8 columns (6 angles, run
        // and wait times), matching c[3][8].
        Assert.Equal("const unsigned short c[3][8] = {\n{3,8,0,0,0,0,0,0},\n{90,100,70,90,90,95,500,100},\n{120,90,90,90,45,90,500,100}\n};",
            File.ReadAllText(c));
        Click(mg, "Add");
        Frames(3);
        Click(bar, "ExportMotionSet");
        Frames(3);
        // After the added group is removed, importing the set brings back a single group with the
        // list's angles.
        mg.Remove(mg.GetMgis()[0]);
        Frames(2);
        Click(bar, "ImportMotionSet");
        Frames(3);
        List<Transform> items = Field<UIGrid>(mg, "grid").GetChildList();
        Assert.Single(items);
        Assert.Equal(Angles(ml.Motions.Select(m => m.GetAngles())), Angles(items[0].GetComponent<MotionGroupItem>().GetMts().Select(t => t.angles)));
    }

    [Fact]
    public void EditTableSetsTheTypedValueOnOK()
    {
        Two();
        ml.IsChanged = false;
        Click(Find<Toolbar>(), "Edit");
        MotionTableEdit t = Find<MotionTableEdit>();
        List<EditMotionItem> rows = Field<List<EditMotionItem>>(t, "emis");
        Assert.Equal(new[] { "90,100,70,90,90,95", "120,90,90,90,45,90" }, Angles(rows.Select(r => r.GetAngles())));
        Assert.Equal("左肩", Field<List<UISprite>>(t, "titleItems")[0].GetComponentInChildren<UILabel>().text);
        // The cell for frame 0, motor 1 set to 120 becomes offset 30 in the motion after OK.
        UICamera.Click(rows[0].GetLab(1).transform.GetChild(0).gameObject);
        t.input.value = "120";
        Click(t, "Apply");
        Click(t, "OK");
        Frames(2);
        Assert.Equal(new[] { 0, 30, -20, 0, 0, 5 }, ml.Motions[0].GetAngles());
        Assert.False(main.dcl.gameObject.activeSelf);
        // Applying from the table marks the list changed, so New asks to save.
        Click(Find<Toolbar>(), "New");
        Assert.True(Find<SaveConfirmDialog>().gameObject.activeInHierarchy);
    }

    [Fact]
    public void TableSelectsRowColumnInverseAllNoneAddsSubtractsAndCancelKeeps()
    {
        Two();
        Click(Find<Toolbar>(), "Edit");
        MotionTableEdit t = Find<MotionTableEdit>();
        List<EditMotionItem> rows = Field<List<EditMotionItem>>(t, "emis");
        List<UILabel> sel = Field<List<UILabel>>(t, "currentSelectLabs");
        // Pressing labs[1] selects 6 cells; pressing column title 0 replaces them with that
        // column's 2 cells.
        UICamera.Press(Field<List<UILabel>>(t, "labs")[1].gameObject, true);
        Assert.Equal(6, sel.Count);
        UICamera.Press(Field<List<UISprite>>(t, "titleItems")[0].gameObject, true);
        Assert.Equal(2, sel.Count);
        t.input.value = "10";
        // +10 on column 0, then -10 on the 10 inverted cells, turn 90,100,70,90,90,95 into
        // 100,90,60,80,80,85.
        Click(t, "+");
        Click(t, "Apply");
        Click(t, "InvertSelect");
        Assert.Equal(10, sel.Count);
        Click(t, "-");
        Click(t, "Apply");
        Assert.Equal(new[] { "100,90,60,80,80,85", "130,80,80,80,35,80" }, Angles(rows.Select(r => r.GetAngles())));
        Click(t, "SelectAll");
        // 12 cells, 2 frames of 6 motors.
        Assert.Equal(12, sel.Count);
        Click(t, "RemoveAllSelected");
        Assert.Empty(sel);
        // Cancel discards every table edit, so the motions keep their offsets.
        Click(t, "Cancel");
        Assert.Equal(new[] { "0,10,-20,0,0,5", "30,0,0,0,-45,0" }, Angles(ml.Motions.Select(m => m.GetAngles())));
        Assert.False(main.dcl.gameObject.activeSelf);
    }
}
