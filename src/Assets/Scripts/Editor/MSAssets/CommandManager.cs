/*
 * Undo/redo history. AddCommand destroys any pending redo commands, executes the new command and
 * pushes it. Undo and Redo pop the newest command from one list, unexecute or re-execute it, and
 * push it onto the other. The static methods need an instance that has already awoken.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandManager : MonoBehaviour
{
    private static CommandManager instance;
    private List<IBaseCommand> undoList = new List<IBaseCommand>();
    private List<IBaseCommand> redoList = new List<IBaseCommand>();

    void Awake()
    {
        instance = this;
    }

    public static void AddCommand(IBaseCommand command)
    {
        // A new action makes the redo history meaningless, so those commands are destroyed before
        // it runs.
        Drop(instance.redoList);
        command.Execute();
        instance.undoList.Add(command);
    }

    public static void Clear()
    {
        Drop(instance.undoList);
        Drop(instance.redoList);
    }

    private static void Drop(List<IBaseCommand> commands)
    {
        foreach (IBaseCommand c in commands)
        {
            c.Destroy();
        }
        commands.Clear();
    }

    public void Undo()
    {
        Move(undoList, redoList, false);
    }

    public void Redo()
    {
        Move(redoList, undoList, true);
    }

    private void Move(List<IBaseCommand> from, List<IBaseCommand> to, bool execute)
    {
        if (from.Count == 0)
            return;
        IBaseCommand c = from[from.Count - 1];
        from.RemoveAt(from.Count - 1);
        if (execute)
            c.Execute();
        else
            c.Unexecute();
        to.Add(c);
        Main.GetMain().motionList.Sort();//恢复位置后重新排列、编号
    }
}
