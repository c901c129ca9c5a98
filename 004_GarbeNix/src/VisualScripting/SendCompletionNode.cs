/*
 * Node that sends a completion statement built from the Completed and Success inputs, both true
 * unless connected or set. It waits frame by frame for the send task, then exits through OnSent,
 * with the port labeled Success holding the task's result.
 */
using System.Collections;
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("Send Completion")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix/Reporting")]
	[TypeIcon(typeof(PorticoHelper))]
	internal sealed class SendCompletionNode : Unit
	{
		[DoNotSerialize]
		[PortLabelHidden]
		public ControlInput Send;

		[DoNotSerialize]
		public ValueInput Completed;

		[DoNotSerialize]
		public ValueInput Success;

		[DoNotSerialize]
		[PortLabelHidden]
		public ControlOutput OnSent;

		[DoNotSerialize]
		[PortLabel("Success")]
		public ValueOutput SendSuccess;

		/// <summary>
		/// Stored per node instance; holds the result of the last finished send.
		/// </summary>
		private bool _sendSuccess;

		/// <inheritdoc/>
		protected override void Definition()
		{
			Send = ControlInputCoroutine(nameof(Send), SendStatement);
			Completed = ValueInput(nameof(Completed), true);
			Success = ValueInput(nameof(Success), true);
			OnSent = ControlOutput(nameof(OnSent));
			SendSuccess = ValueOutput(nameof(SendSuccess), _ => _sendSuccess);
			Succession(Send, OnSent);
		}

		private IEnumerator SendStatement(Flow flow)
		{
			var completed = flow.GetValue<bool>(Completed);
			var success = flow.GetValue<bool>(Success);
			// Inputs are read once at entry, so later changes to them do not affect this send.
			var task = Reporting.PorticoReporting.SendCompletionAsync(completed, success);

			while (!task.IsCompleted)
			{
				yield return null;
			}

			_sendSuccess = task.Result;
			yield return OnSent;
		}
	}
}
