using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using LitJson;
using System.Linq;
using System.Timers;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// 动作节点管理
/// </summary>
public class MotionList : MonoBehaviour
{

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private Camera bgCamera;

    [SerializeField]
    private UIScrollBar bar;

    [SerializeField]
    private UIWidget runCover;

    [SerializeField]
    private UIWidget coverInMotionList;

    [SerializeField]
    private UIWidget coverInGroupnList;

    [SerializeField]
    private UIWidget coverInGroupnListControl;

    [SerializeField]
    private MotionSpeed motionSpeed;

    [SerializeField]
    private UISprite stop;

    public List<Motion> CurrentSelected
    {
        get { return currentSelected; }
    }

    public List<Motion> Motions
    {
        get
        {
            List<Motion> ms = new List<Motion>();
            List<Transform> trs = grid.GetChildList();
            for (int i = 0; i < trs.Count; i++)
            {
                ms.Add(trs[i].GetComponent<Motion>());
            }
            return ms;
        }
    }

    public Motion RightClickedMotion
    {
        get { return rightClickedMotion; }
        set { rightClickedMotion = value; }
    }

    public List<Motion> CopyMotions
    {
        get { return copyMotions; }
        set { copyMotions = value; }
    }

    public MotionGroupItem CurrentMgi
    {
        get
        {
            return currentMgi;
        }

        set
        {
            currentMgi = value;
        }
    }

    public MotionLib CurrentLib
    {
        get
        {
            return currentLib;
        }

        set
        {
            currentLib = value;
        }
    }

    public bool IsChanged
    {
        get
        {
            return isChanged;
        }

        set
        {
            isChanged = value;
        }
    }

    public string motionFilePath = string.Empty;
    private Motion firstSelected;
    private MotorList motorlist;
    private Motion currentRunningMotion;
    private MotionGroupItem currentMgi;
    private MotionLib currentLib;
    private bool running = false;
    private List<Motion> currentSelected = new List<Motion>();
    private List<Motion> copyMotions = new List<Motion>();
    private bool isChanged = false;
    private Motion rightClickedMotion;

    public void Init()
    {
        motorlist = Main.GetMain().motorList;
    }

    public void RefreshMotionNum()
    {
        List<Motion> ms = Motions;
        for (int i = 1; i <= ms.Count; i++)
        {
            ms[i - 1].SetNum(i);
        }

        if (bar.alpha == 0)
        {
            bar.value = 0;
        }
    }

    void OnGUI()
    {
        if (currentSelected.Count > 0)
        {
            if (Input.GetKey(KeyCode.Delete))
            {
                Delete();
            }
            else if (Event.current.rawType == EventType.KeyDown)
            {
                EventCallBack(Event.current);
            }
        }
    }

    private void EventCallBack(Event e)
    {
        bool control = (e.modifiers & EventModifiers.Control) != 0;
        if (!control)
            return;

        e.Use();
        switch (e.keyCode)
        {
            case KeyCode.C:
                copyMotions.Clear();
                copyMotions.AddRange(currentSelected);
                copyMotions = SortMotion(copyMotions);
                break;
            case KeyCode.V:
                if (copyMotions.Count == 0)
                {
                    return;
                }
                RightClickedMotion = currentSelected[currentSelected.Count - 1];
                CommandManager.AddCommand(new PastCommand(RightClickedMotion, PastCommand.PastType.right));
                break;
        }
    }

    /// <summary>
    /// 运动节点被选中，设置为选中状态
    /// </summary>
    public void SetSelect(Motion m, bool select)
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            List<Transform> trs = grid.GetChildList();
            int first = 0;
            if (currentSelected.Count > 0)
            {
                first = trs.IndexOf(firstSelected.transform);
            }
            else
            {
                firstSelected = trs[0].GetComponent<Motion>();
            }
            int current = trs.IndexOf(m.transform);

            if (first < 0)
            {
                first = 0;
            }

