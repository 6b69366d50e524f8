/*
 * One editable row of angle values in a motion table. SetData loads a motion's angles, and Init
 * lays out one label per angle, reusing hidden labels and cloning the first label when more are
 * needed. Clicks on a cell recolor its sprite and report to the parent MotionTableEdit, which
 * holds the selection. SetSelect, InvertSelect and CheckRow apply or test selection colors across
 * the row's labels, and GetAngles reads the edited label text back as integers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EditMotionItem : MonoBehaviour
{

    /// <summary>
    /// Holds every label found under this row, including hidden ones; only the first angles.Count
    /// of them are shown.
    /// </summary>
    List<UILabel> labs = new List<UILabel>();
    List<int> angles = new List<int>();
    public UILabel first;
    public MotionTableEdit mte;
    Vector3 position;
    /// <summary>
    /// Guards the one-time setup in Init, so later SetData calls only lay the labels out again.
    /// </summary>
    bool Initialized = false;


    void Init()
    {
        if (!Initialized)
        {
            // The first label's starting position is the origin from which cloned labels are
            // spaced.
            position = first.transform.localPosition;
            UIEventListener.Get(first.gameObject).onClick = OnItemClicked;
            // Assumes the row sits three levels below the object that carries MotionTableEdit.
            mte = transform.parent.parent.parent.GetComponent<MotionTableEdit>();
            Initialized = true;
        }

        labs.Clear();
        // Passing true includes inactive labels, so labels hidden for an earlier, longer row are
        // reused instead of being cloned again.
        labs.AddRange(GetComponentsInChildren<UILabel>(true));

        // Surplus labels beyond the angle count are hidden, not destroyed.
        if (labs.Count >= angles.Count)
        {
            for (int i = angles.Count; i < labs.Count; i++)
            {
                labs[i].gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = labs.Count; i < angles.Count; i++)
            {
                GameObject temp = Instantiate(first.gameObject);
                UILabel l = temp.GetComponent<UILabel>();
                temp.name = i.ToString();
                temp.transform.parent = first.transform.parent;
                temp.transform.localScale = Vector3.one;
                // Clones are placed one label width apart; for i = 3 and a width of 40, the clone
                // sits 120 units to the right of the first label.
                temp.transform.localPosition = new Vector3(position.x + i * l.width, position.y);
                labs.Add(l);
                UIEventListener.Get(temp).onClick = OnItemClicked;
            }
        }

        for (int i = 0; i < angles.Count; i++)
        {
            labs[i].gameObject.SetActive(true);
            labs[i].text = angles[i].ToString();
            // The handler is also attached to each label's first child, whose UISprite
            // OnItemClicked reads as the cell's color.
            UIEventListener.Get(labs[i].transform.GetChild(0).gameObject).onClick = OnItemClicked;

        }
    }



    void OnItemClicked(GameObject go)
    {
        UISprite sp = go.GetComponent<UISprite>();
        UILabel parentLabel = go.GetComponentInParent<UILabel>();


        // For a white sprite, holding Control unselects only this cell; without Control, the whole
        // selection is cleared and this cell is selected alone.
        if (sp.color.Equals(Color.white))
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                sp.color = MotionTableEdit.notSelectedColor;
                mte.SelectItem(false, new List<UILabel>() { parentLabel });
            }
            else
            {
                mte.RemoveAllSelected();
                mte.SelectItem(true, new List<UILabel>() { parentLabel });
            }
        }
        else
        {
            // For a non-white sprite, Control adds this cell to the selection; without Control,
            // the selection is replaced by this cell.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                sp.color = Color.white;
                mte.SelectItem(true, new List<UILabel>() { parentLabel });
            }
            else
            {
                mte.RemoveAllSelected();
                sp.color = Color.white;
                mte.SelectItem(true, new List<UILabel>() { parentLabel });
            }
        }




    }



    public void SetData(int index, Motion m)
    {
        angles.Clear();
        angles.AddRange(m.GetRealAngles());
        // Init must follow the angle update because it sizes and fills the labels from angles.
        Init();
    }



    public int[] GetAngles()
    {
        int[] temp = new int[angles.Count];
        int index = 0;
        // Requires Init to have run for the current angles; otherwise labs may be shorter than
        // angles and GetRange throws.
        foreach (var item in labs.GetRange(0, angles.Count))
        {
            int num = 0;
            // Text that does not parse falls back to the stored angle; for example, text "abc" in
            // cell 2 yields angles[2].
            if (!int.TryParse(item.text, out num))
                temp[index] = angles[index];
            else
                temp[index] = num;
            index++;
        }
        return temp;
    }

    public UILabel GetLab(int num)
    {
        return labs[num];
    }

    /// <summary>
    /// Returns the labels whose color was changed so the caller can track them; the whole-row case
    /// covers every label in labs, hidden ones included.
    /// </summary>
    public List<UILabel> SetSelect(bool select, int num)
    {
        List<UILabel> temp = new List<UILabel>();
        if (select)
        {
            if (num >= 0)
            {
                labs[num].GetComponentInChildren<UISprite>().color = MotionTableEdit.selectedColor;
                temp.Add(labs[num]);
            }
            else//传-1 备用设置整行
            {
                foreach (var l in labs)
                {
                    l.GetComponentInChildren<UISprite>().color = MotionTableEdit.selectedColor;
                    temp.Add(l);
                }
            }
        }
        else
        {
            if (num >= 0)
            {
                UISprite sp = labs[num].GetComponentInChildren<UISprite>();
                sp.color = MotionTableEdit.notSelectedColor;
                temp.Add(labs[num]);
            }
            else//传-1 备用设置整行
            {
                foreach (var l in labs)
                {
                    var sp = l.GetComponentInChildren<UISprite>();
                    sp.color = MotionTableEdit.notSelectedColor;
                    temp.Add(l);
                }
            }
        }

        return temp;
    }

    public List<UILabel> InvertSelect()
    {
        List<UILabel> temp = new List<UILabel>();
        foreach (var l in labs)
        {
            var sp = l.GetComponentInChildren<UISprite>();
            // Sprites with alpha exactly 1 become unselected; every other sprite becomes selected,
            // and only those are returned.
            if (sp.color.a == 1)
            {
                sp.color = MotionTableEdit.notSelectedColor;
            }
            else
            {
                sp.color = MotionTableEdit.selectedColor;
                temp.Add(l);
            }
        }
        return temp;
    }
    /// <summary>
    /// True only when every label's sprite, hidden ones included, has alpha exactly 1; an empty row
    /// returns true.
    /// </summary>
    public bool CheckRow()
    {
        foreach (var l in labs)
        {
            var sp = l.GetComponentInChildren<UISprite>();
            if (sp.color.a != 1)
                return false;
        }
        return true;
    }
}
