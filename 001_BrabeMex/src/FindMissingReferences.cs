using UnityEngine;

/// <summary>
/// Empty component with no members.
/// </summary>
public class FindMissingReferences : MonoBehaviour
{

}
