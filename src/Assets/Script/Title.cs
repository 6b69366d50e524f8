/*
 * Writes the window title: the localized "title" text, followed by " - " and the current motion
 * file name without extension when MotionList has a path. For example, a path ending in wave.svp
 * adds " - wave".
 */
using System.IO;
using UnityEngine;

public class Title : MonoBehaviour
{
    [SerializeField]
    private UILabel titleLab;

    void Start()
    {
        RefreshTitleName();
    }

    public void RefreshTitleName()
    {
        string path = Main.GetMain().motionList.motionFilePath;
        titleLab.text = Language.GetString("title") + (path == string.Empty ? string.Empty : " - " + Path.GetFileNameWithoutExtension(path));
    }
}
