using System;
using UnityEngine;

/// <summary>
/// 速度滑条：0 慢，0.5 正常，1 快
/// </summary>
public class MotionSpeed : MonoBehaviour
{
    [SerializeField]
    private UISlider slider;

    void Awake()
    {
        // Starts at normal speed, which is time scale 1.
        slider.value = 0.5f;
    }

    public float GetMultiple()
    {
        return slider.value;
    }

    public void SetMultiple(float multiple)
    {
        slider.value = multiple;
    }

    //时间倍率：慢 x2，正常 x1，快 x0.5
    public static float TimeScale(float multiple)
    {
        // This is 2^(1-2m): m=0 gives 2, m=0.5 gives 1, m=1 gives 0.5.
        return (float)Math.Pow(2, 1 - 2 * multiple);
    }
}
