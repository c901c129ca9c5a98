/*
 * Outcome of an activity; each nullable member may be absent.
 */
namespace GarbeNix.Reporting.Statements
{
    public interface IResult
    {
        bool? Completion { get; }
        bool? Success { get; }
        double? Duration { get; }
        IScore Score { get; }
        string Response { get; }
    }
}
