/*
 * Opens the Windows common open and save dialogs through comdlg32. When the user confirms a path,
 * the given coroutines run one after another with that path. Each public method fixes a file kind
 * and extension. Dialog fills the native struct and blocks in the native call, then hands the
 * chosen file to Run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Runtime.InteropServices;

public class FileControler : MonoBehaviour {

    /// <summary>
    /// Marshalled as the Unicode OPENFILENAME struct, so the field order must match the native
    /// layout; structSize tells the API which struct size the caller uses.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class OpenFileName {
        public int structSize = Marshal.SizeOf<OpenFileName>();
        public IntPtr dlgOwner, instance;
        public string filter, customFilter;
        public int maxCustFilter, filterIndex;
        /// <summary>
        /// A 260-character buffer of NULs; maxFile gives the dialog its capacity, and the chosen
        /// path comes back in it.
        /// </summary>
        public string file = new string('\0', 260);
        public int maxFile = 260;
        public string fileTitle;
        public int maxFileTitle;
        public string initialDir, title;
        public int flags;
        public short fileOffset, fileExtension;
        public string defExt;
        public IntPtr custData, hook;
        public string templateName;
        public IntPtr reserved;
        public int reservedInt, flagsEx;
    }

    [DllImport("Comdlg32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetOpenFileNameW([In, Out] OpenFileName ofn);

    [DllImport("Comdlg32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetSaveFileNameW([In, Out] OpenFileName ofn);

    public void OpenJsonFile(Func<string, IEnumerator> f) { Dialog(false, "Motion", "svp", f); }
    public void SaveJsonFile(Func<string, IEnumerator>[] fs) { Dialog(true, "Motion", "svp", fs); }
    public void OpenFixFile(Func<string, IEnumerator> f) { Dialog(false, "Calibration", "xml", f); }
    public void SaveFixFile(Func<string, IEnumerator>[] fs) { Dialog(true, "Calibration", "xml", fs); }
    public void OpenGroupFile(Func<string, IEnumerator> f) { Dialog(false, "Motion set", "json", f); }
    public void SaveGroupFile(Func<string, IEnumerator>[] fs) { Dialog(true, "Motion set", "json", fs); }
    public void SaveCFile(Func<string, IEnumerator>[] fs) { Dialog(true, "C file", "c", fs); }

    private void Dialog(bool save, string kind, string ext, params Func<string, IEnumerator>[] fs) {
        // For kind "Motion" and ext "svp", the label becomes "Motion (*.svp)", the filter "Motion
        // (*.svp)\0*.svp\0" and the title "Open Motion (*.svp)". The marshaller's own terminating
        // NUL ends the filter list.
        kind += " (*." + ext + ")";
        OpenFileName ofn = new OpenFileName();
        ofn.filter = kind + "\0*." + ext + "\0";
        ofn.title = (save ? "Save " : "Open ") + kind;
        ofn.defExt = ext;
        ofn.flags = save ? 0x8080A : 0x81808;
        // Cancel or failure returns false, and then no coroutine runs.
        if (save ? GetSaveFileNameW(ofn) : GetOpenFileNameW(ofn)) {
            StartCoroutine(Run(ofn.file, fs));
        }
    }

    private IEnumerator Run(string path, Func<string, IEnumerator>[] fs) {
        foreach (Func<string, IEnumerator> f in fs) {
            // Yielding the started coroutine waits until it finishes, so each function starts only
            // after the previous one has completed.
            yield return StartCoroutine(f(path));
        }
    }
}
