/// <summary>
/// Objects that can send themselves back to an object pool.
/// </summary>
public interface ICrushable
{
    void ReturnToObjectPool();
}
