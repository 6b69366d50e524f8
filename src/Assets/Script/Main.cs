/*
 * Scene singleton: Awake stores the instance that GetMain returns, and other scripts use it to
 * reach the shared controllers. Start reads Robot.xml from StreamingAssets and instantiates the
 * robot model. It builds one Node per child element, tied to its joint, and then initialises the
 * motor, motion, tool and library components and applies the language.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class Main : MonoBehaviour
{
    public MotionList motionList;
    public MotorList motorList;
    public HidControl hc;
    public DialogControler dcl;
    public FileControler fcl;
    public Toolbar toolbar;
    public MotionGroup mg;

    [SerializeField]
    private MotionTools motionTools;
    [SerializeField]
    private MotionLibTable motionLibTable;
    [SerializeField]
    private Language language;
    [SerializeField]
    private ModelViewControl modelView;

    /// <summary>
    /// Set in Awake. GetMain returns null before any Main has awoken, and the last Main to awake
    /// replaces earlier ones.
    /// </summary>
    private static Main main;
    private string robotName;
    private Vector3 picScale;
    private Vector3 picPosition;
    private Dictionary<string, Node> nodes = new Dictionary<string, Node>();

    public static Main GetMain()
    {
        return main;
    }

    void Awake()
    {
        main = this;
    }

    void Start()
    {
        // The robot is loaded first, so its name, nodes and picture settings are set before the
        // other Init calls run.
        LoadRobot();
        motorList.Init();
        motionList.Init();
        motionTools.Init();
        motionLibTable.Init();
        language.SwitchLanguage();
    }

    //读取机器人定义，把模型放到modelParent下，并找到每个电机对应的关节
    private void LoadRobot()
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Application.streamingAssetsPath + "/Robot.xml");
        XmlElement root = doc.DocumentElement;
        robotName = root.GetAttribute("name");
        picScale = ParseV3(root.GetAttribute("picScale"));
        picPosition = ParseV3(root.GetAttribute("picPosition"));

        // The prefab path repeats the robot name twice, as Model/<name>/<name>. The instance sits
        // under the view's model parent with zero offset and unit scale.
        GameObject model = Instantiate(Resources.Load("Model/" + robotName + "/" + robotName)) as GameObject;
        model.transform.parent = modelView.modelParent.transform;
        model.transform.localPosition = Vector3.zero;
        model.transform.localScale = Vector3.one;

        foreach (XmlElement xe in root.ChildNodes)
        {
            Node n = new Node();
            n.id = int.Parse(xe.GetAttribute("id"));
            n.nodeName = xe.GetAttribute("nodeName");
            n.motorLabName = xe.GetAttribute("motorLabName");
            // Several bones may be listed, comma-separated.
            n.boneName = xe.GetAttribute("boneName").Split(',');
            n.axis = xe.GetAttribute("axis");
            n.controlReverse = xe.GetAttribute("controlReverse");
            n.oriA = int.Parse(xe.GetAttribute("oriA"));
            n.minA = int.Parse(xe.GetAttribute("minA"));
            n.maxA = int.Parse(xe.GetAttribute("maxA"));
            // Depth-first search, parent before children, returning the first transform whose name
            // matches; null if none does.
            n.axisTransform = FindJoint(model.transform, n.nodeName);
            // Add throws if two elements share a nodeName.
            nodes.Add(n.nodeName, n);
        }
    }

    private Transform FindJoint(Transform t, string name)
    {
        if (t.name.Equals(name))
            return t;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform found = FindJoint(t.GetChild(i), name);
            if (found != null)
                return found;
        }
        return null;
    }

    private Vector3 ParseV3(string s)
    {
        string[] v = s.Split(',');
        // Expects "x,y,z" with invariant-culture floats, e.g. "1.5,2,0" gives (1.5, 2, 0); fewer
        // than three parts throws.
        return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
    }

    public string GetRobotName()
    {
        return robotName;
    }

    public Dictionary<string, Node> GetNodes()
    {
        return nodes;
    }

    public Vector3 GetPicScale()
    {
        return picScale;
    }

    public Vector3 GetPicPosition()
    {
        return picPosition;
    }
}
