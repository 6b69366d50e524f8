/*
 * Shows a context menu beside a right-clicked motion group item and sends copy, paste, insert and
 * delete actions to a shared MotionGroup. Show must run first: it fetches the MotionGroup from
 * Main once, records the target item, places the menu and greys out the paste options when nothing
 * has been copied. Each action then calls MotionGroup with the recorded item and hides the menu.
 */
using UnityEngine;

public class GroupRightClickMenu : RightClickMenu
{
    MotionGroupItem rightClickedGroup;
    MotionGroup mg;

    internal void Show(MotionGroupItem mgi)
    {
        if (mg==null)
        {
            mg = Main.GetMain().mg;
        }
        
        this.rightClickedGroup = mgi;
        Vector2 pos = transform.worldToLocalMatrix.MultiplyPoint(UICamera.lastHit.point);
        // When the hit point lies within 200 units of bgInMotionList's right edge, the menu is
        // placed 100 units to its left instead of its right.
        if (pos.x > bgInMotionList.width - 200)
        {
            pos = new Vector2(pos.x - 100, pos.y + bg.height);
        }
        else
        {
            pos = new Vector2(pos.x + 100, pos.y + bg.height);
        }

        bg.transform.localPosition = pos;
        // Turning off the colliders, not only greying the text, is what stops the paste options
        // from receiving clicks while currentCopy is null.
        if (mg.currentCopy == null)
        {
            pastAfter.color = Color.gray;
            pastAfter.GetComponentInChildren<BoxCollider>().enabled = false;
            pastPrevious.color = Color.gray;
            pastPrevious.GetComponentInChildren<BoxCollider>().enabled = false;
        }
        else
        {
            pastAfter.color =  Color.black;
            pastAfter.GetComponentInChildren<BoxCollider>().enabled = true;
            pastPrevious.color = Color.black;
            pastPrevious.GetComponentInChildren<BoxCollider>().enabled = true;
        }
    }

    public override void Copy()
    {
        // Copy only records the item; both paste actions later pass it to mg.Past together with
        // the target item.
        mg.currentCopy = rightClickedGroup;
        Hide();
    }

    public override void PastPrevious()
    {
        mg.Past(mg.currentCopy, MotionGroup.PastType.previous, rightClickedGroup);
        Hide();
    }

    public override void PastAfter()
    {
        mg.Past(mg.currentCopy, MotionGroup.PastType.after, rightClickedGroup);
        Hide();
    }
    public override void InsertPrevious()
    {
        mg.Insert(MotionGroup.PastType.previous, rightClickedGroup);
        Hide();
    }
    public override void InsertAfter()
    {
        mg.Insert(MotionGroup.PastType.after, rightClickedGroup);
        Hide();
    }



    public override void Delete()
    {
        mg.Remove(rightClickedGroup);
        Hide();
    }
}
