using UnityEngine;

/// <summary>
/// One slot of a conveyor belt: holds at most one BeltItem, and says whether its space is taken.
/// </summary>
public class Belt : MonoBehaviour
{
    public BeltItem beltItem;
    public bool isSpaceTaken;
}
