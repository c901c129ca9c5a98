/*
 * A verb as an identifier paired with a display name.
 */
namespace GarbeNix.Reporting.Statements
{
    public interface IVerb
    {
        string Id { get; }
        string Name { get; }
    }
}
