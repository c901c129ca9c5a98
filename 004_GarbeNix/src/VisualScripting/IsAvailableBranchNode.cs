/*
 * Branch node that leaves through True when the Portico launch parameters give both a host and a
 * token, and through False otherwise.
 */
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("If Portico Is Available")]
	[UnitShortTitle("Is Available?")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix/Control")]
	internal sealed class IsAvailableBranchNode : Unit, IBranchUnit
	{
		[DoNotSerialize]
		[PortLabelHidden]
		public ControlInput enter { get; private set; }

		[DoNotSerialize]
		public ControlOutput True;

		[DoNotSerialize]
		public ControlOutput False;

		/// <inheritdoc/>
		protected override void Definition()
		{
			enter = ControlInput(nameof(enter), _ => Portico.IsAvailable ? True : False);
			True = ControlOutput(nameof(True));
			False = ControlOutput(nameof(False));
			// Both successions are declared so the graph shows both paths. The input's lambda
			// picks one at run time.
			Succession(enter, True);
			Succession(enter, False);
		}
	}
}
