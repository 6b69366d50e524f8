public abstract class IBaseCommand
{
    public virtual void Excute()
    {//Other command change motion list will effect
        Main.GetMain().motionList.IsChanged = true;
    }
    public virtual void Unexcute()
    {
        Main.GetMain().motionList.IsChanged = true;
    }

    public abstract void Destroy();

}
