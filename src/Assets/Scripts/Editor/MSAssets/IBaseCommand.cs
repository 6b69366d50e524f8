/// <summary>
/// Base for undo and redo commands. Overrides must call base so the motion list is marked changed.
/// </summary>
public abstract class IBaseCommand
{
    public virtual void Execute()
    {//Other command change motion list will effect
        Main.GetMain().motionList.IsChanged = true;
    }
    public virtual void Unexecute()
    {
        Main.GetMain().motionList.IsChanged = true;
    }

    public abstract void Destroy();

}
