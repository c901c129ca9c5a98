/// <summary>
/// Single parameterless Init method; InitItem pairs it with a priority.
/// </summary>
public interface IInit 
{
     void Init();
}
