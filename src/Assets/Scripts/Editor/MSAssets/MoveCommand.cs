using System.Collections.Generic;
using UnityEngine;

public class MoveCommand : IBaseCommand
{
    List<Transform> movePre;
    List<Transform> moveAfter;
    Vector2[] positions;

    bool firstExcute;

    public MoveCommand(List<Transform> previous, List<Transform> after)
    {
        moveAfter = after;
        movePre = previous;
        positions = new Vector2[after.Count];
        for (int i = 0; i < after.Count; i++)
        {
            positions[i] = after[i].localPosition;
        }
        firstExcute = true;
    }

    public override void Destroy()
    {
        
    }

    public override void Excute()
    {
        if (firstExcute)
        {
            firstExcute = false;
        }
        else
        {
            for (int i = 0; i < moveAfter.Count; i++)
            {
                moveAfter[i].localPosition = positions[i];
            }
        }
        base.Excute();
    }

    public override void Unexcute()
    {
        for (int i = 0; i < moveAfter.Count; i++)
        {
            movePre[i].localPosition = positions[i];
        }
        base.Unexcute();
    }
}
