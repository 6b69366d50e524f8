/*
 * Undoable angle edit: the constructor keeps only active motions and snapshots each one's current
 * angles, Execute writes the same newAngles array to every kept motion, and Unexecute writes each
 * snapshot back by index.
 */
using System.Collections.Generic;

public class ModifyCommand : IBaseCommand {

    List<Motion> ms;
    int[][] preAngles;
    int[] newAngles;
    public ModifyCommand(List<Motion> ms, int[] newAngles)
    {
        this.ms = new List<Motion>();
        foreach (var item in ms)
        {
            if (item.gameObject.activeInHierarchy)
            {       
                this.ms.Add(item);
            }
        }
            this.newAngles = newAngles;
        // preAngles is indexed in step with this.ms, so the snapshot is taken from the filtered
        // list, not from the argument.
        preAngles = new int[this.ms.Count][];
        for (int i = 0; i < this.ms.Count; i++)
        {
            preAngles[i] = this.ms[i].GetAngles();
        }

    }

    public override void Destroy()
    {

    }

    public override void Execute()
    {
        foreach (var item in ms)
        {
            if (item.gameObject.activeInHierarchy)
            {
                item.SaveData(newAngles, true);
            }
        }
        base.Execute();
    }

    public override void Unexecute()
    {
        for (int i = 0; i < ms.Count; i++)
        {
            ms[i].SaveData(preAngles[i], true);
        }
        base.Unexecute();
    }
}
