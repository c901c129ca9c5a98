/// <summary>
/// The interface for any logic that can compete for a priority slot.
/// </summary>
public interface IPriorityLogic<T>where T : class
{
    /// <summary>
    /// The function which abstractly polls data from the source object and calculates what information to bubble up the priority chain.
    /// </summary>
    /// <returns>The current world data.</returns>
    public T CalculatePriority();
}
