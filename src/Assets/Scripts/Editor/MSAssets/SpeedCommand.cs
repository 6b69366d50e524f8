using System.Collections.Generic;

using UnityEngine;

public class SpeedCommand : IBaseCommand
{
    List<Motion> motions;
    float multpile;
    int[][] times;
    MotionSpeed motionSpeed;
    public SpeedCommand(List<Motion> motions, float multpile, MotionSpeed mSpeed)
    {
        this.motions = motions;
        this.multpile = multpile;
        motionSpeed = mSpeed;
        times = new int[motions.Count][];
    }

    public override void Excute()
    {
        for (int i = 0; i < motions.Count; i++)
        {
            times[i] = motions[i].GetTime();
            motions[i].SetMultpileTime(multpile);
        }
        motionSpeed.SetMultpile(0.5f);
        base.Excute();

    }

    public override void Unexcute()
    {
        for (int i = 0; i < motions.Count; i++)
        {
            motions[i].SetTime(times[i]);
        }
        motionSpeed.SetMultpile(multpile);
        base.Unexcute();
    }


    public override void Destroy()
    {

    }
}
