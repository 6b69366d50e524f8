/*
 * Message dialog: Show sets the label text and OK hides the dialog layer.
 */
using UnityEngine;

public class ShowMsgDialog : MonoBehaviour {

    [SerializeField]
    private UILabel msg;

    public void Show(string text) {
        msg.text = text;
    }

    public void OK() {
        Main.GetMain().dcl.Hide();
    }
}
