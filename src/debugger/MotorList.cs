/*
 * Creates one Motor row per node from Main and keeps the rows both in a dictionary keyed by node
 * name and in a list in creation order. Batch methods exchange plain int arrays with the rest of
 * the program, and each array position corresponds to a motor's position in Motors' enumeration.
 * Conversions go between the Unity model range and the real range, adding each motor's offset when
 * the values go to the controller. It also tracks which motor is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class MotorList : MonoBehaviour {
    private Dictionary<string, Motor> motors;
    private UISprite motorBg;
    private Main main;
    private Motor currentSelected;
    private List<Motor> motorDataList;

    public List<Motor> GetMotorList() {
        return motorDataList;
    }

    public Dictionary<string, Motor> Motors {
        get {
            return motors;
        }

        set {
            motors = value;
        }
    }
    public void Init() {
        motorBg = GetComponent<UISprite>();
        main = Main.GetMain();
        Motors = new Dictionary<string, Motor>();
        motorDataList = new List<Motor>();
        int i = 0;
        foreach (Node n in main.GetNodes().Values) {
            Motor m = CreateMotor(n, i++);
            Motors.Add(n.nodeName, m);
            motorDataList.Add(m);
        }
    }

    private Motor CreateMotor(Node n,int i) {
        GameObject go = Instantiate(Resources.Load("Prefab/Motor")) as GameObject;
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        // Rows stack downward 47 units apart, starting 100 below the list's origin.
        go.transform.localPosition = new Vector3(0, -100 - 47 * i, 0);
        Motor m = go.GetComponent<Motor>();
        m.Init(n);
        return m;
    }

    public string[] GetMotorNames() {
        string[] names = new string[motors.Count];
        int i = 0;
        foreach (Motor m in motors.Values) {
            names[i++] = m.GetMotorName();
        }
        return names;
    }

    public void SetMotor(string nodeName, float angle) {
        Motors[nodeName].SetDragMotorValue(angle);
    }

    /// <summary>
    /// Reads each motor's real angle from its label and converts it to the Unity range.
    /// </summary>
    public int[] GetMotorAngles() {
        int[] angles = new int[Motors.Count];
        int i = 0;
        foreach (Motor m in Motors.Values) {
            angles[i++] = m.GetUnityModelAngle(m.GetCurrentAngle());
        }
        return angles;
    }

    /// <summary>
    /// running is raised around each update, so moving the sliders does not send every motor to the
    /// controller.
    /// </summary>
    public void SetMotorAngles(int[] angles) {
        int i = 0;
        foreach (Motor m in Motors.Values) {
            m.running = true;
            m.SetMotorValue(angles[i++]);
            m.running = false;
        }
    }

    /// <summary>
    /// id is one-based into the creation-order list, so id 1 is the first node.
    /// </summary>
    public void SetMotorAngle(int id, int angle,bool realAngle = false) {
        motorDataList[id - 1].SetMotorValue(angle, realAngle);
    }

    public void SetReadBackData(int id,int angle) {
        motorDataList[id - 1].SetReadBackData(angle);
    }

    /// <summary>
    /// Starts each motor's reset tween and sends all reset angles, offsets included, to the
    /// controller in one call.
    /// </summary>
    internal void ResetModel() {
        int[] resetAngles = new int[motors.Count];
        int[] ids = new int[motors.Count];
        int i = 0;
        foreach (Motor m in motors.Values) {
            m.ResetAngle();
            int[] data = m.GetResetData();
            resetAngles[i] = data[0];
            ids[i++] = data[1];
        }
        Main.GetMain().hc.Hid_SendMotorData(resetAngles, 0, ids);
    }

    public int[] GetRealAngles(int[] ang,bool send = false) {
        int[] angles = new int[motors.Count];
        int i = 0;
        foreach (Motor m in motors.Values) {
            angles[i] = m.GetRealAngle(ang[i]);
            if (send) {
                angles[i] += m.Offset;
            }
            i++;
        }
        return angles;

    }

    internal void SetCurrentSelect(Motor motor) {
        if (currentSelected != motor && currentSelected != null) {
            currentSelected.SetNotSelected();
        }
        currentSelected = motor;
    }

    /// <summary>
    /// The target angles[i] is resolved before the i++ in the argument runs, so input and output
    /// share each index.
    /// </summary>
    public int[] ConvertToUnityAngles(int[] realAngles) {
        int[] angles = new int[motors.Count];
        int i = 0;
        foreach (Motor m in motors.Values) {
            angles[i] = m.GetUnityModelAngle(realAngles[i++]);
        }
        return angles;
    }

    /// <summary>
    /// Adds each offset, so the result is ready to send.
    /// </summary>
    public int[] ConvertToRealAngles(int[] unityAngles) {
        int[] angles = new int[motors.Count];
        int i = 0;
        foreach (Motor m in motors.Values) {
            angles[i] = m.GetRealAngle(unityAngles[i++]) + m.Offset;
        }
        return angles;
    }

    /// <summary>
    /// Only the selected motor's id is sent; with nothing selected, nothing happens.
    /// </summary>
    public void Outage(GameObject o) {
        if (currentSelected != null) {
            main.hc.Outage(new int[] { currentSelected.GetID() });
        }
    }

    /// <summary>
    /// Here id is used directly as a zero-based index, unlike in SetMotorAngle.
    /// </summary>
    public int CheckAngleBound(int id,int angle) {
        return motorDataList[id].CheckBound( angle);
    }

    public void RefreshLanguage() {
        foreach (Motor m in motors.Values) {
            m.RefreshNameLab();
        }
    }
}
