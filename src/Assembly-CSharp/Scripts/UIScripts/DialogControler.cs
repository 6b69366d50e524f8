/*
 * Shows one dialog at a time. Show activates the controller and only the child named by the
 * request, switches the siblings off, then calls that child's own Show or Init. The arguments come
 * from Main's lists or from param. Hide switches off every child and then the controller.
 */
using UnityEngine;

public class DialogControler : MonoBehaviour {

    public void Show(string name, object param) {
        Main m = Main.GetMain();
        GameObject d = null;
        gameObject.SetActive(true);
        foreach (Transform t in transform) {
            t.gameObject.SetActive(t.name == name);
            if (t.name == name)
                d = t.gameObject;
        }
        // A name with no case here, such as SaveConfirm, is only activated and gets no call.
        switch (name) {
            // param must be a Motion for RightClickMenu and a string for ShowMsg, because of these
            // casts.
            case "RightClickMenu": d.GetComponent<RightClickMenu>().Show((Motion)param); break;
            case "GroupRightClickMenu": d.GetComponent<GroupRightClickMenu>().Show(m.mg.rightClicked); break;
            case "LibRightClickMenu": d.GetComponent<LibRightClickMenu>().Show(param); break;
            case "Calibration": d.GetComponent<Calibration>().Show(m.motorList.Motors); break;
            case "InputName": d.GetComponent<InputNameDialog>().Init(); break;
            case "ShowMsg": d.GetComponent<ShowMsgDialog>().Show((string)param); break;
            case "MotionTableEdit": d.GetComponent<MotionTableEdit>().Show(m.motorList.GetMotorNames(), m.motionList.Motions.ToArray()); break;
            case "Build": d.GetComponent<Build>().Show(); break;
        }
    }

    public void Hide() {
        foreach (Transform t in transform)
            t.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
}
