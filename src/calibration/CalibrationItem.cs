/*
 * One row of the calibration grid, which also serves as the data store for its motor: its labels
 * hold the original angle, the offset, the fixed angle (original plus offset) and the min and max
 * limits as text. Edits arrive from Calibration through the Set...Data methods, which keep offset
 * and fixed angle consistent and report a real change back with SetChanged. Clicks on the row or
 * on its linked model texture toggle selection through Calibration.SetSelected.
 */
using UnityEngine;

public class CalibrationItem : MonoBehaviour {
    public UILabel id;
    public UILabel motorName;
    public UILabel oriAngle;
    public UILabel fixAngle;
    public UILabel fixedAngle;
    public UILabel min;
    public UILabel max;
    public UISprite highLightBg;
    [SerializeField] private UISprite bg;
    public UITexture modelComponent;
    private Calibration calibration;
    private bool selected;
    int ori;
    private Transform texture;
    public string boneName;
    // Use this for initialization
    void Start () {
        UIEventListener.Get(gameObject).onClick = OnBgClicked;
    }

    /// <summary>
    /// Toggles the local flag and asks the panel to select or clear this row; the panel then calls
    /// SetSelected to set the highlight.
    /// </summary>
    private void OnBgClicked(GameObject go) {
        selected = !selected;
        if (selected) {
            calibration.SetSelected(this);
        } else {
            calibration.SetSelected(null);
        }
    }

    public void SetSelected(bool selected) {
        this.selected = selected;
        if(selected) {
            highLightBg.alpha = 1;
        }else {
            highLightBg.alpha = 0;
        }
    }

    /// <summary>
    /// Applies the color to every UITexture in this transform's subtree, children first.
    /// </summary>
    private void SetTextureColor(Transform t,Color color) {
        if(t.childCount>0) {
            for (int i = 0; i < t.childCount; i++) {
                SetTextureColor(t.GetChild(i), color);
            }
        }
        UITexture u = t.GetComponent<UITexture>();
        if(u!=null) {
            u.color = color;
        }
    }

    public void Init(Node node,int oriAngle,int offset,int min,int max,Calibration c) {
        id.text = node.id.ToString();
        motorName.text = Language.GetString(node.motorLabName);
        boneName = node.boneName[0] ;
        ori = oriAngle;
        this.oriAngle.text =  oriAngle.ToString();
        fixAngle.text = offset.ToString();
        fixedAngle.text = (oriAngle + offset).ToString();
        calibration = c;
        // A limit of -1 means none is stored, so a ±15 window around the original angle is used:
        // original 90 gives 75 and 105.
        if (min == -1) {
            this.min.text = (oriAngle - 15).ToString();
        } else {
            this.min.text = min.ToString();
        }
        if (max == -1) {
            this.max.text = (oriAngle + 15).ToString();
        } else {
            this.max.text = max.ToString();
        }
        SetSelected(false);
    }

    public void SetBg(int show) {
        bg.alpha = show;
    }

    /// <summary>
    /// The model part shares the row's click handler, so clicking it toggles this row too.
    /// </summary>
    public void LinkTexture(Transform texture) {
        this.texture = texture;
        UIEventListener.Get(texture.gameObject).onClick = OnBgClicked;
    }

    /// <summary>
    /// Sets the fixed angle and derives the offset from it, so original 90 and v 95 store offset 5.
    /// Comparing the text first means an unchanged value does not mark the panel as changed.
    /// </summary>
    internal void SetFixedData(int v) {
        string nv = v.ToString();
        if(nv!=fixedAngle.text) {
            fixedAngle.text = v.ToString();
            fixAngle.text = (v - ori).ToString();
            calibration.SetChanged();
        }
    }

    internal void SetMinData(int v) {
        string nv = v.ToString();
        if (nv != min.text) {
            min.text = v.ToString();
            calibration.SetChanged();
        }
    }

    internal void SetMaxData(int v) {
        string nv = v.ToString();
        if (nv != max.text) {
            max.text = v.ToString();
            calibration.SetChanged();
        }
    }

    /// <summary>
    /// Inverse of SetFixedData: it sets the offset and derives the fixed angle, so offset 5 on
    /// original 90 gives 95.
    /// </summary>
    internal void SetFixData(int v) {
        string nv = v.ToString();
        if (nv != fixAngle.text) {
            fixAngle.text = v.ToString();
            fixedAngle.text = (ori + v).ToString();
            calibration.SetChanged();
        }
    }

    /// <summary>
    /// Goes through the setters, so a reset marks the panel changed only if some value differs.
    /// </summary>
    public void ResetData() {
        int fix = int.Parse(oriAngle.text);
        SetFixedData(fix);
        SetMinData(fix - 15);
        SetMaxData(fix + 15);
    }
}
