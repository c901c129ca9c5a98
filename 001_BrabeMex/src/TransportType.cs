using UnityEngine;

/// <summary>
/// Road is 0; Air and Sea are 2 and 3 here.
/// </summary>
[System.Serializable]
public enum TransportType
{
    Road,
    Rail,
    Air,
    Sea
}
