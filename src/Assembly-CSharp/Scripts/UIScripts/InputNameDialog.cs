/*
 * Name-entry dialog for saving the motion list into the user library. OK trims the name and
 * quietly ignores blank names or ones with characters not allowed in file names. A name already in
 * the library shows the warning widget instead of saving.
 */
using System.IO;
using UnityEngine;

public class InputNameDialog : MonoBehaviour {

    [SerializeField]
    private UIInput input;
    [SerializeField]
    private UIWidget exists;

    public void Init() {
        input.value = string.Empty;
        exists.alpha = 0;
    }

    public void OK() {
        string name = input.value.Trim();
        if (name == string.Empty || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return;
        MotionLibTable lib = FindObjectOfType<MotionLibTable>();
        if (lib.CheckSameName(name)) {
            exists.alpha = 1;
            return;
        }
        Main m = Main.GetMain();
        m.dcl.Hide();
        m.motionList.motionFilePath = MotionLibTable.UserLibDir + "/" + name + ".svp";
        // Clearing CurrentLib stops SaveTo from refreshing an older library entry from this new
        // file.
        m.motionList.CurrentLib = null;
        // RefreshImme runs once, after the save finishes, because SaveTo clears SaveFinishAction
        // before calling it.
        m.toolbar.SaveFinishAction += lib.RefreshImme;
        m.toolbar.Save();
    }

    public void Cancel() {
        Main m = Main.GetMain();
        m.toolbar.SaveFinishAction = null;
        m.dcl.Hide();
    }
}
