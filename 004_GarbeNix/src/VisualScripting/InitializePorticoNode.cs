/*
 * Visual Scripting node that starts Portico initialization as a coroutine and waits frame by frame
 * for the task. It then leaves through OnInitialized, with Success set to the task's result.
 */
using System.Collections;
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
	[UnitTitle("Initialize Portico")]
	[UnitShortTitle("Initialize")]
	[UnitSubtitle("GarbeNix")]
	[UnitCategory("GarbeNix")]
	[TypeIcon(typeof(PorticoHelper))]
	internal sealed class InitializePorticoNode : Unit
	{
		[DoNotSerialize]
		[PortLabelHidden]
		public ControlInput Initialize;

		[DoNotSerialize]
		[PortLabelHidden]
		public ControlOutput OnInitialized;

		[DoNotSerialize]
		public ValueOutput Success;

		/// <summary>
		/// Kept on the node instance, so Success reads the result of the latest completed run.
		/// </summary>
		private bool _result;

		/// <inheritdoc/>
		protected override void Definition()
		{
			Initialize = ControlInputCoroutine(nameof(Initialize), RunAsync);
			OnInitialized = ControlOutput(nameof(OnInitialized));
			Success = ValueOutput(nameof(Success), _ => _result);
			Succession(Initialize, OnInitialized);
			Assignment(Initialize, Success);
		}

		private IEnumerator RunAsync(Flow flow)
		{
			var initializeTask = Portico.InitializeAsync();
			// Polling IsCompleted each frame avoids blocking the main thread.
			while (!initializeTask.IsCompleted)
			{
				yield return null;
			}
			_result = initializeTask.Result;
			yield return OnInitialized;
		}
	}
}
