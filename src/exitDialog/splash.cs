/*
 * Startup screen for a Windows build: Start turns the Unity window into a borderless popup sized
 * to 90% of the screen at 16:9 and centered. Update slowly zooms the background and, after one
 * second, starts loading the Main scene in the background, switching to it once loading reaches
 * 0.9.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour {
    private Rect screenPosition;
    const int SM_CXSCREEN = 0;
    const int SM_CYSCREEN = 1;
    const uint SWP_SHOWWINDOW = 0x0040;
    const int GWL_STYLE = -16;
    const int WS_BORDER = 1;
    const int WS_POPUP = 0x800000;
    const int SW_SHOWMINIMIZED = 2;
    private IntPtr Handle;
    [DllImport("user32.dll")]
    private static extern IntPtr SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern IntPtr FindWindow(string className, string windowName);

    [DllImport("user32")]
    public static extern int GetSystemMetrics(int nIndex);
    [SerializeField] private UITexture bg;
    private float time = 0;
    private bool load;

    void Start () {
        RemoveBorder();
    }
	
	void Update () {
        time += Time.deltaTime;
        // load makes sure the scene load starts only once.
        if (time > 1 && !load) {
            load = true;
            StartCoroutine(StartMain());
        }
        // Scale grows linearly from 1 to 1.1 over the first two seconds and then stays there,
        // giving 1.05 at one second.
        float b = (time / 2 < 1 ? time / 2 : 1) * 0.1f + 1;
        bg.transform.localScale = Vector3.one * b;
    }

    private void RemoveBorder() {
        int x = GetSystemMetrics(SM_CXSCREEN);                                         //获取屏幕宽度
        int y = GetSystemMetrics(SM_CYSCREEN);                                      //获取屏幕高度
        // The side that limits a 16:9 shape gets 90%: a 2560x1080 screen gives 1728x972 at (416,
        // 54), and a 1280x1024 screen gives 1152x648 at (64, 188).
        float screenRate = x * 1f / y;
        float w = 1600;
        float h = 900;
        //根据屏幕比例设置窗体大小为屏幕的0.9，窗体比例保持16:9
        if (screenRate >= 16f / 9) {
            h = y * 0.9f;
            w = h / 9 * 16;
        } else {
            w = x * 0.9f;
            h = w / 16 * 9;
        }
        screenPosition = new Rect((x - (int)w) / 2,
                           (y - (int)h) / 2, (int)w, (int)h);       //设置窗体偏移量至屏幕中间

        // Finds the Unity window by its class and product name, then replaces its style with a
        // plain popup, so no border or title bar remains.
        Handle = FindWindow("UnityWndClass", Application.productName);
        SetWindowLong(Handle, GWL_STYLE, WS_POPUP);

        SetWindowPos(Handle, 0, (int)screenPosition.x, (int)screenPosition.y, (int)w, (int)h, SWP_SHOWWINDOW);
        SetWindowPos(Handle, 0, (int)screenPosition.x, (int)screenPosition.y, (int)w, (int)h, SWP_SHOWWINDOW);
    }

    /// <summary>
    /// With activation held back, Unity stops progress at 0.9, so the loop waits for that point
    /// before allowing the switch.
    /// </summary>
    IEnumerator StartMain() {
        AsyncOperation op = SceneManager.LoadSceneAsync("Main");
        op.allowSceneActivation = false;
        while (op.progress < 0.9f) {
            yield return new WaitForEndOfFrame();
        }
        op.allowSceneActivation = true;
    }
}
