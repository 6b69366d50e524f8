// Stand-in for NGUI: events, input controls, drag and drop, UICamera and NGUITools.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate {
    public delegate void Callback();
    public MonoBehaviour target;
    public string methodName;
    Callback mCall;

    public EventDelegate() { }
    public EventDelegate(Callback call) {
        mCall = call;
        target = call.Target as MonoBehaviour;
        if ((object)target != null) methodName = call.Method.Name;
    }
    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

    public void Execute() {
        if (mCall != null && (object)target == null) mCall();
        else if (target == null) return;
        else if (mCall != null && ReferenceEquals(mCall.Target, target)) mCall();
        else target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Invoke(target, null);
    }

    public static void Execute(List<EventDelegate> list) {
        if (list != null) foreach (EventDelegate d in list.ToArray()) d?.Execute();
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
        EventDelegate d = list.Find(e => e.mCall == callback);
        if (d == null) list.Add(d = new EventDelegate(callback));
        return d;
    }
}

public class UIEventListener : MonoBehaviour {
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public VoidDelegate onClick;
    /// <summary>
    /// Only click, press, hover and tooltip are forwarded here; NGUI's UIEventListener also offers
    /// drag, drop, select, scroll and key delegates.
    /// </summary>
    public BoolDelegate onPress, onHover, onTooltip;

    void OnClick() { onClick?.Invoke(gameObject); }
    void OnPress(bool b) { onPress?.Invoke(gameObject, b); }
    void OnHover(bool b) { onHover?.Invoke(gameObject, b); }
    void OnTooltip(bool b) { onTooltip?.Invoke(gameObject, b); }

    public static UIEventListener Get(GameObject go) {
        UIEventListener l = go.GetComponent<UIEventListener>();
        return l != null ? l : go.AddComponent<UIEventListener>();
    }
}

public class UICamera : MonoBehaviour {
    public static RaycastHit lastHit;
    public static Vector3 lastWorldPosition;
    public static GameObject hoveredObject;

    public static void Notify(GameObject go, string funcName, object obj) {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    static bool Hit(GameObject go) {
        Collider c = go.GetComponent<Collider>();
        return go.activeInHierarchy && (c == null || c.enabled);
    }

    // Host helpers (not NGUI's): what a mouse on go would deliver.
    public static void Hover(GameObject go, bool state) {
        if (!Hit(go)) return;
        hoveredObject = state ? go : null;
        Notify(go, "OnHover", state);
        Notify(go, "OnTooltip", state);
    }

    public static void Press(GameObject go, bool state) { if (Hit(go)) Notify(go, "OnPress", state); }

    public static void Click(GameObject go) {
        if (!Hit(go)) return;
        if (hoveredObject != go) {
            Notify(hoveredObject, "OnHover", false);
            hoveredObject = go;
            Notify(go, "OnHover", true);
        }
        Notify(go, "OnClick", null);
    }

    public static void Drag(GameObject go, Vector2 delta, GameObject surface) {
        if (!Hit(go)) return;
        Notify(go, "OnPress", true);
        Notify(go, "OnDragStart", null);
        Notify(go, "OnDrag", delta);
        hoveredObject = surface;
        Notify(go, "OnDragEnd", null);
        Notify(go, "OnPress", false);
    }
}

/// <summary>
/// Only sprite names change on hover and press here; NGUI's UIButton also tweens the target
/// widget's colour.
/// </summary>
public class UIButton : MonoBehaviour {
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] string mNormal, mHover, mPressed;
    bool mOver, mDown;

    public string normalSprite { get { return mNormal; } set { mNormal = value; if (!mOver && !mDown) SetSprite(value); } }
    public string hoverSprite { set { mHover = value; if (mOver && !mDown) SetSprite(value); } }
    public string pressedSprite { set { mPressed = value; if (mDown) SetSprite(value); } }

    void SetSprite(string s) {
        UISprite sp = GetComponent<UISprite>();
        if (sp != null && !string.IsNullOrEmpty(s)) sp.spriteName = s;
    }

    void OnHover(bool b) { mOver = b; if (!mDown) SetSprite(b ? mHover : mNormal); }
    void OnPress(bool b) { mDown = b; SetSprite(b ? mPressed : mOver ? mHover : mNormal); }
    void OnClick() { if (enabled) EventDelegate.Execute(onClick); }
}

