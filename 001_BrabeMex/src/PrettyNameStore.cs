using UnityEngine;

/// <summary>
/// The name the AI uses for this object when it is asked about it, in place of the GameObject's
/// name.
/// </summary>
public class PrettyNameStore : MonoBehaviour
{
    public string PrettyNameOfObject;
}
