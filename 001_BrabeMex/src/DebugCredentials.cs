/*
 * ScriptableObject asset, created from the asset menu, holding four string fields.
 */
using UnityEngine;

[CreateAssetMenu]
public class DebugCredentials : ScriptableObject
{
    public string username, password, token, apiKey;
}
