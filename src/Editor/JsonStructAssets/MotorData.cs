/*
 * Serializable record of one motion frame, holding motion, run time, wait time and jpgStr as
 * strings set by the constructor.
 */
using UnityEngine;

[System.Serializable]
public class MData
{
    public string motion;
    public string runTime;
    public string waitTime;
    public string jpgStr;

    public MData(string motion, string runtime, string waitTime, string jpgStr)
    {
        this.motion = motion;
        this.runTime = runtime;
        this.waitTime = waitTime;
        this.jpgStr = jpgStr;
    }
}
