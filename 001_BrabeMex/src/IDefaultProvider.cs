/// <summary>
/// Covariant provider that returns a default T for a given number.
/// </summary>
public interface IDefaultProvider<out T> 
{
    T ProvideDefault(int num);
}
