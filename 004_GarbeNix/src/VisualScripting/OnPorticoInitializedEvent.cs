/*
 * Graph event node for Portico's initialization callback, which triggers the Visual Scripting
 * event bus under EventName with the success flag. GetHook listens on that name, and
 * AssignArguments copies the flag to Success before the event's flow runs.
 */
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("On Portico Initialized")]
	[UnitCategory("Events")]
	[TypeIcon(typeof(PorticoHelper))]
	internal sealed class OnPorticoInitializedEvent : EventUnit<bool>
	{
		internal const string EventName = "GarbeNix.Portico.OnInitialized";

		/// <summary>
		/// Output data specifying whether initialization was successful.
		/// </summary>
		[DoNotSerialize]
		public ValueOutput Success;

		/// <inheritdoc/>
		protected override bool register => true;

		/// <inheritdoc/>
		public override EventHook GetHook(GraphReference reference)
		{
			return new EventHook(EventName);
		}

		/// <inheritdoc/>
		protected override void Definition()
		{
			base.Definition();
			Success = ValueOutput<bool>(nameof(Success));
		}

		/// <inheritdoc/>
		protected override void AssignArguments(Flow flow, bool value)
		{
			flow.SetValue(Success, value);
		}
	}
}
