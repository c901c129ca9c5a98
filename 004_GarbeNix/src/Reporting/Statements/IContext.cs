/*
 * Read-only view of a statement's context: revision and platform strings.
 */
namespace GarbeNix.Reporting.Statements
{
    public interface IContext
    {
        string Revision { get; }
        string Platform { get; }
    }
}
