/*
 * Runs a step-by-step assembly viewer for the current robot. LoadXML reads the robot's build file,
 * creates each part prefab once, and records for every step which parts move, which parts are
 * visible, which are shown in full, and a camera angle, distance and description. Next2, Forward,
 * OnValueChanged and AutomaticPlay change currentStep and switch part visibility, then
 * CameraTRPlay tweens the orbit camera. When the yaw tween finishes, MoveComponent plays that
 * step's part movements, while Update eases the camera distance every frame. Show must run first,
 * because it calls Init, which starts loading and fetches the camera components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using UnityEngine;
using System.Xml;
using UnityStandardAssets.Cameras;

public class Build : MonoBehaviour
{
    UISprite[] line = new UISprite[20];
    /// <summary>
    /// Looked up by GetBundle and unloaded in OnDestroy.
    /// </summary>
    public Dictionary<string, AssetBundle> bundlesMap = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Maps a step number to the parts that move in that step; step numbers are renumbered on load
    /// so they run 1, 2, 3… with no gaps.
    /// </summary>
    Dictionary<int, List<Components>> runStep = new Dictionary<int, List<Components>>();
    /// <summary>
    /// Maps a part's Num to its single Components instance; a part listed in several steps shares
    /// this one object.
    /// </summary>
    Dictionary<int, Components> allComponents = new Dictionary<int, Components>();
    /// <summary>
    /// 0 is the overview before any step and maxStep is the finished-model view; the steps between
    /// them play part movements.
    /// </summary>
    int currentStep;
    /// <summary>
    /// Next2 sets this before it writes slider.value, so OnValueChanged treats the next callback as
    /// a change made by code, ignores it and clears the flag.
    /// </summary>
    bool press;
    /// <summary>
    /// Last slider position converted to a step count; OnValueChanged does nothing while the slider
    /// stays within the same step.
    /// </summary>
    int progress;
    /// <summary>
    /// Maps a step to the part numbers visible during that step.
    /// </summary>
    Dictionary<int, List<int>> shows = new Dictionary<int, List<int>>();
    /// <summary>
    /// Maps a step to the visible parts that are restored in full with ComeBack; other visible
    /// parts get GoAway in Next2.
    /// </summary>
    Dictionary<int, List<int>> groups = new Dictionary<int, List<int>>();
    /// <summary>
    /// Per step, holds "angle" + separator + "size" + separator + "description"; CameraTRPlay and
    /// Next2 split it again with split.
    /// </summary>
    Dictionary<int, string> cameraInfo = new Dictionary<int, string>();
    /// <summary>
    /// 分割cameraInfo的角度、距离和描述信息
    /// </summary>
    string[] split = new string[] { "%^&*" };
    /// <summary>
    /// Makes OnValueChanged ignore the first slider callback it receives.
    /// </summary>
    bool first;
    int maxGroupNum;
    /// <summary>
    /// These three record the overview camera pose after loading, so the overview and finished
    /// views can return to it.
    /// </summary>
    Vector3 TargetOriPosition;
    float oriDistance;
    Vector3[] oriRotate;
    ProtectCameraFromWallClip pcfwc;

    /// <summary>
    /// Target camera distance; Update moves pcfwc.closestDistance toward it.
    /// </summary>
    float distance;
    /// <summary>
    /// Lerp factor for the distance easing; it grows by deltaTime each frame, so once it passes 1
    /// the distance snaps to the target.
    /// </summary>
    float tempTime;
    float duration;
    public Transform freeLookCamera;
    public Transform pivot;
    TweenRotation freeLookCameraTR;
    TweenRotation pivotTR;
    /// <summary>
    /// Current yaw and pitch, sampled every frame in Update and used as the start values of the
    /// next camera tween.
    /// </summary>
    float freeFrom;
    float pivotFrom;
    public Light dLight;
    UILabel progressLab;
    public UILabel stepLab;
    public UISlider slider;
    public UISprite auto;
    bool isAuto;
    float longClickPressTime;
    bool longClickZoom;
    bool longClickUnZoom;
    TweenPosition tpCameraTarget;
    public Transform cameraTarget;

    [SerializeField]
    private List<GameObject> gamepbj3D;

    [SerializeField]
    private GameObject buildUI;

    [SerializeField]
    private GameObject modelMotion;

    [SerializeField]
    private GameObject cameraModelMotion;

    [SerializeField]
    private UILabel msgLab;

    [SerializeField]
    private UISprite[] btns;

    private FreeLookCam2 fc;
    public string modelType;

    [SerializeField]
    private GameObject modelParent;

    public ShowComponentsInfo showComponents;

    /// <summary>
    /// After loading, this is one more than the highest step; the extra step is the finished-model
    /// view.
    /// </summary>
    private int maxStep;
    /// <summary>
    /// Extra camera distance for screens whose aspect ratio differs from 16:9. For example, 4:3
    /// gives |1.7778−1.3333|·10 = 4.44, truncated to 4, times 0.3 = 1.2; 16:10 gives 1.78 → 1 →
    /// 0.3.
    /// </summary>
    private float fixDistance;
    private bool init;

    private void Init()
    {
        // Dividing the longer side by the shorter one makes portrait and landscape give the same
        // ratio.
        float screenWidth = Mathf.Max(Screen.width, Screen.height);
        float screenHeigth = Mathf.Min(Screen.width, Screen.height);
        float zoom = screenWidth / screenHeigth;
        fixDistance = (int)(Mathf.Abs(1.7777777777f - zoom) * 10) * 0.3f;
        TargetOriPosition = cameraTarget.transform.position;
        distance = 5f;
        progress = 0;
        currentStep = 0;
        press = false;
        first = true;
        // LoadXML runs only up to its first yield here and resumes next frame; by then the camera
        // and tween references below are set, and it uses fc at its end.
        StartCoroutine(LoadXML());

        tpCameraTarget = cameraTarget.GetComponent<TweenPosition>();
        freeLookCameraTR = freeLookCamera.GetComponent<TweenRotation>();
        fc = freeLookCameraTR.GetComponent<FreeLookCam2>();
        pcfwc = fc.GetComponent<ProtectCameraFromWallClip>();
        pivotTR = pivot.GetComponent<TweenRotation>();

        UIEventListener.Get(auto.gameObject).onClick += this.Play;

        for (int i = 0; i < btns.Length; i++)
        {
            UIEventListener.Get(btns[i].gameObject).onTooltip += this.Hover;
        }

        // Part movement starts only after the camera's yaw tween has reached the step's angle.
        freeLookCameraTR.AddOnFinished(MoveComponent);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        foreach (GameObject g in gamepbj3D)
        {
            // The camera rig stays off here; it is enabled when loading ends, or in the else
            // branch below on later shows.
            if (!g.name.Equals("FreeLookCameraRig2")) g.SetActive(true);
        }
        buildUI.SetActive(true);
        modelMotion.SetActive(false);
        cameraModelMotion.SetActive(false);
        // The first Show loads the model. Later calls reuse it and return to the overview through
        // GoFirstStep.
        if (!init)
        {
            Init();
            init = true;
        }
        else
        {
            GoFirstStep();
            fc.gameObject.SetActive(true);
            // This runs after GoFirstStep, so it overrides the target position that Next2 set.
            cameraTarget.transform.position = new Vector3(100, 0, 0);
        }
        msgLab.text = string.Empty;
    }

    /// <summary>
    /// Reverses Show by re-enabling the motion objects and disabling the 3D objects and the build
    /// UI.
    /// </summary>
    public void Hide()
    {
        modelMotion.SetActive(true);
        cameraModelMotion.SetActive(true);
        foreach (GameObject g in gamepbj3D)
        {
            g.SetActive(false);
        }
        gameObject.SetActive(false);
        buildUI.SetActive(false);
        Main.GetMain().dcl.Hide();
    }


    private void SwitchTooltipCamera()
    {

    }

    void OnDestroy()
    {
        // Unload(false) frees bundle data but leaves objects already loaded from the bundles
        // alive.
        foreach (AssetBundle ab in bundlesMap.Values)
        {
            ab.Unload(false);
        }
    }

    #region 非UI处理

    void Update()
    {
        float scrollValue = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling up moves the camera 1 unit closer, but only while it is more than 1 unit away;
        // scrolling down moves it 1 unit farther.
        if (scrollValue > 0f)
        {
            if (pcfwc.closestDistance > 1) distance = pcfwc.closestDistance - 1;
        }
        else if (scrollValue < 0f)
        {
            distance = pcfwc.closestDistance + 1;
        }

        // tempTime is not reset on scroll, so once a step's easing has run past 1, scroll changes
        // take effect at once.
        if (pcfwc.closestDistance != distance)
        {
            pcfwc.closestDistance = Mathf.Lerp(pcfwc.closestDistance, distance, tempTime);
            tempTime += Time.deltaTime;
        }

        // Sampling the angles every frame lets a new tween start from wherever the camera is, even
        // in the middle of a tween.
        freeFrom = freeLookCamera.localEulerAngles.y;
        pivotFrom = pivot.localEulerAngles.x;
    }

    /// <summary>
    /// Setting tempTime to 1 makes the next Update jump straight to the new distance instead of
    /// easing.
    /// </summary>
    public void SetDis(float d)
    {
        tempTime = 1f;
        distance -= d;
    }
    #endregion

    /// <summary>
    /// Throws KeyNotFoundException when no bundle is stored under type.
    /// </summary>
    public AssetBundle GetBundle(string type)
    {
        return bundlesMap[type];
    }

    /// <summary>
    /// Root children are read by position: 0 is ignored, 1 is the model type, 2 is ignored, 3 is
    /// the camera "distance[,yaw,pitch]", and every child after that is one step element.
    /// </summary>
    private IEnumerator LoadXML()
    {
        modelParent.SetActive(false);
        yield return null;
        foreach (Transform c in modelParent.transform)
        {
            UnityEngine.Object.Destroy(c.gameObject);
        }
        XmlDocument doc = new XmlDocument();
        doc.Load("file://" + Application.streamingAssetsPath + "/Build/" + Main.GetMain().GetRobotName() + ".m");
        XmlNode xn = doc.SelectSingleNode("Root");

        XmlNodeList xnl = xn.ChildNodes;
        int count = 0;
        int skipNum = 0;
        int stepCount = 1;
        float time = Time.realtimeSinceStartup;
        foreach (XmlNode node in xnl)
        {
            if (count < 2)
            {
                if (count == 0)
                {

                }
                else if (count == 1)
                {
                    modelType = node.InnerText;
                    // Reading the model type also loads the window text file and passes it to the
                    // scene's ShowComponentsInfo.
                    string filePath = Application.streamingAssetsPath + "/Build/ShowWindowMsg.txt";
                    string xmlStr = File.ReadAllText(filePath);
                    ShowComponentsInfo showInfo = FindObjectOfType<ShowComponentsInfo>();
                    showInfo.HandleShowWindowMsg(xmlStr);
                }
                count++;
                continue;
            }
            else if (count == 2)
            {
                count++;
                continue;
            }
            else if (count == 3)
            {
                string[] position = node.InnerText.Split(',');
                // When more than one value is given, three are needed: index 1 is the yaw of
                // freeLookCamera and index 2 is the pitch of pivot.
                distance = float.Parse(position[0], CultureInfo.InvariantCulture) + fixDistance;
                oriDistance = distance;
                if (position.Length > 1)
                {
                    yield return null;
                    freeLookCamera.localEulerAngles = new Vector3(freeLookCamera.localEulerAngles.x, float.Parse(position[1], CultureInfo.InvariantCulture), freeLookCamera.localEulerAngles.z);
                    pivot.localEulerAngles = new Vector3(float.Parse(position[2], CultureInfo.InvariantCulture), pivot.localEulerAngles.y, pivot.localEulerAngles.z);
                }
                // Yaw and pitch are stored as separate vectors so they can serve as the end values
                // of the yaw and pitch tweens.
                oriRotate = new Vector3[] { new Vector3(0, freeLookCamera.localEulerAngles.y, 0), new Vector3(pivot.localEulerAngles.x, 0, 0) };
                count++;
                continue;
            }
            XmlElement xl = (XmlElement)node;
            int step = int.Parse(xl.GetAttribute("Step"));
            // Removes gaps in step numbers. Example: file steps 1, 2, 5, 6 — at 5, stepCount is 3,
            // so skipNum becomes 2 and the step becomes 3; 6 then becomes 4. A repeated step
            // number becomes a new step of its own.
            if (stepCount != step)
            {
                skipNum += step - stepCount;
                stepCount = step;
            }
            step -= skipNum;
            string cameraAngle = xl.GetAttribute("CameraAngle");
            // Size is this step's camera distance; it is stored in cameraInfo and read back by
            // Next2.
            float size = float.Parse(xl.GetAttribute("Size"), CultureInfo.InvariantCulture) + fixDistance;
            string description = string.Empty;
            if (xl.HasAttribute("Description"))
            {
                description = xl.GetAttribute("Description");
            }
            cameraInfo.Add(step, cameraAngle + split[0] + size + split[0] + description);
            XmlNodeList componentLists = xl.ChildNodes;
            List<Components> mc = new List<Components>();
            // Each part's children are read by position: 0 prefab name, 1 position, 2 move-from, 3
            // move-to, 4 rotation, 5 scale, 6 visible list, 7 full-show list.
            foreach (XmlNode n in componentLists)
            {
                XmlElement x = (XmlElement)n;
                int num = int.Parse(x.GetAttribute("Num"));
                XmlNodeList com = n.ChildNodes;
                string type = com.Item(0).InnerText;
                string[] temp = com.Item(2).InnerText.Split(',');
                Vector3 from = new Vector3(float.Parse(temp[0], CultureInfo.InvariantCulture), float.Parse(temp[1], CultureInfo.InvariantCulture), float.Parse(temp[2], CultureInfo.InvariantCulture));
                temp = com.Item(3).InnerText.Split(',');
                Vector3 to = new Vector3(float.Parse(temp[0], CultureInfo.InvariantCulture), float.Parse(temp[1], CultureInfo.InvariantCulture), float.Parse(temp[2], CultureInfo.InvariantCulture));
                // The visible and full-show lists are taken only from a step's first part; the
                // lists on its other parts are not read.
                if (!shows.ContainsKey(step))
                {
                    HashSet<int> hashShow = new HashSet<int>();
                    // The HashSet drops duplicate numbers; empty entries from stray commas are
                    // skipped in both lists.
                    foreach (string s in com.Item(6).InnerText.Split(','))
                    {
                        if (!s.Equals(string.Empty)) hashShow.Add(int.Parse(s));
                    }
                    shows.Add(step, new List<int>(hashShow));
                    List<int> lis = new List<int>();
                    foreach (string l in com.Item(7).InnerText.Split(','))
                    {
                        if (!l.Equals(string.Empty))
                        {
                            lis.Add(int.Parse(l));
                        }
                    }
                    groups.Add(step, lis);
                    if (lis.Count > maxGroupNum)
                        maxGroupNum = lis.Count;
                }
                Components c;
                // A part number seen before reuses the existing object, which keeps the position,
                // rotation and scale from its first appearance.
                if (allComponents.ContainsKey(num))
                {
                    c = allComponents[num];
                }
                else
                {
                    temp = com.Item(1).InnerText.Split(',');
                    Vector3 position = new Vector3(float.Parse(temp[0], CultureInfo.InvariantCulture), float.Parse(temp[1], CultureInfo.InvariantCulture), float.Parse(temp[2], CultureInfo.InvariantCulture));
                    temp = com.Item(4).InnerText.Split(',');
                    Vector3 rotate = new Vector3(float.Parse(temp[0], CultureInfo.InvariantCulture), float.Parse(temp[1], CultureInfo.InvariantCulture), float.Parse(temp[2], CultureInfo.InvariantCulture));
                    temp = com.Item(5).InnerText.Split(',');
                    Vector3 scale = new Vector3(float.Parse(temp[0], CultureInfo.InvariantCulture), float.Parse(temp[1], CultureInfo.InvariantCulture), float.Parse(temp[2], CultureInfo.InvariantCulture));

                    GameObject comp = null;
                    string path = string.Empty;
                    if (modelType.Equals(Main.GetMain().GetRobotName()))
                    {
                        // Parts are loaded from Resources under Model/<model>/Build/Prefab/<prefab
                        // name>.
                        path = "Model/" + Main.GetMain().GetRobotName() + "/Build/Prefab/" + type;
                    }
                    else
                    {
                        path = "Model/" + modelType + "/Build/Prefab/" + type;
                    }
                    comp = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
                    comp.transform.parent = modelParent.transform;
                    comp.transform.localPosition = position;
                    comp.transform.localEulerAngles = rotate;
                    comp.transform.localScale = scale;

                    c = comp.AddComponent<Components>();

                    c.num = num;
                    c.Step = step;
                    c.Size = size;
                    c.Type = type;
                    c.Position = position;
                    c.Rotate = rotate;
                    c.ModelRotateTo = cameraAngle;
                    allComponents.Add(num, c);

                    float newTime = Time.realtimeSinceStartup;
                    // Yields a frame once more than 20 ms have passed since the last yield,
                    // spreading prefab creation over several frames.
                    if (newTime - time > 0.02f)
                    {
                        time = newTime;
                        yield return null;
                    }
                }
                mc.Add(c);
                // Only a part's first from/to pair within a step is kept.
                if (!c.moveInfo.ContainsKey(step))
                {
                    c.moveInfo.Add(step, new List<Vector3> { from, to });
                }
            }
            if (!runStep.ContainsKey(step))
            {
                runStep.Add(step, new List<Components>());
            }
            runStep[step].AddRange(mc);
            maxStep = step > maxStep ? step : maxStep;
            count++;
            stepCount++;
        }
        modelParent.SetActive(true);
        NGUITools.SetChildLayer(modelParent.transform, 9);
        // Adds the finished-model step; for file steps 1 to 10 this gives maxStep 11 and the label
        // "0 / 11".
        ++maxStep;
        stepLab.text = "0 / " + maxStep;
        yield return new WaitForSeconds(0.2f);
        fc.gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays the current step's part movements. Nothing plays at step 0 (the overview) or at
    /// maxStep (the finished view), since runStep has no entry for either.
    /// </summary>
    public void MoveComponent()
    {
        if (currentStep < 1) return;
        if (currentStep == maxStep) return;
        foreach (Components c in runStep[currentStep])
        {
            c.Play(currentStep);
        }
    }

    private List<int> GetForwardShow(int currentStep)
    {
        for (int i = currentStep; i > 0; i--)
        {
            if (groups.ContainsKey(i))
            {
                if (groups[i].Count == groups[currentStep].Count)
                {
                    for (int j = 0; j < groups[i].Count; j++)
                    {
                        if (groups[i][j] != groups[currentStep][j]) return shows[i];
                    }
                }
                else
                {
                    return shows[i];
                }
            }
        }
        return null;
    }

    private string PrintNum(List<int> lis)
    {
        StringBuilder sb = new StringBuilder();
        foreach (int i in lis)
        {
            sb.Append(" ").Append(i);
        }
        return sb.ToString();
    }

    public void Next2(bool auto = false)
    {
        isAuto = auto;
        // This is the normal advance: a step from 0 to maxStep−2 moves to the next step.
        if (currentStep < maxStep - 1 && currentStep >= 0)
        {
            currentStep++;
            if (currentStep >= 1)
            {
                SetCameraTargetPosition();

                // Parts visible in this step are shown. Those in the step's full-show list get
                // ComeBack; the others get GoAway and are re-enabled only if still fully opaque.
                // Parts not visible in this step are disabled.
                foreach (int num in allComponents.Keys)
                {
                    if (shows[currentStep].Contains(num))
                    {
                        if (groups[currentStep].Contains(num))
                        {
                            allComponents[num].ComeBack();
                            if (!allComponents[num].gameObject.activeInHierarchy)
                            {
                                allComponents[num].gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            allComponents[num].GoAway();
                            if (!allComponents[num].gameObject.activeInHierarchy && allComponents[num].currentAlpha == 1)
                            {
                                allComponents[num].gameObject.SetActive(true);
                            }
                        }
                        // Parts that move in this step are turned off before the camera tween;
                        // their movement plays afterward through MoveComponent.
                        if (runStep[currentStep].Contains(allComponents[num]) && allComponents[num].gameObject.activeInHierarchy)
                        {
                            allComponents[num].gameObject.SetActive(false);
                        }
                    }
                    else if (allComponents[num].gameObject.activeInHierarchy)
                    {
                        allComponents[num].gameObject.SetActive(false);
                    }
                }

                showComponents.Show(runStep[currentStep]);

                // Resets the distance easing, sets press so the slider write below is ignored by
                // OnValueChanged, and reads the step's distance from cameraInfo. Example: step 3
                // of 11 sets the slider to 0.2727.
                tempTime = 0;
                press = true;
                distance = float.Parse(cameraInfo[currentStep].Split(split, StringSplitOptions.None)[1]);
                slider.value = currentStep * 1f / maxStep;
                CameraTRPlay(currentStep);
            }
            else
            {
                for (int i = 1; i <= maxStep; i++)
                {
                    foreach (Components component in runStep[i])
                    {
                        component.gameObject.SetActive(true);
                    }
                }
            }
        }
        else if (currentStep == maxStep - 1 || currentStep == -1)
        {
            currentStep++;
            stepLab.text = currentStep + " / " + maxStep;
            slider.value = currentStep * 1f / maxStep;
            tpCameraTarget.enabled = false;
            freeLookCameraTR.enabled = false;
            pivotTR.enabled = false;
            cameraTarget.transform.position = TargetOriPosition;
            distance = oriDistance;
            // from is assigned twice because HandleV3 reads the raw start angle from the tween and
            // returns an unwrapped one.
            freeLookCameraTR.ResetToBeginning();
            freeLookCameraTR.from = new Vector3(0, freeFrom, 0);
            freeLookCameraTR.to = oriRotate[0];
            freeLookCameraTR.from = HandleV3(freeLookCameraTR);
            pivotTR.ResetToBeginning();
            pivotTR.from = new Vector3(pivotFrom, 0, 0);
            pivotTR.to = oriRotate[1];
            pivotTR.from = HandleV3(pivotTR);
            SetDuration();
            freeLookCameraTR.PlayForward();
            pivotTR.PlayForward();
            showComponents.Show(null);
            for (int i = 1; i < maxStep; i++)
            {
                foreach (Components component in runStep[i])
                {
                    component.ComeBack();
                    component.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Tweens the camera target to the average world position of the parts moving in this step. The
    /// average is rounded to 0.1 so that tiny differences do not restart the tween.
    /// </summary>
    private void SetCameraTargetPosition()
    {
        Vector3 temp = new Vector3();
        foreach (Components component in runStep[currentStep])
        {
            temp += component.transform.position;
        }
        // A step with no moving parts would divide by zero here.
        temp *= 1f / runStep[currentStep].Count;
        temp = new Vector3((float)Math.Round(temp.x, 1), (float)Math.Round(temp.y, 1), (float)Math.Round(temp.z, 1));
        if (temp.Equals(tpCameraTarget.transform.position))
        {
            return;
        }
        tpCameraTarget.from = cameraTarget.position;
        tpCameraTarget.to = temp;
        tpCameraTarget.ResetToBeginning();
        tpCameraTarget.PlayForward();
    }

    /// <summary>
    /// Forward turns 1 into −1 and Next2 takes its −1 path, so this lands on the step-0 overview,
    /// not on step 1.
    /// </summary>
    public void GoFirstStep()
    {
        currentStep = 1;
        Forward();
    }

    /// <summary>
    /// Only puts the slider at its end; the step changes when OnValueChanged runs for the new
    /// value.
    /// </summary>
    public void GoLastStep()
    {
        slider.value = 1;
    }

    /// <summary>
    /// Replays the current step's movement without moving the camera.
    /// </summary>
    public void Replay()
    {
        isAuto = false;
        if (currentStep > 0)
        {
            MoveComponent();
        }
    }

    /// <summary>
    /// Steps back one step by rewinding two and advancing one. Example: at step 5, the parts of
    /// steps 5 and 4 are hidden, currentStep becomes 3, and Next2 brings it to 4, replaying that
    /// step. From maxStep it goes to maxStep−1, and from 1 it goes to the overview. At 0 nothing
    /// happens.
    /// </summary>
    public void Forward()
    {
        isAuto = false;
        if (currentStep == maxStep || currentStep == 1)
        {
            currentStep -= 2;
            Next2();
        }
        else if (currentStep > 1)
        {
            // The post-decrement hides the current step's parts first, then the previous step's
            // parts.
            foreach (Components component in runStep[currentStep--])
            {
                component.gameObject.SetActive(false);
            }
            foreach (Components component in runStep[currentStep--])
            {
                component.gameObject.SetActive(false);
            }
            Next2();
        }
    }

    public void Play(GameObject o)
    {
        // The button's current sprite name decides whether this starts or stops auto-play.
        if (auto.spriteName.Equals("插放_手滑"))
        {
            isAuto = true;
            auto.spriteName = "暂停_手滑";
            UIButton btn = auto.GetComponent<UIButton>();
            btn.hoverSprite = "暂停_手滑";
            btn.normalSprite = "暂停";
            btn.pressedSprite = "暂停";
            // Coroutines started by name can only be stopped by name; stopping first keeps only
            // one AutomaticPlay running.
            StopCoroutine("AutomaticPlay");
            StartCoroutine("AutomaticPlay");
        }
        else if (auto.spriteName.Equals("暂停_手滑"))
        {
            isAuto = false;
            auto.spriteName = "插放_手滑";
            UIButton btn = auto.GetComponent<UIButton>();
            btn.hoverSprite = "插放_手滑";
            btn.normalSprite = "插放";
            btn.pressedSprite = "插放_按住";
            StopCoroutine("AutomaticPlay");
        }
    }

    /// <summary>
    /// Advances one step at a time, waiting 1 second plus the last camera tween duration between
    /// steps. It stops at maxStep, or once any manual call clears isAuto, and then sets the button
    /// back to its play sprites.
    /// </summary>
    IEnumerator AutomaticPlay()
    {
        while (currentStep < maxStep && isAuto)
        {
            Next2(true);
            yield return new WaitForSeconds(1 + duration);
        }
        auto.spriteName = "插放";
        UIButton btn = auto.GetComponent<UIButton>();
        btn.hoverSprite = "插放_手滑";
        btn.normalSprite = "插放";
        btn.pressedSprite = "插放_按住";
    }

    public void OnValueChanged()
    {
        // Any slider change not made by Next2 cancels auto-play.
        if (!press) isAuto = false;
        if (first) { first = false; return; }
        float value = slider.value;
        // The slider value is truncated to a step. Example: 0.5 with maxStep 11 gives 5, so parts
        // of steps 1 to 4 are enabled and Next2 goes from 4 to 5.
        int pro = (int)(value * maxStep);
        if (!press && progress != pro)
        {
            progress = pro;
            for (int i = 1; i < maxStep; i++)
            {
                foreach (Components component in runStep[i])
                {
                    component.gameObject.SetActive((i < progress));
                }
            }
            if (progress > 0)
            {
                currentStep = progress - 1;
                Next2();
            }
            else
            {
                // Position 0 snaps the camera straight to the overview pose without a tween, and
                // restores every part.
                currentStep = 0;
                stepLab.text = 0 + " / " + maxStep;
                tpCameraTarget.enabled = false;
                freeLookCameraTR.enabled = false;
                pivotTR.enabled = false;
                cameraTarget.transform.position = TargetOriPosition;
                distance = oriDistance;
                freeLookCamera.localEulerAngles = oriRotate[0];
                pivot.localEulerAngles = oriRotate[1];
                showComponents.Show(null);
                for (int i = 1; i < maxStep; i++)
                {
                    foreach (Components component in runStep[i])
                    {
                        component.ComeBack();
                        component.gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            // Clears the press flag set by Next2, so only that one programmatic change is ignored.
            press = false;
        }
    }

    /// <summary>
    /// Reads the step's yaw, pitch and description text, then tweens the camera to that angle. When
    /// angle and distance already match, the movement plays at once, because no tween will finish
    /// and call MoveComponent.
    /// </summary>
    public void CameraTRPlay(int num)
    {
        string[] cameraAndDistance = cameraInfo[num].Split(split, StringSplitOptions.None);
        string[] cameraAngle = cameraAndDistance[0].Split(',');
        msgLab.text = Language.GetString(cameraAndDistance[2]);
        float pivotTo = float.Parse(cameraAngle[1], CultureInfo.InvariantCulture);
        float freeTo = float.Parse(cameraAngle[0], CultureInfo.InvariantCulture);
        // Next2 sets distance before this call while closestDistance is still easing, so a
        // distance change alone also starts the tween, even if from and to are equal.
        if (pivotTo != pivotFrom || freeTo != freeFrom || distance != pcfwc.closestDistance)
        {
            freeLookCameraTR.ResetToBeginning();
            freeLookCameraTR.from = new Vector3(0, freeFrom, 0);
            freeLookCameraTR.to = new Vector3(0, freeTo, 0);
            freeLookCameraTR.from = HandleV3(freeLookCameraTR);
            pivotTR.ResetToBeginning();
            pivotTR.from = new Vector3(pivotFrom, 0, 0);
            pivotTR.to = new Vector3(pivotTo, 0, 0);
            pivotTR.from = HandleV3(pivotTR);
            SetDuration();
            freeLookCameraTR.PlayForward();
            pivotTR.PlayForward();
        }
        else
        {
            MoveComponent();
        }
        stepLab.text = num + " / " + maxStep;
    }

    /// <summary>
    /// Shifts each start angle by 360 when needed so it lies within 180 of the end angle, making
    /// the tween take the short way. Example: from 350 to 10 differs by 340, so from becomes −10
    /// and the tween turns 20 degrees.
    /// </summary>
    private Vector3 HandleV3(TweenRotation tr)
    {
        float fromX = tr.from.x;
        float fromY = tr.from.y;
        float fromZ = tr.from.z;
        if (fromX - tr.to.x > 180)
        {
            fromX -= 360;
        }
        else if (fromX - tr.to.x < -180)
        {
            fromX += 360;
        }
        if (fromY - tr.to.y > 180)
        {
            fromY -= 360;
        }
        else if (fromY - tr.to.y < -180)
        {
            fromY += 360;
        }
        if (fromZ - tr.to.z > 180)
        {
            fromZ -= 360;
        }
        else if (fromZ - tr.to.z < -180)
        {
            fromZ += 360;
        }

        return new Vector3(fromX, fromY, fromZ);
    }

    private void SetDuration()
    {
        // The larger of the yaw and pitch changes sets the duration: under 60 gives 0.3 s, 60–119
        // gives 0.6 s, 120–179 gives 1 s. A change of 180 or more matches no case, so the previous
        // duration is kept.
        float changeValue = Math.Max(Mathf.Abs(freeLookCameraTR.from.y - freeLookCameraTR.to.y), Mathf.Abs(pivotTR.from.x - pivotTR.to.x));
        switch ((int)(changeValue / 60))
        {
            case 0:
                duration = 0.3f;
                break;
            case 1:
                duration = 0.6f;
                break;
            case 2:
                duration = 1f;
                break;
        }
        freeLookCameraTR.duration = duration;
        pivotTR.duration = duration;
    }

    /// <summary>
    /// Shows a localized tooltip for the known button names; other names show nothing, and leaving
    /// a button does nothing here.
    /// </summary>
    void Hover(GameObject o, bool isHover)
    {
        if (isHover)
        {
            switch (o.name)
            {
                case "Play":
                    UITooltip.Show(Language.GetString("play"));
                    break;
                case "First":
                    UITooltip.Show(Language.GetString("First"));
                    break;
                case "Previous":
                    UITooltip.Show(Language.GetString("Previous"));
                    break;
                case "Replay":
                    UITooltip.Show(Language.GetString("Replay"));
                    break;
                case "Next":
                    UITooltip.Show(Language.GetString("Next"));
                    break;
                case "Last":
                    UITooltip.Show(Language.GetString("Last"));
                    break;
                case "Close":
                    UITooltip.Show(Language.GetString("Close"));
                    break;
            }
        }
    }
}
