/*
 * Score of a result as optional scaled, raw, minimum and maximum values.
 */
namespace GarbeNix.Reporting.Statements
{
    public interface IScore
    {
        float? Scaled { get; }
        float? Raw { get; }
        float? Min { get; }
        float? Max { get; }
    }
}
