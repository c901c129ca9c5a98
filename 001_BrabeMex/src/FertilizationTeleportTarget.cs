/// <summary>
/// Serializable choice of two teleport targets, with PlayLocation as zero.
/// </summary>
[System.Serializable]
public enum FertilizationTeleportTarget { PlayLocation, BirthingRoom }
