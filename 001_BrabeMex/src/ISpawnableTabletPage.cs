/// <summary>
/// Hooks for a tablet page when it is spawned, opened and closed.
/// </summary>
public interface ISpawnableTabletPage
{
    void InitializeOnSpawn();
    void OnPageOpen();
    void OnPageClose();
}
