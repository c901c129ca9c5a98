using UnityEngine;

namespace GarbeNix
{
	/// <summary>
	/// Base class for all Portico Settings.
	/// </summary>
	[HelpURL("https://docs.garbenix.com/")]
	internal abstract class PorticoSettings : ScriptableObject
	{
		/// <summary>
		/// For example, a subclass named Foo loads from "GarbeNix/GarbeNix.Foo" in a Resources
		/// folder.
		/// </summary>
		internal static string GetResourcePath<T>() where T : PorticoSettings
		{
			return $"GarbeNix/GarbeNix.{typeof(T).Name}";
		}

		public static T Get<T>() where T : PorticoSettings
		{
			return Resources.Load<T>(GetResourcePath<T>());
		}
	}
}
