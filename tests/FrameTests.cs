/*
 * Exercises the frame list of the motion editor through its real UI. Each test poses the first
 * motor, presses tool buttons, right-click menu entries, keys or drags, and then checks the list
 * through the first motor angle of every frame. Pose turns an angle into a slider position, New
 * appends the current pose as a frame, and A reads the angle sequence back. Most assertions
 * compare arrays that can be traced step by step from the actions above them. Every helper runs an
 * engine frame after its action, so the UI has handled one input before the next arrives.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FrameTests : GameTest
{
    MotionList ml { get { return main.motionList; } }
    List<Motion> Ms { get { return ml.Motions; } }

    void Tool(string b) { Click(Find<MotionTools>(), b); }
    /// <summary>
    /// Maps an angle in -90..90 onto the slider's 0..1 range: 30 gives 120/180 ≈ 0.667 and -20
    /// gives 70/180 ≈ 0.389. The frame that follows lets the motor take up the new value before a
    /// tool reads it.
    /// </summary>
    void Pose(int a) { main.motorList.GetMotorList()[0].slider.value = (a + 90) / 180f; Engine.Frame(); }
    /// <summary>
    /// Relies on the New button appending, so the last frame in the list is the one just made.
    /// </summary>
    Motion New(int a) { Pose(a); Tool("New"); return Ms.Last(); }
    /// <summary>
    /// Only motor 0 is ever posed, so its angle is enough to tell the frames apart in assertions.
    /// </summary>
    int[] A() { return Ms.Select(m => m.GetAngles()[0]).ToArray(); }
    /// <summary>
    /// The modifier is held only around the click. The default KeyCode.None gives a plain click,
    /// which replaces the selection.
    /// </summary>
    void Sel(Motion m, KeyCode k = KeyCode.None) { Input.SetKey(k, true); Click(m); Input.SetKey(k, false); }
    /// <summary>
    /// Opens the frame's context menu by pressing and releasing the right button over it, then
    /// clicking it and running a frame. Only after that does it click the named entry of the menu
    /// under main.dcl.
    /// </summary>
    void Menu(Motion m, string b)
    {
        Input.SetMouseButton(1, true);
        UICamera.Press(m.gameObject, true);
        Input.SetMouseButton(1, false);
        UICamera.Press(m.gameObject, false);
        UICamera.Click(m.gameObject);
        Engine.Frame();
        Click(main.dcl, "RightClickMenu/" + b);
    }
    /// <summary>
    /// Reads the frame's label, picture and background by field name through reflection.
    /// </summary>
    static string Num(Motion m) { return Field<UILabel>(m, "numLab").text; }
    static Texture Tex(Motion m) { return Field<UITexture>(m, "tex").mainTexture; }
    static Color Bg(Motion m) { return Field<UISprite>(m, "bg").color; }
    /// <summary>
    /// Sets and submits the run-time input only. The wait-time input is left as it is.
    /// </summary>
    static void Time(Motion m, string run) { UIInput i = m.runTimeLab.GetComponent<UIInput>(); i.value = run; i.Submit(); }

    [Fact]
    public void NewFrameTakesMotorAnglesAtEndNumberedWithPicture()
    {
        Motion a = New(30);
        Time(a, "400");
        Motion b = New(-20);
        Assert.Equal(new[] { 30, -20 }, A());
        Assert.Equal(new[] { "1", "2" }, Ms.Select(Num));
        Assert.NotNull(Tex(b));
        Assert.Null(RenderTexture.active);
        // The second frame is expected to carry the run time 400 that was set on the first frame,
        // with wait 0.
        Assert.Equal(new[] { 400, 0 }, b.GetTime());
    }

    [Fact]
    public void InsertLandsAfterSelectedOrBeforeAfterRightClicked()
    {
        // Trace: [10,20]. Insert with 0 selected gives [10,30,20]. InsertPrevious on b gives
        // [10,30,40,20]. InsertAfter on b gives [10,30,40,20,50], and the numbering follows the
        // new order.
        New(10); Motion b = New(20);
        Sel(Ms[0]);
        Pose(30); Tool("Insert");
        Pose(40); Menu(b, "InsertPrevious");
        Pose(50); Menu(b, "InsertAfter");
        Assert.Equal(new[] { 10, 30, 40, 20, 50 }, A());
        Assert.Equal("5", Num(Ms[4]));
    }

    [Fact]
    public void ModifySetsSelectedOrRightClickedToMotorAngles()
    {
        New(10); New(20); New(30);
        // The ctrl-click adds frame 1 to the selection, so EditMotion rewrites both selected
        // frames.
        Sel(Ms[0]); Sel(Ms[1], KeyCode.LeftControl);
        Pose(50); Tool("EditMotion");
        Assert.Equal(new[] { 50, 50, 30 }, A());
        Texture t = Tex(Ms[2]);
        Pose(60); Menu(Ms[2], "Edit");
        // Editing must replace the frame's picture with a new texture object, not only change its
        // angles.
        Assert.NotSame(t, Tex(Ms[2]));
        Assert.Equal(new[] { 50, 50, 60 }, A());
    }

    [Fact]
    public void DeleteByButtonKeyAndMenu()
    {
        New(10); New(20); New(30); New(40); New(50);
        Sel(Ms[0]); Tool("Delete");
        // The Delete key acts on the selection just like the button. The list now runs
        // [10,20,30,40,50] → [20,30,40,50] → [30,40,50].
        Sel(Ms[0]); Input.SetKey(KeyCode.Delete, true); Engine.Frame(); Input.SetKey(KeyCode.Delete, false);
        Sel(Ms[0]); Sel(Ms[2], KeyCode.LeftControl);
        // The menu removes both selected frames (30 and 50), leaving [40], which is renumbered 1.
        Menu(Ms[0], "Delete");
        Assert.Equal(new[] { 40 }, A());
        Assert.Equal("1", Num(Ms[0]));
    }

    [Fact]
    public void CopyAndPasteByKeysButtonAndMenu()
    {
        Motion a = New(10); Time(a, "300"); New(20);
        Sel(a);
        // Ctrl+C then Ctrl+V pastes after the selected frame. The copy keeps the 300 run time and
        // shares the same texture object.
        Engine.SendKey(KeyCode.C, EventModifiers.Control); Engine.Frame();
        Engine.SendKey(KeyCode.V, EventModifiers.Control); Engine.Frame();
        Assert.Equal(new[] { 10, 10, 20 }, A());
        Assert.Equal(new[] { 300, 0 }, Ms[1].GetTime());
        Assert.Same(Tex(a), Tex(Ms[1]));
        Sel(Ms[2]); Tool("Copy");
        // Trace: [10,10,20] → PastPrevious on a gives [20,10,10,20]. The menu Copy then takes
        // Ms[3], which is 20, and PastAfter on a (now at index 1) gives [20,10,20,10,20].
        Menu(a, "PastPrevious");
        Menu(Ms[3], "Copy");
        Menu(a, "PastAfter");
        Assert.Equal(new[] { 20, 10, 20, 10, 20 }, A());
    }

    [Fact]
    public void SelectByClickCtrlAndShift()
    {
        New(10); New(20); New(30); New(40);
        Pose(0);
        Sel(Ms[1]);
        // Selecting a frame loads its angles back into the motors, replacing the pose 0 set just
        // before.
        Assert.Equal(20, main.motorList.GetMotorAngles()[0]);
        Assert.Equal(Motion.selectColor, Bg(Ms[1]));
        Sel(Ms[3], KeyCode.LeftControl);
        Assert.Equal(new[] { Ms[1], Ms[3] }, ml.CurrentSelected);
        Sel(Ms[0], KeyCode.LeftShift);
        // A shift-click selects the whole range up to the clicked frame. The selection order is
        // not fixed, so it is sorted by list index before comparing.
        Assert.Equal(Ms.Take(4).ToArray(), ml.CurrentSelected.OrderBy(m => Ms.IndexOf(m)));
        Sel(Ms[2]);
        Assert.Equal(new[] { Ms[2] }, ml.CurrentSelected);
        Assert.Equal(Motion.norColor, Bg(Ms[0]));
    }

    [Fact]
    public void DragReordersAndUndoRestores()
    {
        New(10); New(20); New(30);
        // A 200-pixel drag to the right moves the first frame past the second.
        UICamera.Drag(Ms[0].gameObject, new Vector2(200, 0), null); Engine.Frame();
        Assert.Equal(new[] { 20, 10, 30 }, A());
        Assert.Equal("2", Num(Ms[1]));
        Tool("Undo");
        Assert.Equal(new[] { 10, 20, 30 }, A());
        Tool("Redo");
        Assert.Equal(new[] { 20, 10, 30 }, A());
    }

    [Fact]
    public void UndoAndRedoEachCommand()
    {
        New(10); New(20);
        Sel(Ms[0]); Pose(30); Tool("Insert");
        Sel(Ms[2]); Pose(40); Tool("EditMotion");
        Sel(Ms[0]); Tool("Delete");
        Sel(Ms[0]); Tool("Copy"); Menu(Ms[1], "PastAfter");
        // Expected list after each command, oldest first. Undo walks from index 5 down to 0, and
        // redo climbs back up.
        int[][] states = { new[] { 10 }, new[] { 10, 20 }, new[] { 10, 30, 20 }, new[] { 10, 30, 40 }, new[] { 30, 40 }, new[] { 30, 40, 30 } };
        for (int i = 5; i > 0; i--) { Assert.Equal(states[i], A()); Tool("Undo"); }
        Assert.Equal(states[0], A());
        for (int i = 1; i < 6; i++) { Tool("Redo"); Assert.Equal(states[i], A()); }
    }

    [Fact]
    public void SpeedSlowsRunAndApplySpeedWritesTimesUndoable()
    {
        New(10); New(20);
        UISlider s = Find<MotionSpeed>().GetComponent<UISlider>();
        // Slider 0 slows the run. After 75 frames the first frame must still be running, and only
        // 30 frames later the second.
        s.value = 0;
        Tool("Left/Run");
        Frames(75);
        Assert.Equal(Motion.runColor, Bg(Ms[0]));
        Frames(30);
        Assert.Equal(Motion.runColor, Bg(Ms[1]));
        Tool("Left/StopMotion");
        s.value = 1;
        // ApplySpeen is expected to write the scaled times into every frame (1000 → 500 with
        // slider 1) and to reset the slider to 0.5. A single Undo must restore both the times and
        // the slider.
        Menu(Ms[0], "ApplySpeen");
        Assert.Equal(new[] { 500, 500 }, Ms.Select(m => m.GetTime()[0]));
        Assert.Equal(0.5f, s.value);
        Tool("Undo");
        Assert.Equal(new[] { 1000, 1000 }, Ms.Select(m => m.GetTime()[0]));
        Assert.Equal(1f, s.value);
    }

    [Fact]
    public void RunTweensModelAndSendsFromFirstSelectedStopHalts()
    {
        Tool("Connect");
        New(10); New(20); New(30);
        Sel(Ms[1]); Pose(0);
        // The run starts from the first selected frame, Ms[1], not from the top of the list.
        Tool("Left/Run");
        Assert.Equal(Motion.runColor, Bg(Ms[1]));
        Assert.Equal(Motion.norColor, Bg(Ms[0]));
        Frames(25);
        float x = main.motorList.GetMotorList()[0].GetNode().axisTransform.localEulerAngles.x;
        // 25 frames into the move from pose 0 toward 20, the model's axis should lie between the
        // two angles.
        Assert.InRange(x, 5, 15);
        Until(() => robot.Angle(1) == 110);
        Tool("Left/StopMotion");
        Assert.Equal(Motion.selectColor, Bg(Ms[1]));
        Assert.False(Child(Find<MotionTools>(), "Left/StopMotion").activeSelf);
        Frames(100);
        Assert.Equal(20, main.motorList.GetMotorAngles()[0]);
        // After Stop, the motor stays at the frame's 20, the robot receives nothing more, and
        // Ms[2] is never reached.
        Assert.Equal(110, robot.Angle(1));
        Assert.Equal(Motion.norColor, Bg(Ms[2]));
    }

    [Fact]
    public void UndoRestoresOrderAndSelectionNewCommandDropsRedo()
    {
        New(10); Motion b = New(20); New(30);
        Sel(b); Tool("Delete");
        Assert.Empty(ml.CurrentSelected);
        Tool("Undo");
        Assert.Equal(new[] { 10, 20, 30 }, A());
        Assert.Equal(new[] { "1", "2", "3" }, Ms.Select(Num));
        Assert.Equal(new[] { b }, ml.CurrentSelected);
        // A 10-pixel drag is expected to add no undo step. The following Undo therefore removes
        // the third frame, giving [10,20].
        UICamera.Drag(b.gameObject, new Vector2(10, 0), null); Engine.Frame();
        Tool("Undo");
        Assert.Equal(new[] { 10, 20 }, A());
        // A new command drops the redo history, so this Redo changes nothing.
        New(40); Tool("Redo");
        Assert.Equal(new[] { 10, 20, 40 }, A());
        // Three undos empty the list and the fourth has nothing left, so one Redo brings back only
        // [10].
        for (int i = 0; i < 4; i++) Tool("Undo");
        Tool("Redo");
        Assert.Equal(new[] { 10 }, A());
    }

    [Fact]
    public void PasteGreyedOutUntilCopiedAndKeepsOrder()
    {
        Motion a = New(10); New(20); New(30);
        Sel(a);
        // With nothing copied yet, Ctrl+V and the PastAfter entry leave the list untouched, and
        // the entry shows grey with its collider off.
        Engine.SendKey(KeyCode.V, EventModifiers.Control); Engine.Frame();
        Menu(a, "PastAfter");
        UILabel l = Child(main.dcl, "RightClickMenu/PastAfter").GetComponent<UILabel>();
        Assert.Equal(Color.gray, l.color);
        Assert.False(l.GetComponent<BoxCollider>().enabled);
        Assert.Equal(3, Ms.Count);
        Sel(Ms[2], KeyCode.LeftControl); Tool("Copy");
        // Copying the selected frames 10 and 30 and pasting after Ms[1] gives [10,20,10,30,30].
        // Pasting before Ms[0] then gives [10,30,10,20,10,30,30], which shows the copy keeps list
        // order.
        Menu(Ms[1], "PastAfter");
        Assert.Equal(new[] { 10, 20, 10, 30, 30 }, A());
        Assert.True(l.GetComponent<BoxCollider>().enabled);
        Menu(Ms[0], "PastPrevious");
        Assert.Equal(new[] { 10, 30, 10, 20, 10, 30, 30 }, A());
    }

    [Fact]
    public void NothingSelectedDoesNothingAndSelectionBranches()
    {
        New(10); New(20); New(30);
        // Clicking an already selected frame again deselects it.
        Sel(Ms[0]); Sel(Ms[0]);
        Assert.Empty(ml.CurrentSelected);
        Pose(50);
        Tool("Delete"); Tool("EditMotion"); Tool("Insert");
        Input.SetKey(KeyCode.Delete, true); Engine.Frame(); Input.SetKey(KeyCode.Delete, false);
        Assert.Equal(new[] { 10, 20, 30 }, A());
        // With nothing selected, a shift-click selects from the first frame through the clicked
        // one.
        Sel(Ms[1], KeyCode.LeftShift);
        Assert.Equal(Ms.Take(2), ml.CurrentSelected);
        Sel(Ms[1], KeyCode.LeftControl);
        Assert.Equal(new[] { Ms[0] }, ml.CurrentSelected);
        Sel(Ms[2], KeyCode.LeftShift); Sel(Ms[1]);
        Assert.Equal(new[] { Ms[1] }, ml.CurrentSelected);
        // None of the ignored commands made an undo step, so Undo removes the third frame.
        Tool("Undo");
        Assert.Equal(new[] { 10, 20 }, A());
    }

    [Fact]
    public void TimeInputRejectsBadValuesAndRunWaits()
    {
        Motion a = New(10); New(20);
        foreach (string t in new[] { "-5", "x" }) Time(a, t);
        // Negative and non-numeric times are rejected, so the first frame keeps its run time of
        // 1000.
        Assert.Equal(new[] { 1000, 0 }, a.GetTime());
        UIInput w = a.waitTimeLab.GetComponent<UIInput>(); w.value = "500"; w.Submit();
        Tool("Left/Run");
        Assert.Equal(Motion.runColor, Bg(a));
        // Because of the 500 wait, the first frame stays highlighted after its move, and the
        // second frame starts only later.
        Frames(70);
        Assert.Equal(Motion.runColor, Bg(a));
        Frames(10);
        Assert.Equal(Motion.runColor, Bg(Ms[1]));
        Frames(60);
        Assert.Equal(Motion.norColor, Bg(Ms[1]));
        Assert.False(Child(Find<MotionTools>(), "Left/StopMotion").activeSelf);
    }

    [Fact]
    public void NewListAfterDeleteAndUndoClearsHiddenFrames()
    {
        New(10); New(20); New(30);
        // Two undos leave frames that were deleted and then undone. A new list answered with No on
        // the save prompt must still come out empty and unchanged.
        Sel(Ms[0]); Tool("Delete"); Tool("Undo"); Tool("Undo");
        Click(Find<MotionTools>(), "NewList"); Click(main.dcl, "SaveConfirm/No"); Frames(2);
        Assert.Empty(Ms);
        Assert.False(ml.IsChanged);
    }
}
