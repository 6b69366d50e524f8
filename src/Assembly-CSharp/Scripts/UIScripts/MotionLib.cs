/*
 * One entry in the motion library. Init reads an .svp JSON file into per-frame MotionTemp records:
 * angles converted by the motor list, run and wait times, and Base64-decoded image bytes. An
 * overload takes the same data as arrays. A left press selects, a double press loads into
 * MotionList (through SaveConfirm when there are unsaved changes), and a right-click on user
 * entries opens the library menu. Dragging onto the motion group inserts the file there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MotionLib : MonoBehaviour
{
    [SerializeField]
    private UILabel nameLab;
    [SerializeField]
    private UISprite bg;

    private string filePath;
    private string type;
    private MotionLibTable table;
    private bool selected;
    /// <summary>
    /// Starting at -1 means the first press can never count as a second click, since the gap is
    /// always over 0.5 s.
    /// </summary>
    private float clickTime = -1;
    private List<MotionTemp> mts = new List<MotionTemp>();

    public string FilePath
    {
        get { return filePath; }
    }

    public void Init(string path, string type, MotionLibTable table)
    {
        filePath = path;
        this.type = type;
        this.table = table;
        // Replace strips ".svp" anywhere in the name, e.g. "wave.svp" becomes "wave".
        string name = Path.GetFileName(path).Replace(".svp", string.Empty);
        gameObject.name = name;
        // Only default-library entries look up a localized name, and an empty lookup falls back to
        // the file name.
        string temp = type.Equals("Default_Icon") ? Language.GetString(name) : string.Empty;
        nameLab.text = temp == string.Empty ? name : temp;

        MotionData md = JsonUtility.FromJson<MotionData>(File.ReadAllText(path));
        mts.Clear();
        foreach (MData d in md.Frame)
        {
            // Each frame's motion is a comma-separated list of integers, e.g. "10,20,-5" gives
            // {10, 20, -5}. int.Parse throws on any bad entry, which ends Init early.
            string[] frame = d.motion.Split(',');
            int[] real = new int[frame.Length];
            for (int i = 0; i < frame.Length; i++)
            {
                real[i] = int.Parse(frame[i]);
            }
            mts.Add(new MotionTemp(Main.GetMain().motorList.ConvertToUnityAngles(real),
                new int[] { int.Parse(d.runTime), int.Parse(d.waitTime) }, Convert.FromBase64String(d.jpgStr)));
        }
    }

    /// <summary>
    /// These arrays run in parallel by index, so times and textures need at least as many entries
    /// as angles. filePath, type and table are left unchanged.
    /// </summary>
    public void Init(int[][] angles, int[][] times, byte[][] textures)
    {
        mts.Clear();
        for (int i = 0; i < angles.Length; i++)
        {
            mts.Add(new MotionTemp(angles[i], times[i], textures[i]));
        }
    }

    public void SetSelect(bool v)
    {
        selected = v;
        bg.color = v ? Motion.selectColor : Motion.norColor;
    }

    void OnPress(bool press)
    {
        DialogControler dcl = Main.GetMain().dcl;
        if (Input.GetMouseButton(0))
        {
            if (press)
            {
                // While any dialog is open, a press only closes it.
                if (dcl.gameObject.activeInHierarchy)
                {
                    dcl.Hide();
                    return;
                }
                float t = Time.realtimeSinceStartup;
                // Presses closer than 0.5 s count as a double click. For example, presses at 3.0
                // and 3.3 s select and load, while 3.0 and 3.8 s only toggle selection.
                if (t - clickTime > 0.5f)
                {
                    table.SetSelected(this, !selected);
                }
                else
                {
                    table.SetSelected(this, true);
                    if (!Main.GetMain().motionList.IsChanged)
                    {
                        Load();
                    }
                    else
                    {
                        dcl.Show("SaveConfirm", null);
                        FindObjectOfType<SaveConfirmDialog>().SetAction(Load);
                    }
                }
                // clickTime is updated on every press, so three presses 0.2 s apart give one
                // toggle and then two loads.
                clickTime = t;
            }
        }
        else if (Input.GetMouseButtonUp(1) && type.Equals("User_Def_Icon"))
        {
            // The menu acts on rightClicked, so it is set before Show.
            table.rightClicked = this;
            dcl.Show("LibRightClickMenu", this);
        }
    }

    void Load()
    {
        StartCoroutine(LoadIEnumerator());
    }

    IEnumerator LoadIEnumerator()
    {
        MotionList ml = Main.GetMain().motionList;
        Main.GetMain().motorList.ResetModel();
        ml.Clear();
        ml.CurrentLib = this;
        ml.CurrentMgi = null;
        ml.motionFilePath = filePath;
        // The list is cleared and the current lib set first; building the motions waits one frame.
        yield return null;
        int[][] angles = new int[mts.Count][];
        byte[][] bytes = new byte[mts.Count][];
        int[][] times = new int[mts.Count][];
        for (int i = 0; i < mts.Count; i++)
        {
            angles[i] = mts[i].angles;
            bytes[i] = mts[i].texture;
            times[i] = mts[i].times;
        }
        // All frames go in as a single NewMotionCommand through CommandManager.
        CommandManager.AddCommand(new NewMotionCommand(angles, ml.GetAllMotionTransforms(), bytes, times, mts));
        // Set after the command, so a freshly loaded file counts as unchanged, and the title shows
        // the new path.
        ml.IsChanged = false;
        FindObjectOfType<Title>().RefreshTitleName();
    }

    void OnDragStart()
    {
        table.dragObj.gameObject.SetActive(true);
        table.dragObj.transform.position = transform.position;
    }

    void OnDrag(Vector2 delta)
    {
        table.dragObj.transform.localPosition += new Vector3(delta.x, delta.y, 0);
    }

    void OnDragEnd()
    {
        table.dragObj.gameObject.SetActive(false);
        MotionGroup mg = Main.GetMain().mg;
        GameObject h = UICamera.hoveredObject;
        // Drops count only over this Main's MotionGroup. Over an item, the insert point is one
        // unit left of that item; elsewhere it is mg.InsertPosition.
        if (h != null && h.GetComponentInParent<MotionGroup>() == mg)
        {
            MotionGroupItem mgi = h.GetComponentInParent<MotionGroupItem>();
            Vector3 pos = mgi != null ? mgi.transform.localPosition - new Vector3(1, 0, 0) : mg.InsertPosition;
            mg.StartCoroutine(mg.Insert(pos, filePath));
        }
    }
}
