using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	/// <summary>
	/// Outputs whether launch credentials are present, evaluated each time it is read.
	/// </summary>
	[UnitTitle("Portico Is Available")]
	[UnitShortTitle("Is Available")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix")]
	[TypeIcon(typeof(bool))]
	internal sealed class IsAvailableNode : Unit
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
			Output = ValueOutput(nameof(Output), _ => Portico.IsAvailable);
		}
	}
}
