/*
 * Serializable holder for a single token string, initialized empty rather than null.
 */
using UnityEngine;

[System.Serializable]
public class ApiKey
{
    public string token;

    public ApiKey()
    {
        token = "";
    }
}
