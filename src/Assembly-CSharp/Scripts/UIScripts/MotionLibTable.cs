/*
 * Lists a robot's motion files (.svp) from its Base or Custom folder as reusable grid items, and
 * exports each motion as a C array source file. Init must run first: it builds the three per-robot
 * folder paths, wires the tab and hover handlers, starts RefreshCFile on a background thread and
 * starts the Refresh coroutine. Switching tabs changes currentType, hides every item and animates
 * the tabs. When the user tab's position tween finishes, RefreshImme refills the grid from the
 * folder that matches currentType. Items call SetSelected to keep a single selection, and Delete
 * removes the file of the item stored in rightClicked, then refreshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;
using System.Linq;

public class MotionLibTable : MonoBehaviour
{
    [SerializeField]
    private UISprite defaultLib;
    [SerializeField]
    private UISprite userLib;
    [SerializeField]
    private UIWidget libs;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private UIScrollBar bar;

    public UIPanel dragPanel;
    public UISprite dragObj;
    public BoxCollider bgCollider;

    /// <summary>
    /// Sorts names in natural order, comparing digit runs by value, so "move2" comes before
    /// "move10"; null sorts before any name. StrCmpLogicalW is loaded from the Windows library
    /// Shlwapi.dll.
    /// </summary>
    public class FileNameSort : IComparer
    {
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string param1, string param2);

        #region IComparer 成员

        /// <summary>
        /// Refresh passes FileInfo objects, so the comparison runs on their ToString text.
        /// </summary>
        public int Compare(object name1, object name2)
        {
            if (name1 == null && name2 == null)
            {
                return 0;
            }
            if (name1 == null)
            {
                return -1;
            }
            if (name2 == null)
            {
                return 1;
            }

            return StrCmpLogicalW(name1.ToString(), name2.ToString());
        }

        #endregion

    }
    /// <summary>
    /// The one item currently selected, or null when none is.
    /// </summary>
    private MotionLib currentSelected;

    /// <summary>
    /// Per-robot folders under the working directory: Base for default motions, Custom for user
    /// motions, CFile for generated C sources. Init sets all three; the two static ones are shared
    /// by every instance.
    /// </summary>
    private string DefLibDir;
    public static string UserLibDir;
    public static string cFileDir;

    /// <summary>
    /// Name of the active tab's GameObject, Default_Icon or User_Def_Icon; Refresh uses it to pick
    /// the folder to read.
    /// </summary>
    private string currentType = "Default_Icon";
    /// <summary>
    /// Separator in generated C file names between the motion name and its library letter plus
    /// timestamp, as in walk_rma123.c.
    /// </summary>
    private string[] split = new string[] { "_rm" };
    public string CurrentType
    {
        get { return currentType; }
        set
        {
            currentType = value;
        }
    }

    public MotionLib rightClicked;
    /// <summary>
    /// Deletes only the .svp file; any C file generated from it in cFileDir is left in place.
    /// </summary>
    internal void Delete() {
        File.Delete(rightClicked.FilePath);
        StartCoroutine(Refresh());
    }

    private string robotName;
    public void Init()
    {
        robotName = Main.GetMain().GetRobotName();
        UIEventListener.Get(defaultLib.gameObject).onClick = OnSwitchLib;
        UIEventListener.Get(userLib.gameObject).onClick = OnSwitchLib;

        UIEventListener.Get(libs.gameObject).onPress = OnRightClicked;

        UIEventListener.Get(userLib.gameObject).onHover = OnItemHover;
        UIEventListener.Get(defaultLib.gameObject).onHover = OnItemHover;

        DefLibDir = System.Environment.CurrentDirectory + "/Motions/" + robotName + "/Base";
        UserLibDir = System.Environment.CurrentDirectory + "/Motions/" + robotName + "/Custom";
        cFileDir = System.Environment.CurrentDirectory + "/Motions/" + robotName + "/CFile";
        if (!Directory.Exists(DefLibDir))
        {
            Directory.CreateDirectory(DefLibDir);
        }
        if (!Directory.Exists(UserLibDir))
        {
            Directory.CreateDirectory(UserLibDir);
        }
        if (!Directory.Exists(cFileDir))
        {
            Directory.CreateDirectory(cFileDir);
        }

        // The grid is refilled whenever the user tab's slide tween finishes, in either direction,
        // so after a tab switch the items appear once the animation ends.
        userLib.GetComponent<TweenPosition>().AddOnFinished(RefreshImme);

        // The C export runs on its own thread so that parsing every motion file does not hold up
        // the first Refresh.
        new Thread(RefreshCFile).Start();
        StartCoroutine(Refresh());
    }

    private void RefreshCFile() {
        string[] cFiles = Directory.GetFiles(cFileDir);
        string[] defMots = Directory.GetFiles(DefLibDir);
        string[] mots = Directory.GetFiles(UserLibDir);
        string[] motions = new string[defMots.Length + mots.Length];
        defMots.CopyTo(motions, 0);
        mots.CopyTo(motions, defMots.Length);
        // Index where Custom motions begin in motions; entries before it come from Base.
        int split = defMots.Length;

        Dictionary<string, string> dict = new Dictionary<string, string>();
        // Indexes existing C files by motion name plus library letter: walk_rma123.c splits into
        // "walk" and "a123.c", giving the key walk_rma. Dictionary.Add throws if two C files
        // produce the same key.
        foreach (string c in cFiles)
        {
            if (c.Contains("_rma") || c.Contains("_rmb"))
            {
                string[] parts = Path.GetFileName(c).Split(this.split, StringSplitOptions.None);
                dict.Add(parts[0] + this.split[0] + parts[1][0], c);
            }
        }

        for (int i = 0; i < motions.Length; i++)
        {
            if (motions[i].EndsWith(".svp"))
            {
                string path = Path.GetFileName(motions[i]);
                string temp = path.Substring(0, path.Length - 4);
                // Base motions map to _rma and Custom motions to _rmb, so a motion with the same
                // name in both folders gets two separate C files.
                string key = temp + (i >= split ? "_rmb" : "_rma");
                // A matching C file is overwritten in place; otherwise a new name is built with a
                // timestamp from Utils.GetTimeStamp.
                if (dict.ContainsKey(key))
                {
                    path = dict[key];
                }
                else if (i >= split)
                {
                    path = cFileDir + "/" + temp + "_rmb" + Utils.GetTimeStamp() + ".c";
                }
                else
                {
                    path = cFileDir + "/" + temp + "_rma" + Utils.GetTimeStamp() + ".c";
                }

                string name = Path.GetFileName(path);
                // The array identifier is the file name without ".c", taken after the first _rm;
                // walk_rma123.c gives a123.
                name = name.Substring(0, name.Length - 2).Split(this.split, StringSplitOptions.None)[1];

                string content = Load(motions[i], name);
                // Load returns null for motions saved for another robot, and no C file is written
                // for those.
                if (content != null)
                    File.WriteAllText(path, content);
            }
        }
    }

    #region 描述文件.c

    /// <summary>
    /// Builds C source for a two-dimensional unsigned short array from a motion JSON file, or
    /// returns null when the file's robotName differs from the current robot. For 3 frames and 16
    /// motors it writes name[4][18]: a header row {4,18} padded with 16 zeros, then one row per
    /// frame holding motion, runTime and waitTime.
    /// </summary>
    private string Load(string path, string name)
    {
        string json = File.ReadAllText(path);
        MotionData md = JsonUtility.FromJson<MotionData>(json);
        if (md.robotName.Equals(Main.GetMain().GetRobotName()))
        {
            StringBuilder sb = new StringBuilder();
            // int.Parse throws if motorNum is not a whole number.
            int motorCount = int.Parse(md.motorNum);
            sb.Append("const unsigned short ").Append(name).Append("[").Append(md.Frame.Length + 1).Append("]")
                .Append("[").Append(motorCount + 2).Append("] = {\n");

            sb.Append("{").Append(md.Frame.Length + 1).Append(",").Append(motorCount + 2);
            for (int i = 0; i < motorCount; i++)
            {
                sb.Append(",").Append(0);
            }

            sb.Append("},\n");
            for (int i = 1; i <= md.Frame.Length; i++)
            {
                sb.Append("{").Append(md.Frame[i - 1].motion).Append(",").Append(md.Frame[i - 1].runTime)
                            .Append(",").Append(md.Frame[i - 1].waitTime).Append("},\n");
            }
            // Drops the last ",\n" so the final row has no trailing comma before the closing
            // brace; with zero frames, that row is the header.
            sb.Remove(sb.Length - 2, 2);
            sb.Append("\n};");

            return sb.ToString();
        }
        return null;
    }
   
    #endregion

    /// <summary>
    /// A right-button press over the list opens the sort menu, but only while the user library is
    /// shown.
    /// </summary>
    void OnRightClicked(GameObject go, bool state) {
        if (state && Input.GetMouseButtonDown(1))
        {
            if (currentType.Equals("User_Def_Icon"))
            {
                Main.GetMain().dcl.Show("LibRightClickMenu", "sort");
            }
        }
    }

    /// <summary>
    /// The clicked tab's GameObject name becomes currentType, and clicking the active tab does
    /// nothing. Items are hidden here and shown again by the refresh that runs after the tab tween.
    /// </summary>
    private void OnSwitchLib(GameObject o)
    {
        string type = o.name;
        if (type.Equals(currentType)) return;
        currentType = type;

        switch (type)
        {
            case "Default_Icon":
                ShowLib(false);
                break;
            case "User_Def_Icon":
                ShowLib(true);
                break;
        }

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            grid.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the list 26 units down when the user tab opens and back up when it closes, and plays
    /// the user tab's position and alpha tweens forward or in reverse to match. The early return in
    /// OnSwitchLib keeps these shifts alternating.
    /// </summary>
    private void ShowLib(bool show)
    {
        TweenAlpha[] alphas = userLib.GetComponentsInChildren<TweenAlpha>();

        if (show)
        {
            libs.transform.localPosition -= new Vector3(0, 26, 0);
            userLib.GetComponent<TweenPosition>().PlayForward();
            for (int i = 0; i < alphas.Length; i++)
            {
                alphas[i].PlayForward();
            }
        }
        else
        {
            libs.transform.localPosition += new Vector3(0, 26, 0);
            userLib.GetComponent<TweenPosition>().PlayReverse();
            for (int i = 0; i < alphas.Length; i++)
            {
                alphas[i].PlayReverse();
            }
        }
    }

    public void RefreshImme()
    {
        StartCoroutine(Refresh());
    }

    /// <summary>
    /// Fills the grid with the active folder's .svp files. Existing child items are reused, and the
    /// MotLib prefab is instantiated for any files beyond the current child count.
    /// </summary>
    IEnumerator Refresh()
    {
        float time = Time.realtimeSinceStartup;

        string dirPath = string.Empty;
        switch (currentType) {
            case "Default_Icon":
                dirPath = DefLibDir;
                break;
            case "User_Def_Icon":
                dirPath = UserLibDir;
                break;
        }

        if(!Directory.Exists(dirPath)) {
            Directory.CreateDirectory(dirPath);
        }
        DirectoryInfo di = new DirectoryInfo(dirPath);
        FileInfo[] motionsPath = di.GetFiles();

        List<FileInfo> fis = new List<FileInfo>();
        foreach (FileInfo f in motionsPath)
        {
            if (f.FullName.EndsWith(".svp"))
            {
                fis.Add(f);
            }
        }
        motionsPath = fis.ToArray();

        // Default motions are listed oldest first. User motions follow the SortType_<robot>
        // preference: natural name order when it is "name" or unset, creation time otherwise.
        switch (currentType)
        {
            case "Default_Icon":
                SortAsFileCreationTime(ref motionsPath);
                break;
            case "User_Def_Icon":
                if (PlayerPrefs.GetString("SortType_" + robotName, "name").Equals("name"))
                {
                    Array.Sort(motionsPath, new FileNameSort());
                }
                else
                {
                    SortAsFileCreationTime(ref motionsPath);
                }
                break;
        }
        int i;
        for (i = 0; i < grid.transform.childCount; i++)
        {
            float t1 = Time.realtimeSinceStartup;

            // Yields a frame whenever more than 0.02 s of real time has passed since the last
            // yield, spreading the setup of many items over several frames; the instantiation loop
            // below never yields.
            if (t1 - time > 0.02f)
            {
                time = t1;
                yield return null;
            }
            GameObject o = grid.transform.GetChild(i).gameObject;
            // Children beyond the file count are hidden rather than destroyed, so a later refresh
            // can reuse them.
            if (i < motionsPath.Length)
            {
                o.SetActive(true);

                MotionLib mLib = o.GetComponent<MotionLib>();
                mLib.Init(motionsPath[i].FullName, currentType, this);
                mLib.SetSelect(false);

                Sort();
            }
            else
            {
                o.SetActive(false);
            }
        }

        if (motionsPath.Length > grid.transform.childCount)
        {
            for (; i < motionsPath.Length; i++)
            {
                GameObject o = Instantiate(Resources.Load("Prefab/MotLib")) as GameObject;
                o.transform.parent = grid.transform;
                o.transform.localScale = Vector3.one;
                o.transform.localPosition = new Vector3(i, 0, 0);

                MotionLib mLib = o.GetComponent<MotionLib>();
                mLib.Init(motionsPath[i].FullName, currentType, this);
                Sort();
            }
        }

        grid.Reposition();
        // Resets the scroll bar to its start while it is invisible.
        if (bar.alpha == 0)
        {
            bar.value = 0;
        }
    }

    /// <summary>
    /// Tints only the inactive tab. The user tab's third child sprite lightens on hover and becomes
    /// fully transparent while that tab is active; the default tab turns light blue on hover while
    /// the user library is shown.
    /// </summary>
    private void OnItemHover(GameObject o, bool isOver)
    {
        switch (o.name)
        {
            case "User_Def_Icon":
                if (CurrentType.Equals("Default_Icon"))
                {
                    if (isOver)
                    {
                        o.GetComponentsInChildren<UISprite>()[2].color = new Color(1, 1, 0.8588f);
                    }
                    else
                    {
                        o.GetComponentsInChildren<UISprite>()[2].color = new Color(0.6156f, 0.6274f, 0.651f);
                    }
                }
                else
                {
                    o.GetComponentsInChildren<UISprite>()[2].color =new Color(0.6156f, 0.6274f, 0.651f,0);
                }
                break;
            case "Default_Icon":
                if (CurrentType.Equals("User_Def_Icon") && isOver)
                {
                    o.GetComponent<UISprite>().color = new Color(0.6274f, 0.8509f, 0.96470f);
                }
                else
                {
                    o.GetComponent<UISprite>().color = new Color(0.6156f, 0.6274f, 0.651f);
                }
                break;
        }
    }
    
    /// <summary>
    /// Uses culture-sensitive string comparison, so unlike FileNameSort it places "move10" before
    /// "move2".
    /// </summary>
    private void SortAsFileName(ref FileInfo[] arrFi)
    {
        Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.Name.CompareTo(y.Name); });
    }
    /// <summary>
    /// Orders files with the oldest creation time first.
    /// </summary>
    private void SortAsFileCreationTime(ref FileInfo[] arrFi)
    {
        Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.CreationTime.CompareTo(y.CreationTime); });
    }


    /// <summary>
    /// Compares against the GameObject names of the grid's children, not against file names.
    /// </summary>
    public bool CheckSameName(string name) {
        List<Transform> list = grid.GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].name.Equals(name))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// 重排
    /// </summary>
    private void Sort()
    {
        // Lays the grid out at once with smoothing switched off, restores the previous
        // animateSmoothly value, and then disables the grid component.
        bool old = grid.animateSmoothly;
        grid.animateSmoothly = false;
        grid.Reposition();
        grid.animateSmoothly = old;
        grid.enabled = false;
        if (bar.alpha == 0)
        {
            bar.value = 0;
        }
    }

    /// <summary>
    /// Keeps at most one item selected: selecting an item deselects the previous one, and
    /// deselecting clears currentSelected even if mLib was not the selected item.
    /// </summary>
    public void SetSelected(MotionLib mLib, bool select)
    {
        if (select)
        {
            if (currentSelected != null)
            {
                currentSelected.SetSelect(false);
            }
            currentSelected = mLib;
        }
        else
        {
            currentSelected = null;
        }
        mLib.SetSelect(select);
    }

    /// <summary>
    /// Collects angles, {runTime, waitTime} and texture bytes for each motion in list order and
    /// passes them to mLib.Init; int.Parse throws if a time label is not a whole number.
    /// </summary>
    public void RefreshFromMotionList(MotionLib mLib, List<Motion> ms)
    {
        int[][] angles = new int[ms.Count][];
        int[][] times = new int[ms.Count][];
        byte[][] textures = new byte[ms.Count][];

        for (int i = 0; i < ms.Count; i++)
        {
            angles[i] = ms[i].GetAngles();
            times[i] = new int[] { int.Parse(ms[i].runTimeLab.text), int.Parse(ms[i].waitTimeLab.text) };
            textures[i] = ms[i].GetTextureBytes();
        }

        mLib.Init(angles, times, textures);
    }
}


/// <summary>
/// 存储从动作列表中获得的动作信息
/// </summary>
public class MotionTemp
{
    /// <summary>
    /// The constructor and Modify keep references to the given arrays without copying them.
    /// </summary>
    public int[] angles;
    public int[] times;
    public byte[] texture;

    public MotionTemp(int[] angles, int[] times, byte[] texture)
    {
        this.angles = angles;
        this.times = times;
        this.texture = texture;
    }

    public void Modify(int[] angles, int[] times, byte[] texture)
    {
        this.angles = angles;
        this.times = times;
        this.texture = texture;
    }
}
