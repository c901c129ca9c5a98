/*
 * Node whose single input calls Portico.ReturnToLauncher, which sends a termination statement and
 * quits the application.
 */
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("Return to Launcher")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix")]
	[TypeIcon(typeof(PorticoHelper))]
	internal sealed class ReturnToPorticoAppNode : Unit
	{
		[DoNotSerialize]
		[PortLabelHidden]
		public ControlInput Invoke;

		/// <inheritdoc/>
		protected override void Definition()
		{
			Invoke = ControlInput(nameof(Invoke), _ =>
			{
				Portico.ReturnToLauncher();
				// Returning null means no output port follows.
				return default;
			});
		}
	}
}
