/*
 * Undoable paste relative to a right-clicked motion: left pastes before it and right pastes after
 * it, through the motion list's PastPrevious and PastAfter. The first Execute performs the paste
 * and records every motion transform's position, and later Executes reactivate those transforms at
 * the recorded positions. Unexecute hides the pasted motions and re-sorts the list, keeping them
 * for redo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PastCommand : IBaseCommand
{
    public enum PastType
    { left, right }

    List<Motion> pastedMotions;
    List<Transform> operateAfterMotions;

    Motion rightClickedMotion;
    PastType type;

    Vector2[] afterPosition;

    /// <summary>
    /// Separates the real paste from a redo, so PastPrevious or PastAfter runs only once per
    /// command.
    /// </summary>
    bool first = true;

    public PastCommand(Motion rightClickedMotion, PastType type)
    {
        this.rightClickedMotion = rightClickedMotion;
        this.type = type;
    }


    public override void Execute()
    {
        if (first)
        {
            first = false;
            switch (type)
            {
                case PastType.left:
                    pastedMotions = Main.GetMain().motionList.PastPrevious(rightClickedMotion);
                            break;
                case PastType.right:
                    pastedMotions = Main.GetMain().motionList.PastAfter(rightClickedMotion);
                            break;
            }
            operateAfterMotions = Main.GetMain().motionList.GetAllMotionTransforms();
            afterPosition = new Vector2[operateAfterMotions.Count];
            for (int i = 0; i < operateAfterMotions.Count; i++)
            {
                afterPosition[i] = operateAfterMotions[i].localPosition;//之后加进来的这个也继续保存位置
            }

        }
        else
        {
            for (int i = 0; i < operateAfterMotions.Count; i++)
            {
                operateAfterMotions[i].gameObject.SetActive(true);
                operateAfterMotions[i].transform.localPosition = afterPosition[i];
            }
        }
        base.Execute();
    }

    public override void Unexecute()
    {
        // pastedMotions is set only by the first Execute, so Unexecute must not run before it.
        for (int i = 0; i < pastedMotions.Count; i++)
        {
            pastedMotions[i].gameObject.SetActive(false);
        }
        Main.GetMain().motionList.Sort();

        base.Unexecute();
    }

    public override void Destroy()
    {

    }
}
