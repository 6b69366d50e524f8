/*
 * Undoable move of motion transforms, whose positions are recorded from after when the command is
 * built.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveCommand : IBaseCommand
{
    List<Transform> movePre;
    List<Transform> moveAfter;
    Vector2[] positions;

    /// <summary>
    /// The first Execute leaves positions alone, since the move has already happened when the
    /// command is created; each later Execute acts as a redo and writes the recorded positions
    /// back.
    /// </summary>
    bool firstExecute;

    public MoveCommand(List<Transform> previous, List<Transform> after)
    {
        moveAfter = after;
        movePre = previous;
        // positions is indexed like after, so after must keep its count and order.
        positions = new Vector2[after.Count];
        for (int i = 0; i < after.Count; i++)
        {
            positions[i] = after[i].localPosition;
        }
        firstExecute = true;
    }

    public override void Destroy()
    {
        
    }

    public override void Execute()
    {
        if (firstExecute)
        {
            firstExecute = false;
        }
        else
        {
            for (int i = 0; i < moveAfter.Count; i++)
            {
                moveAfter[i].localPosition = positions[i];
            }
        }
        base.Execute();
    }

    public override void Unexecute()
    {
        for (int i = 0; i < moveAfter.Count; i++)
        {
            movePre[i].localPosition = positions[i];
        }
        base.Unexecute();
    }
}
