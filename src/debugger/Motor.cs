/*
 * Maps one robot motor between its real angle range, taken from its Node, and the Euler angle of
 * its joint in the Unity model, with a slider as the single source of position. Init measures the
 * joint's starting angle and builds a Unity range of the same width around it. Any slider change
 * rotates the joint and shows the real angle in the label. Outside tweens and the first change, it
 * also sends the real angle plus the calibration offset to the controller through hc. Tweens,
 * batch updates and read-back data all move the slider, and running suppresses the send.
 */
using System;
using UnityEngine;

public class Motor : MonoBehaviour {
    public UISlider slider;
    public UILabel motorNameLab;
    public UILabel motorAngleLab;
    public UISprite bg;
    [SerializeField] private UISprite add;
    [SerializeField] private UISprite subtract;
    private Node node; // 电机信息
    private int unityNodeOriAngle;//unity中电机的原始角度
    private int modelOriAngle;//模型电机的原始角度
    private Vector3 oriV3;//某条轴以外的轴的角度 例如绕y轴旋转，oriV3既为x和z轴的角度
    private float angle; //电机当前的角度
    private Transform nodeTransform; // 电机对应的unity模型
    private Vector3 axisV3;// 旋转轴
    private TweenRotation tr;
    private int min;
    private int max;
    private int minReal;
    private int maxReal;
    private int trEndAngle;
    /// <summary>
    /// Makes OnSliderValueChanged skip sending the first time it runs.
    /// </summary>
    private bool firstChange = true;
    /// <summary>
    /// While true, slider changes only move the model and are not sent to the controller.
    /// </summary>
    public bool running;
    /// <summary>
    /// -1 means no calibrated limit is stored, and Calibration then falls back to a ±15 window
    /// around the original angle.
    /// </summary>
    private int fixMinAngle = -1;
    private int fixMaxAngle = -1;
    private int offset;
    public int Offset {
        get {
            return offset;
        }

        set {
            offset = value;
        }
    }

    public int FixMinAngle {
        get {
            return fixMinAngle;
        }

        set {
            fixMinAngle = value;
        }
    }

    public int FixMaxAngle {
        get {
            return fixMaxAngle;
        }

        set {
            fixMaxAngle = value;
        }
    }

    public int ModelOriAngle {
        get {
            return modelOriAngle;
        }

        set {
            modelOriAngle = value;
        }
    }

    public void Init(Node n) {
        node = n;
        nodeTransform = n.axisTransform;
        RefreshNameLab();
        ModelOriAngle = n.oriA;
        if(n.axis.Equals("Z")) {
            axisV3 = new Vector3(0, 0, 1);
            unityNodeOriAngle = ConvertFloatToInt(nodeTransform.transform.localEulerAngles.z);
            oriV3 = new Vector3(nodeTransform.localEulerAngles.x, nodeTransform.localEulerAngles.y, 0);
        } else if (n.axis.Equals("Y")) {
            axisV3 = new Vector3(0, 1, 0);
            unityNodeOriAngle = ConvertFloatToInt(nodeTransform.transform.localEulerAngles.y);
            oriV3 = new Vector3(nodeTransform.localEulerAngles.x, 0, nodeTransform.localEulerAngles.z);
        } else {
            axisV3 = new Vector3(1, 0, 0);
            unityNodeOriAngle = ConvertFloatToInt(nodeTransform.transform.localEulerAngles.x);
            oriV3 = new Vector3(0, nodeTransform.localEulerAngles.y, nodeTransform.localEulerAngles.z);

        }
        // A reversed node rotates its joint in the opposite direction for the same slider value.
        if (n.controlReverse == "-1") {
            axisV3 *= -1;
        }
        angle = unityNodeOriAngle;
        // The Unity range keeps the real range's width around the joint's starting angle. Example:
        // start 90, oriA 120, minA 0 and maxA 240 give min -30, max 210 and slider (90 + 30) / 240
        // = 0.5.
        min = unityNodeOriAngle - (n.oriA - n.minA);
        max = unityNodeOriAngle + (n.maxA - n.oriA);
        slider.value = (unityNodeOriAngle - min) * 1.0f / (max - min);
        InitTr(nodeTransform);
        InitListener();
    }

    public void RefreshNameLab() {
        motorNameLab.text = Language.GetString(node.motorLabName);
    }

    /// <summary>
    /// The tween is added to the joint disabled and is only enabled by PlayTweenRotation; its
    /// finish callback sets the final slider value.
    /// </summary>
    private void InitTr(Transform t) {
        tr = t.gameObject.AddComponent<TweenRotation>();
        tr.enabled = false;
        tr.AddOnFinished(OnTrFinished);
    }

    private void InitListener() {
        UIEventListener.Get(gameObject).onClick = OnSelectMotor;
        UIEventListener.Get(add.gameObject).onClick = OnAddClicked;
        UIEventListener.Get(subtract.gameObject).onClick = OnSubtractClicked;
    }

    /// <summary>
    /// One click moves the joint by 0.05 * 20 = 1 degree.
    /// </summary>
    private void OnSubtractClicked(GameObject go) {
        SetDragMotorValue(-0.05f);
    }

    private void OnAddClicked(GameObject go) {
        SetDragMotorValue(0.05f);
    }

