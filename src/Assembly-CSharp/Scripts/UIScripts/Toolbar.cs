/*
 * Toolbar actions for the motion editor: saving, opening, exporting and importing motion and group
 * files, switching language and opening dialogs. File actions pass coroutine methods that take the
 * chosen path to the file controller. New and Open go through Confirm, which puts the action
 * behind a save prompt while the list has unsaved changes. SaveTo writes the JSON, then updates
 * the library entry and motion groups built from the same file. Finally it clears the changed flag
 * and fires SaveFinishAction once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Toolbar : MonoBehaviour {

    /// <summary>
    /// One-shot callback for the next completed SaveTo. Other classes append to it with +=, and
    /// Cancel in the name dialog clears it.
    /// </summary>
    public Action SaveFinishAction;

    public void Save() {
        MotionList ml = Main.GetMain().motionList;
        // A list that was never saved has no path, so the name dialog opens instead; its OK sets
        // the path and calls Save again.
        if (string.IsNullOrEmpty(ml.motionFilePath))
            Main.GetMain().dcl.Show("InputName", null);
        else
            StartCoroutine(SaveTo(ml.motionFilePath));
    }

    IEnumerator SaveTo(string path) {
        Main m = Main.GetMain();
        MotionList ml = m.motionList;
        List<Motion> ms = ml.Motions;
        string json = null;
        // The converter is stepped by hand and its yields are passed on, so the save spreads over
        // frames. The progress callback is ignored and json is filled by the result callback.
        IEnumerator e = ml.HandleDataToJson(Path.GetFileNameWithoutExtension(path), ms, true, p => { }, s => json = s);
        while (e.MoveNext())
            yield return e.Current;
        File.WriteAllText(path, json);
        //库项已被刷新成别的动作时不再是这个文件
        MotionLib lib = ml.CurrentLib != null && ml.CurrentLib.FilePath == path ? ml.CurrentLib : null;
        if (lib != null)
            FindObjectOfType<MotionLibTable>().RefreshFromMotionList(lib, ms);
        //组里由同一文件拖入的动作(tempPath)也随之更新
        string from = ml.CurrentMgi != null ? ml.CurrentMgi.tempPath : lib != null ? lib.FilePath : null;
        m.mg.RefreshGroupFromMotionList(path, ms, string.IsNullOrEmpty(from) ? null : from);
        ml.IsChanged = false;
        RefreshTitle();
        // Copying and clearing the field before the call means anything the action adds to
        // SaveFinishAction waits for the next save instead of being wiped.
        Action a = SaveFinishAction;
        SaveFinishAction = null;
        if (a != null)
            a();
    }

    void RefreshTitle() {
        FindObjectOfType<Title>().RefreshTitleName();
    }

    public void New() {
        MotionList ml = Main.GetMain().motionList;
        Confirm(() => { ml.Clear(); RefreshTitle(); });
    }

    //列表有改动时先问是否保存
    void Confirm(Action a) {
        if (Main.GetMain().motionList.IsChanged) {
            Main.GetMain().dcl.Show("SaveConfirm", null);
            FindObjectOfType<SaveConfirmDialog>().SetAction(a);
        } else {
            a();
        }
    }

    public void Open() {
        Confirm(() => Main.GetMain().fcl.OpenJsonFile(OpenFrom));
    }

    IEnumerator OpenFrom(string path) {
        yield return null; //等保存确认框关闭后再读
        Main m = Main.GetMain();
        MotionList ml = m.motionList;
        MotionData md = JsonUtility.FromJson<MotionData>(File.ReadAllText(path));
        // A file made for another robot only shows an error message, and the current list is left
        // untouched.
        if (!md.robotName.Equals(m.GetRobotName())) {
            m.dcl.Show("ShowMsg", Language.GetString("showMsgErrFile"));
            yield break;
        }
        int n = md.Frame.Length;
        int[][] angles = new int[n][];
        int[][] times = new int[n][];
        string[] pics = new string[n];
        for (int i = 0; i < n; i++) {
            MData d = md.Frame[i];
            // Each frame's motion field is comma-separated integer angles, e.g. "90,45,120",
            // converted into the model's angle space. runTime and waitTime become the [run, wait]
            // pair.
            angles[i] = m.motorList.ConvertToUnityAngles(Array.ConvertAll(d.motion.Split(','), int.Parse));
            times[i] = new int[] { int.Parse(d.runTime), int.Parse(d.waitTime) };
            pics[i] = d.jpgStr;
        }
        ml.Clear();
        yield return null;
        ml.motionFilePath = path;
        IEnumerator e = ml.LoadJsonFile(angles, pics, times, p => { });
        while (e.MoveNext())
            yield return e.Current;
        ml.IsChanged = false;
        RefreshTitle();
    }

    public void SaveAs() {
        Main.GetMain().fcl.SaveJsonFile(new Func<string, IEnumerator>[] { SaveAsTo });
    }

    IEnumerator SaveAsTo(string path) {
        MotionList ml = Main.GetMain().motionList;
        ml.motionFilePath = path;
        ml.CurrentLib = null;
        // This method has no yield, so it runs when called: the path and cleared CurrentLib are
        // set before any of SaveTo's steps run.
        return SaveTo(path);
    }

    public void ExportMotionSet() {
        Main.GetMain().fcl.SaveGroupFile(new Func<string, IEnumerator>[] { WriteGroups });
    }

    IEnumerator WriteGroups(string path) {
        MotionGroup mg = Main.GetMain().mg;
        string json = null;
        mg.RefreshMgts();
        IEnumerator e = mg.ConvertToJson(Path.GetFileNameWithoutExtension(path), s => json = s);
        while (e.MoveNext())
            yield return e.Current;
        File.WriteAllText(path, json);
    }

    public void ImportMotionSet() {
        Main.GetMain().fcl.OpenGroupFile(ReadGroups);
    }

    IEnumerator ReadGroups(string path) {
        Main m = Main.GetMain();
        GroupJsonData g = JsonUtility.FromJson<GroupJsonData>(File.ReadAllText(path));
        if (g.robotName.Equals(m.GetRobotName()))
            m.mg.LoadGroupsFromJson(g);
        else
            m.dcl.Show("ShowMsg", Language.GetString("showMsgErrFile"));
        yield break;
    }

    public void ExportC() {
        Main.GetMain().fcl.SaveCFile(new Func<string, IEnumerator>[] { WriteC });
    }

    IEnumerator WriteC(string path) {
        File.WriteAllText(path, Main.GetMain().motionList.HandleDataToC(Path.GetFileNameWithoutExtension(path)));
        yield break;
    }

    public void Edit() {
        Main.GetMain().dcl.Show("MotionTableEdit", null);
    }

    public void English() {
        Language.GetInstance().SetLanguage("English");
    }

    public void Chinese() {
        Language.GetInstance().SetLanguage("简体中文");
    }

    public void Build() {
        Main.GetMain().dcl.Show("Build", null);
    }
}
