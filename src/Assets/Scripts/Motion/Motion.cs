/*
 * One frame of the motion list shown as a UI item. It holds a private copy of the servo angles,
 * its run and wait times in its labels, and a screenshot texture. The frame reports clicks,
 * right-clicks, drags and time edits back to its MotionList and marks the list changed when its
 * data changes. Reorders are recorded as undoable MoveCommands, and times are scaled by the speed
 * slider through MotionSpeed.TimeScale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 动作帧：角度、运行/等待时间(ms)、截图
/// </summary>
public class Motion : MonoBehaviour
{
    public enum InitType { New, Copy, LoadJson, LoadGroup }

    public static Color norColor = Color.white;
    public static Color selectColor = new Color(0.55f, 0.8f, 1f);
    public static Color runColor = new Color(1f, 0.65f, 0.3f);

    public UILabel runTimeLab;
    public UILabel waitTimeLab;
    [SerializeField]
    private UILabel numLab;
    [SerializeField]
    private UILabel runLab;
    [SerializeField]
    private UILabel waitLab;
    [SerializeField]
    private UISprite bg;
    [SerializeField]
    private UITexture tex;

    private MotionList ml;
    private int[] angles;
    private bool selected;
    private bool running;
    /// <summary>
    /// Motion order captured on press, so SetMotionMoved can tell whether the drag changed
    /// anything.
    /// </summary>
    private List<Transform> preOrder;

    public bool Selected
    {
        get { return selected; }
    }

    public void Init(MotionList ml, int[] angles, Motion pMotion, InitType type, byte[] texture = null, int[] time = null)
    {
        this.ml = ml;
        // Cloned so later changes to the caller's array leave this frame alone.
        this.angles = (int[])angles.Clone();
        // New copies the previous frame's time, or run 1000 and wait 0 for a first frame, and
        // captures a screenshot. Copy takes time and texture from pMotion. The load types need the
        // time and texture arguments.
        switch (type)
        {
            case InitType.New:
                Motion p = ml.GetPreviousMotion(this);
                SetTime(p != null ? p.GetTime() : new int[] { 1000, 0 });
                ml.CaptureByCamera(this);
                break;
            case InitType.Copy:
                SetTime(pMotion.GetTime());
                tex.mainTexture = pMotion.tex.mainTexture;
                break;
            default:
                SetTime(time);
                // LoadImage resizes this 2x2 texture to the decoded image.
                Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                t.LoadImage(texture);
                SetTexture(t);
                break;
        }
        SetSelect(false);
        RefreshLanguage();
    }

    void OnClick()
    {
        // Right-button clicks are handled in OnPress as the context menu, not as a selection
        // toggle.
        if (Input.GetMouseButton(1) || Input.GetMouseButtonUp(1))
            return;
        ml.SetSelect(this, !selected);
        if (selected)
            SetSelectData();
    }

    void OnPress(bool press)
    {
        if (press)
        {
            preOrder = ml.GetAllMotionTransforms();//拖动前的顺序
        }
        else if (Input.GetMouseButtonUp(1))
        {
            ml.RightClickedMotion = this;
            Main.GetMain().dcl.Show("RightClickMenu", this);
        }
    }

    void OnDisable()
    {
        if (ml != null)//未Init的(如组项拖动件里的)不是列表中的帧
            ml.RemoveFromCurrentSelected(this);
    }

    //绑定到时间输入框(UIInput)的onSubmit
    public void OnTimeSubmit()
    {
        foreach (UIInput input in GetComponentsInChildren<UIInput>())
        {
            UILabel lab = input.GetComponent<UILabel>();
            int v;
            // A non-negative integer is copied to the label; anything else, e.g. "-5" or "abc", is
            // reset to the label's last value.
            if (int.TryParse(input.value, out v) && v >= 0)
                lab.text = v.ToString();
            else
                input.value = lab.text;
        }
        ml.IsChanged = true;
    }

    public void SetMotionMoved()
    {
        if (ml == null)
            return;
        ml.Sort();
        List<Transform> after = ml.GetAllMotionTransforms();
        // A drag dropped back in place changes nothing, so no undo step is added.
        if (!after.SequenceEqual(preOrder))
            CommandManager.AddCommand(new MoveCommand(preOrder, after));
    }

    public void SetSelect(bool select)
    {
        selected = select;
        RefreshColor();
    }

    public void SetRunning(bool run)
    {
        running = run;
        RefreshColor();
    }

    private void RefreshColor()
    {
        bg.color = running ? runColor : selected ? selectColor : norColor;
    }

    public void SetNum(int num)
    {
        numLab.text = num.ToString();
    }

    public int[] GetAngles()
    {
        return (int[])angles.Clone();
    }

    public int[] GetRealAngles()
    {
        return Main.GetMain().motorList.GetRealAngles(angles);
    }

    //capture: 重新截图(模型摆到新角度)
    public void SaveData(int[] angles, bool capture)
    {
        this.angles = (int[])angles.Clone();
        if (capture)
            ml.CaptureByCamera(this);
        ml.IsChanged = true;
    }

    public int[] GetTime()
    {
        // The labels are the only store of the times, so unparsable label text throws here.
        return new int[] { int.Parse(runTimeLab.text), int.Parse(waitTimeLab.text) };
    }

    public void SetTime(int[] time)
    {
        SetTimeLab(runTimeLab, time[0]);
        SetTimeLab(waitTimeLab, time[1]);
    }

    private void SetTimeLab(UILabel lab, int t)
    {
        lab.text = t.ToString();
        UIInput input = lab.GetComponent<UIInput>();
        if (input != null)
            input.value = lab.text;
    }

    public void SetMultipleTime(float multiple)
    {
        // E.g. multiple 1 gives scale 0.5, so times of 1000 and 200 become 500 and 100, rounded to
        // whole units.
        float s = MotionSpeed.TimeScale(multiple);
        int[] t = GetTime();
        SetTime(new int[] { (int)Math.Round(t[0] * s), (int)Math.Round(t[1] * s) });
    }

    //秒
    public float[] GetTimeWithMultiple()
    {
        // Scales by the slider's current speed and turns milliseconds into seconds, e.g. 1000 at
        // multiple 0 gives 2 seconds.
        float s = MotionSpeed.TimeScale(ml.GetMultiple()) / 1000f;
        int[] t = GetTime();
        return new float[] { t[0] * s, t[1] * s };
    }

    public void SetSelectData()
    {
        ml.SetMotorData(angles);
    }

    public void SetTexture(Texture2D t)
    {
        tex.mainTexture = t;
    }

    public byte[] GetTextureBytes()
    {
        return ((Texture2D)tex.mainTexture).EncodeToJPG();
    }

    public string GetTextureBase64Str()
    {
        return Convert.ToBase64String(GetTextureBytes());
    }

    public void RefreshLanguage()
    {
        runLab.text = Language.GetString("runtime");
        waitLab.text = Language.GetString("waittime");
    }
}
