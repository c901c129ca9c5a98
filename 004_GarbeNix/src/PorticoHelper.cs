using UnityEngine;
using UnityEngine.Events;

namespace GarbeNix
{
	/// <summary>
	/// Helper component for setting up the Portico SDK
	/// and sending information to the Portico platform.
	/// </summary>
	[DisallowMultipleComponent]
	[AddComponentMenu("GarbeNix/Portico Helper")]
	public class PorticoHelper : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("Initialize the Portico SDK on Awake.")]
		private bool _initializeOnAwake = true;

		[Header("Events")]
		[SerializeField]
		[Tooltip("Event fired upon successful initialization of the Portico SDK.")]
		public UnityEvent OnSuccess = new UnityEvent();
		[SerializeField]
		[Tooltip("Event fired upon an unsuccessful initialization of the Portico SDK.")]
		public UnityEvent OnFailure = new UnityEvent();

		private bool _listenersRegistered = false;

		/// <summary>
		/// Indicates whether the Portico SDK is available to the application.
		/// </summary>
		public bool IsAvailable => Portico.IsAvailable;

		/// <summary>
		/// Indicates whether the Portico SDK has been initialized.
		/// </summary>
		public bool IsInitialized => Portico.IsInitialized;

		/// <summary>
		/// The module name associated with both your account and XR application.
		/// </summary>
		public string ModuleName => Portico.ModuleName;

		/// <summary>
		/// HTTP(s) reporting interface.
		/// </summary>
		public Reporting.Statements.IModule Module => Reporting.PorticoReporting.Module;

		/// <inheritdoc/>
		protected virtual void Awake()
		{
			// Setting this to false leaves initialization to an explicit Initialize call.
			if (_initializeOnAwake) Initialize();
		}

		/// <summary>
		/// Initializes the Portico SDK and prepares the HTTP(s) statement module.
		/// </summary>
		[ContextMenu("Initialize")]
		public void Initialize()
		{
			if (Portico.IsInitialized)
			{
				Debug.LogWarning("The Portico SDK is already initialized.", this);
				return;
			}

			// Listeners are registered before starting so a quick result still reaches OnSuccess
			// or OnFailure.
			RegisterListeners(true);
			Portico.Initialize();
		}

		/// <summary>
		/// Begins sending statement request(s) to Portico.
		/// </summary>
		public void SendCompletion(bool success)
		{
			// The completion is always reported as completed; only the success flag comes from the
			// caller.
			Reporting.PorticoReporting.SendCompletion(true, success);
		}

		/// <inheritdoc/>
		/// <remarks>
		/// Callbacks will be registered upon event enable.
		/// </remarks>
		protected virtual void OnEnable()
		{
			RegisterListeners(true);
		}

		/// <inheritdoc/>
		/// <remarks>
		/// Callbacks will be deregistered upon event disable.
		/// </remarks>
		protected virtual void OnDisable()
		{
			RegisterListeners(false);
		}

		private void RegisterListeners(bool register)
		{
			// The flag makes repeated registration or removal a no-op, so OnEnable after
			// Initialize never subscribes twice.
			if (_listenersRegistered == register) return;

			if (register)
			{
				Portico.OnInitialized += OnInitialized;
			}
			else
			{
				Portico.OnInitialized -= OnInitialized;
			}

			_listenersRegistered = register;
		}

		private void OnInitialized(bool success)
		{
			if (success)
			{
				OnSuccess?.Invoke();
			}
			else
			{
				OnFailure?.Invoke();
			}
		}
	}
}
