// Stand-in for NGUI: UITweener and the position/rotation/scale/alpha tweens.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float mFactor;
    float mSign = 1f;

    protected virtual void Update() {
        // This advances by Time.deltaTime and has no start delay, whereas NGUI's tweener by
        // default ignores time scale and can wait out a delay before it starts.
        mFactor += (duration > 0f ? Time.deltaTime / duration : 1f) * mSign;
        if (duration == 0f || mFactor > 1f || mFactor < 0f) {
            mFactor = Mathf.Clamp01(mFactor);
            OnUpdate(mFactor);
            enabled = false;
            EventDelegate.Execute(onFinished);
        } else OnUpdate(mFactor);
    }

    public void Play(bool forward) {
        mSign = forward ? 1f : -1f;
        enabled = true;
        Update();
    }

    public void PlayForward() { Play(true); }

    public void PlayReverse() { Play(false); }

    public void ResetToBeginning() {
        mFactor = mSign < 0f ? 1f : 0f;
        OnUpdate(mFactor);
    }

    public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

    protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener {
    public Vector3 from, to;
    protected override void OnUpdate(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public class TweenRotation : UITweener {
    public Vector3 from, to;
    protected override void OnUpdate(float f) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, f)); }
}

public class TweenScale : UITweener {
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void OnUpdate(float f) { transform.localScale = Vector3.Lerp(from, to, f); }
}

public class TweenAlpha : UITweener {
    public float from = 1f, to = 1f;
    UIRect rect { get { return GetComponentInChildren<UIRect>(true); } }
    public float value {
        set { if (rect != null) rect.alpha = value; }
    }
    protected override void OnUpdate(float f) { value = Mathf.Lerp(from, to, f); }
}
