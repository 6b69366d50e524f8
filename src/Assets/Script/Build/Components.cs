/*
 * Per-part data for the build view: step, size, type, placement and per-step from/to positions.
 * Play shows the part and tweens it from moveInfo[step][0] to moveInfo[step][1] in 0.5 s. GoAway
 * and ComeBack set the alpha target that Update eases toward.
 */
using System.Collections.Generic;
using UnityEngine;

public class Components : MonoBehaviour
{
    public int num;
    public int Step;
    public float Size;
    public string Type;
    public Vector3 Position;
    public Vector3 Rotate;
    public string ModelRotateTo;
    public Dictionary<int, List<Vector3>> moveInfo = new Dictionary<int, List<Vector3>>();
    public float currentAlpha = 1;
    float targetAlpha = 1;

    void Update()
    {
        // Each frame closes a deltaTime×5 share of the gap. At 50 fps that is 0.1, so after GoAway
        // alpha goes 1 → 0.92 → 0.848, approaching 0.2.
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * 5);
    }

    public void Play(int step)
    {
        gameObject.SetActive(true);
        TweenPosition tp = GetComponent<TweenPosition>();
        // The tween is added once and then reused on later steps.
        if (tp == null) tp = gameObject.AddComponent<TweenPosition>();
        tp.from = moveInfo[step][0];
        tp.to = moveInfo[step][1];
        tp.duration = 0.5f;
        tp.ResetToBeginning();
        tp.PlayForward();
    }

    public void GoAway()
    {
        targetAlpha = 0.2f;
    }

    public void ComeBack()
    {
        // ComeBack jumps straight to full alpha instead of easing.
        currentAlpha = targetAlpha = 1;
    }
}
