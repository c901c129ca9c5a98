/*
 * Value node that reports Portico.IsInitialized when a connected port asks for it. The value is
 * false while a new initialization is running, because that run clears the flag first.
 */
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("Portico Is Initialized")]
	[UnitShortTitle("Is Initialized")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix")]
	[TypeIcon(typeof(bool))]
	internal sealed class IsInitializedNode : Unit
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
			Output = ValueOutput(nameof(Output), _ => Portico.IsInitialized);
		}
	}
}
