// Stand-in for NGUI: UIGrid (sorts its active children and lays them out in cells).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : MonoBehaviour {
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    /// <summary>
    /// This is stored but never read here, whereas NGUI's grid, when it is set, springs children
    /// into their cells instead of placing them at once.
    /// </summary>
    public bool animateSmoothly = false;

    protected virtual void Start() { Reposition(); enabled = false; }

    protected virtual void Update() { Reposition(); enabled = false; }

    public List<Transform> GetChildList() {
        var list = new List<Transform>();
        foreach (Transform t in transform)
            if (t.gameObject.activeSelf) list.Add(t);
        switch (sorting) {
            case Sorting.Horizontal: return list.OrderBy(t => t.localPosition.x).ToList();
            case Sorting.Vertical: return list.OrderBy(t => -t.localPosition.y).ToList();
        }
        return list;
    }

    public Transform GetChild(int index) {
        List<Transform> list = GetChildList();
        return index < list.Count ? list[index] : null;
    }

    public bool RemoveChild(Transform t) {
        List<Transform> list = GetChildList();
        if (!list.Remove(t)) return false;
        ResetPosition(list);
        return true;
    }

    public void Reposition() { ResetPosition(GetChildList()); }

    protected void ResetPosition(List<Transform> list) {
        for (int i = 0; i < list.Count; i++) {
            float z = list[i].localPosition.z;
            // Vertical sorting also forces a single column here, whereas NGUI picks the layout
            // from arrangement alone.
            list[i].localPosition = arrangement == Arrangement.Vertical || sorting == Sorting.Vertical
                ? new Vector3(0f, -i * cellHeight, z) : new Vector3(i * cellWidth, 0f, z);
        }
    }
}
