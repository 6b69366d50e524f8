/*
 * Sets up each test by copying the Language, StreamingAssets and Motions folders into a unique
 * temporary folder, making it the working directory and resetting the engine before the splash
 * scene loads. Dispose resets the engine again and removes the folder. Subclasses drive the UI
 * through Click, Child and Find, read private members with Field, and feed file dialogs with
 * Paths. Time advances only through Frames and Until, both of which step the engine.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Robot;
using UnityEngine;
using UnityEngine.SceneManagement;

// Starts the program as the host does (Splash, then Main) in a fresh player's folder with its own robot.
public abstract class GameTest : IDisposable
{
    protected readonly RobotDevice robot = new RobotDevice();
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "motion-editor-" + Guid.NewGuid());
    protected Main main;

    protected GameTest()
    {
        foreach (string d in new[] { "Language", "StreamingAssets", "Motions" })
            Copy(Path.Combine(AppContext.BaseDirectory, d), Path.Combine(dir, d));
        Environment.CurrentDirectory = dir;
        Engine.Reset();
        // A null json and an empty currentLanguage reset the static state kept by Language from an
        // earlier test.
        foreach (string f in new[] { "json", "currentLanguage" })//a new run loads the language anew
            typeof(Language).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, f == "json" ? null : string.Empty);
        Host.Register(new RobotDeviceList(robot));
        SceneManager.LoadSceneAsync("Splash");
        // The splash scene moves on to Main by itself. The loop stores the Main instance as soon
        // as one exists, then gives it three frames to settle.
        Until(() => (main = UnityEngine.Object.FindObjectOfType<Main>()) != null);
        Frames(3);
    }

    public void Dispose()
    {
        Engine.Reset();
        // Moving the working directory out first means the folder being deleted is no longer in
        // use as the current directory.
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Recursive copy of the files and subfolders; the target folder starts empty because each test
    /// uses a new GUID.
    /// </summary>
    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from))
            File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (string d in Directory.GetDirectories(from))
            Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    [DllImport("libc")] static extern int open(string path, int flags);
    [DllImport("libc")] static extern int dup2(int from, int to);
    [DllImport("libc")] static extern int close(int fd);

    // the file dialogs (stubs/win32 Comdlg32) read the chosen paths from fd 0, one a line
    protected void Paths(params string[] lines)
    {
        string f = Path.Combine(dir, "stdin");
        File.WriteAllLines(f, lines);
        // Flags 0 opens the file read-only. dup2 makes fd 0 refer to it, and closing the original
        // leaves fd 0 as the only handle.
        int fd = open(f, 0);
        dup2(fd, 0);
        close(fd);
    }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.Frame();
    }

    // runs frames until the condition holds (the robot answers on its reading thread)
    protected static void Until(Func<bool> done, float seconds = 5)
    {
        // Throws TimeoutException once the deadline passes. A condition that already holds returns
        // without running any frame.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end)
                throw new TimeoutException();
            Engine.Frame();
            Thread.Sleep(1);
        }
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    protected static GameObject Child(Component c, string path)
    {
        return c.transform.Find(path).gameObject;
    }

    /// <summary>
    /// Walks up the base types because GetField does not return private fields declared in a base
    /// class of the runtime type.
    /// </summary>
    protected static T Field<T>(object owner, string name)
    {
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
                return (T)f.GetValue(owner);
        }
        throw new MissingFieldException(name);
    }

    protected static void Click(Component c, string path = null)
    {
        UICamera.Click(path == null ? c.gameObject : Child(c, path));
        Engine.Frame();
    }
}
