/*
 * A reportable activity: its name, optional parent ID, verb and nested child activities.
 */
using System.Collections.Generic;

namespace GarbeNix.Reporting.Statements
{
    public interface IActivity
    {
        string Name { get; }
        string ParentId { get; }
        IVerb Verb { get; }
        IReadOnlyList<IActivity> Children { get; }
    }
}
