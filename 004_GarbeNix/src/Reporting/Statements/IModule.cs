namespace GarbeNix.Reporting.Statements
{
    /// <summary>
    /// The top-level activity of a session: the Portico module this app reports for.
    /// </summary>
    public interface IModule : IActivity
    {
    }
}
