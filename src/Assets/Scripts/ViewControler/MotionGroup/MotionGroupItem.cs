/*
 * Shows one entry in a motion group list and stores that group's frames as MotionTemp records made
 * of angles, times and texture bytes. Init or RefreshData fill the records. OnBgClicked turns
 * presses into selection toggles, a double-click load or a right-click menu. When the motion list
 * has unsaved changes, the load goes through SaveConfirmDialog. The load coroutine resets the
 * model, waits a frame, then issues a NewMotionCommand.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MotionGroupItem : MonoBehaviour
{
    /// <summary>
    /// Real time of the previous left press; two presses within 0.5 seconds count as a
    /// double-click.
    /// </summary>
    float clickTime = 0;

    string filePath;

    MotionDragDropItem mddi;

    [SerializeField]
    UILabel nameLab;

    [SerializeField]
    UISprite bg;

    MotionGroup mg;

    [SerializeField]
    UIWidget scaleBg;

    public string tempPath;

    bool selected;

    /// <summary>
    /// Frame records. Entry i is built from element i of the angles, times and textures arrays
    /// given to Init or RefreshData.
    /// </summary>
    List<MotionTemp> mts = new List<MotionTemp>();

    public string FilePath
    {
        get { return filePath; }
        set { filePath = value; }
    }

    void Start()
    {
        UIEventListener.Get (bg.gameObject).onPress = OnBgClicked;
        mddi = this.GetComponent<MotionDragDropItem> ();
    }

    void OnTooltip()
    {
        UITooltip.Show(nameLab.text);
    }

    void OnBgClicked(GameObject go, bool press)
    {
        DialogControler dcl = Main.GetMain().dcl;
        if (Input.GetMouseButton(0))
        {
            if (press)
            {
                // A press while the dialog is open only closes it. clickTime is not updated, so
                // that press does not count toward a double-click.
                if (dcl.gameObject.activeInHierarchy)
                {
                    dcl.Hide();
                    return;
                }
                float t = Time.realtimeSinceStartup;
                // Example: presses at 10.0 and 10.3 seconds are 0.3 apart, so the second one loads
                // the group. Presses at 10.0 and 10.8 are 0.8 apart, so the second one only
                // toggles selection.
                if (t - clickTime > 0.5f)
                {
                    selected = !selected;
                    mg.SetSelected(this,selected);
                }
                else
                {
                    // Dragging is switched off so the double-click does not start a drag;
                    // releasing the left button switches it back on.
                    mddi.enabled = false;
                    selected = true;
                    mg.SetSelected(this, selected);
                    if (!Main.GetMain().motionList.IsChanged)
                    {
                        LoadGroup();
                    }
                    else
                    {
                        // With unsaved changes, LoadGroup is handed to the confirm dialog instead
                        // of being run here.
                        Main.GetMain().dcl.Show("SaveConfirm", null);
                        FindObjectOfType<SaveConfirmDialog>().SetAction(LoadGroup);
                    }
                }             
                clickTime = t;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
             mddi.enabled = true;
        }
        else if (Input.GetMouseButtonUp(1))
        {
            mg.rightClicked = this;
           
            dcl.Show("GroupRightClickMenu",null);
            // Scrolling of the grandparent scroll view is turned off while the right-click menu is
            // open.
            transform.parent.parent.GetComponent<UIScrollView>().enabled = false;
        }
        else if (Input.GetMouseButtonDown(0))
        {
            if (dcl.gameObject.activeInHierarchy)
            {
                dcl.Hide();
                return;
            }
        }
    }

    void LoadGroup()
    {
        StartCoroutine(LoadIEnumerator());
    }

    IEnumerator LoadIEnumerator()
    {
        Main.GetMain().motorList.ResetModel();
        Main.GetMain().motionList.Clear();
        Main.GetMain().motionList.CurrentMgi = this;
        Main.GetMain().motionList.CurrentLib = null;
        yield return null;
        int[][] angles = new int[mts.Count][];
        byte[][] bytes= new byte[mts.Count][];
        int[][] times = new int[mts.Count][];
        for (int i = 0; i < mts.Count; i++)
        {
            angles[i] = mts[i].angles;
            bytes[i] = mts[i].texture;
            times[i] = mts[i].times;
        }       
        CommandManager.AddCommand(new NewMotionCommand( angles, Main.GetMain().motionList.GetAllMotionTransforms(), bytes, times,mts));
        // The loaded state counts as unchanged, so the next double-click loads without asking for
        // confirmation.
        Main.GetMain().motionList.IsChanged = false;
    }

    public void Init(string filePath, string name, int[][] angles, int[][] times, byte[][] textures,MotionGroup mg)
    {
        string temp = Language.GetString(name);
        if (temp == string.Empty)
        {
            temp = name;
        }
        nameLab.text = temp;
        FilePath = filePath;
        this.mg = mg;
        mts.Clear();
        for (int i = 0; i < angles.Length;i++)
        {          
            MotionTemp mt = new MotionTemp(angles[i], times[i], textures[i]);
            mts.Add(mt);
        }
    }

    public void SetTempPath(string path)
    {
        tempPath = path;
        filePath = string.Empty;
    }

    public void RefreshData(int[][] angles, int[][] times, byte[][] textures)
    {
        mts.Clear();
        for (int i = 0; i < angles.Length; i++)
        {
            MotionTemp mt = new MotionTemp(angles[i], times[i], textures[i]);
            mts.Add(mt);
        }
    }

    public List<MotionTemp> GetMts()
    {
        // Returns the live list, so changes made by callers change this item's data.
        return mts;
    }

    public string GetProjectName()
    {
        return nameLab.text;
    }

    public void SetRunning(bool run)
    {
        if (run)
        {
            bg.color = Motion.runColor;
        }
        else
        {
            // When not running, the color falls back to the selected or normal color based on the
            // stored selected flag.
            if (selected)
            {
                bg.color = Motion.selectColor;
            }
            else
            {
                bg.color = Motion.norColor;
            }
        }
    }

    internal void SetSelect(bool v)
    {
        selected = v;
        if (v)
        {
            bg.color = Motion.selectColor;
        }
        else
        {
            bg.color = Motion.norColor;
        }
    }

    void OnHover(bool isOver)
    {
        if (isOver)
        {
            // On hover the background grows to 1.1 while scaleBg shrinks to 0.5; leaving restores
            // 1 and 1.1.
            bg.transform.localScale = Vector3.one * 1.1f;
            scaleBg.transform.localScale = Vector3.one * 0.5f;
        }
        else
        {
            bg.transform.localScale = Vector3.one;
            scaleBg.transform.localScale = Vector3.one * 1.1f;
        }
    }
}
