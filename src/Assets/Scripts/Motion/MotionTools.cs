/*
 * Wires the motion editor's toolbar and side buttons to actions on the shared Main objects, and
 * shows the device's connection and battery state. Start attaches click handlers and hover
 * tooltips to each button object. Init stores Main's motion and motor lists and subscribes to
 * HidControl's connect, disconnect and power events, so it has to run before handlers that use
 * motionList or motorList. Power readings become a 0–100% gauge that turns red and flashes while
 * low. Connection changes swap the connect button's sprites and tween the gauge in or out. Adding
 * and inserting motions go through NewMotionCommand, while undo and redo go to the serialized
 * CommandManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MotionTools : MonoBehaviour
{

    [SerializeField]
    private UISprite toolsUsp;

    [SerializeField]
    private UISprite newList;

    [SerializeField]
    private UISprite newMotionBtn;
    [SerializeField]
    private UISprite newMotionBtn2;
    [SerializeField]
    private UISprite saveBtn;
    [SerializeField]
    private UISprite deleteBtn;
    [SerializeField]
    private UISprite deleteBtn2;
    [SerializeField]
    private UISprite saveAs;
    [SerializeField]
    private UISprite save;

    [SerializeField]
    private UISprite run;
    [SerializeField]
    private UISprite stop;
    [SerializeField]
    private UISprite copy;
    [SerializeField]
    private UISprite reset;
    [SerializeField]
    private UISprite read;
    [SerializeField]
    private UISprite outage;
    [SerializeField]
    private UISprite insert;
    [SerializeField]
    private UISprite connect;
    [SerializeField]
    private UISprite calibration;

    [SerializeField]
    private UISprite undo;
    [SerializeField]
    private UISprite redo;

    /// <summary>
    /// Undo and redo are sent to this instance, while new and insert commands are added through the
    /// static CommandManager.AddCommand.
    /// </summary>
    [SerializeField]
    private CommandManager commandManager;

    /// <summary>
    /// One cached wait is reused for both halves of each blink, giving a one-second flash cycle.
    /// </summary>
    WaitForSeconds flashTime = new WaitForSeconds(0.5f);

    private static Dictionary<string, int> dl;

    [SerializeField]
    private TweenAlpha powerTa;
    [SerializeField]
    private TweenScale powerTc;

    [SerializeField]
    private UISprite power;
    [SerializeField]
    private UISprite power2;

    [SerializeField]
    private UILabel powerLab;

    [SerializeField]
    private UISprite leftAdd;
    [SerializeField]
    private UISprite leftDelete;
    [SerializeField]
    private UISprite leftSpeed;
    [SerializeField]
    private UISprite leftRun;
    [SerializeField]
    private UISprite leftStop;
    [SerializeField]
    private UISprite leftGroupAdd;
    [SerializeField]
    private UISprite leftGroupDelete;
    [SerializeField]
    private UISprite leftGroupRun;
    [SerializeField]
    private UISprite leftGroupStop;

    /// <summary>
    /// Last percentage shown on the gauge. It starts at -1 so that a first reading normally passes
    /// the change threshold.
    /// </summary>
    private float lastPower = -1;

    private bool isShow;

    private MotionList motionList;
    private MotorList motorList;
    /// <summary>
    /// Toolbar clicks are attached with =, replacing any handler already set. newMotionBtn2 and
    /// deleteBtn2 share their handlers with newMotionBtn and deleteBtn.
    /// </summary>
    void Start()
    {
        /* 动作保存 */
        UIEventListener.Get(saveAs.gameObject).onClick = OnMotionSaveAsClicked;

        /* 保存 */
        UIEventListener.Get(save.gameObject).onClick = OnMotionSaveClicked;

        /* 新增动作 */
        UIEventListener.Get(newMotionBtn.gameObject).onClick = OnNewMotionClicked;

        /* 新增动作 */
        UIEventListener.Get(newMotionBtn2.gameObject).onClick = OnNewMotionClicked;

        /* 修改 */
        UIEventListener.Get(saveBtn.gameObject).onClick = OnModifyClicked;

        /* 删除 */ 
        UIEventListener.Get(deleteBtn.gameObject).onClick = OnDeleteClicked;

        /* 删除 */
        UIEventListener.Get(deleteBtn2.gameObject).onClick = OnDeleteClicked;
        
        /* 全部动作 */
        UIEventListener.Get(run.gameObject).onClick = OnRunClicked;

        /* 全部停止 */
        UIEventListener.Get(stop.gameObject).onClick = OnStopClicked;

        /* 复制 */
        UIEventListener.Get(copy.gameObject).onClick = OnCopyclicked;

        /* 重置控件 */
        UIEventListener.Get(reset.gameObject).onClick = OnResetClicked;

        /* 读取 */
        UIEventListener.Get(read.gameObject).onClick = OnReadClicked;

        /* 全部脱力 */
        UIEventListener.Get(outage.gameObject).onClick = OnOutageClicked;

        /* 标定 */
        UIEventListener.Get(calibration.gameObject).onClick = OnCalibrationClicked;

        /* 撤销 */
        UIEventListener.Get(undo.gameObject).onClick = OnUndoClicked;

        /* 重做 */
        UIEventListener.Get(redo.gameObject).onClick = OnRedoClicked;

        /* 插入动作 */
        UIEventListener.Get(insert.gameObject).onClick = OnInsertClicked;

        /* 连接 */
        UIEventListener.Get(connect.gameObject).onClick = OnConnectClicked;

        /* tooltip */
        UIEventListener.Get(newList.gameObject).onTooltip = OnTooltip;
        // Top toolbar tooltips are assigned with =, so OnTooltip becomes their only tooltip
        // handler.
        UIEventListener.Get(newMotionBtn.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(save.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(saveAs.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(saveBtn.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(deleteBtn.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(copy.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(reset.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(read.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(outage.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(calibration.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(undo.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(redo.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(insert.gameObject).onTooltip = OnTooltip;
        UIEventListener.Get(connect.gameObject).onTooltip = OnTooltip;

        // Side-panel buttons use +=, so tooltip handlers already on them are kept and OnTooltip
        // runs alongside them.
        UIEventListener.Get(leftAdd.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftDelete.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftSpeed.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftRun.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftStop.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftGroupAdd.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftGroupDelete.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftGroupRun.gameObject).onTooltip += OnTooltip;
        UIEventListener.Get(leftGroupStop.gameObject).onTooltip += OnTooltip;

    }

    /// <summary>
    /// Fills the list references used by most click handlers and hooks the device events. Calling
    /// it twice would subscribe the handlers twice.
    /// </summary>
    public void Init()
    {
        motionList = Main.GetMain().motionList;
        motorList = Main.GetMain().motorList;

        HidControl hc = Main.GetMain().hc;
        hc.ConnectAction += OnConnected;
        hc.DisConnectAction += OnDisConnect;
        hc.PowerRefreshAction += OnPowerRefresh;
    }

    private void OnPowerRefresh(int powerValue)
    {
        // Maps a raw reading linearly so that 330 is 0% and 420 is 100%, rounded to two places;
        // 375 gives 0.5. The gauge only updates when the percentage moves more than one point from
        // lastPower. A first reading that rounds to exactly 0 does not pass this test, because its
        // distance from -1 is exactly 1.
        float level = (float)Math.Round((powerValue - 330) / 90f,2);
        if (Mathf.Abs((level * 100) - lastPower) > 1)
        {
            lastPower = level * 100;
            // Below 0.2 the gauge turns red and starts flashing, but only if it was still black.
            // Above 0.2 it returns to black. A level of exactly 0.2 leaves the colour as it is.
            if (level < 0.2f)
            {
                if (power.color.Equals(Color.black))
                {
                    power.color = Color.red;
                    power2.color = Color.red;
                    // Started by name so that StopCoroutine("PowerFlash") can stop it later.
                    StartCoroutine("PowerFlash");
                }
            }
            else if (level > 0.2f)
            {
                // Only RGB is compared because the flash keeps changing the widget alpha, which is
                // part of the colour.
                if (new Color(power.color.r, power.color.g, power.color.b).Equals(Color.red))
                {
                    StopCoroutine("PowerFlash");
                    // The label is made visible again in case the flash stopped during its hidden
                    // half.
                    powerLab.alpha = 1;

                    power.color = Color.black;
                    power2.color = Color.black;
                }
            }
            // Display is clamped to 0–100%: 300 gives -0.33 and shows 0%, and 450 gives 1.33 and
            // shows 100%. lastPower keeps the unclamped value.
            if (level < 0)
            {
                level = 0;
            }
            else if (level > 1)
            {
                level = 1;
            }
            powerLab.text = (level * 100).ToString() + "%";
            power2.fillAmount = level;
        }
    }

    private void OnDisConnect()
    {
        // Shows the disconnected sprite set on the connect button and tweens the power gauge out.
        UIButton ub = connect.GetComponent<UIButton>();
        ub.normalSprite = "Disconnect";
        ub.hoverSprite = "Disconnect_OnMouseOver";
        ub.pressedSprite = "Disconnect_OnMouseClick";

        PowerTweenControl(false);
    }

    private void OnConnected()
    {
        UIButton ub = connect.GetComponent<UIButton>();
        ub.normalSprite = "Connect";
        ub.hoverSprite = "Connect_OnMouseOver";
        ub.pressedSprite = "Connect_OnMouseClick";
        PowerTweenControl(true);
    }

    private void PowerTweenControl(bool show)
    {
        // All gauge parts are made opaque first, so a flash cannot leave them hidden, and then the
        // tweens run forward on connect or in reverse on disconnect.
        power.alpha = 1;
        power2.alpha = 1;
        powerLab.alpha = 1;
        if (show)
        {
            powerTa.PlayForward();
            powerTc.PlayForward();
        }
        else
        {
            powerTc.PlayReverse();
            powerTa.PlayReverse();
        }
    }

    IEnumerator PowerFlash()
    {
        // Blinks the gauge until StopCoroutine ends it.
        while (true)
        {
            power.alpha = 0;
            power2.alpha = 0;
            powerLab.alpha = 0;
            yield return flashTime;

            power.alpha = 1;
            power2.alpha = 1;
            powerLab.alpha = 1;
            yield return flashTime;
        }
    }


    private void OnMotionSaveAsClicked(GameObject go)
    {
        // Opens the dialog registered under "InputName"; calibration opens "Calibration" the same
        // way.
        Main.GetMain().dcl.Show("InputName", null);
    }
    private void OnMotionSaveClicked(GameObject go)
    {
        Main.GetMain().toolbar.Save();
    }
    private void OnOutageClicked(GameObject go)
    {
        Main.GetMain().hc.OutageAll();
    }

    private void OnReadClicked(GameObject go)
    {
        Main.GetMain().hc.ReadMotionFromRCU();
    }
    private void OnResetClicked(GameObject go)
    {
        motorList.ResetModel();
    }

    private void OnCopyclicked(GameObject go)
    {
        motionList.Copy();
    }

    private void OnRunClicked(GameObject go)
    {
        motionList.Run();
    }

    private void OnStopClicked(GameObject go)
    {
        motionList.Stop();
    }

    private void OnNewMotionClicked(GameObject go)
    {
        // A new motion holds one row of angles taken from the current motor angles. null is passed
        // as the position, where insert passes an index.
        int[][] angles = new int[1][];
        angles[0] = motorList.GetMotorAngles();
        CommandManager.AddCommand(new NewMotionCommand(angles, motionList.GetAllMotionTransforms(), null));
    }

    private void OnModifyClicked(GameObject go)
    {
        motionList.Save(null);
    }
    private void OnDeleteClicked(GameObject go)
    {
        motionList.Delete(null);
    }

    private void OnRedoClicked(GameObject go)
    {
        commandManager.Redo();
    }

    private void OnUndoClicked(GameObject go)
    {
        commandManager.Undo();
    }

    private void OnConnectClicked(GameObject go)
    {
        Main.GetMain().hc.Connect(false);
    }

    private void OnCalibrationClicked(GameObject go)
    {
        Main.GetMain().dcl.Show("Calibration", null);
    }

    private void OnInsertClicked(GameObject go)
    {
        List<Motion> ms = motionList.CurrentSelected;
        // Insert needs at least one selected motion.
        if(ms.Count == 0)
        {
            return;
        }
        int[][] angles = new int[1][];
        angles[0] = Main.GetMain().motorList.GetMotorAngles();

        // The insert position is one past the first selected motion in list order, using its local
        // x as its slot; x 3 gives index 4. If no motion in the list is selected, index stays 0.
        int index = 0;
        List<Motion> all = motionList.Motions;
        for (int i = 0; i < all.Count; i++)
        {
            if (ms.Contains(all[i]))
            {
                index = (int)all[i].transform.localPosition.x + 1;
                break;
            }
        }

        CommandManager.AddCommand(new NewMotionCommand(angles, motionList.GetAllMotionTransforms(), new int[] { index }));
    }

    /// <summary>
    /// The tooltip text is chosen by the hovered object's name, and names not listed show nothing.
    /// Leaving hover hides the tooltip. "StopMotion" and "StopGroup" share the same text, as do
    /// "New" and "Add".
    /// </summary>
    private void OnTooltip(GameObject o, bool isHover)
    {
        if (isHover)
        {
            switch (o.name)
            {
                case "NewList":
                    UITooltip.Show(Language.GetString("new"));
                    break;
                case "SaveFile":
                    UITooltip.Show(Language.GetString("save"));
                    break;
                case "SaveAs":
                    UITooltip.Show(Language.GetString("save_as_new_motion"));
                    break;
                case "New":
                    UITooltip.Show(Language.GetString("addmotion"));
                    break;
                case "EditMotion":
                    UITooltip.Show(Language.GetString("modify"));
                    break;
                case "Delete":
                    UITooltip.Show(Language.GetString("delete"));
                    break;
                case "Copy":
                    UITooltip.Show(Language.GetString("copy"));
                    break;
                case "Insert":
                    UITooltip.Show(Language.GetString("insert"));
                    break;
                case "Reset":
                    UITooltip.Show(Language.GetString("motionreset"));
                    break;
                case "AllOutage":
                    UITooltip.Show(Language.GetString("alloutage"));
                    break;
                case "Undo":
                    UITooltip.Show(Language.GetString("undo"));
                    break;
                case "Redo":
                    UITooltip.Show(Language.GetString("redo"));
                    break;
                case "Connect":
                    UITooltip.Show(Language.GetString("connect_disconnect"));
                    break;
                case "Calibration":
                    UITooltip.Show(Language.GetString("calibration"));
                    break;
                case "Add":
                    UITooltip.Show(Language.GetString("addmotion"));
                    break;
                case "Run":
                    UITooltip.Show(Language.GetString("play"));
                    break;
                case "StopMotion":
                    UITooltip.Show(Language.GetString("stop"));
                    break;
                case "StopGroup":
                    UITooltip.Show(Language.GetString("stop"));
                    break;
                case "Speed":
                    UITooltip.Show(Language.GetString("changespeed"));
                    break;
            }
        }
        else
        {
            UITooltip.Hide();
        }
    }
}
