/// <summary>
/// Says whether pooled objects already exist disabled or still have to be created.
/// </summary>
public enum ObjectPoolSpawnMode
{
    ObjectsAlreadyExistDisabled,
    ObjectsDontExistYet
}
