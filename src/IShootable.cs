/*
 * Contract for objects that report a line type and launch along path points.
 */
using UnityEngine;

public interface IShootable
{
    ShooterBehaviour.LineType GetLineType();

    void Launch(Vector3[] pathPoints, Vector2 targetGridLogicPos);
}
