using UnityEngine;

namespace GarbeNix
{
	/// <summary>
	/// Yields until Portico is initialized.
	/// </summary>
	public sealed class WaitForPortico : CustomYieldInstruction
	{
		private readonly double _timeout;

		/// <summary>
		/// Initializes yield instruction, waits for Portico to be initialized using `GarbeNix.Portico.IsInitialized`.
		/// </summary>
		/// <example>
		///		<para>Typical usage:</para>
		///		<code>
		///		// Wait indefinitely until Portico is initialized.
		///		yield return new WaitForPortico();
		///		</code>
		/// </example>
		public WaitForPortico()
		{
			// A negative timeout means wait with no limit.
			_timeout = -1d;
		}

		/// <summary>
		/// Initializes yield instruction, waits for Portico to be initialized using `GarbeNix.Portico.IsInitialized`.
		/// </summary>
		/// <param name="timeout">Maximum duration (in seconds) to wait until resuming the coroutine.</param>
		/// <example>
		///		<para>Typical usage:</para>
		///		<code>
		///		// Wait for 15 seconds for Portico to be initialized.
		///		yield return new WaitForPortico(15f);
		///		</code>
		/// </example>
		public WaitForPortico(float timeout)
		{
			var time = Time.realtimeSinceStartupAsDouble;
			// The deadline is absolute real time; for example, created at 10 s with a 15 s timeout
			// it ends at 25 s.
			_timeout = time + timeout;
		}

		/// <inheritdoc/>
		/// <remarks>
		///	Waits until Portico is initialized unless a timeout has elapsed.
		/// </remarks>
		public override bool keepWaiting
		{
			get
			{
				// A timeout of zero or less given at time zero also means waiting with no limit.
				if (_timeout <= 0) return !Portico.IsInitialized;
				// After the deadline the coroutine resumes even if Portico is still uninitialized.
				if (Time.realtimeSinceStartupAsDouble > _timeout) return false;
				return !Portico.IsInitialized;
			}
		}
	}
}
