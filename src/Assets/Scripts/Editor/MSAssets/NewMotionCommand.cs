/*
 * Undoable creation of motions. The first Execute asks the motion list for one new motion per
 * angles entry, choosing the overload by which fields the constructor set, then sorts the list and
 * records every motion transform's position. Later Executes act as a redo: they reactivate all
 * recorded transforms and move them back to those positions. Unexecute only hides the created
 * motions and re-sorts, so the same objects are reused on redo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewMotionCommand : IBaseCommand
{

    byte[][] textures;
    int[][] times;
    int[][] angles;
    int[] x;
    List<Transform> operateAfterMotions;
    List<Motion> newMotions = new List<Motion>();
    List<MotionTemp> mts;
    Vector2[] previousPosition;
    Vector2[] afterPosition;

    bool first = true;

    public NewMotionCommand(int[][] angles, List<Transform> operatePreviousMotions, params int[] x)
    {
        this.angles = angles;
        this.x = x;
    }

    public NewMotionCommand(int[][] angles, List<Transform> operatePreviousMotions, byte[][] textures, int[][] times, List<MotionTemp> mts)
    {
        this.angles = angles;
        this.textures = textures;
        this.times = times;
        this.mts = mts;
    }

    public override void Destroy()
    {

    }

    public override void Execute()
    {
        if (first)
        {
            first = false;
            for (int i = 0; i < angles.Length; i++)
            {
                Motion temp = null;

                // With the second constructor x stays null, so textures decide the branch; if
                // textures is also null, -1 is passed.
                if (x != null)
                {
                    temp = Main.GetMain().motionList.NewMotion(angles[i], x[i]);
                }
                else if (textures != null)
                {
                    temp = Main.GetMain().motionList.NewMotion(angles[i], textures[i], times[i]);
                }
                else
                {
                    temp = Main.GetMain().motionList.NewMotion(angles[i], -1);
                }
                

                newMotions.Add(temp);
            }

            Main.GetMain().motionList.Sort();
            // The snapshot is taken after Sort, so it holds the sorted layout with the new motions
            // included.
            operateAfterMotions = Main.GetMain().motionList.GetAllMotionTransforms();
            afterPosition = new Vector2[operateAfterMotions.Count];
            for (int i = 0; i < operateAfterMotions.Count; i++)
            {
                afterPosition[i] = operateAfterMotions[i].localPosition;//之后加进来的这个也继续保存位置
            }

        }
        else
        {
            // Redo reactivates every recorded transform, not only the new motions, and restores
            // the layout captured on the first run.
            for (int i = 0; i < operateAfterMotions.Count; i++)
            {
                operateAfterMotions[i].gameObject.SetActive(true);
                operateAfterMotions[i].localPosition = afterPosition[i];
            }
        }
        base.Execute();

    }

    public override void Unexecute()
    {
        for (int i = 0; i < newMotions.Count; i++)
        {
            newMotions[i].gameObject.SetActive(false);
        }
        Main.GetMain().motionList.Sort();
        base.Unexecute();
    }
}
