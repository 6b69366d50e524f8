/*
 * Serializable record of one motion: robot name, motorNum, function name and its MData frames, all
 * set by the constructor.
 */
using UnityEngine;

[System.Serializable]
public class MotionData
{
    public string robotName;
    public string motorNum;
    public string funcName;

    public MData[] Frame;

    public MotionData(string robotName, string motorNum, string funcName, MData[] Frame)
    {
        this.robotName = robotName;
        this.motorNum = motorNum;
        this.funcName = funcName;
        this.Frame = Frame;
    }
}
