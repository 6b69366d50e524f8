/*
 * Drives the motor calibration panel: Show fills a grid of CalibrationItem rows from the Motor
 * dictionary and links each row to a part of an instantiated model picture. One row at a time can
 * then be selected and its fixed angle and min/max limits edited through a slider and three input
 * boxes. The panel keeps the selected row's ori, min, max and their span d in fields, and every
 * edit is written back to the row, which flags isChanged. Results leave through SaveInMotor into
 * the Motor objects, through the hc calls to the controller, or as an XML file through fcl. OK
 * asks for confirmation while unsaved changes exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class Calibration : MonoBehaviour {
    public UIWidget widget;
    public UISprite Reset;
    public UILabel idLab;
    public UILabel oriAngle;
    public UIInput fixedAngleLab;
    public UISlider slider;
    public UIInput minLab;
    public UIInput maxLab;
    public UITexture picModel;
    [SerializeField] private UIPanel confirmDialog;
    private int d;
    private int max;
    private int min;
    private int ori;
    private bool isChanged;
    private bool isLinked = false;
    private CalibrationItem currentSelected;
    [SerializeField] private UIGrid grid;
    [SerializeField] private Transform modelPic;
    private List<CalibrationItem> cis = new List<CalibrationItem>();
    private Dictionary<string, Motor> motors;
    private Dictionary<string, Transform> modelTextures = new Dictionary<string, Transform>();
    private void Start() {
        // Input boxes keep the cursor instead of selecting all their text, and they submit when
        // focus leaves them, so the submit handlers below also run when a box loses focus.
        fixedAngleLab.selectAllTextOnFocus = false;
        fixedAngleLab.submitOnUnselect = true;
        minLab.selectAllTextOnFocus = false;
        minLab.submitOnUnselect = true;
        maxLab.selectAllTextOnFocus = false;
        maxLab.submitOnUnselect = true;
    }
    /// <summary>
    /// Registers the given transform and all of its descendants by name, children before their
    /// parent; Dictionary.Add throws if two transforms share a name, and Show calls this only once
    /// because of isLinked.
    /// </summary>
    private void AddTexture(Transform t) {
        if (t.childCount > 0) {
            for (int i = 0; i < t.childCount; i++) {
                AddTexture(t.GetChild(i));
            }
        }
        modelTextures.Add(t.name, t);
    }
    //----------------设置文本框  start------------------//
    public void OnFixedAngleSubmi() {
        if (currentSelected == null) {
            return;
        }
        // The typed fixed angle is clamped to [min, max] and only the slider and the box are moved
        // to match; an unparsable entry falls back to the row's current fixed angle. Example: min
        // 75, max 105 and typed 95 give slider 20 / 30 ≈ 0.67. Nothing here writes the value into
        // the row directly.
        int v;
        if (!int.TryParse(fixedAngleLab.value, out v)) v = int.Parse(currentSelected.fixedAngle.text);
        if (v < min) {
            slider.value = 0;
            fixedAngleLab.value = min.ToString();
        } else if (v > max) {
            slider.value = 1;
            fixedAngleLab.value = max.ToString();
        } else {
            slider.value = (v - min) * 1.0f / (max - min);
            fixedAngleLab.value = v.ToString();
        }
    }

    /// <summary>
    /// Keeps min within [0, max - 1], so the span d stays at least 1 for the slider math; typing
    /// 110 with max 105 stores 104, and unparsable text restores the old min.
    /// </summary>
    public void OnMinSubmit() {
        if (currentSelected == null) {
            return;
        }
        int v;
        if (!int.TryParse(minLab.value, out v)) {
            v = min;
            minLab.value = min.ToString();
        }
        if (v < 0) {
            minLab.value = "0";
        } else if (v >= max) {
            minLab.value = (max - 1).ToString();
        } 
        min = int.Parse(minLab.value);
        d = max - min;
        currentSelected.SetMinData(min);
    }

    /// <summary>
    /// Mirror of OnMinSubmit: max is kept within [min + 1, 360], so typing 50 with min 75 stores
    /// 76.
    /// </summary>
    public void OnMaxSubmit() {
        if (currentSelected == null) {
            return;
        }
        int v;
        if (!int.TryParse(maxLab.value, out v)) {
            v = max;
            maxLab.value = max.ToString();
        }
        if (v > 360) {
            maxLab.value = "360";
        } else if (v <= min) {
            maxLab.value = (min + 1).ToString();
        } 
        max = int.Parse(maxLab.value);
        d = max - min;
        currentSelected.SetMaxData(max);
    }



    //----------------设置文本框  end------------------//



    internal void Show(Dictionary<string, Motor> motors) {
        int i = 0;
        isChanged = false;
        cis.Clear();
        this.motors = motors;
        // Rows already under the grid are reused in order, and new ones are loaded from the prefab
        // only when there are more motors than rows; rows past the motor count are left as they
        // are and are not added to cis.
        List<Transform> list = grid.GetChildList();
        foreach (Motor m in motors.Values) {
            GameObject go;
            if (i < list.Count) {
                go = list[i].gameObject;
            } else {
                go = Instantiate(Resources.Load("Prefab/CalibrationItem")) as GameObject;
                go.transform.parent = grid.transform;
                go.transform.localPosition = new Vector3(0, i);
                go.transform.localScale = Vector2.one;
            }
            CalibrationItem c = go.GetComponent<CalibrationItem>();
            cis.Add(c);
            c.Init(m.GetNode(), m.ModelOriAngle, m.Offset, m.FixMinAngle, m.FixMaxAngle, this);
            // Alternates the row background, with even rows at alpha 0 and odd rows at alpha 1.
            c.SetBg(i % 2);
            i++;
        }
        // The model picture is instantiated and linked once per panel, and later calls to Show
        // reuse it. Every row's boneName must be the name of a transform under modelPic, or the
        // lookup throws.
        if (!isLinked) {
            GameObject gom = Instantiate(Resources.Load("Prefab/ModelPic/" + Main.GetMain().GetRobotName())) as GameObject;
            gom.transform.parent = modelPic.transform;
            gom.transform.localScale = Main.GetMain().GetPicScale();
            gom.transform.localPosition = Main.GetMain().GetPicPosition();
            AddTexture(modelPic);
            for (int j = 0; j < cis.Count; j++) {
                cis[j].LinkTexture(modelTextures[cis[j].boneName]);
            }
            isLinked = true;
        }
        grid.enabled = true;
        // Every Show ends with no row selected, which resets the edit fields to their empty
        // defaults.
        SetSelected(null);
    }

    public void Hide() {
        currentSelected = null;
        Main.GetMain().dcl.Hide();
    }

    /// <summary>
    /// id is one-based, so id 1 updates the first grid row.
    /// </summary>
    public void UpdateList(int id, int angle) {
        grid.GetChildList()[id - 1].GetComponent<CalibrationItem>().SetFixedData(angle);
    }

    /// <summary>
    /// Deselects the previous row, then copies the new row's values into the edit fields; null
    /// clears the fields and shows the fallback picture. Example: fixed 95, min 75 and max 105 give
    /// d 30 and slider (95 - 75) / 30 ≈ 0.67.
    /// </summary>
    public void SetSelected(CalibrationItem item) {
        if (currentSelected != null && item != currentSelected) {
            currentSelected.SetSelected(false);
        }
        currentSelected = item;
        if (item != null) {
            currentSelected.SetSelected(true);
            idLab.text = "ID:" + currentSelected.id.text;
            oriAngle.text = currentSelected.oriAngle.text;
            ori = int.Parse(oriAngle.text);
            min = int.Parse(currentSelected.min.text);
            max = int.Parse(currentSelected.max.text);
            int fix = int.Parse(currentSelected.fixedAngle.text);
            fixedAngleLab.value = currentSelected.fixedAngle.text;
            minLab.value = min.ToString();
            maxLab.value = max.ToString();
            d = max - min;
            slider.value = (fix - min) * 1.0f / d;
            picModel.mainTexture = Resources.Load("Pic/ModelPic/" + Main.GetMain().GetRobotName() + "/" + currentSelected.boneName) as Texture2D;
        } else {
            idLab.text = "ID:";
            oriAngle.text = "0";
            fixedAngleLab.value = "0";
            minLab.value = "0";
            maxLab.value = "0";
            slider.value = 0.5f;
            picModel.mainTexture = Resources.Load("Pic/ModelPic/" + Main.GetMain().GetRobotName() + "/no") as Texture2D;
        }
    }

    /// <summary>
    /// Converts the slider back to an angle by rounding slider * d and adding the min box's value,
    /// stores it in the row and sends that single angle with the row's id to the controller.
    /// Example: slider 0.5, d 30 and min 75 give 90.
    /// </summary>
    public void OnSliderValueChange() {
        if (currentSelected != null) {
            int v = ConvertFloatToInt(slider.value * d) + int.Parse(minLab.value);
            fixedAngleLab.value = v.ToString();
            currentSelected.SetFixedData(v);
            Main.GetMain().hc.Hid_SendMotorData(new int[] { v }, 0, new int[] { int.Parse(currentSelected.id.text) });
        }
    }

    /// <summary>
    /// Restores the selected row to its original angle with a ±15 window; slider 0.5 is exactly the
    /// original angle because it sits in the middle of that 30-degree span.
    /// </summary>
    public void ResetData() {
        if (currentSelected == null) {
            return;
        }
        min = ori - 15;
        max = ori + 15;
        d = max - min;
        currentSelected.ResetData();
        fixedAngleLab.value = ori.ToString();
        minLab.value = min.ToString();
        maxLab.value = max.ToString();
        slider.value = 0.5f;
    }
    /// <summary>
    /// Resets every row's data, then refreshes the edit fields for the selected row; with nothing
    /// selected, only the rows change.
    /// </summary>
    public void ResetAll() {
        for (int i = 0; i < cis.Count; i++) {
            cis[i].ResetData();
        }
        ResetData();
    }

    /// <summary>
    /// Both file calls pass a coroutine that fcl runs with the chosen path.
    /// </summary>
    public void SaveToPC() {
        Main.GetMain().fcl.SaveFixFile(new Func<string, IEnumerator>[] { Write });
    }

    public void LoadFromPC() {
        Main.GetMain().fcl.OpenFixFile(ReadFile);
    }

    /// <summary>
    /// Copies the rows into the Motor objects before asking the controller to store the adjustment
    /// record, then treats the panel as saved.
    /// </summary>
    public void WriteToRCU() {
        SaveInMotor();
        Main.GetMain().hc.SaveRobotAdjustRecord();
        isChanged = false;
    }

    public void ReadFromRCU() {
        Main.GetMain().hc.ReadRobotAdjustRecord();
    }
    public void DoCalibration() {
        Main.GetMain().hc.ReadMotionFromRCU();
    }
    /// <summary>
    /// With unsaved changes this only opens the dialog. ConfirmYes and ConfirmNo both clear
    /// isChanged and call OK again, which then copies the rows into the motors and closes the
    /// panel.
    /// </summary>
    public void OK() {
        if (isChanged) {
            ShowConfirm();
        } else {
            SaveInMotor();
            Hide();
        }
    }

    public void Cancel() {
        Hide();
    }

    /// <summary>
    /// The dialog is shown and hidden only through its alpha.
    /// </summary>
    private void ShowConfirm() {
        confirmDialog.alpha = 1;
    }

    public void ConfirmYes() {
        WriteToRCU();
        confirmDialog.alpha = 0;
        OK();
    }

    public void ConfirmNo() {
        confirmDialog.alpha = 0;
        isChanged = false;
        OK();
    }

    public void SetChanged() {
        isChanged = true;
    }

    /// <summary>
    /// Waits one frame, then applies the file's offsets and limits to the grid rows in order, but
    /// only when the root's num attribute equals the current row count; otherwise the file is
    /// ignored. Each offset also recomputes the row's fixed angle from its original angle.
    /// </summary>
    private IEnumerator ReadFile(string path) {
        yield return null;
        if (File.Exists(path)) {
            List<Transform> list = grid.GetChildList();
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode xn = doc.SelectSingleNode("Root"); //已知文件中唯一根节点root  
            if (int.Parse(xn.Attributes["num"].InnerText) == list.Count) {
                XmlNodeList xnl = xn.ChildNodes;
                int i = 0;
                foreach (XmlElement xe in xnl) {
                    CalibrationItem c = list[i++].GetComponent<CalibrationItem>();
                    c.SetFixData(int.Parse(xe.GetAttribute("offset")));
                    c.SetMinData(int.Parse(xe.GetAttribute("minAdjustAngle")));
                    c.SetMaxData(int.Parse(xe.GetAttribute("maxAdjustAngle")));
                }
            }
        }
    }

    /// <summary>
    /// Writes one Motor element per grid row, in grid order, holding the row's offset rather than
    /// its fixed angle, plus its limits; num records the row count that ReadFile checks.
    /// </summary>
    private IEnumerator Write(string path) {
        yield return null;
        List<Transform> ts = grid.GetChildList();
        //创建xml实例
        XmlDocument xmlDoc = new XmlDocument();
        //创建根节点
        XmlElement root = xmlDoc.CreateElement("Root");
        //给根节点添加名称属性
        root.SetAttribute("name", "adjust");
        root.SetAttribute("num", ts.Count.ToString());
        for (int i = 0; i < ts.Count; i++) {
            CalibrationItem c = ts[i].GetComponent<CalibrationItem>();
            //创建电机节点
            XmlElement xe = xmlDoc.CreateElement("Motor");
            //给电机节点添加属性
            xe.SetAttribute("offset", c.fixAngle.text);
            xe.SetAttribute("minAdjustAngle", c.min.text);
            xe.SetAttribute("maxAdjustAngle", c.max.text);
            //添加电机节点到根节点下面成为子节点
            root.AppendChild(xe);
        }
        //添加根节点到xml文档中
        xmlDoc.AppendChild(root);
        //保存xml文件
        xmlDoc.Save(path);
    }

    /// <summary>
    /// Rounds half away from zero: 2.5 becomes 3, -2.5 becomes -3 and 2.4 stays 2.
    /// </summary>
    private int ConvertFloatToInt(float num) {
        int intPart = (int)num;
        if (Mathf.Abs(num - intPart) >= 0.5f) {
            return (intPart >= 0) ? (intPart + 1) : (intPart - 1);
        } else {
            return intPart;
        }
    }

    /// <summary>
    /// Pairs motors and grid rows by position, so the dictionary's enumeration order has to match
    /// the order in which Show filled the rows.
    /// </summary>
    private void SaveInMotor() {
        int i = 0;
        List<Transform> list = grid.GetChildList();
        foreach (Motor m in motors.Values) {
            CalibrationItem c = list[i++].GetComponent<CalibrationItem>();
            m.SetFixData(int.Parse(c.fixedAngle.text), int.Parse(c.min.text), int.Parse(c.max.text));
        }
    }
}
