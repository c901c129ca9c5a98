using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	/// <summary>
	/// Outputs the module name from launch parameters; it may be null or empty.
	/// </summary>
	[UnitTitle("Module Name")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix")]
	[TypeIcon(typeof(string))]
	internal sealed class ModuleNameNode : Unit
	{
		/// <summary>
		/// The output data value of the node.
		/// </summary>
		[DoNotSerialize]
		[PortLabelHidden]
		public ValueOutput Output;

		/// <inheritdoc/>
		protected override void Definition()
		{
			Output = ValueOutput(nameof(Output), _ => Portico.ModuleName);
		}
	}
}
