using UnityEngine;

/// <summary>
/// What a unit is worth: the points its owner gains when it reaches the safe zone.
/// </summary>
public class UnitData : MonoBehaviour
{
    public float points = 10;
}