public class UIProgressBar : MonoBehaviour {
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue = 1f;
    [SerializeField] float mAlpha = 1f;
    bool mStarted;

    public float alpha { get { return mAlpha; } }

    public float value {
        get { return mValue; }
        // Only the number and onChange are handled here; NGUI's progress bar also redraws its
        // foreground and thumb and can snap to numberOfSteps.
        set {
            value = Mathf.Clamp01(value);
            if (mValue == value) return;
            mValue = value;
            if (mStarted && isActiveAndEnabled) EventDelegate.Execute(onChange);
        }
    }

    protected void Start() { mStarted = true; EventDelegate.Execute(onChange); }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider { }

/// <summary>
/// Settings only: nothing scrolls or drags here, unlike NGUI's UIScrollView, which moves its
/// panel's content.
/// </summary>
public class UIScrollView : MonoBehaviour {
    public enum Movement { Horizontal, Vertical, Unrestricted }
    public Movement movement = Movement.Horizontal;
    public float scrollWheelFactor = 0.25f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
}

public class UIInput : MonoBehaviour {
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public bool submitOnUnselect;
    public bool selectAllTextOnFocus = true;
    [SerializeField] string mValue = "";

    public string value {
        get { return mValue; }
        // No label is updated here; in NGUI, setting the value also refreshes the input's label
        // text.
        set { if (mValue == value) return; mValue = value; EventDelegate.Execute(onChange); }
    }

    public void Submit() { if (isActiveAndEnabled) EventDelegate.Execute(onSubmit); }

    void OnSelect(bool selected) { if (!selected && submitOnUnselect) Submit(); }
}

public class UIToggle : MonoBehaviour {
    public static List<UIToggle> list = new List<UIToggle>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public int group;
    public bool startsActive;
    bool mIsActive, mStarted;

    public bool value { get { return mStarted ? mIsActive : startsActive; } set { Set(value); } }

    public static UIToggle GetActiveToggle(int group) {
        return list.Find(t => t != null && t.group == group && t.mIsActive);
    }

    void OnEnable() {
        UIToggle[] live = FindObjectsOfType<UIToggle>();
        list.RemoveAll(t => Array.IndexOf(live, t) < 0);
        list.Add(this);
    }
    void OnDisable() { list.Remove(this); }
    void Start() { mStarted = true; mIsActive = !startsActive; Set(startsActive); }
    void OnClick() { if (enabled) value = !value || group != 0; }

    public void Set(bool state, bool notify = true) {
        if (!mStarted) { mIsActive = startsActive = state; return; }
        if (mIsActive == state) return;
        if (state && group != 0)
            foreach (UIToggle t in list.ToArray())
                if (t != this && t != null && t.group == group) t.Set(false, notify);
        mIsActive = state;
        if (notify) EventDelegate.Execute(onChange);
    }
}

public class UIDragDropItem : MonoBehaviour {
    Transform mParent;
    bool mDragging;

    protected virtual void OnDragStart() {
        if (!enabled) return;
        mDragging = true;
        OnDragDropStart();
    }

    protected virtual void OnDrag(Vector2 delta) { if (mDragging && enabled) OnDragDropMove(delta); }

    protected virtual void OnDragEnd() {
        if (!enabled || !mDragging) return;
        mDragging = false;
        OnDragDropRelease(UICamera.hoveredObject);
    }

    protected virtual void OnDragDropStart() { mParent = transform.parent; }

    protected virtual void OnDragDropMove(Vector2 delta) { transform.localPosition += (Vector3)delta; }

    /// <summary>
    /// The surface is ignored and the item always returns to its starting parent. NGUI's item can
    /// instead move into a UIDragDropContainer found under the surface.
    /// </summary>
    protected virtual void OnDragDropRelease(GameObject surface) {
        transform.parent = mParent;
        UIGrid grid = mParent != null ? mParent.GetComponent<UIGrid>() : null;
        if (grid != null) grid.Reposition();
    }
}

public static class NGUITools {
    public static GameObject AddChild(GameObject parent, GameObject prefab) {
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static void Destroy(UnityEngine.Object obj) {
        if (obj is GameObject go) go.transform.parent = null;
        UnityEngine.Object.Destroy(obj);
    }

    public static void SetChildLayer(Transform t, int layer) {
        foreach (Transform child in t) {
            child.gameObject.layer = layer;
            SetChildLayer(child, layer);
        }
    }
}
