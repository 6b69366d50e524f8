// Stand-in for NGUI: widgets, panel, tooltip and small markers.
using System;
using UnityEngine;

public class DoNotObfuscateNGUI : Attribute { }

public abstract class UIRect : MonoBehaviour {
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect {
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public override float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget {
    public string text = "";
}

public class UISprite : UIWidget {
    public string spriteName;
    public float fillAmount = 1f;
}

public class UITexture : UIWidget {
    public Texture mainTexture;
}

public class UIPanel : UIRect {
    [SerializeField] float mAlpha = 1f;
    public Vector2 clipOffset;
    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}

public class UITooltip : MonoBehaviour {
    static UITooltip mInstance;
    public UILabel text;
    void Awake() { mInstance = this; }
    /// <summary>
    /// This only swaps the label's text, and Hide only empties it, whereas NGUI's tooltip also
    /// places itself by the cursor and fades in and out.
    /// </summary>
    public static void Show(string s) { if (mInstance != null) mInstance.text.text = s; }
    public static void Hide() { if (mInstance != null) mInstance.text.text = ""; }
}

public class ExampleDragDropSurface : MonoBehaviour {
    public bool rotatePlacedObject = false;
}
