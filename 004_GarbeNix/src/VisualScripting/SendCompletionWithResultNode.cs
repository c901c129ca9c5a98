/*
 * Node that sends a completion statement built from a Result input and yields each frame until the
 * send task finishes. It then continues through OnSent, exposing the task's result on Success.
 */
using System.Collections;
using GarbeNix.Reporting.Statements;
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("Send Completion (with result)")]
	[UnitShortTitle("Send Completion")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix/Reporting")]
	[TypeIcon(typeof(PorticoHelper))]
	internal sealed class SendCompletionWithResultNode : Unit
	{
		[DoNotSerialize]
		[PortLabelHidden]
		public ControlInput Send;

		[DoNotSerialize]
		public ValueInput Result;

		[DoNotSerialize]
		[PortLabelHidden]
		public ControlOutput OnSent;

		[DoNotSerialize]
		public ValueOutput Success;

		private bool _sendSuccess;

		/// <inheritdoc/>
		protected override void Definition()
		{
			Send = ControlInputCoroutine(nameof(Send), SendStatement);
			// Unlike the inputs of SendCompletionNode, this input has no default value.
			Result = ValueInput<Reporting.Statements.Result>(nameof(Result));
			OnSent = ControlOutput(nameof(OnSent));
			Success = ValueOutput(nameof(Success), _ => _sendSuccess);
			Succession(Send, OnSent);
		}

		private IEnumerator SendStatement(Flow flow)
		{
			var result = flow.GetValue<Reporting.Statements.Result>(Result);
			var task = Reporting.PorticoReporting.SendCompletionAsync(result);

			while (!task.IsCompleted)
			{
				yield return null;
			}

			// Read only after the task has completed, so reading Result does not block the main
			// thread.
			_sendSuccess = task.Result;
			yield return OnSent;
		}
	}
}
