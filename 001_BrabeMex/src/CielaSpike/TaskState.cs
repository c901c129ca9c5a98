/*
 * Five task states, from Init and Running to the outcomes Done, Cancelled and Error.
 */
namespace CielaSpike
{
    public enum TaskState
    {
        Init,
        Running,
        Done,
        Cancelled,
        Error
    }
}
