/*
 * Undoable deletion of motions: motions are hidden rather than destroyed, so Unexecute can
 * reactivate them, reselect the ones that were selected and put every tracked transform back where
 * it was when the command was built. Execute records each motion's Selected flag before hiding it,
 * and Unexecute reads that record, so Unexecute must follow at least one Execute. Destroy frees
 * only motions that are still inactive, meaning deletions that were not undone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DeleteCommand : IBaseCommand
{
    private List<Motion> ms;
    private List<Transform> allMotionTs;
    private Vector2[] positions;

    
    Dictionary<Motion, bool> isSelected = new Dictionary<Motion, bool>();

    public DeleteCommand(List<Motion> ms, List<Transform> allMotionTs)
    {
        this.ms = new List<Motion>();
        foreach (var item in ms)
        {
            // Motions already hidden are left out, so undoing this command never reactivates
            // motions that were hidden before it was built.
            if (item.gameObject.activeInHierarchy)
            {
                
                this.ms.Add(item);
            }
            
        }
        this.allMotionTs = allMotionTs;
        // Positions are saved by index and restored by the same index, so allMotionTs must keep
        // its count and order between construction and Unexecute.
        positions = new Vector2[allMotionTs.Count];
        for (int i = 0; i < allMotionTs.Count; i++)
        {
            positions[i] = allMotionTs[i].localPosition;
        }
    }

    public override void Destroy()
    {
        
            foreach (var item in ms)
            {
                
                if (!item.gameObject.activeSelf)
                {
                UnityEngine.Object.Destroy(item.gameObject);
            }
            }
        
    }

    public override void Execute()
    {
        foreach (var item in ms)
        {
            if (isSelected.ContainsKey(item))
            {
                isSelected[item] = item.Selected;
            }
            else
            {
                isSelected.Add(item, item.Selected);
            }
            
            item.gameObject.SetActive(false);
        }
        Main.GetMain().motionList.Sort();

        base.Execute();
    }

    public override void Unexecute()
    {
        foreach (var item in ms)
        {
            item.gameObject.SetActive(true);
            if (isSelected[item])
            {
                Main.GetMain().motionList.AddToCurrentSelected(item);
            }
        }

        for (int i = 0; i < allMotionTs.Count; i++)
        {
            allMotionTs[i].localPosition = positions[i];
        }
        base.Unexecute();
    }

    
}