    /// <summary>
    /// Reads the joint's current Euler angle and shifts it by 360 into [min, max], so 350 with
    /// range -30..210 becomes -10.
    /// </summary>
    private void RefreshAngle() {
        if (node.axis.Equals("Z")) {
            angle = ConvertFloatToInt(nodeTransform.transform.localEulerAngles.z);
        } else if (node.axis.Equals("Y")) {
            angle = ConvertFloatToInt(nodeTransform.transform.localEulerAngles.y);
        } else {
            angle = ConvertFloatToInt(nodeTransform.transform.localEulerAngles.x);
        }
        if (angle < min) {
            angle += 360;
        } else if (angle > max) {
            angle -= 360;
        }
        slider.value = (angle - min) / (max - min);
        print(GetID() + "  " +angle);
    }

    /// <summary>
    /// The slider is moved to the tween's end angle while running is still true, so the end
    /// position is not sent again.
    /// </summary>
    private void OnTrFinished() {
        SetMotorValue(trEndAngle, false);
        running = false;
    }
    /// <summary>
    /// The real angle is minA plus the rounded distance along the range: slider 0.5 over 240 with
    /// minA 0 shows 120, and with offset 5 the controller receives 125. A change that is sent also
    /// selects this motor.
    /// </summary>
    public void OnSliderValueChanged() {
        angle = (max - min) * slider.value + min;
        nodeTransform.localRotation = Quaternion.Euler(angle * axisV3 + oriV3);
        motorAngleLab.text = (ConvertFloatToInt((max - min) * slider.value)+ node.minA).ToString();
        if(!firstChange && !running) {
            Main.GetMain().hc.Hid_SendMotorData(new int[] { (GetCurrentAngle()+offset) }, 1, new int[] { node.id });
            OnSelectMotor(gameObject);
        } else if(firstChange) {
            firstChange = false;
        }
    }
    private void OnSelectMotor(GameObject go) {
        bg.alpha = 1;
        Main.GetMain().motorList.SetCurrentSelect(this);
    }

    /// <summary>
    /// The step is scaled by 20 and clamped to the Unity range before it becomes a slider value.
    /// </summary>
    public void SetDragMotorValue(float angle) {
        float a = angle * 20 + this.angle;
        a = Mathf.Clamp(a,min,max);
        slider.value = (a - min) / (max - min);
    }

    internal void SetNotSelected() {
        bg.alpha = 0;
    }

    /// <summary>
    /// realAngle picks which range the value is in: the node's real range or the Unity range.
    /// </summary>
    public void SetMotorValue(int angle,bool realAngle = false) {
        if (realAngle) {
            slider.value = (angle - node.minA) * 1.0f / (node.maxA - node.minA);
        } else {
            slider.value = (angle - min) * 1.0f / (max - min);
        }
    }

    /// <summary>
    /// Turns a controller reading into a Unity angle by removing the offset and shifting ranges,
    /// then clamps it. Example: reading 125, minA 0, min -30 and offset 5 give 90.
    /// </summary>
    public void SetReadBackData(int angle) {
        int a = angle - node.minA + min-offset;
        if(a>max) {
            a = max;
        }else if(a<min) {
            a = min;
        }
        slider.value = (a - min) * 1.0f / (max - min);
    }

    public int GetID() {
        return node.id;
    }

    internal int CheckBound(int angle) {
        if(angle<node.minA) {
            return node.minA;
        }
        if (angle > node.maxA) {
            return node.maxA;
        }
        return angle;
    }
    public int GetCurrentAngle() {
        return int.Parse(motorAngleLab.text);
    }

    /// <summary>
    /// GetRealAngle and GetUnityModelAngle are inverses; both only shift by the difference between
    /// min and minA.
    /// </summary>
    public int GetRealAngle(int angle) {
        return angle - min + node.minA;
    }

    public int GetUnityModelAngle(int angle) {
        return (angle - node.minA + min);
    }

    public string GetMotorName() {
        return node.motorLabName;

    }


    public Node GetNode() {
        return node;
    }

    /// <summary>
    /// Returns the end angle unchanged; running stays true until the tween finishes or StopRun is
    /// called.
    /// </summary>
    public int PlayTweenRotation(float runTime, int endAngle, int startAngle) {
        running = true;
        tr.enabled = true;
        tr.from = startAngle * axisV3 + oriV3;
        tr.to = endAngle * axisV3 + oriV3;
        trEndAngle = endAngle;
        tr.duration = runTime;
        tr.ResetToBeginning();
        tr.PlayForward();
        return endAngle;
    }

    public void StopRun() {
        tr.duration = 0.1f;
        running = false;
    }

    /// <summary>
    /// Tweens from the angle shown in the label, converted to the Unity range, back to the joint's
    /// starting angle in 0.1 seconds.
    /// </summary>
    public void ResetAngle() {
        int startAngle = int.Parse(motorAngleLab.text) - node.minA + min;
        PlayTweenRotation(0.1f, unityNodeOriAngle, startAngle);
    }
    /// <summary>
    /// Returns the reset command as [original real angle + offset, id].
    /// </summary>
    public int[] GetResetData() {
        return new int[] {(node.oriA + offset),node.id};
    }

    /// <summary>
    /// Only the offset is derived: fixed angle 125 with model original angle 120 gives offset 5,
    /// and the limits are stored as given.
    /// </summary>
    public void SetFixData(int fixedAngle,int fixMin,int fixMax) {
        offset = fixedAngle - modelOriAngle;
        FixMinAngle = fixMin;
        FixMaxAngle = fixMax;
    }
    /// <summary>
    /// Rounds half away from zero, as in Calibration.
    /// </summary>
    private int ConvertFloatToInt(float num) {
        int intPart = (int)num;
        if(Mathf.Abs(num-intPart)>=0.5f) {
            return (intPart >= 0) ? (intPart + 1) : (intPart - 1);
        } else {
            return intPart;
        }
    }
}
