/*
 * Undoable speed change: Execute saves each motion's times before scaling them by multiple, and
 * Unexecute restores those saved times.
 */
using System.Collections.Generic;

using UnityEngine;

public class SpeedCommand : IBaseCommand
{
    List<Motion> motions;
    float multiple;
    int[][] times;
    MotionSpeed motionSpeed;
    public SpeedCommand(List<Motion> motions, float multiple, MotionSpeed mSpeed)
    {
        this.motions = motions;
        this.multiple = multiple;
        motionSpeed = mSpeed;
        // Only the outer array is allocated here; each row is filled during Execute, so Unexecute
        // relies on an earlier Execute.
        times = new int[motions.Count][];
    }

    public override void Execute()
    {
        for (int i = 0; i < motions.Count; i++)
        {
            times[i] = motions[i].GetTime();
            motions[i].SetMultipleTime(multiple);
        }
        motionSpeed.SetMultiple(0.5f);
        base.Execute();

    }

    public override void Unexecute()
    {
        for (int i = 0; i < motions.Count; i++)
        {
            motions[i].SetTime(times[i]);
        }
        motionSpeed.SetMultiple(multiple);
        base.Unexecute();
    }


    public override void Destroy()
    {

    }
}
