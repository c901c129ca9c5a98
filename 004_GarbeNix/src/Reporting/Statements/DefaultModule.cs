/*
 * Fallback module that reporting uses when none was set; its Name is Portico.ModuleName, or the
 * product name if that is blank, and is fixed when the instance is created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarbeNix.Reporting.Statements
{
	internal sealed class DefaultModule : IModule
	{
		public string ParentId => null;

		public string Name { get; } = string.IsNullOrWhiteSpace(Portico.ModuleName) ? Application.productName : Portico.ModuleName;

		public IVerb Verb => GarbeNix.Reporting.Statements.Verb.Completed.ToObject();

		public IReadOnlyList<IActivity> Children => null;

		public override string ToString() => Name;
	}
}
