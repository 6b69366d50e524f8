// The host: Unity's part and no more. It registers the prefabs and the scenes "Splash" and "Main" (the
// GameObjects the prefab and scene files would hold, with the values and event bindings the scripts
// rely on), plugs the robot stand-in in where the USB device would be, loads "Splash" and runs frames.
using System;
using System.Reflection;
using System.Threading;
using HidSharp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Cameras;

public static class Host
{
    /// <summary>
    /// The joint names are shared by the Humanoid model hierarchy, the ModelPic picture children
    /// and the per-joint texture paths, so each name appears in all three.
    /// </summary>
    static readonly string[] Joints = { "LeftShoulder", "LeftElbow", "RightShoulder", "RightElbow", "Waist", "Head" };

    /// <summary>
    /// Sets the working directory to the executable's folder so relative paths do not depend on
    /// where the program was launched. It registers every builder, requests the Splash scene, then
    /// loops forever: each pass calls Engine.Frame and sleeps 20 ms, so frames are at least 20 ms
    /// apart.
    /// </summary>
    static void Main()
    {
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        // Registration comes before the first scene request, and that request names a scene
        // registered inside Register.
        Register(new Robot.RobotDeviceList(new Robot.RobotDevice()));
        SceneManager.LoadSceneAsync("Splash");
        while (true)
        {
            Engine.Frame();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Maps each resource path and scene name to a builder closure, so each prefab load builds a
    /// fresh GameObject tree. Serialized fields are filled by reflection through Field and Set, and
    /// scene event bindings are made by method name through Listen. The robot list is captured by
    /// the Main scene builder and ends up in HidControl.deviceList.
    /// </summary>
    public static void Register(DeviceList robot)
    {
        Resources.Register("Prefab/Motor", () =>
        {
            Motor m = New<Motor>("Motor");
            // Binds the slider's onChange to Motor.OnSliderValueChanged by method name, as a scene
            // binding would; the motor's bg sprite then starts fully transparent.
            Listen(Field<UISlider>(m, "slider", "Slider").onChange, m, "OnSliderValueChanged");
            Field<UISprite>(m, "bg", "bg").alpha = 0;
            return m.gameObject;
        });
        Resources.Register("Prefab/Motion", () =>
        {
            Motion m = New<Motion>("Motion");
            m.gameObject.AddComponent<MotionDragDropItem>();
            // Each name is both the serialized field and the child's GameObject name; each label
            // gets its own UIInput whose onSubmit calls Motion.OnTimeSubmit.
            foreach (string f in new[] { "runTimeLab", "waitTimeLab" })
                Listen(Field<UILabel>(m, f, f).gameObject.AddComponent<UIInput>().onSubmit, m, "OnTimeSubmit");
            return m.gameObject;
        });
        Resources.Register("Prefab/MotionGroupItem", () =>
        {
            MotionGroupItem g = New<MotionGroupItem>("MotionGroupItem");
            g.gameObject.AddComponent<MotionDragDropItem>();
            g.gameObject.AddComponent<BoxCollider>();
            return g.gameObject;
        });
        Resources.Register("Prefab/MotLib", () => New<MotionLib>("MotLib").gameObject);
        Resources.Register("Prefab/CalibrationItem", () => New<CalibrationItem>("CalibrationItem").gameObject);
        Resources.Register("Prefab/MotionEditTitleItem", () =>
        {
            UISprite s = New<UISprite>("TitleItem");
            Add<UISprite>("Line", s.transform);
            Add<UILabel>("Name", s.transform);
            return s.gameObject;
        });
        Resources.Register("Prefab/MotionEditTableItem", () =>
        {
            // The row's first label is 60 wide, and its Bg child starts with
            // MotionTableEdit.notSelectedColor, so a new row shows as not selected.
            EditMotionItem e = New<EditMotionItem>("TableItem");
            e.first = Add<UILabel>("0", e.transform);
            e.first.width = 60;
            Add<UISprite>("Bg", e.first.transform).color = MotionTableEdit.notSelectedColor;
            return e.gameObject;
        });
        Resources.Register("Prefab/MotionEditNumItem", () => New<UILabel>("NumItem").gameObject);

        Resources.Register("Model/Humanoid/Humanoid", () =>
        {
            // The hierarchy is Waist at the top, with both shoulders and Head under it and each
            // elbow under its shoulder, so rotating a shoulder also moves its elbow. All names
            // match Joints.
            GameObject model = new GameObject("Humanoid");
            Transform waist = Add<Transform>("Waist", model.transform);
            Add<Transform>("LeftElbow", Add<Transform>("LeftShoulder", waist));
            Add<Transform>("RightElbow", Add<Transform>("RightShoulder", waist));
            Add<Transform>("Head", waist);
            return model;
        });
        Resources.Register("Prefab/ModelPic/Humanoid", () =>
        {
            GameObject pic = new GameObject("Humanoid");
            foreach (string j in Joints)
                Add<UITexture>(j, pic.transform);
            return pic;
        });
        // Textures are registered as ready instances rather than builders: one per joint name,
        // plus one more under "no".
        foreach (string j in Joints)
            Resources.Register("Pic/ModelPic/Humanoid/" + j, new Texture2D(2, 2));
        Resources.Register("Pic/ModelPic/Humanoid/no", new Texture2D(2, 2));
        // Each lambda captures its own foreach variable, so the "Body" builder makes a GameObject
        // named Body, and likewise for Servo, Arm and Head.
        foreach (string t in new[] { "Body", "Servo", "Arm", "Head" })
            Resources.Register("Model/Humanoid/Build/Prefab/" + t, () => new GameObject(t));

        SceneManager.Register("Splash", () =>
        {
            Camera();
            New<Splash>("Splash");
        });
        // The closure holds the robot list, so each build of Main hands the same list to
        // HidControl.
        SceneManager.Register("Main", () => BuildMain(robot));
    }

    /// <summary>
    /// The order of creation matters. The main camera and ModelViewControl must exist before
    /// BuildView finds them through Camera.main and FindObjectOfType. Language must exist before
    /// the InputName dialog's Exists label is stored in it. The MotionGroup buttons must exist
    /// before MotionTools reuses them by child name. DialogControler stays active while its
    /// children are built and is switched off only at the end.
    /// </summary>
    static void BuildMain(DeviceList robot)
    {
        Camera();
        New<global::Main>("Main");
        New<ModelViewControl>("ModelView");
        // MotorList sits on the same GameObject as a UISprite whose height is set to 400.
        MotorList motors = New<UISprite>("MotorList").gameObject.AddComponent<MotorList>();
        motors.GetComponent<UISprite>().height = 400;
        // With no method name, only the closure is bound, so clicking Outage calls
        // motors.Outage(null).
        Button(motors, "Outage", null, null, () => motors.Outage(null));
        New<CommandManager>("CommandManager");
        New<UISlider>("MotionSpeed").gameObject.AddComponent<MotionSpeed>();
        New<HidControl>("HidControl").deviceList = robot;
        New<FileControler>("FileControler");
        Language lang = New<Language>("Language");
        New<Title>("Title");
        New<UITooltip>("Tooltip");

        MotionList ml = New<MotionList>("MotionList");
        Grid(Field<UIGrid>(ml, "grid", "Grid"), UIGrid.Arrangement.Horizontal, UIGrid.Sorting.Horizontal, 160);

        MotionGroup mg = New<MotionGroup>("MotionGroup");
        // The group's grid is put under a ScrollView child rather than directly under the group,
        // through Field's parent argument.
        Grid(Field<UIGrid>(mg, "grid", "Grid", Add<UIScrollView>("ScrollView", mg.transform).transform), UIGrid.Arrangement.Horizontal, UIGrid.Sorting.Horizontal, 100);
        // Button returns the sprite, so add and remove get the sprite's BoxCollider while stop
        // gets the sprite itself.
        Set(mg, "add", Button(mg, "Add", mg, "Add").GetComponent<BoxCollider>());
        Set(mg, "remove", Button(mg, "Delete", mg, null, () => mg.Remove(null)).GetComponent<BoxCollider>());
        Button(mg, "Run", mg, "Run");
        Set(mg, "stop", Button(mg, "StopGroup", mg, "Stop"));

        MotionTools tools = New<MotionTools>("MotionTools");
        // Main is looked up at click time, not at build time, so the click reaches whatever
        // Main.GetMain returns then.
        Set(tools, "newList", Button(tools, "NewList", null, null, () => global::Main.GetMain().toolbar.New()));
        // Each "field:Name" pair makes a child named Name, stores its UISprite in that field and
        // adds an unbound UIButton. For example, "saveBtn:EditMotion" creates child EditMotion and
        // stores it in saveBtn.
        foreach (string pair in ("newMotionBtn:New saveBtn:EditMotion deleteBtn:Delete saveAs:SaveAs save:SaveFile copy:Copy " +
            "reset:Reset read:Read outage:AllOutage insert:Insert connect:Connect calibration:Calibration undo:Undo redo:Redo").Split(' '))
            Field<UISprite>(tools, pair.Split(':')[0], pair.Split(':')[1]).gameObject.AddComponent<UIButton>();
        Transform left = Add<Transform>("Left", tools.transform);
        // The part before the colon may list several fields, and all of them get the same sprite.
        // For example, "run,leftRun:Run" makes one Run sprite under Left and stores it in both run
        // and leftRun. These sprites get no UIButton.
        foreach (string pair in "newMotionBtn2,leftAdd:Add deleteBtn2,leftDelete:Delete leftSpeed:Speed run,leftRun:Run stop,leftStop:StopMotion".Split(' '))
        {
            UISprite s = Add<UISprite>(pair.Split(':')[1], left);
            foreach (string f in pair.Split(':')[0].Split(','))
                Set(tools, f, s);
        }
        // This reads the stop sprite set by the loop above, so it must come after that loop.
        // MotionList shares the sprite, which then starts hidden.
        Set(ml, "stop", Get(tools, "stop"));
        ((UISprite)Get(tools, "stop")).gameObject.SetActive(false);
        // These reuse MotionGroup's Add, Delete, Run and StopGroup buttons built earlier, by child
        // name; Find returns null if a child is missing.
        foreach (string pair in "leftGroupAdd:Add leftGroupDelete:Delete leftGroupRun:Run leftGroupStop:StopGroup".Split(' '))
            Set(tools, pair.Split(':')[0], mg.transform.Find(pair.Split(':')[1]).GetComponent<UISprite>());
        // The power widget starts invisible, and both tweens start from zero (alpha 0, scale
        // Vector3.zero) and are left disabled.
        UIWidget power = Add<UIWidget>("Power", tools.transform);
        power.alpha = 0;
        TweenAlpha ta = power.gameObject.AddComponent<TweenAlpha>();
        TweenScale tc = power.gameObject.AddComponent<TweenScale>();
        ta.from = 0;
        tc.from = Vector3.zero;
        Set(tools, "powerTa", ta);
        Set(tools, "powerTc", tc);
        ta.enabled = tc.enabled = false;
        foreach (string f in new[] { "power", "power2" })
            Field<UISprite>(tools, f, f, power.transform).color = Color.black;
        Field<UILabel>(tools, "powerLab", "powerLab", power.transform);

        MotionLibTable lib = New<MotionLibTable>("MotionLibTable");
        Field<UISprite>(lib, "defaultLib", "Default_Icon");
        UISprite user = Field<UISprite>(lib, "userLib", "User_Def_Icon");
        user.gameObject.AddComponent<TweenPosition>().enabled = false;
        Add<UISprite>("Tab", user.transform).gameObject.AddComponent<TweenAlpha>().enabled = false;
        Add<UISprite>("Hover", user.transform);
        Grid(Field<UIGrid>(lib, "grid", "Grid"), UIGrid.Arrangement.Horizontal, UIGrid.Sorting.None, 100);
        // dragObj stays hidden until MotionLib.OnDragStart shows it.
        lib.dragObj = Add<UISprite>("DragObj", lib.transform);
        lib.dragObj.gameObject.SetActive(false);

        // Every dialog is a child of DialogControler, whose Show activates the child by GameObject
        // name. Names without a case there, such as SaveConfirm, are only activated.
        DialogControler dcl = New<DialogControler>("DialogControler");
        Menu(Dialog<RightClickMenu>(dcl, "RightClickMenu"));
        Menu(Dialog<GroupRightClickMenu>(dcl, "GroupRightClickMenu"));

        LibRightClickMenu lrc = Dialog<LibRightClickMenu>(dcl, "LibRightClickMenu");
        // sortPart, itemPart and confirmPart are GameObject fields, so Field stores each child's
        // GameObject rather than its Transform.
        Buttons(lrc, Field<Transform>(lrc, "sortPart", "SortPart"), "SortByName SortByTime");
        Buttons(lrc, Field<Transform>(lrc, "itemPart", "ItemPart"), "Delete");
        Buttons(lrc, Field<Transform>(lrc, "confirmPart", "ConfirmPart"), "ConfirmDelete Cancel");

        Calibration cal = Dialog<Calibration>(dcl, "Calibration");
        Grid(Field<UIGrid>(cal, "grid", "Grid"), UIGrid.Arrangement.Vertical, UIGrid.Sorting.None, 40);
        Set(cal, "modelPic", Add<Transform>("ModelPic", cal.transform));
        Field<UIPanel>(cal, "confirmDialog", "ConfirmDialog").alpha = 0;
        Listen(Field<UISlider>(cal, "slider", "Slider").onChange, cal, "OnSliderValueChange");
        // The label field name doubles as the child name, and the text after the colon is the
        // method bound to onSubmit, e.g. minLab calls OnMinSubmit.
        foreach (string pair in "fixedAngleLab:OnFixedAngleSubmi minLab:OnMinSubmit maxLab:OnMaxSubmit".Split(' '))
            Listen(Field<UIInput>(cal, pair.Split(':')[0], pair.Split(':')[0]).onSubmit, cal, pair.Split(':')[1]);
        Buttons(cal, cal.transform, "ResetData ResetAll SaveToPC LoadFromPC WriteToRCU ReadFromRCU DoCalibration OK Cancel ConfirmYes ConfirmNo");

        // A null parent puts each button directly under the dialog's own transform.
        Buttons(Dialog<SaveConfirmDialog>(dcl, "SaveConfirm"), null, "Yes No");
        InputNameDialog input = Dialog<InputNameDialog>(dcl, "InputName");
        Set(lang, "alExists", Field<UILabel>(input, "exists", "Exists"));
        Buttons(input, null, "OK Cancel");
        Buttons(Dialog<ShowMsgDialog>(dcl, "ShowMsg"), null, "OK");

        MotionTableEdit mte = Dialog<MotionTableEdit>(dcl, "MotionTableEdit");
        foreach (string part in "table title num".Split(' '))
        {
            // The field names are chosen per part: table gives tablePanel, title gives titlePanel
            // and num gives labPanle. Each child is named part+"Panel" and gets a
            // part+"ScrollView" child, stored in the field of the same name.
            UIPanel panel = Field<UIPanel>(mte, part == "table" ? "tablePanel" : part == "title" ? "titlePanel" : "labPanle", part + "Panel");
            Field<UIScrollView>(mte, part + "ScrollView", part + "ScrollView", panel.transform);
        }
        foreach (string t in new[] { "+", "-", "=" })
            Add<UIToggle>(t, mte.transform).group = 1;
        Buttons(mte, null, "SelectAll InvertSelect RemoveAllSelected Apply OK Cancel");

        BuildView(Dialog<Build>(dcl, "Build"));

        Toolbar bar = New<Toolbar>("Toolbar");
        Buttons(bar, null, "New Open SaveAs ExportMotionSet ImportMotionSet ExportC Edit English Chinese Build");
        // DialogControler.Show switches the controller back on when a dialog is needed.
        dcl.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the camera rig used by the Build dialog. FreeLookCam2 on the rig turns it for yaw and
    /// treats the rig's first child as the pitch pivot. The BuildCamera sits under that pivot, and
    /// the rig starts inactive.
    /// </summary>
    static void BuildView(Build b)
    {
        GameObject rig = new GameObject("FreeLookCameraRig2");
        rig.AddComponent<TweenRotation>().enabled = false;
        rig.AddComponent<FreeLookCam2>();
        rig.AddComponent<ProtectCameraFromWallClip>();
        // Pivot must be the rig's first child, because FreeLookCam2 reads transform.GetChild(0).
        b.pivot = Add<TweenRotation>("Pivot", rig.transform).transform;
        b.pivot.GetComponent<TweenRotation>().enabled = false;
        Add<Camera>("BuildCamera", b.pivot);
        rig.SetActive(false);
        b.freeLookCamera = rig.transform;
        Set(b, "gamepbj3D", new System.Collections.Generic.List<GameObject> { rig });
        b.cameraTarget = new GameObject("CameraTarget").AddComponent<TweenPosition>().transform;
        b.cameraTarget.GetComponent<TweenPosition>().enabled = false;
        // The model parent and camera target are both placed at (100, 0, 0).
        Field<Transform>(b, "modelParent", "ModelParent").position = b.cameraTarget.position = new Vector3(100, 0, 0);
        Set(b, "modelMotion", UnityEngine.Object.FindObjectOfType<ModelViewControl>().gameObject);
        // Camera.main finds the camera that Camera() tagged MainCamera.
        Set(b, "cameraModelMotion", UnityEngine.Camera.main.gameObject);
        b.showComponents = Add<ShowComponentsInfo>("ShowComponents", b.transform);
        b.slider = Add<UISlider>("Slider", b.transform);
        b.slider.value = 0;
        Listen(b.slider.onChange, b, "OnValueChanged");
        // Play has no binding here; only its sprite names for normal, hover and pressed are set.
        b.auto = Button(b, "Play", null, null);
        b.auto.spriteName = "插放";
        UIButton play = b.auto.GetComponent<UIButton>();
        play.normalSprite = "插放";
        play.hoverSprite = "插放_手滑";
        play.pressedSprite = "插放_按住";
        // The btns order is auto, First, Previous, Replay, Next, Last, Close. Previous calls
        // Forward, and Next calls Next2 through a closure.
        Set(b, "btns", new[] { b.auto, Button(b, "First", b, "GoFirstStep"), Button(b, "Previous", b, "Forward"), Button(b, "Replay", b, "Replay"),
            Button(b, "Next", b, null, () => b.Next2()), Button(b, "Last", b, "GoLastStep"), Button(b, "Close", b, "Hide") });
        // Zoom in and zoom out differ only in the argument passed to SetDis, +1 or -1.
        Button(b, "ZoomIn", null, null, () => b.SetDis(1));
        Button(b, "ZoomOut", null, null, () => b.SetDis(-1));
    }

    static void Menu(RightClickMenu m)
    {
        // Each paste label gets a collider and a UIButton whose onClick calls the method named by
        // the label's GameObject name, PastPrevious or PastAfter.
        foreach (string f in new[] { "pastPrevious", "pastAfter" })
        {
            UILabel l = Field<UILabel>(m, f, f == "pastPrevious" ? "PastPrevious" : "PastAfter");
            l.gameObject.AddComponent<BoxCollider>();
            Listen(l.gameObject.AddComponent<UIButton>().onClick, m, l.name);
        }
        Buttons(m, null, "Edit Copy InsertPrevious InsertAfter Delete ApplySpeen");
    }

    static T Dialog<T>(DialogControler dcl, string name) where T : Component
    {
        return Add<T>(name, dcl.transform);
    }

    static void Grid(UIGrid g, UIGrid.Arrangement arrangement, UIGrid.Sorting sorting, float cell)
    {
        g.arrangement = arrangement;
        g.sorting = sorting;
        // Cells are square: width and height both take the one size.
        g.cellWidth = g.cellHeight = cell;
    }

    // a button named after the method it calls, as the scene binds it (UIButton.onClick)
    static void Buttons(MonoBehaviour target, Transform parent, string methods)
    {
        // When parent is null, the buttons go under the target's own transform.
        foreach (string m in methods.Split(' '))
            Button(parent ?? target.transform, m, target, m);
    }

    /// <summary>
    /// Makes a clickable sprite child. A method name binds the target's method to onClick, and a
    /// closure is added too if one is given, so both can fire. With neither, the button does
    /// nothing on click, as Build's Play does here.
    /// </summary>
    static UISprite Button(Component parent, string name, MonoBehaviour target, string method, EventDelegate.Callback call = null)
    {
        UISprite s = Add<UISprite>(name, parent.transform);
        s.gameObject.AddComponent<BoxCollider>();
        UIButton b = s.gameObject.AddComponent<UIButton>();
        if (method != null)
            Listen(b.onClick, target, method);
        if (call != null)
            EventDelegate.Add(b.onClick, call);
        return s;
    }

    static void Listen(System.Collections.Generic.List<EventDelegate> list, MonoBehaviour target, string method)
    {
        list.Add(new EventDelegate(target, method));
    }

    static void Camera()
    {
        Add<Camera>("Main Camera", null).gameObject.tag = "MainCamera";
    }

    static T New<T>(string name) where T : Component
    {
        return Add<T>(name, null);
    }

    /// <summary>
    /// Every GameObject already has a Transform, and Unity cannot add a second one, so for T =
    /// Transform the existing one is returned. Any other type is added as a new component. A null
    /// parent leaves the object at the scene root.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.parent = parent;
        return typeof(T) == typeof(Transform) ? go.transform as T : go.AddComponent<T>();
    }

    // a serialized field set to a new child, as the scene file holds it
    static T Field<T>(Component owner, string field, string name, Transform parent = null) where T : Component
    {
        T c = Add<T>(name, parent ?? owner.transform);
        // When T is Transform but the field is declared as GameObject, as with
        // LibRightClickMenu.sortPart, the GameObject is stored instead. An unknown field name
        // makes FieldOf return null, and the FieldType access throws.
        Set(owner, field, typeof(T) == typeof(Transform) && FieldOf(owner, field).FieldType == typeof(GameObject) ? (object)c.gameObject : c);
        return c;
    }

    static FieldInfo FieldOf(object owner, string field)
    {
        // Base classes are searched one by one because GetField does not return private fields
        // declared in a base type, even with NonPublic.
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
                return f;
        }
        return null;
    }

    static void Set(object owner, string field, object value)
    {
        // An unknown field name leaves FieldOf null, so this throws rather than skipping.
        FieldOf(owner, field).SetValue(owner, value);
    }

    static object Get(object owner, string field)
    {
        return FieldOf(owner, field).GetValue(owner);
    }
}
