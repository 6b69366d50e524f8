/*
 * Asks whether to save before a pending action: Yes saves and adds the stored action to the
 * toolbar's save-finish callback, while No runs it at once without saving.
 */
using UnityEngine;
using System;

public class SaveConfirmDialog : MonoBehaviour {

    private Action action;
    public void Yes() {
        Main m = Main.GetMain();
        Hide();
        m.toolbar.SaveFinishAction += action;
        m.toolbar.Save();
    }

    public void No() {
        Main m = Main.GetMain();
        // Drops any callbacks queued for a save, since no save follows.
        m.toolbar.SaveFinishAction = null;

        if (action != null)
            action();
        action = null;
        Hide();
    }

    public void SetAction(Action saveFinishAction) {
        this.action = saveFinishAction;
    }

    private void Hide() {
        Main.GetMain().dcl.Hide();
    }
}
