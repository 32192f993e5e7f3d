/*
 * Declares a query for whether a given screen position is occupied.
 */
using System.Diagnostics;

using UnityEngine;

using HardCore;



namespace HardCore.Unity
{
    public interface IScreenSpace
    {
      bool IsOccupied(Vector2 pos);
    }
}
