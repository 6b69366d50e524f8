/*
 * Keeps a grid of motion groups, each a sequence of frames made of motor angles, a run time, a
 * wait time and an image, and plays, copies and saves them. Groups enter the grid from a chosen
 * .svp JSON file through LoadGroup, from saved project data through LoadGroupsFromJson and
 * NewItem, or as a copy of another item through Past. The mgts list mirrors the grid children and
 * only changes when RefreshMgts rebuilds it, so Run and ConvertToJson work on its last refreshed
 * order. Add and both Insert overloads set insertPosition before LoadGroup runs, because LoadGroup
 * reads that field when it places the new item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MotionGroup : MonoBehaviour
{   
    [SerializeField]
    UIWidget bg;

    [SerializeField]
    UIGrid grid;

    [SerializeField]
    UIScrollBar bar;

    [SerializeField]
    BoxCollider add;

    [SerializeField]
    BoxCollider remove;

    [SerializeField]
    UISprite stop;

    [SerializeField]
    UIWidget cover;

    [SerializeField]
    UIWidget coverInMotionList;

    [SerializeField]
    UIWidget coverInGroupnList;

    /// <summary>
    /// Checked inside both loops of RunIEnumerator, so a Stop call ends playback partway through a
    /// group.
    /// </summary>
    bool running = false;

    MotionGroupItem currentSelected;

    MotionGroupItem currentRunningGroup;

    /// <summary>
    /// Public so that other code can keep a copied or right-clicked item here; Insert(PastType,
    /// ...) takes its position from rightClicked, so rightClicked must be set before that call.
    /// </summary>
    public MotionGroupItem currentCopy;

    public MotionGroupItem rightClicked;

    Vector3 insertPosition;

    List<MotionGroupItem> mgts = new List<MotionGroupItem>();

    /// <summary>
    /// Set by the Insert coroutine and read once by LoadGroup, which gives the loaded item its path
    /// as a temp path and then clears the flag.
    /// </summary>
    bool isBaseMotion;

    /// <summary>
    /// Places the new item one unit past the last child on x, or at (1,0) when the grid is empty.
    /// The file chooser then calls LoadGroup with the chosen path.
    /// </summary>
    public void Add()
    {
        if (grid.transform.childCount > 0)
        {
            insertPosition = grid.GetChild(grid.transform.childCount - 1).transform.localPosition + new Vector3(1, 0);
        }
        else
        {
            insertPosition = new Vector3(1, 0);
        }
        Main.GetMain().fcl.OpenJsonFile(LoadGroup);
    }

    /// <summary>
    /// Uses the same rule as Add but only stores the result in the field when the grid is empty.
    /// </summary>
    public Vector3 InsertPosition
    {
        get{
            if (grid.transform.childCount > 0)
            {
                return grid.GetChild(grid.transform.childCount - 1).transform.localPosition + new Vector3(1, 0);
            }
            return insertPosition = new Vector3(1, 0);
        }
    }

    /// <summary>
    /// A passed item takes precedence over the selection. The selection is cleared when nothing is
    /// passed or when the passed item is the selected one. If both are null, nothing happens.
    /// </summary>
    public void Remove(MotionGroupItem mgi)
    {
        if (currentSelected != null || mgi!=null)
        {
            MotionGroupItem mgiTemp;
            if(mgi!=null){
                mgiTemp = mgi;
            }else{
                mgiTemp = currentSelected;
            }

            if(mgi == null || mgi == currentSelected){
                currentSelected = null;
            }

            grid.RemoveChild(mgiTemp.transform);
            mgts.Remove(mgiTemp);
            Destroy(mgiTemp.gameObject);  
        }        
    }

    public List<MotionGroupItem> GetMgis()
    {
        return mgts;
    }

    /// <summary>
    /// The coroutine is started by name so that Stop can end it with StopCoroutine using the same
    /// string. RefreshMgts runs first so that playback follows the current grid order.
    /// </summary>
    public void Run()
    {
        running = true;
        if (running)
        {
            SetCover(true);
            RefreshMgts();
            StartCoroutine("RunIEnumerator");
        }
    }

    /// <summary>
    /// Called by the user and also at the end of RunIEnumerator. It clears the running highlight
    /// and stops every motor in motorList.
    /// </summary>
    public void Stop()
    {
        running = false;
        SetCover(false);
        StopCoroutine("RunIEnumerator");

        if (currentRunningGroup != null)
        {
            currentRunningGroup.SetRunning(false);
            currentRunningGroup = null;
        }

        foreach (var item in Main.GetMain().motorList.Motors.Values)
        {
            item.StopRun();
        }

        SetCover(false);
    }

    void SetCover(bool isCover)
    {
        stop.gameObject.SetActive(isCover);
        cover.gameObject.SetActive(isCover);
        coverInGroupnList.gameObject.SetActive(isCover);
        coverInMotionList.gameObject.SetActive(isCover);
    }

    void SetColliderEnable(bool enable)
    {
        foreach (var item in mgts)
        {
            item.GetComponent<BoxCollider>().enabled = enable;
        }
    }

    public void RefreshMgts()
    {
        mgts.Clear();
        foreach (Transform child in grid.GetChildList())
        {
            mgts.Add(child.GetComponent<MotionGroupItem>());
        }
    }

    /// <summary>
    /// Each frame tweens every motor from its current angle to the frame angle, sends the hardware
    /// angles over HID, then waits for the run time plus the wait time. For times {500, 200}, the
    /// tween lasts 0.5 s and the next frame starts 0.7 s later.
    /// </summary>
    IEnumerator RunIEnumerator()
    {
        MotorList motorlist = Main.GetMain().motorList;
        int[] lastTrTo = new int[motorlist.Motors.Count];

        int index =0;
        foreach (var item in mgts)
        {  
            item.SetRunning(true);
            // The scrollbar only follows playback while it is visible. For the third of four
            // groups, its value becomes 2/4 = 0.5.
            if (bar.alpha == 1)
            {
                bar.value = index++ * 1.0f / mgts.Count;
            }

            foreach (var ms in item.GetMts())
            {
                if (!running)
                {
                    break;
                }
                int[] angles = ms.angles;
                int[] time = ms.times;
                int[] realAngles;
                int[] ids = new int[angles.Length];
                int i = 0;
                // The tween start angles are read again for every frame, so they reflect where the
                // motors actually are.
                lastTrTo = motorlist.GetMotorAngles();
                realAngles = motorlist.GetRealAngles(angles, true);

                // Frame angles are indexed by the order in which the Motors dictionary is
                // enumerated, so every frame needs at least one angle per motor.
                foreach (var motor in motorlist.Motors.Values)
                {
                    if (!running)
                    {
                        break;
                    }    
                    ids[i] = motor.GetID();
                    motor.PlayTweenRotation( time[0] * 1.0f / 1000, angles[i],lastTrTo[i]);
                    lastTrTo[i] = angles[i++];
                }
                currentRunningGroup = item;
                Main.GetMain().hc.Hid_SendMotorData(realAngles, time[0], ids);
                yield return new WaitForSeconds((time[0] + time[1]) * 1.0f / 1000);
            }
            item.SetRunning(false);
        }
        Stop();
    }

    /// <summary>
    /// Run and wait times are parsed from the label text, so a label that is not numeric makes
    /// int.Parse throw. An item whose FilePath matches gets the new data; continue keeps it from
    /// also being matched by tempPath. An item matched only by tempPath also takes path as its
    /// FilePath.
    /// </summary>
    public void RefreshGroupFromMotionList(string path, List<Motion> ms, string tempPath = null)
    {
        int[][] anglesList = new int[ms.Count][];
        int[][] timesList = new int[ms.Count][];
        byte[][] texturesList = new byte[ms.Count][];
        for (int i = 0; i < ms.Count; i++)
        {
            anglesList[i] = ms[i].GetAngles();
            timesList[i] = new int[]{int.Parse(ms[i].runTimeLab.text), int.Parse(ms[i].waitTimeLab.text)};
            texturesList[i] = ms[i].GetTextureBytes();
        }
        RefreshMgts();
        foreach (MotionGroupItem item in mgts)
        {
            if (item.FilePath.Equals(path))
            {
                item.RefreshData(anglesList, timesList, texturesList);
                continue;
            }
            if (tempPath!=null && item.tempPath.Equals(tempPath))
            {
                item.RefreshData(anglesList, timesList, texturesList);
                item.FilePath = path;
            }
        }
    }

    /// <summary>
    /// The name is the file name with every ".svp" removed, so "walk.svp" becomes "walk". A file
    /// saved for another robot is refused with a message.
    /// </summary>
    IEnumerator LoadGroup(string path)
    {   
        string name = System.IO.Path.GetFileName(path).Replace(".svp", string.Empty);
        string content = System.IO.File.ReadAllText(path);
        MotionData md = JsonUtility.FromJson<MotionData>(content);

        if (md.robotName.Equals(Main.GetMain().GetRobotName()))
        {
            int[][] angles = new int[md.Frame.Length][];
            int[][] times = new int[md.Frame.Length][];
            byte[][] textures = new byte[md.Frame.Length][];

            for (int i = 1; i <= md.Frame.Length; i++)
            {
                string[] frame = md.Frame[i - 1].motion.Split(',');
                // Each angle array is sized by the file's motorNum but filled once per motor in
                // the scene, so the two counts have to agree.
                angles[i-1] = new int[int.Parse(md.motorNum)];
                times[i-1] = new int[2];
                int j = 0;
                foreach (Motor m in Main.GetMain().motorList.Motors.Values)
                {                  
                    // Frame values are raw comma-separated numbers and are converted to model
                    // angles in motor enumeration order.
                    angles[i-1][j] = m.GetUnityModelAngle(int.Parse(frame[j]));
                    j++;
                }
                times[i-1][0] = int.Parse(md.Frame[i - 1].runTime);
                times[i-1][1] = int.Parse(md.Frame[i - 1].waitTime);
                textures[i-1] = Convert.FromBase64String(md.Frame[i-1].jpgStr);
            }
            // Instantiation waits one frame after parsing.
            yield return null;
            GameObject o = Instantiate(Resources.Load("Prefab/MotionGroupItem")) as GameObject;
            o.transform.parent = grid.transform;
            o.transform.localScale = Vector3.one;
            o.transform.localPosition = insertPosition;
            MotionGroupItem mgt = o.GetComponent<MotionGroupItem>();
            mgt.Init(path, name, angles, times, textures,this);          
            if (isBaseMotion)
            {
                mgt.SetTempPath(path);
                isBaseMotion = false;
            }
            Sort();
        }
        else
        {
            Main.GetMain().dcl.Show("ShowMsg", Language.GetString("showMsgErrFile"));
        }

        if (bar.alpha == 0)
        {
            bar.value = 0;
        }
        RefreshMgts();
    }

    /// <summary>
    /// Unlike LoadGroup, this neither sorts the grid nor refreshes mgts; LoadGroupsFromJson calls
    /// Sort after adding all items.
    /// </summary>
    public void NewItem(string path, string name, int[][] angles, int[][] times, byte[][] textures)
    {
        GameObject o = Instantiate(Resources.Load("Prefab/MotionGroupItem")) as GameObject;
        o.transform.parent = grid.transform;
        o.transform.localScale = Vector3.one;
        o.transform.localPosition = InsertPosition;
        MotionGroupItem mgt = o.GetComponent<MotionGroupItem>();
        mgt.Init( path,name, angles, times, textures,this);
    }

    /// <summary>
    /// Smoothing is turned off for the Reposition call so that the layout changes at once, then
    /// restored. The scrollbar is reset to the start while it is hidden.
    /// </summary>
    void Sort()
    {
        bool oldAnimateSmoothly = grid.animateSmoothly;
        grid.animateSmoothly = false;
        grid.Reposition();
        grid.animateSmoothly = oldAnimateSmoothly;//immediately:false,smoothly:true
        grid.enabled = false;
        if (bar.alpha == 0)
        {
            bar.value = 0;
        }
    }

    /// <summary>
    /// Keeps at most one item selected: selecting an item first deselects the previous one.
    /// </summary>
    public void SetSelected(MotionGroupItem mgi, bool select)
    {
        if(select ){
            if(currentSelected!=null){
                currentSelected.SetSelect(false);
            }
            currentSelected = mgi;
                }else{
            currentSelected = null;
        }     
        mgi.SetSelect(select);
    }

    public enum PastType{
        after,previous
    }

    /// <summary>
    /// The copy is placed one unit before or after the clicked item on x, then Sort lays out the
    /// grid. Its frame arrays are passed to Init as references to the source item's arrays. If the
    /// source item was selected, the selection moves to the copy.
    /// </summary>
    public void Past(MotionGroupItem mgi, PastType type, MotionGroupItem clicked)
    {
        Vector3 pos = new Vector3();
        if (type.Equals(PastType.previous))
        {
            pos = clicked.transform.localPosition + new Vector3(-1, 0);
        }
        else
        {
            pos = clicked.transform.localPosition + new Vector3(1, 0);
        }

        GameObject o =GameObject.Instantiate(mgi.gameObject);
        o.transform.parent = clicked.transform.parent;
        o.transform.localPosition = pos;
        o.transform.localScale = Vector3.one;
        MotionGroupItem mg = o.GetComponent<MotionGroupItem>();
        List<MotionTemp> mts = mgi.GetMts();
        int[][] angles = new int[mts.Count][];
        int[][] times = new int[mts.Count][];
        byte[][] textures = new byte[mts.Count][];
        for (int i = 0; i < mts.Count; i++)
        {
            angles[i] = mts[i].angles;
            times[i] = mts[i].times;
            textures[i] = mts[i].texture;
        }
        mg.Init(mgi.FilePath,mgi.GetProjectName(), angles, times, textures, this);
        if (mgi.Equals(currentSelected))
        {
            currentSelected = mg;
            mgi.SetSelect(false);
            mg.SetSelect(true);
        }
        Sort();
    }

    /// <summary>
    /// Waits until the file is loaded. Because isBaseMotion is set, the new item also gets the path
    /// as its temp path, which RefreshGroupFromMotionList can later match.
    /// </summary>
    public IEnumerator Insert(Vector3 position,string path)
    {
        insertPosition = position;
        isBaseMotion = true;
        yield return StartCoroutine (LoadGroup (path));
    }

    public void Insert(PastType type, MotionGroupItem clicked)
    {
        if (type.Equals(PastType.previous))
        {
            insertPosition = rightClicked.transform.localPosition - new Vector3(1, 0, 0);
        }
        else
        {
            insertPosition = rightClicked.transform.localPosition + new Vector3(1, 0, 0);
        }
        Main.GetMain().fcl.OpenJsonFile(LoadGroup);
    }

    /// <summary>
    /// Uses mgts as last refreshed, converts angles back to hardware values, and yields after each
    /// group so that encoding images does not block a single frame. The JSON is handed to SetJson
    /// once all groups are done.
    /// </summary>
    public IEnumerator ConvertToJson(string name,Action<string> SetJson)
    {
        List<Group> groups = new List<Group>();
        foreach (var item in mgts)
        {
            List<Frame> frames = new List<Frame>();            
            foreach (var temp in item.GetMts())
            {                
                string[] t = new string[temp.angles.Length];
                int i = 0;
                foreach (int a in Main.GetMain().motorList.GetRealAngles(temp.angles, false))
                {
                    t[i++] = a.ToString();
                }
                Frame frame = new Frame(t, temp.times[0].ToString(), temp.times[1].ToString(), Convert.ToBase64String(temp.texture));
                frames.Add(frame);
            }
            groups.Add(new Group(item.FilePath, frames.ToArray()));       

            yield return null;
           
        }
        GroupJsonData gjd = new GroupJsonData(Main.GetMain().GetRobotName(), Main.GetMain().motorList.Motors.Count.ToString(), name, groups.ToArray());
        SetJson(JsonUtility.ToJson(gjd));
    }

    /// <summary>
    /// Does the reverse of ConvertToJson: hardware angles are turned back into model angles and the
    /// images are decoded from base64. The robot name is not checked here.
    /// </summary>
    public void LoadGroupsFromJson(GroupJsonData gjd)
    {
        foreach (Group group in gjd.groups)
        {
            string path = group.path;
            string name = System.IO.Path.GetFileName(path).Replace(".svp", string.Empty);
            int[][] angles = new int[group.frame.Length][];
            int[][] times = new int[group.frame.Length][];
            byte[][] textures = new byte[group.frame.Length][];
            for (int i = 0; i < group.frame.Length; i++)
            {
                string[] frame = group.frame[i].angle;
                int[] temp = new int[frame.Length];
                for (int j = 0; j < frame.Length;j++){
                    temp[j] = int.Parse(frame[j]);
                }
                angles[i] = Main.GetMain().motorList.ConvertToUnityAngles(temp);
                times[i] = new int[] { int.Parse(group.frame[i].runTime), int.Parse(group.frame[i].waitTime) };
                textures[i] = System.Convert.FromBase64String(group.frame[i].jpgStr);
            }
            NewItem(path, name, angles, times, textures);
        }
        Sort();
    }
}

/// <summary>
/// All fields are public and serializable so that JsonUtility can write and read them. Counts and
/// times are kept as strings.
/// </summary>
[Serializable]
public class GroupJsonData
{
    public string robotName;
    public string motorNum;
    public string funcName;

    public Group[] groups;


    public GroupJsonData(string robotName, string motorNum,string funcName, Group[] groups)
    {
        this.robotName = robotName;
        this.motorNum = motorNum;
        this.funcName = funcName;
        this.groups = groups;
    }
}
/// <summary>
/// One motion group, stored with its source file path and its frames.
/// </summary>
[Serializable]
public class Group
{
    public string path;
    public Frame[] frame;
    public Group( string path,Frame[] frame)
    {
        this.path = path;
        this.frame = frame;
    }
}
/// <summary>
/// Angles are one string per motor, times are in milliseconds as strings, and jpgStr is the frame
/// image in base64.
/// </summary>
[Serializable]
public class Frame
{
    public string[] angle;
    public string runTime;
    public string waitTime;
    public string jpgStr;
    public Frame(string[] angle, string runTime, string waitTime,string jpgStr)
    {
        this.angle = angle;
        this.runTime = runTime;
        this.waitTime = waitTime;
        this.jpgStr = jpgStr;
    }
}
