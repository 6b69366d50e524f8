/*
 * Context menu for a motion in the motion list. Show must run before any action: it records the
 * right-clicked motion, caches the MotionList, places the menu beside the click and enables the
 * paste entries only when copied motions exist. Edit, Copy and Delete act on the right-clicked
 * motion alone when it is outside the current selection, and on the whole selection otherwise.
 * Paste and insert act at that motion's position through CommandManager. Every action closes the
 * menu through the shared dialog controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class RightClickMenu : MonoBehaviour
{
    [SerializeField]
    protected UISprite bg;
    [SerializeField]
    protected UIWidget bgInMotionList;
    [SerializeField]
    protected UIWidget bgInGroupList;
    [SerializeField]
    protected UILabel pastPrevious;
    [SerializeField]
    protected UILabel pastAfter;

    protected void Start()
    {
        // Pressing the menu's own GameObject closes the menu.
        UIEventListener.Get(this.gameObject).onPress = this.Hide;
    }

    private Motion rightClickedMotion;
    private MotionList ml;

    internal void Show(Motion m)
    {
        if (ml == null)
        {
            ml = Main.GetMain().motionList;
        }
        rightClickedMotion = m;
        // Converts the last UI hit point into this menu's local space.
        Vector2 rightClickPos = transform.worldToLocalMatrix.MultiplyPoint(UICamera.lastHit.point);

        // Within 200 units of the motion list's right edge, the menu opens 100 units to the left
        // of the click; otherwise it opens 100 units to the right. Either way it is raised by its
        // own height.
        if (rightClickPos.x > bgInMotionList.width - 200)
        {
            rightClickPos = new Vector2(rightClickPos.x - 100, rightClickPos.y + bg.height);
        }
        else {
            rightClickPos = new Vector2(rightClickPos.x + 100, rightClickPos.y + bg.height);
        }
        bg.transform.localPosition = rightClickPos;

        // While nothing has been copied, the paste entries are grayed and their colliders disabled
        // so they cannot be clicked.
        if (ml.CopyMotions.Count == 0)
        {
            pastAfter.color = Color.gray;
            pastAfter.GetComponentInChildren<BoxCollider>().enabled = false;
            pastPrevious.color = Color.gray;
            pastPrevious.GetComponentInChildren<BoxCollider>().enabled = false;
        }
        else {
            pastAfter.color = Color.black;
            pastAfter.GetComponentInChildren<BoxCollider>().enabled = true;
            pastPrevious.color = Color.black;
            pastPrevious.GetComponentInChildren<BoxCollider>().enabled = true;
        }
    }

    protected void Hide(GameObject go, bool press)
    {
        if (press)
        {
            Hide();
        }
    }

    protected void Hide()
    {
        Main.GetMain().dcl.Hide();
    }

    public void Edit() {
        // Saves only the right-clicked motion when it is not selected, otherwise the whole
        // selection.
        if (!ml.CurrentSelected.Contains(rightClickedMotion))
        {
            List<Motion> l = new List<Motion>();
            l.Add(rightClickedMotion);
            ml.Save(l);
        }
        else {
            ml.Save();
        }
        Hide();
    }
	/// <summary>
	/// The same list instance is handed to MotionList.CopyMotions, so the next Copy clears and
	/// refills the list MotionList holds.
	/// </summary>
	private List<Motion> copyMotions = new List<Motion>();
    public virtual void Copy() {
        copyMotions.Clear();

        if (!ml.CurrentSelected.Contains(rightClickedMotion))
        {
            copyMotions.Add(rightClickedMotion);
        }
        else
        {
            foreach (Motion m in ml.CurrentSelected)
            {
                copyMotions.Add(m);
            }
        }
        ml.CopyMotions = copyMotions;

        Hide();
    }

    public virtual void PastPrevious()
    {
        CommandManager.AddCommand(new PastCommand(rightClickedMotion, PastCommand.PastType.left));
        Hide();
    }

    public virtual void PastAfter() {
        CommandManager.AddCommand(new PastCommand(rightClickedMotion, PastCommand.PastType.right));
        Hide();
    }

    /// <summary>
    /// Inserts one motion built from the motors' current angles at an x position one less than the
    /// right-clicked motion's; InsertAfter uses one more.
    /// </summary>
    public virtual void InsertPrevious() {
        int[][] angles = new int[1][];
        angles[0] = Main.GetMain().motorList.GetMotorAngles();

        CommandManager.AddCommand(new NewMotionCommand(angles, ml.GetAllMotionTransforms(),
                                                               ((int)rightClickedMotion.transform.localPosition.x - 1)));
        Hide();
    }

    public virtual void InsertAfter()
    {
        int[][] angles = new int[1][];
        angles[0] = Main.GetMain().motorList.GetMotorAngles();

        CommandManager.AddCommand(new NewMotionCommand(angles, ml.GetAllMotionTransforms(),
                                                               ((int)rightClickedMotion.transform.localPosition.x + 1)));

        Hide();
    }

    public virtual void Delete()
    {
        if (!ml.CurrentSelected.Contains(rightClickedMotion))
        {
            List<Motion> l = new List<Motion>();
            l.Add(rightClickedMotion);
            ml.Delete(l);
        }
        else {
            ml.Delete();
        }
        Hide();
    }

    /// <summary>
    /// Applies the current speed multiple to every motion in the list, not only the selected ones.
    /// </summary>
    public void ApplySpeen() {
        CommandManager.AddCommand(new SpeedCommand(ml.Motions, ml.GetMultiple(), FindObjectOfType<MotionSpeed>()));
        Hide();
    }
}