            for (int i = 0; i < currentSelected.Count; i++)
            {
                currentSelected[i].SetSelect(false);
            }
            currentSelected.Clear();

            if (first > current)
            {
                first = first + current;
                current = first - current;
                first = first - current;
            }

            for (int i = first; i <= current; i++)
            {
                Motion motion = trs[i].GetComponent<Motion>();
                currentSelected.Add(motion);
                motion.SetSelect(true);
            }

        }
        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (select)
            {
                if (!currentSelected.Contains(m))
                {
                    currentSelected.Add(m);
                    firstSelected = m;
                    m.SetSelect(true);
                }
            }
            else
            {
                if (currentSelected.Contains(m))
                {
                    currentSelected.Remove(m);
                    m.SetSelect(false);
                }
            }
        }
        else
        {
            if (select)
            {
                for (int i = 0; i < currentSelected.Count; i++)
                {
                    currentSelected[i].SetSelect(false);
                }
                currentSelected.Clear();
                currentSelected.Add(m);
                m.SetSelect(select);
                firstSelected = m;
            }
            else
            {
                if (currentSelected.Count == 1)
                {
                    currentSelected[0].SetSelect(false);
                    currentSelected.Clear();
                }
                else if (currentSelected.Count > 1)
                {
                    for (int i = 0; i < currentSelected.Count; i++)
                    {
                        currentSelected[i].SetSelect(false);
                    }
                    currentSelected.Clear();
                    currentSelected.Add(m);
                    m.SetSelect(true);
                    firstSelected = m;
                }
            }
        }
    }

    internal void RemoveFromCurrentSelected(Motion item)
    {
        if (currentSelected.Contains(item))
        {
            item.SetSelect(false);
            currentSelected.Remove(item);
        }
    }

    internal void AddToCurrentSelected(Motion item)
    {
        if (!currentSelected.Contains(item))
        {
            item.SetSelect(true);
            currentSelected.Add(item);
        }
    }

    //from json
    internal IEnumerator LoadJsonFile(int[][] angles, string[] textures, int[][] times, Action<float> SetProgress)
    {
        float t = Time.realtimeSinceStartup;
        for (int i = 0; i < angles.Length; i++)
        {
            GameObject go = Instantiate(Resources.Load("Prefab/Motion")) as GameObject;
            go.transform.parent = grid.transform;
            go.transform.localPosition = new Vector3(GetMotionCount() * 160 - 160, 0, 0);
            go.transform.localScale = Vector3.one;
            Motion m = go.GetComponent<Motion>();
            m.Init(this, angles[i], null, Motion.InitType.LoadJson, Convert.FromBase64String(textures[i]), times[i]);

            if (Time.realtimeSinceStartup - t > 0.02f)
            {
                SetProgress(i * 1.0f / angles.Length);
                yield return null;
                t = Time.realtimeSinceStartup;
            }
        }
        Sort();
    }

    internal void ResetModel()
    {
        motorlist.ResetModel();
        Sort();
    }

    public void Save(List<Motion> ms = null)
    {
        if (currentSelected.Count > 0 || ms != null)
        {
            List<Motion> targets = ms == null ? currentSelected : ms;
            bool allInactive = true;
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i].gameObject.activeInHierarchy)
                {
                    allInactive = false;
                }
            }
            if (!allInactive)
            {
                CommandManager.AddCommand(new ModifyCommand(targets, motorlist.GetMotorAngles()));
            }
        }
    }

    public void Delete(List<Motion> ms = null)
    {
        if (currentSelected.Count > 0 || ms != null)
        {
            List<Motion> targets = ms == null ? currentSelected : ms;
            bool allInactive = true;
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i].gameObject.activeInHierarchy)
                {
                    allInactive = false;
                    break;
                }
            }
            if (!allInactive)
            {
                CommandManager.AddCommand(new DeleteCommand(targets, grid.GetChildList()));
            }
        }
    }

    internal void Copy()
    {
        copyMotions.Clear();
        if (currentSelected == null)
            return;
        copyMotions.AddRange(currentSelected);
        copyMotions = SortMotion(copyMotions);
    }

    internal List<Motion> PastPrevious(Motion ori)
    {
        List<Motion> newMotions = new List<Motion>();

        for (int i = 0; i < currentSelected.Count; i++)
        {
            currentSelected[i].SetSelect(false);
        }
        currentSelected.Clear();

        for (int i = 0; i < copyMotions.Count; i++)
        {
            GameObject go = Instantiate(copyMotions[i].gameObject);
            go.SetActive(true);
            go.transform.parent = copyMotions[i].transform.parent;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = ori.transform.localPosition - Vector3.one * 0.1f * (copyMotions.Count - i + 1);

            Motion m = go.GetComponent<Motion>();
            m.Init(this, copyMotions[i].GetAngles(), copyMotions[i], Motion.InitType.Copy);
            newMotions.Add(m);
            m.SetSelect(true);
        }
        currentSelected.AddRange(newMotions);
        Sort();
        return newMotions;
    }

    private List<Motion> SortMotion(List<Motion> ori)
    {
        List<Motion> ms = new List<Motion>();
        List<Motion> all = Motions;
        for (int i = 0; i < all.Count; i++)
        {
            if (ori.Contains(all[i]))
            {
                ms.Add(all[i]);
            }
        }
        return ms;
    }

    internal List<Motion> PastAfter(Motion ori)
    {
        List<Motion> newMotions = new List<Motion>();

        for (int i = 0; i < currentSelected.Count; i++)
        {
            currentSelected[i].SetSelect(false);
        }
        currentSelected.Clear();

        for (int i = copyMotions.Count - 1; i >= 0; i--)
        {
            GameObject go = Instantiate(copyMotions[i].gameObject);
            go.SetActive(true);
            go.transform.parent = copyMotions[i].transform.parent;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = ori.transform.localPosition + Vector3.one * 0.1f * (i + 1);

            Motion m = go.GetComponent<Motion>();
            m.Init(this, copyMotions[i].GetAngles(), copyMotions[i], Motion.InitType.Copy);
            newMotions.Add(m);
            m.SetSelect(true);
        }
        currentSelected.AddRange(newMotions);
        Sort();
        return newMotions;
    }

    public void SetMotorData(int[] angles)
    {
        int index = 0;
        foreach (Motor motor in motorlist.Motors.Values)
        {
            motorlist.SetMotorAngle(motor.GetID(), angles[index++], false);
        }
    }

    /// <summary>
    /// 新帧的播放
    /// </summary>
    /// <param name="angles">帧角度</param>
    /// <param name="x">是否依据最后动作位置新加</param>
    public Motion NewMotion(int[] angles, int x = -1)
    {
        Motion[] ms = NewGameObject(x);
        Motion pMotion = ms[1];
        Motion nMotion = ms[0];
        nMotion.Init(this, angles, pMotion, Motion.InitType.New);

        return nMotion;
    }

    //from group
    public Motion NewMotion(int[] angles, byte[] texture, int[] time)
    {
        Motion[] ms = NewGameObject(-1);
        Motion pMotion = ms[1];
        Motion nMotion = ms[0];
        nMotion.Init(this, angles, pMotion, Motion.InitType.LoadGroup, texture, time);

        return nMotion;
    }

    private Motion[] NewGameObject(int x)
    {
        List<Transform> trs = grid.GetChildList();
        int index = trs.Count;

        if (x == -1)
        {
            x = index * 160;
        }

        GameObject go = Instantiate(Resources.Load("Prefab/Motion")) as GameObject;
        go.transform.parent = grid.transform;
        go.transform.localPosition = new Vector3(x, 0, 0);
        go.transform.localScale = Vector3.one;

        Motion pMotion = null;
        if (index > 0)
        {
            pMotion = trs[index - 1].GetComponent<Motion>();
        }

        Motion nMotion = go.GetComponent<Motion>();

        return new Motion[] { nMotion, pMotion };
    }

    public void Run()
    {
        if (!running)
        {
            running = true;
            StartCoroutine("RunIEnumerator");
        }
    }

    public void StartRun()
    {
        running = true;
    }

    public void Stop()
    {
        running = false;
        StopCoroutine("RunIEnumerator");
        if (currentRunningMotion != null)
        {
            currentRunningMotion.SetRunning(false);
            currentRunningMotion = null;
        }

        foreach (Motor motor in motorlist.Motors.Values)
        {
            motor.StopRun();
        }
        SetCover(false);
    }

    public IEnumerator RunIEnumerator()
    {
        SetCover(true);
        int index = 0;
        List<Transform> motionTransforms = GetAllMotionTransforms();
        if (currentSelected.Count != 0)
        {
            index = 9999;
            for (int k = 0; k < currentSelected.Count; k++)
            {
                if (!motionTransforms.Contains(currentSelected[k].transform))
                {
                    continue;
                }
                int i = motionTransforms.IndexOf(currentSelected[k].transform);
                if (i < index)
                {
                    index = i;
                }
            }
            if (index == 9999)
            {
                index = 0;
            }
        }

        List<Motion> ms = new List<Motion>();
        //跳过index
        for (int j = index; j < motionTransforms.Count; j++)
        {
            if (!running)
                break;
            ms.Add(motionTransforms[j].GetComponent<Motion>());
        }

        int[] lastTrTo = new int[motorlist.Motors.Count];
        foreach (Motion m in ms)
        {
            if (!running)
                break;

            int[] angles = m.GetAngles();
            float[] time = m.GetTimeWithMultiple();
            int[] realAngles;
            int[] ids = new int[angles.Length];
            int ii = 0;

            m.SetRunning(true);
            currentRunningMotion = m;
            lastTrTo = motorlist.GetMotorAngles();

            realAngles = motorlist.GetRealAngles(angles, true);
            foreach (Motor motor in motorlist.Motors.Values)
            {
                if (!running)
                    break;
                ids[ii] = motor.GetID();
                motor.PlayTweenRotation(time[0], angles[ii], lastTrTo[ii]);
                lastTrTo[ii] = angles[ii++];
            }

            if (bar.alpha == 1)
                bar.value = (index++) * 1.0f / motionTransforms.Count;

            Main.GetMain().hc.Hid_SendMotorData(realAngles, (int)(time[0] * 1000), ids);
            yield return new WaitForSeconds(time[0] + time[1]);
            m.SetRunning(false);
        }

        running = false;
        SetCover(false);
    }

    private void SetCover(bool cover)
    {
        stop.gameObject.SetActive(cover);
        coverInGroupnListControl.gameObject.SetActive(cover);
        runCover.gameObject.SetActive(cover);
        coverInMotionList.gameObject.SetActive(cover);
        coverInGroupnList.gameObject.SetActive(cover);
    }

    public void Sort()
    {
        bool tempSmooth = grid.animateSmoothly;
        grid.animateSmoothly = false;
        grid.Reposition();
        grid.animateSmoothly = tempSmooth;
        grid.enabled = false;
        if (bar.alpha == 0)
        {
            bar.value = 0;
        }
        RefreshMotionNum();
    }

    public Motion GetPreviousMotion(Motion m)
    {
        List<Transform> trs = grid.GetChildList();
        int index = trs.IndexOf(m.transform);
        if (index < 1)
        {
            return null;
        }
        return trs[index - 1].GetComponent<Motion>();
    }

    public void Clear()
    {
        SetOriScrollViewPosition();
        CommandManager.Clear();
        currentMgi = null;
        currentLib = null;
        currentRunningMotion = null;
        rightClickedMotion = null;
        copyMotions.Clear();
        currentSelected.Clear();
        motionFilePath = string.Empty;
        foreach (Transform tr in grid.transform)
        {
            tr.GetComponentInChildren<UITexture>(true).mainTexture = null;
            Destroy(tr.gameObject);
        }
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        isChanged = false;
    }

    public void SetOriScrollViewPosition(bool pixChange = false)
    {
        if (pixChange && bar.alpha != 0)
            return;
        bar.value = 0;
    }

    public string HandleDataToC(string name)
    {
        int count = Motions.Count;
        StringBuilder datasb = new StringBuilder();
        datasb.Append("const unsigned short ").Append(name).Append("[").Append(count + 1).Append("]")
        .Append("[").Append(motorlist.Motors.Count + 2).Append("] = {\n");
        datasb.Append("{").Append(count + 1).Append(",").Append(motorlist.Motors.Count + 2);

        for (int j = 0; j < motorlist.Motors.Count; j++)
        {
            datasb.Append(",").Append(0);
        }

        datasb.Append("},\n");

        List<Motion> ms = Motions;
        for (int i = 0; i < ms.Count; i++)
        {
            datasb.Append("{");
            int[] angles = motorlist.GetRealAngles(ms[i].GetAngles(), false);
            for (int j = 0; j < angles.Length; j++)
            {
                datasb.Append(angles[j]).Append(",");
            }

            datasb.Append(ms[i].runTimeLab.text).Append(",").Append(ms[i].waitTimeLab.text);
            datasb.Append("},\n");
        }
        datasb = datasb.Remove(datasb.Length - 2, 1);
        datasb.Append("};");

        return datasb.ToString();
    }

    public IEnumerator HandleDataToJson(string name, List<Motion> ms, bool saveJpg, Action<float> SetProgress, Action<string> SetData)
    {
        StringBuilder sb;
        List<MData> mdatas = new List<MData>();

        float t = Time.realtimeSinceStartup;
        for (int i = 0; i < ms.Count; i++)
        {
            sb = new StringBuilder();
            int[] angles = motorlist.GetRealAngles(ms[i].GetAngles(), false);


            for (int j = 0; j < angles.Length; j++)
            {
                sb.Append(angles[j]).Append(",");
            }

            sb = sb.Remove(sb.Length - 1, 1);
            string jpg = string.Empty;
            if (saveJpg)
            {
                jpg = ms[i].GetTextureBase64Str();
            }
            MData mdata = new MData(sb.ToString(), ms[i].runTimeLab.text, ms[i].waitTimeLab.text, jpg);

            mdatas.Add(mdata);

            if (Time.realtimeSinceStartup - t > 0.02f)
            {
                SetProgress((i + 1) * 1.0f / ms.Count);
                yield return null;
                t = Time.realtimeSinceStartup;
            }
        }
        MotionData md = new MotionData(Main.GetMain().GetRobotName(), motorlist.Motors.Count.ToString(), name, mdatas.ToArray());

        SetData(JsonUtility.ToJson(md));
    }

    public int GetMotionCount()
    {
        return grid.GetChildList().Count;
    }

    public List<Transform> GetAllMotionTransforms()
    {
        return grid.GetChildList();
    }

    public float GetMultiple()
    {
        return motionSpeed.GetMultiple();
    }

    public void RefreshLanguage()
    {
        foreach (Transform item in grid.transform)
        {
            item.GetComponent<Motion>().RefreshLanguage();
        }
    }

    public void CaptureByCamera(Motion m)
    {
        m.SetSelectData();

        Rect rect = Camera.main.pixelRect;
        rect = new Rect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);

        Vector2 v2 = Camera.main.WorldToScreenPoint(FindObjectOfType<ModelViewControl>().modelParent.transform.position);
        if (rect.width / rect.height > 65f / 70f)
        {
            rect.width = rect.height * 65f / 70f;
        }
        else
        {
            rect.height = rect.width * 70f / 65f;
        }

        rect.x = v2.x - rect.width / 2;
        rect.y = v2.y - rect.height;

        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);

        Camera.main.targetTexture = rt;
        Camera.main.Render();

        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);

        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();

        Camera.main.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);

        m.SetTexture(screenShot);
    }
}
