/*
 * Tracks each particle of the ParticleSystem on the same GameObject from frame to frame and raises
 * events for births, deaths and per-particle conditions: time lived, distance traveled, size,
 * speed, remaining lifetime, distance to a transform, every frame, or a custom test. Each dispatch
 * reads the particles and their Custom1 data and tags new particles with an ID stored in Custom1.
 * It keeps one ParticleInfoItem per ID in particleInfo and evaluates that particle's
 * EventTriggerState list. It then writes the data back and sweeps particles whose IDs were not
 * seen. Trigger descriptors are shared, registered by uid in triggerReference, while each particle
 * keeps its own state per trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Text;
using Debug = UnityEngine.Debug;
using ValriFen.Participle.Utilities;

namespace ValriFen.Participle
{
	/// <summary>
	/// MonoBehaviour that must share its GameObject with a ParticleSystem. The dispatch methods
	/// pass data through the work* fields, so each relies on its caller having set workParticle or
	/// workInfoItem first.
	/// </summary>
	public class ParticleEventDispatcher : MonoBehaviour
	{
		/// <summary>
		/// Picks which of Update or LateUpdate runs DispatchUpdate; the other callback does
		/// nothing.
		/// </summary>
		public enum DispatchTime { Update, LateUpdate };

		#region Nested Classes
		// Contains the events collection and related data for an event trigger
		[Serializable]
		public class EventTrigger
		{
			public string name;
			/// <summary>
			/// Assigned from GetNextTriggerUid; for inspector-defined global triggers Awake
			/// overwrites any serialized value.
			/// </summary>
			public int uid;
			public EventTriggerType type;
			public EventTriggerMode mode;
			/// <summary>
			/// Set true only by Awake for inspector triggers, so
			/// RemoveAllNonPersistentEventListeners leaves their handlers in place.
			/// </summary>
			public bool isPersistent;
			/// <summary>
			/// A global descriptor is shared by every particle's state, so removing one particle's
			/// state never strips its listeners.
			/// </summary>
			public bool isGlobal;

			/// <summary>
			/// Target values; CreateEventTrigger writes only the one matching type and leaves the
			/// rest at 0.
			/// </summary>
			public float timeLived;
			public float distanceTraveled;
			public float size;
			public float remainingLifetime;
			public float distanceTo;
			/// <summary>
			/// Only DistanceTo uses this; EvaluateDistanceToTrigger reads its world position on
			/// each evaluation.
			/// </summary>
			public Transform distanceToTarget;
			/// <summary>
			/// Set only by the Custom constructor; it decides whether the handlers run for a
			/// particle.
			/// </summary>
			public CustomTriggerEvent customEvaluator;
			public float speed;

			/// <summary>
			/// Width of the firing window: a half-open range above or below the target for time,
			/// distance and remaining-lifetime triggers, a ± band for size, speed and distance-to.
			/// </summary>
			public float toleranceFloat;

			public EventTriggerRepeatCount repeatCountType;
			/// <summary>
			/// 0 means unlimited in EvaluateTriggerConditions; OneShot helpers pass 1.
			/// </summary>
			public uint triggerLimit;
			public float increment;
			public float decrement;

			/// <summary>
			/// Invoked with the shared workConditionalInfo whenever the trigger fires; cleanup may
			/// set it to null, after which the trigger no longer fires or counts.
			/// </summary>
			public ParticleConditionalEvent eventHandlers;

			/// <summary>
			/// Builds a value-based trigger; delta becomes increment or decrement according to
			/// mode.
			/// </summary>
			public EventTrigger( EventTriggerType type, EventTriggerMode mode, float targetValue, float delta, uint triggerLimit, float tolerance, Transform targetTransform, UnityAction<ParticleConditionalInfo> call, string name, int uid )
			{							
				CreateEventTrigger( type, mode, targetValue, delta, triggerLimit, tolerance, targetTransform, call, name, uid );
			}
				
			/// <summary>
			/// Builds a Custom trigger. CreateEventTrigger runs first because it resets
			/// customEvaluator to null; the evaluator event is created afterward, so swapping these
			/// steps would lose it.
			/// </summary>
			public EventTrigger( EventTriggerType type, EventTriggerMode mode, UnityAction<CustomTriggerInfo> evaluator, UnityAction<ParticleConditionalInfo> call, string name, int uid )
			{
				CreateEventTrigger( type, mode, 0f, 0f, 0, 0f, null, call, name, uid );
				customEvaluator = new CustomTriggerEvent();
				customEvaluator.AddListener( evaluator );
			}

			/// <summary>
			/// Shared setup for both constructors. Only the target field that matches type receives
			/// targetValue: a Size trigger with target 2 sets size = 2 and leaves timeLived, speed
			/// and the others at 0. Frame and Custom match no case and keep every target at 0.
			/// </summary>
			private void CreateEventTrigger( EventTriggerType type, EventTriggerMode mode, float targetValue, float delta, uint triggerLimit, float tolerance, Transform targetTransform, UnityAction<ParticleConditionalInfo> call, string name, int uid )
			{
				this.type = type;
				this.mode = mode;

				switch (this.type) {
					case EventTriggerType.TimeLived:
						this.timeLived = targetValue;
						break;
					case EventTriggerType.DistanceTraveled:
						this.distanceTraveled = targetValue;
						break;
					case EventTriggerType.Size:
						this.size = targetValue;
						break;
					case EventTriggerType.RemainingLifetime:
						this.remainingLifetime = targetValue;
						break;
					case EventTriggerType.DistanceTo:
						this.distanceTo = targetValue;
						this.distanceToTarget = targetTransform;
						break;
					case EventTriggerType.Speed:
						this.speed = targetValue;
						break;
				}

				// OneShot and Repeat ignore delta; RepeatByIncrement stores it as increment and
				// RepeatByDecrement as decrement, leaving the other at 0. A mode with no case
				// here, such as None, leaves both at 0.
				switch (this.mode) {
					case EventTriggerMode.OneShot:
						this.increment = 0f;
						this.decrement = 0f;
						break;
					case EventTriggerMode.Repeat:
						this.increment = 0f;
						this.decrement = 0f;
						break;
					case EventTriggerMode.RepeatByIncrement:
						this.increment = delta;
						this.decrement = 0f;
						break;
					case EventTriggerMode.RepeatByDecrement:
						this.increment = 0f;
						this.decrement = delta;
						break;
				}

				// A limit of 0 is recorded as RepeatInfinite and any other value as
				// RepeatForCount; Awake relies on this pairing when it normalizes inspector
				// triggers.
				this.triggerLimit = triggerLimit;
				if (triggerLimit == 0) {
					this.repeatCountType = EventTriggerRepeatCount.RepeatInfinite;
				} else {
					this.repeatCountType = EventTriggerRepeatCount.RepeatForCount;
				}

				this.toleranceFloat = tolerance;
				this.name = name;
				this.uid = uid;

				// Each descriptor owns a fresh event holding only the given call, and isPersistent
				// starts false, so cleanup will strip these handlers.
				this.eventHandlers = new ParticleConditionalEvent();
				this.eventHandlers.AddListener( call );
				this.customEvaluator = null;
				this.isPersistent = false;
			}
		}

		// Other classes
		// Used internally to store current evaluation info for a trigger
		private class EventTriggerState
		{
			public enum LoopState { Running, Complete };
			/// <summary>
			/// Shared descriptor; several particles' states can reference the same EventTrigger,
			/// while the fields below are kept per particle.
			/// </summary>
			public EventTrigger triggerDescriptor;
			public int numTimesTriggered;
			/// <summary>
			/// Target currently awaited. It starts at the descriptor's target and, in
			/// RepeatByIncrement or RepeatByDecrement mode, moves by whole multiples of deltaFloat
			/// after each firing.
			/// </summary>
			public float nextTriggerFloat;
			public float deltaFloat;
			/// <summary>
			/// Latch for the band triggers (Size, Speed, DistanceTo): set when one fires inside the
			/// band and cleared once the value leaves it, so a value that lingers in the band fires
			/// only once per entry.
			/// </summary>
			public bool waitingForNonEquality;
			/// <summary>
			/// Running total of Stopwatch ticks spent in this trigger's handlers for this particle;
			/// the dashboard divides it by numTimesTriggered.
			/// </summary>
			public double ticksInEventHandlers;
		}

		// Used to collect all info the dispatcher has on a single particle
		private class ParticleInfoItem
		{
			/// <summary>
			/// Starts true; SetEventDispatch flips it and keeps numParticlesDispatchDisabled in
			/// step. When false, trigger evaluation and the death event are skipped, but time,
			/// distance and attachments still update.
			/// </summary>
			public bool dispatchEvents = true;
			/// <summary>
			/// Mark-and-sweep flag: set true whenever the particle is seen in a dispatch and reset
			/// to false by ProcessDeadParticles, so an item still false at the sweep was absent
			/// from this frame's particle array.
			/// </summary>
			public bool keep;
			/// <summary>
			/// Struct copy from the latest dispatch; death events and velocity lookups read this
			/// copy.
			/// </summary>
			public ParticleSystem.Particle particle;
			/// <summary>
			/// Grows by Time.deltaTime on each dispatch after birth, so it stops while dispatch is
			/// off.
			/// </summary>
			public float timeLived;
			/// <summary>
			/// Sum of straight steps between consecutive dispatch positions, in the particle
			/// system's own position space.
			/// </summary>
			public float distanceTraveled;
			public List<EventTriggerState> triggerStates;
			/// <summary>
			/// Null until the first attachment is added.
			/// </summary>
			public List<GOAttachment> attachments;
			public Vector3 prevPosition = Vector3.zero;
			/// <summary>
			/// Starts as the defaultClientData reference at birth; later calls to
			/// SetDefaultClientData do not reach particles already born.
			/// </summary>
			public ParticleInfoClientData clientData;
			/// <summary>
			/// Keyed client data, emptied when the particle dies.
			/// </summary>
			public Dictionary<string, ParticleInfoClientData> clientDataDict;
		}
		#endregion

		#region Declarations
		/// <summary>
		/// Scratch lists reused each time a dashboard dropdown is rebuilt.
		/// </summary>
		private List<string> particleIdOptionsList = new List<string>();
		private List<string> triggerOptionsList = new List<string>();

		/// <summary>
		/// Sorts particle ID labels by numeric value for the dashboard.
		/// </summary>
		private NumericStringComparer nsc = new NumericStringComparer();
		
		[Tooltip( "Whether or not the dispatcher is enabled. When disabled, all particle tracking and dispatch is off." )]
		public bool doDispatch = true;

		[Tooltip( "When to perform event dispatch. LateUpdate is recommended to ensure better tracking with object positions. Defaults to Update for backwards compatibility." )]
		public DispatchTime dispatchTime = DispatchTime.Update;

		[Tooltip( "Whether or not the dispatcher should clean up when its game object is disabled." )]
		public bool cleanupOnDisable = false;

		/// <summary>
		/// Set by AttachDashboard and DetachDashboard; while true, every DispatchUpdate refreshes
		/// the dashboard, even with dispatch off.
		/// </summary>
		[HideInInspector]
		public bool showDashboard;

		/// <summary>
		/// Triggers copied into each new particle. Inspector entries get uids in Awake; runtime
		/// ones arrive through AddGlobalTrigger.
		/// </summary>
		[HideInInspector]
		public List<EventTrigger> globalTriggers = new List<EventTrigger>();

		/// <summary>
		/// Raised once per particle at first sight and at removal, with reused info objects.
		/// </summary>
		public ParticleBirthEvent birthEvent;
		public ParticleDeathEvent deathEvent;

		/// <summary>
		/// Raised around each dispatch's particle loop, start before any particle and end after the
		/// last.
		/// </summary>
		public DispatcherFrameStartEvent dispatchStartEvent;
		public DispatcherFrameEndEvent dispatchEndEvent;

		private ParticleSystem partSystem;
		/// <summary>
		/// Allocated once in Awake at main.maxParticles so GetParticles can fill it each dispatch;
		/// index i matches customParticleData[i].
		/// </summary>
		private ParticleSystem.Particle[] particles;
		/// <summary>
		/// Custom1 stream; x and y carry the dispatcher's ID tag for each particle.
		/// </summary>
		private List<Vector4> customParticleData = new List<Vector4>();

		/// <summary>
		/// Count from the last GetParticles call; only the first numParticles entries of particles
		/// are valid.
		/// </summary>
		private int numParticles;
		/// <summary>
		/// Scratch holding the ID decoded in ProcessExistingParticle.
		/// </summary>
		private uint particleID;
		/// <summary>
		/// IDs start at 1, and Custom1.x below 1 means untagged. The counter is never reset, not
		/// even by ClearAllCustomData, so IDs stay unique for the dispatcher's life.
		/// </summary>
		private uint nextParticleID = 1;
		
		/// <summary>
		/// Fixed uids for the non-trigger events. Trigger uids start above them because
		/// nextTriggerUid begins at 256 and is pre-incremented, making the first trigger 257.
		/// </summary>
		const int frame_start_event_uid = 1;
		const int frame_end_event_uid = 2;
		const int birth_event_uid = 128;
		const int death_event_uid = 129;

		private int nextTriggerUid = 256;

		/// <summary>
		/// Every registered descriptor by uid; cleanup walks it to strip listeners.
		/// </summary>
		private Dictionary<int, EventTrigger> triggerReference;
		/// <summary>
		/// Tracking data per particle, keyed by the ID stored in Custom1.
		/// </summary>
		private Dictionary<uint, ParticleInfoItem> particleInfo;
		/// <summary>
		/// Equals the number of entries in particleInfo; numParticlesDeceased below only grows.
		/// </summary>
		private int numParticlesLiving;
		private int numParticlesDeceased;
		private int numParticlesDispatchDisabled;
		/// <summary>
		/// Scratch list of IDs to remove, filled first because particleInfo cannot change while its
		/// keys are being enumerated.
		/// </summary>
		private List<uint> deadParticles;

		/// <summary>
		/// Info objects reused for every event of their kind and re-initialized before each Invoke,
		/// so a handler must copy out any value it needs after returning.
		/// </summary>
		private DispatcherFrameStartInfo workFrameStartInfo = new DispatcherFrameStartInfo();
		private DispatcherFrameEndInfo workFrameEndInfo = new DispatcherFrameEndInfo();
		private ParticleDeathInfo workDeathInfo = new ParticleDeathInfo();
		private ParticleBirthInfo workBirthInfo = new ParticleBirthInfo();
		private ParticleConditionalInfo workConditionalInfo = new ParticleConditionalInfo();
		private CustomTriggerInfo workCustomTriggerInfo = new CustomTriggerInfo();

		/// <summary>
		/// Work fields shared between DispatchUpdate and the methods it calls, avoiding
		/// per-particle allocation.
		/// </summary>
		private ParticleSystem.Particle workParticle;
		private ParticleInfoItem workInfoItem;
		private EventTriggerState workTriggerState;
		/// <summary>
		/// When true, DispatchUpdate writes particles back with SetParticles, so edits handlers
		/// make through the particles array take effect.
		/// </summary>
		private bool doParticleArrayUpdate = true;

		/// <summary>
		/// Reset and restarted around each handler call to time listeners alone.
		/// </summary>
		private Stopwatch eventHandlerTimer;
		/// <summary>
		/// ID of the particle whose triggers are being iterated, or -1. AddParticleTrigger and
		/// RemoveParticleTrigger queue changes for this ID instead of touching the list under
		/// enumeration.
		/// </summary>
		private int triggerEvalParticleID = -1;

		private ParticleInfoClientData defaultClientData;
		/// <summary>
		/// Deferred additions and removals for the particle in triggerEvalParticleID, applied once
		/// its trigger loop ends.
		/// </summary>
		private List<EventTriggerState> triggerStatesQueue;
		private List<int> triggerUidQueue;

		#region Dashboard Declarations
		/// <summary>
		/// Dashboard widget references, filled by InitDashboard and used only after it has run.
		/// </summary>
		private Button db_pause;
		private Button db_play;
		private Text db_pauseText;
		private Text db_playText;
		private Animator db_pauseButtonAnim;
		private Animator db_playButtonAnim;
		private Text db_numLivingText;
		private Text db_numDeceasedText;
		private Text db_numDispatchDisabledText;
		private DashboardDropdown db_particleIdDropdown;
		private Toggle db_dispatchToggle;
		private Text db_timeLivedText;
		private Text db_distanceTraveledText;
		/// <summary>
		/// Particle selected in the dashboard; 0 means none, since tags start at 1.
		/// </summary>
		private uint db_ParticleID;
		private DashboardDropdown db_triggerMonDropdown;
		/// <summary>
		/// Trigger state shown in the monitor, or null when 'none' is selected.
		/// </summary>
		private EventTriggerState db_triggerState;
		private Transform db_contentPane;
		private Text db_triggerTypeText;
		private Text db_triggerModeText;
		private Text db_triggerTargetLabel;
		private Text db_triggerTargetValue;
		private Text db_triggerTargetTransformLabel;
		private Text db_triggerTargetTransformValue;
		private Text db_triggerDeltaLabel;
		private Text db_triggerDeltaValue;
		private Text db_triggerLimitValue;
		private Text db_triggerToleranceValue;
		private Text db_numTimesTriggeredValue;
		private Text db_nextTriggerLabel;
		private Text db_nextTriggerValue;
		private Text db_numEventHandlersValue;
		private Text db_avgTicksInHandlersValue;
		private bool db_Initialized = false;
		/// <summary>
		/// Remembered so AttachDashboard can restore the pause state when the dashboard is
		/// reattached.
		/// </summary>
		private bool db_Paused = false;
		private double avgTicksInHandler = 0;
		#endregion
		#endregion

		#region Dashboard Interface
		/// <summary>
		/// Finds the scene object named Participle Dashboard and caches each widget by searching
		/// its descendants by name with FindDeepChild, then selects no particle. The names here
		/// must match the dashboard's hierarchy.
		/// </summary>
		private void InitDashboard()
		{
			Transform db_mainPanel = GameObject.Find( "Participle Dashboard" ).transform;
			if (db_mainPanel == null) {
				print( "dashboard not found!" );
			}
				
			// Set before the lookups so AttachDashboard performs this search only once.
			db_Initialized = true;
			db_pause = db_mainPanel.FindDeepChild( "Button - Pause" ).GetComponent<Button>();
			db_pauseText = db_pause.transform.FindDeepChild( "Text - Pause" ).GetComponent<Text>();
			db_pauseButtonAnim = db_pause.gameObject.GetComponent<Animator>();
			db_play = db_mainPanel.FindDeepChild( "Button - Play" ).GetComponent<Button>();
			db_playText = db_play.transform.FindDeepChild( "Text - Play" ).GetComponent<Text>();
			db_playButtonAnim = db_play.gameObject.GetComponent<Animator>();
			db_numLivingText = db_mainPanel.FindDeepChild( "Text - Num Living Value" ).GetComponent<Text>();
			db_numDeceasedText = db_mainPanel.FindDeepChild( "Text - Num Deceased Value" ).GetComponent<Text>();
			db_numDispatchDisabledText = db_mainPanel.FindDeepChild( "Text - Num Dispatch Disabled Value" ).GetComponent<Text>();
			db_dispatchToggle = db_mainPanel.FindDeepChild( "Toggle - Dispatch Events" ).GetComponent<Toggle>();
			db_timeLivedText = db_mainPanel.FindDeepChild( "Text - Time Lived Value" ).GetComponent<Text>();
			db_distanceTraveledText = db_mainPanel.FindDeepChild( "Text - Distance Traveled Value" ).GetComponent<Text>();
			db_particleIdDropdown = db_mainPanel.FindDeepChild( "Dropdown - Particle ID" ).GetComponent<DashboardDropdown>();
			db_triggerMonDropdown = db_mainPanel.FindDeepChild( "Dropdown - Trigger Monitor" ).GetComponent<DashboardDropdown>();
			db_contentPane = db_mainPanel.FindDeepChild( "Content - Trigger Monitor" );
			db_triggerTypeText = db_mainPanel.FindDeepChild( "Text - Trigger Type Value" ).GetComponent<Text>();
			db_triggerModeText = db_mainPanel.FindDeepChild( "Text - Trigger Mode Value" ).GetComponent<Text>();
			db_triggerTargetLabel = db_mainPanel.FindDeepChild( "Text - Target Label" ).GetComponent<Text>();
			db_triggerTargetValue = db_mainPanel.FindDeepChild( "Text - Target Value" ).GetComponent<Text>();
			db_triggerTargetTransformLabel = db_mainPanel.FindDeepChild( "Text - Target Transform Label" ).GetComponent<Text>();
			db_triggerTargetTransformValue = db_mainPanel.FindDeepChild( "Text - Target Transform Value" ).GetComponent<Text>();
			db_triggerDeltaLabel = db_mainPanel.FindDeepChild( "Text - Delta Label" ).GetComponent<Text>();
			db_triggerDeltaValue = db_mainPanel.FindDeepChild( "Text - Delta Value" ).GetComponent<Text>();
			db_triggerLimitValue = db_mainPanel.FindDeepChild( "Text - Trigger Limit Value" ).GetComponent<Text>();
			db_triggerToleranceValue = db_mainPanel.FindDeepChild( "Text - Tolerance Value" ).GetComponent<Text>();
			db_numTimesTriggeredValue = db_mainPanel.FindDeepChild( "Text - Num Times Triggered Value" ).GetComponent<Text>();
			db_nextTriggerLabel = db_mainPanel.FindDeepChild( "Text - Next Trigger Label" ).GetComponent<Text>();
			db_nextTriggerValue = db_mainPanel.FindDeepChild( "Text - Next Trigger Value" ).GetComponent<Text>();
			db_numEventHandlersValue = db_mainPanel.FindDeepChild( "Text - Num Event Handlers Value" ).GetComponent<Text>();
			db_avgTicksInHandlersValue = db_mainPanel.FindDeepChild( "Text - Ticks In Handlers Value" ).GetComponent<Text>();

			db_ParticleID = 0;
			db_particleIdDropdown.value = 0;
		}

		/// <summary>
		/// Subscribes the dashboard widgets, rebuilds both dropdowns, selects 'none' in each, and
		/// replays the stored pause state so the buttons match doDispatch. Pair each call with
		/// DetachDashboard, since AddListener registers a listener again each time it is called.
		/// </summary>
		public void AttachDashboard()
		{
			if (!db_Initialized) {
				InitDashboard();
			}

			db_pause.onClick.AddListener( DashboardPause );
			db_play.onClick.AddListener( DashboardPlay );
			db_particleIdDropdown.dropdownOpenEvent.AddListener( RefreshDashboardParticleIdDropdown );
			db_particleIdDropdown.onValueChanged.AddListener( DashboardParticleIDChange );
			db_triggerMonDropdown.onValueChanged.AddListener( DashboardTriggerChange );
			db_triggerMonDropdown.dropdownOpenEvent.AddListener( RefreshDashboardTriggerDropdown );

			RefreshDashboardParticleIdDropdown( null );
			RefreshDashboardTriggerDropdown( null );

			db_particleIdDropdown.value = 0;
			db_triggerMonDropdown.value = 0;

			// DashboardPause or DashboardPlay also set doDispatch and pause or play the particle
			// system, not just the buttons.
			if (db_Paused) {
				DashboardPause();
			} else {
				DashboardPlay();
			}
			showDashboard = true;
		}

		/// <summary>
		/// Removes the listeners added by AttachDashboard and stops the per-dispatch refresh.
		/// </summary>
		public void DetachDashboard()
		{
			db_pause.onClick.RemoveListener( DashboardPause );
			db_play.onClick.RemoveListener( DashboardPlay );
			db_particleIdDropdown.dropdownOpenEvent.RemoveListener( RefreshDashboardParticleIdDropdown );
			db_particleIdDropdown.onValueChanged.RemoveListener( DashboardParticleIDChange );
			db_triggerMonDropdown.onValueChanged.RemoveListener( DashboardTriggerChange );
			db_triggerMonDropdown.dropdownOpenEvent.RemoveListener( RefreshDashboardTriggerDropdown );
			showDashboard = false;
		}

		/// <summary>
		/// Rebuilds the trigger monitor list for the selected particle. Option 0 is 'none'; the
		/// particle's states follow as a three-digit index and name, for example '002 MyTrigger'
		/// for triggerStates[2], so dropdown index n maps to triggerStates[n - 1].
		/// </summary>
		private void RefreshDashboardTriggerDropdown( PointerEventData eventData )
		{
			db_triggerMonDropdown.ClearOptions();
			triggerOptionsList.Clear();
			triggerOptionsList.Add( "none" );
			db_triggerMonDropdown.AddOptions( triggerOptionsList );

			// With no matching particle, including ID 0, only 'none' is offered.
			if (!particleInfo.ContainsKey( db_ParticleID )) {
				return;
			}
			// Only the scratch list is cleared; the dropdown keeps 'none' as option 0 and the
			// trigger names are appended after it.
			triggerOptionsList.Clear();
			StringBuilder triggerName = new StringBuilder( 256 );
			for (int i = 0; i < particleInfo[db_ParticleID].triggerStates.Count; i++) {
				triggerName.Length = 0;
				EventTriggerState ets = particleInfo[db_ParticleID].triggerStates[i];
				triggerName.Append( i.ToString( "D3" ) );
				triggerName.Append( " " );
				// Unnamed triggers are listed as 'No Name'.
				if (ets.triggerDescriptor.name != null && ets.triggerDescriptor.name != "") {
					triggerName.Append( ets.triggerDescriptor.name );
				} else {
					triggerName.Append( "No Name" );
				}
				triggerOptionsList.Add( triggerName.ToString() );
			}

			db_triggerMonDropdown.AddOptions( triggerOptionsList );
		}

		/// <summary>
		/// Rebuilds the particle ID list: 'none' first, then every tracked ID, including
		/// dispatch-disabled ones.
		/// </summary>
		public void RefreshDashboardParticleIdDropdown( PointerEventData eventData )
		{
			db_particleIdDropdown.ClearOptions();
			particleIdOptionsList.Clear();
			particleIdOptionsList.Add( "none" );
			db_particleIdDropdown.AddOptions( particleIdOptionsList );

			if (numParticlesLiving <= 0) {
				return;
			}
			particleIdOptionsList.Clear();
			foreach (uint particleKey in particleInfo.Keys) {
				string label = particleKey.ToString();
				particleIdOptionsList.Add( label );
			}
			// Numeric order puts '10' after '9' rather than after '1'.
			particleIdOptionsList.Sort( 0, particleIdOptionsList.Count, nsc );
			db_particleIdDropdown.AddOptions( particleIdOptionsList );
			db_particleIdDropdown.RefreshShownValue();
		}
				
		/// <summary>
		/// Shows the counters, then the selected particle's values. If that particle has died or
		/// none is selected, it resets both dropdowns to 'none' and hides the trigger panel.
		/// </summary>
		private void UpdateDashboard()
		{
			db_numLivingText.text = numParticlesLiving.ToString();
			db_numDeceasedText.text = numParticlesDeceased.ToString();
			db_numDispatchDisabledText.text = numParticlesDispatchDisabled.ToString();

			if (numParticlesLiving > 0 && particleInfo.ContainsKey(db_ParticleID)) {
				db_dispatchToggle.isOn = particleInfo[db_ParticleID].dispatchEvents;
				db_timeLivedText.text = particleInfo[db_ParticleID].timeLived.ToString("F2");
				db_distanceTraveledText.text = particleInfo[db_ParticleID].distanceTraveled.ToString("F2");
			} else {
				db_ParticleID = 0;
				db_particleIdDropdown.value = 0;
				db_triggerMonDropdown.value = 0;
				DashboardTriggerChange( 0 );
				db_dispatchToggle.isOn = false;
				db_timeLivedText.text = "0";
				db_distanceTraveledText.text = "0";
			}

			UpdateTriggerInfo();
		}

		private void UpdateTriggerInfo()
		{
			if (db_triggerState != null) {
				db_triggerTypeText.text = db_triggerState.triggerDescriptor.type.ToString();
				db_triggerModeText.text = db_triggerState.triggerDescriptor.mode.ToString();
				db_nextTriggerValue.text = db_triggerState.nextTriggerFloat.ToString();
				db_numTimesTriggeredValue.text = db_triggerState.numTimesTriggered.ToString();
				// GetPersistentEventCount counts only listeners set up in the inspector, not those
				// added with AddListener.
				db_numEventHandlersValue.text = db_triggerState.triggerDescriptor.eventHandlers.GetPersistentEventCount().ToString();

				// Mean ticks per firing: 3000 ticks over 4 firings shows 750.0. It stays 0 before
				// the first firing, so there is no division by zero.
				avgTicksInHandler = 0;
				if (db_triggerState.numTimesTriggered > 0) {
					avgTicksInHandler = db_triggerState.ticksInEventHandlers / db_triggerState.numTimesTriggered;
				}
				db_avgTicksInHandlersValue.text = avgTicksInHandler.ToString("F1");
			}
		}

		/// <summary>
		/// Applies SetActive to the object and then, recursively, to every descendant.
		/// </summary>
		private void SetEnableState( GameObject go, bool setting )
		{
			go.SetActive( setting );
			foreach (Transform child in go.transform) {
				SetEnableState( child.gameObject, setting );
			}
		}

		/// <summary>
		/// Stops both dispatch and the particle simulation. timeLived stops accumulating because
		/// DispatchUpdate skips all particle work while doDispatch is false.
		/// </summary>
		public void DashboardPause()
		{
			doDispatch = false;
			partSystem.Pause();
			db_pauseText.text = "Paused";
			db_pauseButtonAnim.Play( "Alert - Red" );
			db_playText.text = "Play";
			db_playButtonAnim.Play( "Normal" );
			db_Paused = true;
		}

		/// <summary>
		/// Resumes the simulation and dispatch and swaps the button highlights back.
		/// </summary>
		public void DashboardPlay()
		{
			doDispatch = true;
			partSystem.Play();
			db_pauseText.text = "Pause";
			db_pauseButtonAnim.Play( "Normal" );
			db_playText.text = "Playing";
			db_playButtonAnim.Play( "Alert - Green" );
			db_Paused = false;
		}

		/// <summary>
		/// Maps a particle dropdown choice to db_ParticleID. A label that does not parse, or names
		/// a particle no longer tracked, leaves the previous selection unchanged. The trigger
		/// monitor resets to 'none' because its options belong to the old particle.
		/// </summary>
		public void DashboardParticleIDChange( int index )
		{
			uint resultUint = 0;
			string id = db_particleIdDropdown.options[index].text;
			if (id == "none") {
				db_ParticleID = 0;
			} else {
				if (uint.TryParse( id, out resultUint )) {
					if (particleInfo.ContainsKey( resultUint )) {
						db_ParticleID = resultUint;
					}
				}
			}

			db_triggerMonDropdown.value = 0;
			DashboardTriggerChange( 0 );
		}

		/// <summary>
		/// Index 0 hides the trigger panel; index n shows triggerStates[n - 1] of the selected
		/// particle and sets which rows are visible. The target transform row is hidden first and
		/// only DistanceTo turns it back on.
		/// </summary>
		private void DashboardTriggerChange( int index )
		{
			if (index > 0) {
				db_triggerState = particleInfo[db_ParticleID].triggerStates[index - 1];
				SetEnableState( db_contentPane.gameObject, true );
				SetEnableState( db_triggerTargetTransformLabel.transform.parent.gameObject, false );
				switch (db_triggerState.triggerDescriptor.type) {
					case EventTriggerType.TimeLived:
						db_triggerTargetLabel.text = "Time";
						db_triggerTargetValue.text = db_triggerState.triggerDescriptor.timeLived.ToString();
						db_nextTriggerLabel.text = "Next Time";
						db_triggerLimitValue.text = db_triggerState.triggerDescriptor.triggerLimit.ToString();
						break;
					case EventTriggerType.DistanceTraveled:
						db_triggerTargetLabel.text = "Distance";
						db_triggerTargetValue.text = db_triggerState.triggerDescriptor.distanceTraveled.ToString();
						db_nextTriggerLabel.text = "Next Distance";
						db_triggerLimitValue.text = db_triggerState.triggerDescriptor.triggerLimit.ToString();
						break;
					case EventTriggerType.Size:
						db_triggerTargetLabel.text = "Size";
						db_triggerTargetValue.text = db_triggerState.triggerDescriptor.size.ToString();
						db_nextTriggerLabel.text = "Next Size";
						db_triggerLimitValue.text = db_triggerState.triggerDescriptor.triggerLimit.ToString();
						break;
					case EventTriggerType.RemainingLifetime:
						db_triggerTargetLabel.text = "Time";
						db_triggerTargetValue.text = db_triggerState.triggerDescriptor.remainingLifetime.ToString();
						db_nextTriggerLabel.text = "Next Time";
						db_triggerLimitValue.text = db_triggerState.triggerDescriptor.triggerLimit.ToString();
						break;
					case EventTriggerType.DistanceTo:
						db_triggerTargetLabel.text = "Distance";
						db_triggerTargetValue.text = db_triggerState.triggerDescriptor.distanceTo.ToString();
						db_nextTriggerLabel.text = "Next Distance";
						SetEnableState( db_triggerTargetTransformLabel.transform.parent.gameObject, true );
						db_triggerTargetTransformValue.text = db_triggerState.triggerDescriptor.distanceToTarget.name;
						db_triggerLimitValue.text = db_triggerState.triggerDescriptor.triggerLimit.ToString();
						break;
					case EventTriggerType.Frame:
						// Frame and Custom have no target, limit or tolerance to show, so those
						// rows are hidden.
						SetEnableState( db_triggerTargetValue.transform.parent.gameObject, false );
						SetEnableState( db_nextTriggerLabel.transform.parent.gameObject, false );
						SetEnableState( db_triggerLimitValue.transform.parent.gameObject, false );
						SetEnableState( db_triggerToleranceValue.transform.parent.gameObject, false );
						break;
					case EventTriggerType.Custom:
						SetEnableState( db_triggerTargetValue.transform.parent.gameObject, false );
						SetEnableState( db_nextTriggerLabel.transform.parent.gameObject, false );
						SetEnableState( db_triggerLimitValue.transform.parent.gameObject, false );
						SetEnableState( db_triggerToleranceValue.transform.parent.gameObject, false );
						break;
					default:
						db_nextTriggerLabel.text = "Next ?";
						db_nextTriggerValue.text = "----";
						break;
				}

				// The next-target and delta rows matter only for the incremental modes, so they
				// are hidden here and shown again just for RepeatByIncrement and
				// RepeatByDecrement.
				SetEnableState( db_nextTriggerLabel.transform.parent.gameObject, false );
				SetEnableState( db_triggerDeltaLabel.transform.parent.gameObject, false );
				if (db_triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByIncrement) {
					SetEnableState( db_nextTriggerLabel.transform.parent.gameObject, true );
					SetEnableState( db_triggerDeltaLabel.transform.parent.gameObject, true );
					db_triggerDeltaLabel.text = "Increment";
					db_triggerDeltaValue.text = db_triggerState.triggerDescriptor.increment.ToString();
				} else if (db_triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByDecrement) {
					SetEnableState( db_nextTriggerLabel.transform.parent.gameObject, true );
					SetEnableState( db_triggerDeltaLabel.transform.parent.gameObject, true );
					db_triggerDeltaLabel.text = "Decrement";
					db_triggerDeltaValue.text = db_triggerState.triggerDescriptor.decrement.ToString();
				}
				db_triggerToleranceValue.text = db_triggerState.triggerDescriptor.toleranceFloat.ToString();
			} else {
				db_triggerState = null;
				SetEnableState( db_contentPane.gameObject, false );
			}
		}
		#endregion

		#region Public Interface
		public ParticleSystem GetParticleSystem()
		{
			return partSystem;
		}

		/// <summary>
		/// Replaces the single client data object of a tracked particle; unknown IDs are ignored.
		/// </summary>
		public void SetClientData( uint particleID, ParticleInfoClientData clientData )
		{
			if (particleInfo.ContainsKey( particleID )) {
				particleInfo[particleID].clientData = clientData;
			}
		}

		/// <summary>
		/// Null for an unknown ID, or when neither a default nor a set value exists.
		/// </summary>
		public ParticleInfoClientData GetClientData( uint particleID )
		{
			if (particleInfo.ContainsKey( particleID )) {
				return (particleInfo[particleID].clientData);
			} else {
				return null;
			}
		}

		/// <summary>
		/// Reaches only particles born after the call, since each new item copies this reference at
		/// birth.
		/// </summary>
		public void SetDefaultClientData( ParticleInfoClientData defaultClientData )
		{
			this.defaultClientData = defaultClientData;
		}

		/// <summary>
		/// Adds or overwrites one keyed entry for a tracked particle; the dictionary is cleared
		/// when the particle dies.
		/// </summary>
		public void SetClientDataByKey( uint particleID, string key, ParticleInfoClientData clientData )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if (particleInfo[particleID].clientDataDict.ContainsKey( key )) {
					particleInfo[particleID].clientDataDict[key] = clientData;
				} else {
					particleInfo[particleID].clientDataDict.Add( key, clientData );
				}
			}
		}

		/// <summary>
		/// Returns null when the particle or the key is missing.
		/// </summary>
		public ParticleInfoClientData GetClientDataByKey( uint particleID, string key )
		{
			if (particleInfo.ContainsKey( particleID ) && particleInfo[particleID].clientDataDict.ContainsKey( key )) {
				return (particleInfo[particleID].clientDataDict[key]);
			} else {
				return null;
			}
		}

		#region Attachments
		/// <summary>
		/// Attachment types.
		/// Position - Attached go stays at an offset from the particle position.
		/// Follower - Attached go follows some distance away from the particle. Uses smoothing to avoid jerkiness. Also can be configured to align in the direction the particle is traveling.
		/// </summary>
		private enum AttachmentType { Position, Follower }
		/// <summary>
		/// Stored in a List by value, so ProcessExistingParticle copies each element, updates it
		/// and writes it back.
		/// </summary>
		private struct GOAttachment
		{
			public AttachmentType type;
			public GameObject go;
			public Vector3 offset;
			public float followDistance;
			public bool alignToTravel;
			/// <summary>
			/// Low-pass-filtered particle velocity that aims followers and sets their facing.
			/// </summary>
			public Vector3 smoothedVelocity;
			/// <summary>
			/// Stored as a rate, the reciprocal of the requested smoothing, used as the per-second
			/// Lerp speed.
			/// </summary>
			public float smoothing;
		}

		/// <summary>
		/// Attaches go to a tracked particle at a fixed world-space offset and places it right away
		/// rather than on the next dispatch. Unknown IDs are ignored.
		/// </summary>
		public void AddPositionAttachment( uint particleID, GameObject go, Vector3 offset, bool alignToTravelDirection )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if (particleInfo[particleID].attachments == null) {
					particleInfo[particleID].attachments = new List<GOAttachment>();
				}

				GOAttachment gOA;
				gOA.type = AttachmentType.Position;
				gOA.go = go;
				gOA.offset = offset;
				gOA.followDistance = 0f;
				gOA.alignToTravel = alignToTravelDirection;
				gOA.smoothedVelocity = Vector3.zero;
				gOA.smoothing = 0f;
				particleInfo[particleID].attachments.Add( gOA );
				// The particle position is converted to world space before the offset is added, so
				// the offset is always in world units.
				gOA.go.transform.position = ParticleHelper.ParticlePositionToWorldSpace( partSystem, particleInfo[particleID].particle.position ) + gOA.offset;
				if (gOA.alignToTravel) {
					Vector3 totalVelocity = GetParticleTotalVelocity( particleID );
					gOA.go.transform.localRotation = Quaternion.LookRotation( totalVelocity.normalized, gOA.go.transform.up );
				}
			}
		}

		/// <summary>
		/// Attaches go so it trails followDistance behind the particle along its smoothed direction
		/// of travel, and places it right away. Unknown IDs are ignored.
		/// </summary>
		public void AddFollowerAttachment( uint particleID, GameObject go, float followDistance, float smoothing, bool alignToTravelDirection )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if (particleInfo[particleID].attachments == null) {
					particleInfo[particleID].attachments = new List<GOAttachment>();
				}
				GOAttachment gOA;
				gOA.type = AttachmentType.Follower;
				gOA.go = go;
				gOA.offset = Vector3.zero;
				gOA.followDistance = followDistance;
				gOA.alignToTravel = alignToTravelDirection;
				// Seeded with the current velocity so the first placement already trails the right
				// way.
				gOA.smoothedVelocity = GetParticleTotalVelocity( particleID );
				// A smoothing of 0.25 becomes a rate of 4, so with a 0.02 s frame the Lerp moves
				// 8% toward the current velocity. A negative value counts as its magnitude. 0
				// becomes float.MaxValue, which clamps the Lerp factor to 1 and makes the smoothed
				// velocity match the particle's.
				smoothing = Mathf.Abs( smoothing );
				if (smoothing > 0f) {
					gOA.smoothing = 1f / smoothing;
				} else {
					gOA.smoothing = float.MaxValue;
				}
				particleInfo[particleID].attachments.Add( gOA );
				gOA.go.transform.position = GetFollowerPosition( ParticleHelper.ParticlePositionToWorldSpace( partSystem, particleInfo[particleID].particle.position ), gOA.smoothedVelocity, followDistance );
				if (gOA.alignToTravel) {
					gOA.go.transform.localRotation = Quaternion.LookRotation( gOA.smoothedVelocity.normalized, gOA.go.transform.up );
				}
			}
		}

		/// <summary>
		/// Returns null when the particle is unknown or never had attachments, and an empty array
		/// after all have been removed.
		/// </summary>
		public GameObject[] GetAttachments( uint particleID )
		{
			GameObject[] attachedGOs = null;
			if (particleInfo.ContainsKey( particleID )) {
				if (particleInfo[particleID].attachments != null) {
					attachedGOs = new GameObject[particleInfo[particleID].attachments.Count];
					int i = 0;
					foreach (GOAttachment goa in particleInfo[particleID].attachments) {
						attachedGOs[i] = goa.go;
						i++;
					}
				}
			}
			return attachedGOs;
		}

		/// <summary>
		/// Removes the first attachment holding go; if none matches, the loop ends with index equal
		/// to Count and nothing is removed. The GameObject itself stays in the scene.
		/// </summary>
		public void RemoveAttachment( uint particleID, GameObject go )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if (particleInfo[particleID].attachments != null) {
					int index = -1;
					for (index = 0; index < particleInfo[particleID].attachments.Count; index++) {
						if (particleInfo[particleID].attachments[index].go == go) {
							break;
						}
					}
					if (index < particleInfo[particleID].attachments.Count) {
						particleInfo[particleID].attachments.RemoveAt( index );
					}
				}
			}
		}

		/// <summary>
		/// Empties the list but keeps the list object, so GetAttachments then returns an empty
		/// array.
		/// </summary>
		public void RemoveAllAttachments( uint particleID )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if (particleInfo[particleID].attachments != null) {
					int max = particleInfo[particleID].attachments.Count;
					particleInfo[particleID].attachments.RemoveRange( 0, max );
				}
			}
		}

		/// <summary>
		/// Applies the per-particle removal to every tracked particle.
		/// </summary>
		public void RemoveAllAttachments()
		{
			foreach (uint particleID in particleInfo.Keys) {
				RemoveAllAttachments( particleID );
			}
		}
		#endregion

		/// <summary>
		/// Turning this off skips SetParticles after each dispatch, so handler edits to the
		/// particles array are not applied; Custom1 tags are still written back.
		/// </summary>
		public void SetParticleArrayUpdate( bool doUpdate )
		{
			doParticleArrayUpdate = doUpdate;
		}

		public int GetNumParticlesAlive()
		{
			return numParticlesLiving;
		}

		public int GetNumParticlesDeceased()
		{
			return numParticlesDeceased;
		}

		/// <summary>
		/// Get the number of particles for which event dispatching is enabled.
		/// </summary>
		/// <returns>The number particles enabled for event dispatching.</returns>
		public int GetNumParticlesDispatchEnabled()
		{
			// Living minus disabled: 40 living with 5 disabled gives 35.
			return numParticlesLiving - numParticlesDispatchDisabled;
		}

		/// <summary>
		/// Get the number of particles for or which event dispatching is disabled. Use this to track the number of particles that are considered "alive" but not actively generating events.
		/// </summary>
		/// <returns>The number of particles not dispatching events.</returns>
		public int GetNumParticlesDispatchDisabled()
		{
			return numParticlesDispatchDisabled;
		}

		/// <summary>
		/// Returns 0 for an unknown ID.
		/// </summary>
		public float GetTimeLived( uint particleID )
		{
			if (particleInfo.ContainsKey( particleID )) {
				return particleInfo[particleID].timeLived;
			} else {
				return 0f;
			}
		}

		public float GetDistanceTraveled( uint particleID )
		{
			if (particleInfo.ContainsKey( particleID )) {
				return particleInfo[particleID].distanceTraveled;
			} else {
				return 0f;
			}
		}

		/// <summary>
		/// Velocity from the copy stored at the last dispatch; Vector3.zero for an unknown ID.
		/// </summary>
		public Vector3 GetTotalVelocity( uint particleID )
		{
			if (particleInfo.ContainsKey( particleID )) {
				return GetParticleTotalVelocity( particleID );
			} else {
				return Vector3.zero;
			}
		}

		/// <summary>
		/// Returns false for an unknown ID, the same as for a disabled particle.
		/// </summary>
		public bool GetEventDispatch( uint particleID )
		{
			if (particleInfo.ContainsKey( particleID )) {
				return particleInfo[particleID].dispatchEvents;
			} else {
				return false;
			}
		}

		/// <summary>
		/// The counter changes only on a real transition, so calling this twice with false counts
		/// the particle once. Disabling stops trigger evaluation and the death event but keeps
		/// updating time, distance and attachments.
		/// </summary>
		public void SetEventDispatch( uint particleID, bool dispatch )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if ((particleInfo[particleID].dispatchEvents != dispatch)) {
					if (dispatch) {
						numParticlesDispatchDisabled--;
					} else {
						numParticlesDispatchDisabled++;
					}
					particleInfo[particleID].dispatchEvents = dispatch;
				}
			}
		}

		#region Event-related methods
		#region Births and Deaths
		/// <summary>
		/// Listeners added here are runtime listeners, removed by
		/// RemoveAllNonPersistentEventListeners on destroy.
		/// </summary>
		public void AddBirthEvent( UnityAction<ParticleBirthInfo> call )
		{
			birthEvent.AddListener( call );
		}

		public void RemoveBirthEvent( UnityAction<ParticleBirthInfo> call )
		{
			birthEvent.RemoveListener( call );
		}

		public void RemoveAllBirthEvents()
		{
			birthEvent.RemoveAllListeners();
		}

		public void AddDeathEvent( UnityAction<ParticleDeathInfo> call )
		{
			deathEvent.AddListener( call );
		}

		public void RemoveDeathEvent( UnityAction<ParticleDeathInfo> call )
		{
			deathEvent.RemoveListener( call );
		}

		public void RemoveAllDeathEvents()
		{
			deathEvent.RemoveAllListeners();
		}
		#endregion

		#region Event Triggers
		#region Add & Remove Global Triggers
		/// <summary>
		/// Each AddGlobal method builds a descriptor with a fresh uid, registers it in
		/// triggerReference, appends it to globalTriggers and returns the uid. With addToExisting,
		/// every tracked particle also gets its own state; otherwise only particles born later
		/// receive it. OneShot variants pass a limit of 1.
		/// </summary>
		public int AddGlobalTimeLivedOneShot( float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.TimeLived, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// repeatCount 0 means unlimited. The first firing is at targetValue and later ones at
		/// targetValue plus whole multiples of increment.
		/// </summary>
		public int AddGlobalTimeLivedRepeatByIncrement( float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.TimeLived, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalDistanceTraveledOneShot( float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTraveled, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalDistanceTraveledRepeatByIncrement( float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTraveled, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalSizeOneShot( float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Repeat keeps one target and fires each time the size enters targetValue ± tolerance, up
		/// to repeatCount times, with 0 meaning unlimited.
		/// </summary>
		public int AddGlobalSizeRepeat( float tolerance, float targetValue, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.Repeat, targetValue, 0f, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalSizeRepeatByIncrement( float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Counts down from targetValue in steps of decrement, each step a band of ± tolerance.
		/// </summary>
		public int AddGlobalSizeRepeatByDecrement( float tolerance, float targetValue, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalSpeedOneShot( float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalSpeedRepeat( float tolerance, float targetValue, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.Repeat, targetValue, 0f, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalSpeedRepeatByIncrement( float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalSpeedRepeatByDecrement( float tolerance, float targetValue, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Fires once as remainingLifetime drops into (targetValue - tolerance, targetValue].
		/// </summary>
		public int AddGlobalRemainingLifetimeOneShot( float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.RemainingLifetime, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Fires at targetValue, then at targetValue minus each multiple of decrement as the
		/// particle's remaining life runs down.
		/// </summary>
		public int AddGlobalRemainingLifetimeRepeatByDecrement( float tolerance, float targetValue, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.RemainingLifetime, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Distance is measured each dispatch in world space from the particle to targetTransform's
		/// position, so targetTransform must be set.
		/// </summary>
		public int AddGlobalDistanceToOneShot( float tolerance, float targetValue, Transform targetTransform, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalDistanceToRepeat( float tolerance, float targetValue, Transform targetTransform, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.Repeat, targetValue, 0f, repeatCount, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalDistanceToRepeatByIncrement( float tolerance, float targetValue, Transform targetTransform, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		public int AddGlobalDistanceToRepeatByDecrement( float tolerance, float targetValue, Transform targetTransform, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Repeat with limit 0 makes this fire for each dispatch-enabled particle on every dispatch
		/// after its birth frame.
		/// </summary>
		public int AddGlobalFrame( UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Frame, EventTriggerMode.Repeat, 0f, 0f, 0, 0f, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// evaluator runs for each particle on each dispatch and must set doTrigger on the
		/// CustomTriggerInfo for call to run.
		/// </summary>
		public int AddGlobalCustom( UnityAction<CustomTriggerInfo> evaluator, UnityAction<ParticleConditionalInfo> call, string name, bool addToExisting )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Custom, EventTriggerMode.None, evaluator, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddGlobalTrigger( trigger, addToExisting );
			return trigger.uid;
		}

		/// <summary>
		/// Stops new particles from receiving the trigger. With removeFromExisting, each tracked
		/// particle also drops its state, deferred for the particle under evaluation. Global
		/// descriptors keep their listeners here.
		/// </summary>
		public void RemoveGlobalTrigger( int uid, bool removeFromExisting )
		{
			EventTrigger trigger = globalTriggers.Find( delegate( EventTrigger n ) { return n.uid == uid; } );
			if (trigger != null) {
				globalTriggers.Remove( trigger );
				if (removeFromExisting) {
					RemoveGlobalTriggerFromExistingParticles( uid );
				}
			}
		}
		#endregion

		#region Add & Remove Particle-Specific Triggers
		/// <summary>
		/// The AddParticle methods mirror the global ones but attach to a single particle. If that
		/// particle's triggers are being iterated, for instance from its own handler, the new state
		/// is queued and joins its list after the current pass.
		/// </summary>
		public int AddParticleTimeLivedOneShot( uint particleID, float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.TimeLived, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleTimeLivedRepeatByIncrement( uint particleID, float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.TimeLived, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleDistanceTraveledOneShot( uint particleID, float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTraveled, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleDistanceTraveledRepeatByIncrement( uint particleID, float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTraveled, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSizeOneShot( uint particleID, float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSizeRepeat( uint particleID, float tolerance, float targetValue, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.Repeat, targetValue, 0f, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSizeRepeatByIncrement( uint particleID, float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSizeRepeatByDecrement( uint particleID, float tolerance, float targetValue, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Size, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSpeedOneShot( uint particleID, float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSpeedRepeat( uint particleID, float tolerance, float targetValue, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.Repeat, targetValue, 0f, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSpeedRepeatByIncrement( uint particleID, float tolerance, float targetValue, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleSpeedRepeatByDecrement( uint particleID, float tolerance, float targetValue, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Speed, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleDistanceToOneShot( uint particleID, float tolerance, float targetValue, Transform targetTransform, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleDistanceToRepeat( uint particleID, float tolerance, float targetValue, Transform targetTransform, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.Repeat, targetValue, 0f, repeatCount, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleDistanceToRepeatByIncrement( uint particleID, float tolerance, float targetValue, Transform targetTransform, float increment, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.RepeatByIncrement, targetValue, increment, repeatCount, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleDistanceToRepeatByDecrement( uint particleID, float tolerance, float targetValue, Transform targetTransform, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.DistanceTo, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, targetTransform, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleRemainingLifetimeOneShot( uint particleID, float tolerance, float targetValue, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.RemainingLifetime, EventTriggerMode.OneShot, targetValue, 0f, 1, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleRemainingLifetimeRepeatByDecrement( uint particleID, float tolerance, float targetValue, float decrement, uint repeatCount, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.RemainingLifetime, EventTriggerMode.RepeatByDecrement, targetValue, decrement, repeatCount, tolerance, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		/// <summary>
		/// Mode None is fine here because EvaluateFrameTrigger never reads the mode; the limit of 0
		/// means unlimited.
		/// </summary>
		public int AddParticleFrame( uint particleID, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Frame, EventTriggerMode.None, 0f, 0f, 0, 0f, null, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		public int AddParticleCustom( uint particleID, UnityAction<CustomTriggerInfo> evaluator, UnityAction<ParticleConditionalInfo> call, string name )
		{
			EventTrigger trigger = new EventTrigger( EventTriggerType.Custom, EventTriggerMode.None, evaluator, call, name, GetNextTriggerUid() );
			triggerReference.Add( trigger.uid, trigger );
			AddParticleTrigger( particleID, trigger, false );
			return trigger.uid;
		}

		/// <summary>
		/// A removal requested for the particle under evaluation is queued, because the foreach in
		/// EvaluateTriggerConditions would throw if its list changed during iteration.
		/// </summary>
		public void RemoveParticleTrigger( uint particleID, int uid )
		{
			if (particleInfo.ContainsKey( particleID )) {
				if (triggerEvalParticleID != particleID) {
					RemoveTriggerFromParticle( particleID, uid );
				} else {
					triggerUidQueue.Add( uid );
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns -1 when the particle is unknown or holds no state with that uid.
		/// </summary>
		public int GetNumTimesTriggered( uint particleID, int uid )
		{
			int count = -1;
			if (particleInfo.ContainsKey( particleID )) {
				EventTriggerState ets = particleInfo[particleID].triggerStates.Find( delegate( EventTriggerState n ) { return n.triggerDescriptor.uid == uid; } );
				if (ets != null) {
					count = ets.numTimesTriggered;
				}
			}
			return count;
		}
		#endregion

		#region Unit Testing
		/// <summary>
		/// Test to see if all particles are assigned the same uid. Meant to be used after removing a single uid to
		/// ensure removal was complete.
		/// </summary>
		/// <returns><c>true</c> if all triggers refer to the selected uid, <c>false</c> otherwise.</returns>
		/// <param name="targetUid">Target uid.</param>
		public bool TEST_VerifyAllParticlesUid( int targetUid )
		{
			// With no tracked particles the loop never runs and the result is true.
			bool testPassed = true;
			print( "TEST_VerifyAllParticlesUid targetUid=" + targetUid.ToString() );
			foreach (uint particleKey in particleInfo.Keys) {
				workInfoItem = particleInfo[particleKey];
				if (workInfoItem.triggerStates.Count == 0) {
					Debug.Log( "test failed: particleID " + particleKey.ToString() + " has no triggers." );
					testPassed = false;
				} else {
					foreach (EventTriggerState ets in workInfoItem.triggerStates) {
						if (ets.triggerDescriptor.uid != targetUid) {
							Debug.Log( "test failed: particleID " + particleKey.ToString() + " refers to uid " + ets.triggerDescriptor.uid.ToString() + ". Target uid is " + targetUid.ToString() );
							testPassed = false;
						}
					}
				}
			}

			return testPassed;
		}
		#endregion
		#endregion
		#endregion

		#region Init
		/// <summary>
		/// Caches the ParticleSystem, allocates tracking storage and registers inspector-defined
		/// global triggers. Without a ParticleSystem it logs an error and turns dispatch off before
		/// allocating anything.
		/// </summary>
		private void Awake()
		{
			partSystem = gameObject.GetComponent<ParticleSystem>();
			if (partSystem == null) {
				Debug.LogError("ParticleEventDispatcher: The ParticleEventDispatcher could not find a particle system.  Place the ParticleEventDispatcher on a game object that contains a Unity ParticleSystem component for which events will be dispatched. Error object: " + gameObject.name);
				doDispatch = false;
				return;
			}

			triggerReference = new Dictionary<int, EventTrigger>( 1000 );

			// Sized once so GetParticles can fill it each dispatch without allocating.
			particles = new ParticleSystem.Particle[partSystem.main.maxParticles];
			particleInfo = new Dictionary<uint, ParticleInfoItem>( 1000 );
			deadParticles = new List<uint>();

			EventTrigger trigger;
			for (int i = 0; i < globalTriggers.Count; i++) {
				trigger = globalTriggers[i];
				// Normalizes inspector limits: OneShot gets 1, RepeatInfinite gets 0, and
				// RepeatForCount keeps its serialized value.
				if (trigger.mode == EventTriggerMode.OneShot) {
					trigger.triggerLimit = 1;
				} else {
					if (trigger.repeatCountType == EventTriggerRepeatCount.RepeatInfinite) {
						trigger.triggerLimit = 0;
					}
				}
				trigger.uid = GetNextTriggerUid();
				// Persistent, so cleanup leaves these inspector-assigned handlers in place.
				trigger.isPersistent = true;
				trigger.isGlobal = true;
				triggerReference.Add( trigger.uid, trigger );
			}

			numParticlesLiving = 0;
			numParticlesDeceased = 0;
			numParticlesDispatchDisabled = 0;
			eventHandlerTimer = new Stopwatch();
			triggerStatesQueue = new List<EventTriggerState>();
			triggerUidQueue = new List<int>();
		}
		#endregion

		#region Event Dispatching
		#region Frame Updates
		/// <summary>
		/// Runs the dispatch only when dispatchTime selects Update.
		/// </summary>
		private void Update()
		{
			if (dispatchTime == DispatchTime.Update) {
				DispatchUpdate();
			}
		}

		/// <summary>
		/// Runs the dispatch only when dispatchTime selects LateUpdate, after other scripts have
		/// moved their objects this frame.
		/// </summary>
		private void LateUpdate()
		{
			if (dispatchTime == DispatchTime.LateUpdate) {
				DispatchUpdate();
			}
		}

		/// <summary>
		/// One pass: read particles and Custom1, raise frame start, tag and register new particles
		/// or update and evaluate existing ones, raise frame end, write the data back, then sweep
		/// dead particles. The sweep must follow the loop because it relies on the keep flags the
		/// loop sets.
		/// </summary>
		private void DispatchUpdate()
		{
			if (doDispatch) {
				// Evaluate particle events
				numParticles = partSystem.GetParticles(particles);
				// Read right after GetParticles, so customParticleData[i] belongs to particles[i].
				partSystem.GetCustomParticleData(customParticleData, ParticleSystemCustomData.Custom1);

				if (dispatchStartEvent != null) {
					workFrameStartInfo.Init(this, partSystem);
					dispatchStartEvent.Invoke(workFrameStartInfo);
				}

				// Process alive particles
				for (int i = 0; i < numParticles; i++) {
					// Struct copy of the particle for this iteration; the helpers read it through
					// workParticle.
					workParticle = particles[i];
					// Custom1.x and Custom1.y hold this dispatcher's particle ID as two 16-bit
					// halves, each exact in a float. x stores the upper half plus 1, so a value
					// below 1 means the particle has not been tagged yet. That happens when it was
					// emitted since the last dispatch, or when its data was zeroed by
					// ClearAllCustomData.
					if (customParticleData[i].x < 1) {
						// This particle first time through here
						// Always update the id - due to lack of visibility into Unity's particle creation, we don't know if
						// the particle id has been modified (i.e. invalidate an existing id if it was handled).
						customParticleData[i] = new Vector4( (nextParticleID >> 16) + 1, nextParticleID & 0xFFFF, 0f, 0f );
						// For ID 70000 the tag just written is x = (70000 >> 16) + 1 = 2 and y =
						// 70000 & 0xFFFF = 4464. ProcessNewParticle stores the item under
						// nextParticleID, so the counter may advance only after this call.
						ProcessNewParticle( i );

						// Get next particle id
						nextParticleID++;
					} else {
						// A tagged particle must already be in particleInfo;
						// ProcessExistingParticle uses the indexer, which throws
						// KeyNotFoundException for an ID that was never registered or has been
						// cleared.
						ProcessExistingParticle( i );
					}
				}

				// Post sim dispatch
				if (dispatchEndEvent != null) {
					workFrameEndInfo.Init(this, partSystem);
					dispatchEndEvent.Invoke(workFrameEndInfo);
				}

				// Writing Custom1 back keeps the new tags, so these particles are recognized on
				// the next dispatch instead of looking new again.
				partSystem.SetCustomParticleData(customParticleData, ParticleSystemCustomData.Custom1);
				if (doParticleArrayUpdate) {
					partSystem.SetParticles( particles, numParticles );
				}

				// Process dead particles
				ProcessDeadParticles();
			}

			// Update dashboard
			if (showDashboard) {
				// Outside the doDispatch check, so a paused system still shows its last counters.
				UpdateDashboard();
			}
		}

		/// <summary>
		/// Registers the particle under the current nextParticleID with zero time and distance,
		/// gives it a fresh state for every global trigger, and raises the birth event. Triggers
		/// are not evaluated in the birth frame; that starts on the next dispatch.
		/// </summary>
		private void ProcessNewParticle( int pSysIndex )
		{
			numParticlesLiving++;
			workInfoItem = new ParticleInfoItem();
			workInfoItem.keep = true;
			workInfoItem.particle = workParticle;
			workInfoItem.timeLived = 0f;
			workInfoItem.distanceTraveled = 0f;
			workInfoItem.prevPosition = workParticle.position;
			workInfoItem.clientData = defaultClientData;
			workInfoItem.clientDataDict = new Dictionary<string, ParticleInfoClientData>();
			workInfoItem.triggerStates = new List<EventTriggerState>();
			foreach (EventTrigger trigger in globalTriggers) {
				workTriggerState = CreateTriggerStateFromTrigger( trigger );
				workInfoItem.triggerStates.Add( workTriggerState );
			}
			// Added before the birth event so its handlers can already set client data, add
			// triggers or attach objects for this ID.
			particleInfo.Add( nextParticleID, workInfoItem );

			// dispatchEvents is always true for a new item, so only a null birthEvent skips the
			// call.
			if (workInfoItem.dispatchEvents && birthEvent != null) {
				workBirthInfo.Init( this, partSystem, particles, workInfoItem.particle, pSysIndex, nextParticleID, workInfoItem.clientData );
				birthEvent.Invoke( workBirthInfo );
			}
		}

		/// <summary>
		/// Decodes the ID, refreshes the stored particle, accumulates time and distance, moves
		/// attachments, and then evaluates triggers if the particle dispatches events.
		/// </summary>
		private void ProcessExistingParticle( int pSysIndex )
		{
			// The ID is rebuilt from the two 16-bit halves stored in Custom1.x and Custom1.y.
			particleID = (((uint)customParticleData[pSysIndex].x - 1) << 16) | (uint)customParticleData[pSysIndex].y;
			// With x = 2 and y = 4464 the ID is ((2 - 1) << 16) | 4464 = 70000.
			workInfoItem = particleInfo[particleID];
			workInfoItem.keep = true;
			workInfoItem.particle = workParticle;
			workInfoItem.timeLived += Time.deltaTime;
			// Each step is a straight segment since the previous dispatch, so a curved path seen
			// at few frames reads shorter than its true length.
			workInfoItem.distanceTraveled += Vector3.Distance( workInfoItem.prevPosition, workParticle.position );
			workInfoItem.prevPosition = workParticle.position;

			if (workInfoItem.attachments != null) {
				GOAttachment attach;
				for (int i = 0; i < workInfoItem.attachments.Count; i++) {
					// attach is a copy of a struct; writing it back at the end of the body keeps
					// smoothedVelocity from resetting every frame.
					attach = workInfoItem.attachments[i];
					// GetTotalVelocity reads the particle copy stored just above, so it uses this
					// frame's velocity.
					attach.smoothedVelocity = Vector3.Lerp( attach.smoothedVelocity, GetTotalVelocity( particleID ), Time.deltaTime * attach.smoothing );
					if (attach.type == AttachmentType.Follower) {
						attach.go.transform.position = GetFollowerPosition( ParticleHelper.ParticlePositionToWorldSpace( partSystem, workParticle.position ), attach.smoothedVelocity, attach.followDistance );
						if (attach.alignToTravel) {
							attach.go.transform.localRotation = Quaternion.LookRotation( attach.smoothedVelocity.normalized, attach.go.transform.up );
						}
					} else {
						attach.go.transform.position = ParticleHelper.ParticlePositionToWorldSpace( partSystem, workParticle.position ) + attach.offset;
						if (attach.alignToTravel) {
							attach.go.transform.localRotation = Quaternion.LookRotation( GetTotalVelocity( particleID ).normalized, attach.go.transform.up );
						}
					}
					workInfoItem.attachments[i] = attach;
				}
			}
			// Disabled particles keep their attachments and counters but skip all triggers.
			if (workInfoItem.dispatchEvents) {
				EvaluateTriggerConditions( pSysIndex, particleID, workInfoItem );
			}
		}

		/// <summary>
		/// Runs each trigger state of one particle through the evaluator for its type. While the
		/// loop runs, triggerEvalParticleID holds this ID, so handlers that add or remove triggers
		/// on this particle are queued and applied once the enumeration is done.
		/// </summary>
		private void EvaluateTriggerConditions( int pSysIndex, uint particleID, ParticleInfoItem infoItem )
		{
			triggerEvalParticleID = (int)particleID;
			foreach (EventTriggerState triggerState in infoItem.triggerStates) {
				// Ensure at-limit triggers are skipped
				if (triggerState.triggerDescriptor.triggerLimit == 0 || triggerState.numTimesTriggered < triggerState.triggerDescriptor.triggerLimit) {
					switch (triggerState.triggerDescriptor.type) {
						case EventTriggerType.TimeLived:
							EvaluateTimeLivedTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.DistanceTraveled:
							EvaluateDistanceTraveledTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.Size:
							EvaluateSizeTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.RemainingLifetime:
							EvaluateRemainingLifetimeTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.DistanceTo:
							EvaluateDistanceToTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.Frame:
							EvaluateFrameTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.Custom:
							EvaluateCustomTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						case EventTriggerType.Speed:
							EvaluateSpeedTrigger( pSysIndex, particleID, infoItem, triggerState );
							break;
						default:
							// do nothing
							break;
					}
				}
				// Reset the particle value in case a trigger has modified it in the event handlers
				infoItem.particle = particles[pSysIndex];
			}
			// Cleared before applying the queues, so RemoveTriggerFromParticle and the append act
			// on the list directly.
			triggerEvalParticleID = -1;
			if (triggerStatesQueue.Count > 0) {
				// Queued states join after the loop, so they are first evaluated on the next
				// dispatch.
				infoItem.triggerStates.AddRange( triggerStatesQueue );
				triggerStatesQueue.Clear();
			}

			if (triggerUidQueue.Count > 0) {
				foreach (int uid in triggerUidQueue) {
					RemoveTriggerFromParticle( particleID, uid );
				}
				triggerUidQueue.Clear();
			}
		}

		/// <summary>
		/// Fires when timeLived lies in [nextTriggerFloat, nextTriggerFloat + tolerance). The
		/// window exists only for a positive tolerance, and a frame step longer than the tolerance
		/// can jump across it. OneShot and RepeatByIncrement are supported; any other mode logs a
		/// warning on every evaluation.
		/// </summary>
		private void EvaluateTimeLivedTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			bool doInvoke = false;
			float tol = triggerState.triggerDescriptor.toleranceFloat;

			switch (triggerState.triggerDescriptor.mode) {
				case EventTriggerMode.OneShot:
					if (triggerState.numTimesTriggered == 0 && infoItem.timeLived >= triggerState.nextTriggerFloat && infoItem.timeLived < (triggerState.nextTriggerFloat + tol)) {
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByIncrement:
					if (infoItem.timeLived >= triggerState.nextTriggerFloat && infoItem.timeLived < (triggerState.nextTriggerFloat + tol)) {
						doInvoke = true;
					}
					break;
				default:
					Debug.LogWarning( "WARNING: ParticleEventDispatcher - Event type of TimeLived does not support event mode of " + triggerState.triggerDescriptor.mode.ToString() );
					return;
			}

			// numTimesTriggered rises only when handlers exist, so a trigger whose eventHandlers
			// cleanup nulled stops counting.
			if (doInvoke && triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByIncrement) {
					// Moves the target to the next grid point above the current value: with target
					// 1.0, increment 0.5 and timeLived 1.02, floor((1.02 - 1.0 + 0.5) / 0.5) = 1,
					// so the next target is 1.5.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.timeLived + Mathf.Floor( (infoItem.timeLived - triggerState.triggerDescriptor.timeLived + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				}

				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				// The timer wraps only the Invoke, so ticksInEventHandlers measures listener time,
				// not evaluation cost.
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// Same half-open window rule as the time trigger, applied to distanceTraveled.
		/// </summary>
		private void EvaluateDistanceTraveledTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			bool doInvoke = false;
			float tol = triggerState.triggerDescriptor.toleranceFloat;

			switch (triggerState.triggerDescriptor.mode) {
				case EventTriggerMode.OneShot:
					if (triggerState.numTimesTriggered == 0 && infoItem.distanceTraveled >= triggerState.nextTriggerFloat && infoItem.distanceTraveled < (triggerState.nextTriggerFloat + tol)) {
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByIncrement:
					if (infoItem.distanceTraveled >= triggerState.nextTriggerFloat && infoItem.distanceTraveled < (triggerState.nextTriggerFloat + tol)) {
						doInvoke = true;
					}
					break;
				default:
					Debug.LogWarning( "WARNING: ParticleEventDispatcher - Event type of DistanceTraveled does not support event mode of " + triggerState.triggerDescriptor.mode.ToString() );
					return;
			}

			if (doInvoke && triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByIncrement) {
					// Target 5, increment 2, distance 5.1: floor((5.1 - 5 + 2) / 2) = 1, so the
					// next target is 7.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.distanceTraveled + Mathf.Floor( (infoItem.distanceTraveled - triggerState.triggerDescriptor.distanceTraveled + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				}

				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// Fires inside the band nextTriggerFloat ± tolerance, using the size GetCurrentSize
		/// reports for this system. Leaving the band clears waitingForNonEquality, which the repeat
		/// modes need before they can fire again.
		/// </summary>
		private void EvaluateSizeTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			bool doInvoke = false;
			bool inCondition = false;
			float tol = triggerState.triggerDescriptor.toleranceFloat;
			float currParticleSize = particles[pSysIndex].GetCurrentSize(partSystem);
			if(currParticleSize >= triggerState.nextTriggerFloat - tol && currParticleSize <= triggerState.nextTriggerFloat + tol) {
				inCondition = true;
			} else {
				triggerState.waitingForNonEquality = false;
			}

			switch (triggerState.triggerDescriptor.mode) {
				// Invoke event if not already invoked and within condition
				case EventTriggerMode.OneShot:
					if (triggerState.numTimesTriggered == 0) {
						if (inCondition) {
							doInvoke = true;
						}
					}
					break;
				// Repeat keeps the same target and refires only after the size has left the band
				// and re-entered it.
				case EventTriggerMode.Repeat:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByIncrement:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByDecrement:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				default:
					Debug.LogWarning( "WARNING: ParticleEventDispatcher - Event type of Size does not support event mode of " + triggerState.triggerDescriptor.mode.ToString() );
					return;
			}

			// Invoke if warranted
			if (doInvoke && triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByIncrement) {
					// Target 1, increment 0.5, tol 0.05, size 0.98: floor((0.98 + 0.05 - 1 + 0.5)
					// / 0.5) = floor(1.06) = 1, so the next target is 1.5. Adding tol pushes the
					// result past the band just hit.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.size + Mathf.Floor( (currParticleSize + tol - triggerState.triggerDescriptor.size + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				} else if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByDecrement) {
					// Target 2, decrement 0.5, tol 0.05, size 2.02: floor((2 - 2.02 + 0.05 + 0.5)
					// / 0.5) = floor(1.06) = 1, so the next target is 1.5.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.size - Mathf.Floor( (triggerState.triggerDescriptor.size - currParticleSize + tol + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				}

				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// Fires when remainingLifetime lies in (nextTriggerFloat - tolerance, nextTriggerFloat],
		/// counting down toward zero. It reads infoItem.particle, which is reset to
		/// particles[pSysIndex] after each trigger.
		/// </summary>
		private void EvaluateRemainingLifetimeTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			bool doInvoke = false;
			float tol = triggerState.triggerDescriptor.toleranceFloat;
			switch (triggerState.triggerDescriptor.mode) {
				case EventTriggerMode.OneShot:
					if (triggerState.numTimesTriggered == 0 && infoItem.particle.remainingLifetime <= triggerState.nextTriggerFloat && infoItem.particle.remainingLifetime > (triggerState.nextTriggerFloat - tol)) {
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByDecrement:
					if (infoItem.particle.remainingLifetime <= triggerState.nextTriggerFloat && infoItem.particle.remainingLifetime > (triggerState.nextTriggerFloat - tol)) {
						doInvoke = true;
					}
					break;
				default:
					Debug.LogWarning( "WARNING: ParticleEventDispatcher - Event type of RemainingLifetime does not support event mode of " + triggerState.triggerDescriptor.mode.ToString() );
					return;
			}

			if (doInvoke && triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByDecrement) {
					// Target 3, decrement 1, tol 0.1, remaining 2.95: floor((3 - 2.95 + 0.1 + 1) /
					// 1) = floor(1.15) = 1, so the next target is 2 with window (1.9, 2].
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.remainingLifetime - Mathf.Floor( (triggerState.triggerDescriptor.remainingLifetime - infoItem.particle.remainingLifetime + tol + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				}

				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// World-space distance from the particle to distanceToTarget, fired inside
		/// nextTriggerFloat ± tolerance with the same latch as Size; it needs a target transform.
		/// </summary>
		private void EvaluateDistanceToTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			bool doInvoke = false;
			bool inCondition = false;
			float tol = triggerState.triggerDescriptor.toleranceFloat;
			float distanceResult = Vector3.Distance( ParticleHelper.ParticlePositionToWorldSpace( partSystem, particles[pSysIndex].position ), triggerState.triggerDescriptor.distanceToTarget.position );
			if (distanceResult >= (triggerState.nextTriggerFloat - tol) && distanceResult <= (triggerState.nextTriggerFloat + tol)) {
				inCondition = true;
			} else {
				triggerState.waitingForNonEquality = false;
			}

			switch (triggerState.triggerDescriptor.mode) {
				case EventTriggerMode.OneShot:
					if (triggerState.numTimesTriggered == 0) {
						if (inCondition) {
							doInvoke = true;
						}
					}
					break;
				case EventTriggerMode.Repeat:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByIncrement:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByDecrement:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				default:
					Debug.LogWarning( "WARNING: ParticleEventDispatcher - Event type of DistanceTo does not support event mode of " + triggerState.triggerDescriptor.mode.ToString() );
					return;
			}

			if (doInvoke && triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByIncrement) {
					// Target 10, increment 5, tol 0.5, distance 10.2: floor((10.2 + 0.5 - 10 + 5)
					// / 5) = floor(1.14) = 1, so the next target is 15.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.distanceTo + Mathf.Floor( (distanceResult + tol - triggerState.triggerDescriptor.distanceTo + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				} else if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByDecrement) {
					// Target 10, decrement 5, tol 0.5, distance 9.8: floor((10 - 9.8 + 0.5 + 5) /
					// 5) = floor(1.14) = 1, so the next target is 5.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.distanceTo - Mathf.Floor( (triggerState.triggerDescriptor.distanceTo - distanceResult + tol + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				}

				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// Fires on every evaluation; the mode is never read, so Repeat and None behave alike.
		/// </summary>
		private void EvaluateFrameTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			if (triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// Asks the evaluator first. Init resets doTrigger to false, so the handlers run only when
		/// a listener sets it true during this call.
		/// </summary>
		private void EvaluateCustomTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			if (triggerState.triggerDescriptor.customEvaluator != null) {
				workCustomTriggerInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData, false );
				triggerState.triggerDescriptor.customEvaluator.Invoke( workCustomTriggerInfo );
				if (workCustomTriggerInfo.doTrigger && triggerState.triggerDescriptor.eventHandlers != null) {
					triggerState.numTimesTriggered++;
					workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
					eventHandlerTimer.Reset();
					eventHandlerTimer.Start();
					triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
					eventHandlerTimer.Stop();
					triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
				}
			}
		}

		/// <summary>
		/// Speed is the magnitude of the stored particle's totalVelocity, tested against the band
		/// like Size.
		/// </summary>
		private void EvaluateSpeedTrigger( int pSysIndex, uint particleID, ParticleInfoItem infoItem, EventTriggerState triggerState )
		{
			bool doInvoke = false;
			bool inCondition = false;
			float tol = triggerState.triggerDescriptor.toleranceFloat;
			Vector3 totalVelocity = GetParticleTotalVelocity( particleID );
			float currSpeed = totalVelocity.magnitude;
			if (currSpeed >= triggerState.nextTriggerFloat - tol && currSpeed <= triggerState.nextTriggerFloat + tol) {
				inCondition = true;
			} else {
				triggerState.waitingForNonEquality = false;
			}

			switch (triggerState.triggerDescriptor.mode) {
				// Invoke event if not already invoked and within condition
				case EventTriggerMode.OneShot:
					if (triggerState.numTimesTriggered == 0) {
						if (inCondition) {
							doInvoke = true;
						}
					}
					break;
				case EventTriggerMode.Repeat:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByIncrement:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				case EventTriggerMode.RepeatByDecrement:
					if (inCondition && !triggerState.waitingForNonEquality) {
						triggerState.waitingForNonEquality = true;
						doInvoke = true;
					}
					break;
				default:
					Debug.LogWarning( "WARNING: ParticleEventDispatcher - Event type of Speed does not support event mode of " + triggerState.triggerDescriptor.mode.ToString() );
					return;
			}

			// Invoke if warranted
			if (doInvoke && triggerState.triggerDescriptor.eventHandlers != null) {
				triggerState.numTimesTriggered++;
				if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByIncrement) {
					// Target 4, increment 2, tol 0.1, speed 4.05: floor((4.05 + 0.1 - 4 + 2) / 2)
					// = floor(1.075) = 1, so the next target is 6.
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.speed + Mathf.Floor( (currSpeed + tol - triggerState.triggerDescriptor.speed + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				} else if (triggerState.triggerDescriptor.mode == EventTriggerMode.RepeatByDecrement) {
					triggerState.nextTriggerFloat = triggerState.triggerDescriptor.speed - Mathf.Floor( (triggerState.triggerDescriptor.speed - currSpeed + tol + triggerState.deltaFloat) / triggerState.deltaFloat ) * triggerState.deltaFloat;
				}

				workConditionalInfo.Init( this, partSystem, particles, infoItem.particle, pSysIndex, particleID, triggerState.triggerDescriptor.uid, infoItem.clientData );
				eventHandlerTimer.Reset();
				eventHandlerTimer.Start();
				triggerState.triggerDescriptor.eventHandlers.Invoke( workConditionalInfo );
				eventHandlerTimer.Stop();
				triggerState.ticksInEventHandlers += eventHandlerTimer.ElapsedTicks;
			}
		}

		/// <summary>
		/// Particles unseen this dispatch, with keep still false, get a death event if they
		/// dispatch events and are then cleared; survivors have keep reset for the next pass. IDs
		/// are gathered first because clearing removes them from particleInfo, which cannot change
		/// while its keys are enumerated.
		/// </summary>
		private void ProcessDeadParticles()
		{
			deadParticles.Clear();
			foreach (uint particleID in particleInfo.Keys) {
				workInfoItem = particleInfo[particleID];
				if (!workInfoItem.keep) {
					if (workInfoItem.dispatchEvents && deathEvent != null) {
						// The info carries the last stored copy of the particle, since it no
						// longer has a slot in the particles array.
						workDeathInfo.Init( this, partSystem, particleID, workInfoItem.particle, workInfoItem.clientData );
						deathEvent.Invoke( workDeathInfo );
					}
					deadParticles.Add( particleID );
				} else {
					workInfoItem.keep = false;
				}
			}

			foreach (uint dead in deadParticles) {
				ClearParticleInfo( dead );
			}
		}

		/// <summary>
		/// Drops one tracked particle and moves it from the living count to the deceased count. A
		/// dispatch-disabled particle also leaves numParticlesDispatchDisabled, keeping
		/// GetNumParticlesDispatchEnabled consistent.
		/// </summary>
		private void ClearParticleInfo( uint particleID )
		{
			workInfoItem = particleInfo[particleID];
			if (!workInfoItem.dispatchEvents) {
				numParticlesDispatchDisabled--;
			}
			RemoveAllTriggersFromParticle( particleID );
			workInfoItem.clientDataDict.Clear();
			particleInfo.Remove( particleID );
			numParticlesLiving--;
			numParticlesDeceased++;
		}

		/// <summary>
		/// Clears every tracked particle and counts each as deceased, without raising death events.
		/// </summary>
		private void ClearAllParticleInfo()
		{
			deadParticles.Clear();
			foreach (uint particleID in particleInfo.Keys) {
				deadParticles.Add( particleID );
			}
			foreach (uint dead in deadParticles) {
				ClearParticleInfo( dead );
			}
		}

		/// <summary>
		/// Zeros Custom1 for all current particles, so the ones still alive read as untagged and
		/// register again as new births with new IDs. Without this, their old tags would point at
		/// cleared entries.
		/// </summary>
		private void ClearAllCustomData()
		{
			numParticles = partSystem.GetParticles(particles);
			partSystem.GetCustomParticleData(customParticleData, ParticleSystemCustomData.Custom1);
			for (int i = 0; i < customParticleData.Count; i++) {
				customParticleData[i] = Vector4.zero;
			}
			partSystem.SetCustomParticleData(customParticleData, ParticleSystemCustomData.Custom1);
		}
		#endregion

		#region Triggers
		/// <summary>
		/// With addToExisting but no tracked particles, only the list is updated.
		/// </summary>
		private void AddGlobalTrigger( EventTrigger trigger, bool addToExisting )
		{
			trigger.isGlobal = true;
			globalTriggers.Add( trigger );

			if (addToExisting && particleInfo.Count > 0) {
				AddGlobalTriggerToExistingParticles( trigger );
			}
		}

		/// <summary>
		/// Marks the shared descriptor, then appends a fresh state, or queues it while this
		/// particle's triggers are being iterated. Unknown IDs are ignored.
		/// </summary>
		private void AddParticleTrigger( uint particleID, EventTrigger trigger, bool isGlobal )
		{
			if (particleInfo.ContainsKey( particleID )) {
				trigger.isGlobal = isGlobal;
				EventTriggerState triggerState = CreateTriggerStateFromTrigger( trigger );
				if (triggerEvalParticleID != particleID) {
					particleInfo[particleID].triggerStates.Add( triggerState );
				} else {
					triggerStatesQueue.Add( triggerState );
				}
			}
		}

		/// <summary>
		/// Starts a per-particle state at the descriptor's target, with deltaFloat taken from
		/// increment or decrement by mode and 0 otherwise. Frame and Custom leave nextTriggerFloat
		/// at 0.
		/// </summary>
		private
		EventTriggerState CreateTriggerStateFromTrigger( EventTrigger trigger )
		{
			EventTriggerState newTriggerState = new EventTriggerState();
			newTriggerState.triggerDescriptor = trigger;
			newTriggerState.numTimesTriggered = 0;

			switch (trigger.type) {
				case EventTriggerType.TimeLived:
					newTriggerState.nextTriggerFloat = trigger.timeLived;
					break;
				case EventTriggerType.DistanceTraveled:
					newTriggerState.nextTriggerFloat = trigger.distanceTraveled;
					break;
				case EventTriggerType.Size:
					newTriggerState.nextTriggerFloat = trigger.size;
					break;
				case EventTriggerType.RemainingLifetime:
					newTriggerState.nextTriggerFloat = trigger.remainingLifetime;
					break;
				case EventTriggerType.DistanceTo:
					newTriggerState.nextTriggerFloat = trigger.distanceTo;
					break;
				case EventTriggerType.Speed:
					newTriggerState.nextTriggerFloat = trigger.speed;
					break;
			}

			if (trigger.mode == EventTriggerMode.RepeatByIncrement) {
				newTriggerState.deltaFloat = trigger.increment;
			} else if (trigger.mode == EventTriggerMode.RepeatByDecrement) {
				newTriggerState.deltaFloat = trigger.decrement;
			} else {
				newTriggerState.deltaFloat = 0f;
			}

			newTriggerState.waitingForNonEquality = false;
			return newTriggerState;
		}

		/// <summary>
		/// Pre-increments, so the first uid is 257; uids are not reused after removal.
		/// </summary>
		private int GetNextTriggerUid()
		{
			nextTriggerUid++;
			return nextTriggerUid;
		}

		/// <summary>
		/// Each particle gets its own state but shares newTrigger's descriptor.
		/// </summary>
		private void AddGlobalTriggerToExistingParticles( EventTrigger newTrigger )
		{
			foreach (uint particleID in particleInfo.Keys) {
				AddParticleTrigger( particleID, newTrigger, true );
			}
		}

		/// <summary>
		/// Goes through RemoveParticleTrigger, so the particle under evaluation gets a queued
		/// removal.
		/// </summary>
		private void RemoveGlobalTriggerFromExistingParticles( int uid )
		{
			foreach (uint particleID in particleInfo.Keys) {
				RemoveParticleTrigger( particleID, uid );
			}
		}

		/// <summary>
		/// Drops one particle's state for uid. A particle-specific descriptor also loses its
		/// listeners and leaves triggerReference. A global descriptor is left intact because other
		/// particles and future births still use it. An unknown uid is ignored.
		/// </summary>
		private void RemoveTriggerFromParticle( uint particleID, int uid )
		{
			EventTriggerState triggerState = particleInfo[particleID].triggerStates.Find( delegate( EventTriggerState n ) { return n.triggerDescriptor.uid == uid; } );
			if (triggerState != null) {
				if (!triggerState.triggerDescriptor.isGlobal) {
					if (triggerState.triggerDescriptor.eventHandlers != null) {
						triggerState.triggerDescriptor.eventHandlers.RemoveAllListeners();
					}
					if (triggerState.triggerDescriptor.customEvaluator != null) {
						triggerState.triggerDescriptor.customEvaluator.RemoveAllListeners();
					}
					triggerReference.Remove( uid );
				}
				particleInfo[particleID].triggerStates.Remove( triggerState );
			}
		}

		/// <summary>
		/// Same rule as the single removal, applied to every state of the particle before the list
		/// is emptied.
		/// </summary>
		private void RemoveAllTriggersFromParticle( uint particleID )
		{
			workInfoItem = particleInfo[particleID];
			foreach (EventTriggerState triggerState in workInfoItem.triggerStates) {
				if (!triggerState.triggerDescriptor.isGlobal) {
					if (triggerState.triggerDescriptor.eventHandlers != null) {
						triggerState.triggerDescriptor.eventHandlers.RemoveAllListeners();
					}
					if (triggerState.triggerDescriptor.customEvaluator != null) {
						triggerState.triggerDescriptor.customEvaluator.RemoveAllListeners();
					}
					triggerReference.Remove( triggerState.triggerDescriptor.uid );
				}
			}
			particleInfo[particleID].triggerStates.Clear();
		}
		#endregion

		#region Simulation Support Methods
		/// <summary>
		/// Reads the copy stored at the last dispatch, not the live system; the ID must be tracked.
		/// </summary>
		private Vector3 GetParticleTotalVelocity( uint particleID )
		{
			return particleInfo[particleID].particle.totalVelocity;
		}

		/// <summary>
		/// Places the point behind the travel direction: velocity (0, 0, 5), distance 2 and
		/// position (1, 1, 1) give (1, 1, -1). A zero velocity normalizes to zero and returns the
		/// followed position itself.
		/// </summary>
		private Vector3 GetFollowerPosition( Vector3 followedPosition, Vector3 followedVelocity, float distance )
		{
			return (-Vector3.Normalize( followedVelocity ) * distance) + followedPosition;
		}
		#endregion

		#region Cleanup
		/// <summary>
		/// UnityEvent.RemoveAllListeners drops only runtime listeners, so inspector-assigned birth,
		/// death and frame handlers survive. Non-persistent trigger descriptors lose their events
		/// entirely, and the evaluators then see null and neither fire nor count them.
		/// </summary>
		private void RemoveAllNonPersistentEventListeners()
		{
			birthEvent.RemoveAllListeners();
			deathEvent.RemoveAllListeners();
			dispatchStartEvent.RemoveAllListeners();
			dispatchEndEvent.RemoveAllListeners();
			EventTrigger trigger;
			foreach (int key in triggerReference.Keys) {
				trigger = triggerReference[key];
				if (!trigger.isPersistent) {
					if (trigger.eventHandlers != null) {
						trigger.eventHandlers.RemoveAllListeners();
						trigger.eventHandlers = null;
					}
					if (trigger.customEvaluator != null) {
						trigger.customEvaluator.RemoveAllListeners();
						trigger.customEvaluator = null;
					}
				}
			}
		}

		/// <summary>
		/// Strips runtime listeners when the component is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			RemoveAllNonPersistentEventListeners();
		}

		/// <summary>
		/// Only with cleanupOnDisable: strips runtime listeners, forgets all particles without
		/// death events, then clears the tags so surviving particles count as new births if
		/// dispatch resumes.
		/// </summary>
		private void OnDisable()
		{
			if (cleanupOnDisable) {
				RemoveAllNonPersistentEventListeners();
				ClearAllParticleInfo();
				ClearAllCustomData();
			}
		}
		#endregion

		#region App State
		private void OnEnable()
		{
		}
		#endregion

		#region Event Info Classes
		/// <summary>
		/// Base for per-particle event data; its fields are set only through BaseInit, and each
		/// subclass chooses the uid it passes.
		/// </summary>
		public abstract class ParticleEventInfo
		{
			protected ParticleEventDispatcher m_dispatcher;
			protected ParticleSystem m_particleSystem;
			protected ParticleSystem.Particle[] m_particles;
			protected int m_index;
			protected ParticleSystem.Particle m_particle;
			protected uint m_particleID;
			protected int m_uid;
			protected ParticleInfoClientData m_clientData;

			protected void BaseInit( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem, ParticleSystem.Particle[] particles, ParticleSystem.Particle particle, int index, uint particleID, int uid, ParticleInfoClientData clientData )
			{
				m_dispatcher = dispatcher;
				m_particleSystem = particleSystem;
				// The dispatcher's own buffer, not a copy. index locates this particle in it, so a
				// handler that edits particles[index] changes what SetParticles writes back when
				// the array update is on.
				m_particles = particles;
				// A struct copy; changing it does not reach the particle system.
				m_particle = particle;
				m_index = index;
				m_particleID = particleID;
				m_uid = uid;
				m_clientData = clientData;
			}

			public ParticleEventDispatcher dispatcher {
				get { return m_dispatcher; }
			}

			public ParticleSystem particleSystem {
				get { return m_particleSystem; }
			}

			public ParticleSystem.Particle[] particles {
				get { return m_particles; }
			}

			public int index {
				get { return m_index; }
			}

			public uint particleID {
				get { return m_particleID; }
			}

			public int uid {
				get { return m_uid; }
			}

			public ParticleSystem.Particle particle {
				get { return m_particle; }
			}

			public ParticleInfoClientData clientData {
				get { return m_clientData; }
			}
		}

		/// <summary>
		/// Unlike ParticleEventInfo it has no particles array or index, since a dead particle no
		/// longer has a slot there; its uid is always death_event_uid.
		/// </summary>
		public class ParticleDeathInfo
		{
			private ParticleEventDispatcher m_dispatcher;
			private ParticleSystem m_particleSystem;
			protected uint m_particleID;
			private ParticleSystem.Particle m_particle;
			private ParticleInfoClientData m_clientData;
			protected int m_uid;

			public void Init( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem, uint particleID, ParticleSystem.Particle particle, ParticleInfoClientData clientData )
			{
				m_dispatcher = dispatcher;
				m_particleSystem = particleSystem;
				m_particleID = particleID;
				m_particle = particle;
				m_clientData = clientData;
				m_uid = death_event_uid;
			}

			public ParticleEventDispatcher dispatcher {
				get { return m_dispatcher; }
			}

			public ParticleSystem particleSystem {
				get { return m_particleSystem; }
			}

			public uint particleID {
				get { return m_particleID; }
			}

			public ParticleSystem.Particle particle {
				get { return m_particle; }
			}

			public int uid {
				get { return m_uid; }
			}

			public ParticleInfoClientData clientData {
				get { return m_clientData; }
			}
		}
		[Serializable]
		public class ParticleDeathEvent : UnityEvent<ParticleDeathInfo> { }

		/// <summary>
		/// Birth data with uid fixed to birth_event_uid.
		/// </summary>
		public class ParticleBirthInfo : ParticleEventInfo
		{
			public void Init( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem, ParticleSystem.Particle[] particles, ParticleSystem.Particle particle, int index, uint particleID, ParticleInfoClientData clientData )
			{
				BaseInit( dispatcher, particleSystem, particles, particle, index, particleID, birth_event_uid, clientData );
			}
		}
		[Serializable]
		public class ParticleBirthEvent : UnityEvent<ParticleBirthInfo> { }

		/// <summary>
		/// Data for a trigger firing; uid is the firing trigger's uid, so one handler can serve
		/// several triggers.
		/// </summary>
		public class ParticleConditionalInfo : ParticleEventInfo
		{
			public void Init( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem, ParticleSystem.Particle[] particles, ParticleSystem.Particle particle, int index, uint particleID, int uid, ParticleInfoClientData clientData )
			{
				BaseInit( dispatcher, particleSystem, particles, particle, index, particleID, uid, clientData );
			}
		}
		[Serializable]
		public class ParticleConditionalEvent : UnityEvent<ParticleConditionalInfo> { }

		/// <summary>
		/// Base for frame-level events that concern no single particle.
		/// </summary>
		public abstract class DispatcherEventInfo
		{
			protected ParticleEventDispatcher m_dispatcher;
			protected ParticleSystem m_particleSystem;
			protected int m_uid;

			protected void BaseInit( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem, int uid )
			{
				m_dispatcher = dispatcher;
				m_particleSystem = particleSystem;
				m_uid = uid;
			}

			public ParticleEventDispatcher dispatcher {
				get { return m_dispatcher; }
			}

			public ParticleSystem particleSystem {
				get { return m_particleSystem; }
			}

			public int uid {
				get { return m_uid; }
			}
		}

		/// <summary>
		/// Frame start info, uid fixed to frame_start_event_uid.
		/// </summary>
		public class DispatcherFrameStartInfo : DispatcherEventInfo
		{
			public void Init( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem )
			{
				BaseInit( dispatcher, particleSystem, frame_start_event_uid );
			}
		}
		[Serializable]
		public class DispatcherFrameStartEvent : UnityEvent<DispatcherFrameStartInfo> { }

		/// <summary>
		/// Frame end info, uid fixed to frame_end_event_uid.
		/// </summary>
		public class DispatcherFrameEndInfo : DispatcherEventInfo
		{
			public void Init( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem )
			{
				BaseInit( dispatcher, particleSystem, frame_end_event_uid );
			}
		}
		[Serializable]
		public class DispatcherFrameEndEvent : UnityEvent<DispatcherFrameEndInfo> { }

		/// <summary>
		/// Passed to custom evaluators; a listener sets doTrigger to true to make the trigger fire
		/// for this particle.
		/// </summary>
		public class CustomTriggerInfo : ParticleEventInfo
		{
			private bool m_doTrigger;

			public void Init( ParticleEventDispatcher dispatcher, ParticleSystem particleSystem, ParticleSystem.Particle[] particles, ParticleSystem.Particle particle, int index, uint particleID, int uid, ParticleInfoClientData clientData, bool doTrigger )
			{
				BaseInit( dispatcher, particleSystem, particles, particle, index, particleID, uid, clientData );
				m_doTrigger = false;
			}

			public bool doTrigger
			{
				get { return m_doTrigger; }
				set { m_doTrigger = value; }
			}
		}

		[Serializable]
		public class CustomTriggerEvent : UnityEvent<CustomTriggerInfo> { }
		#endregion
		#endregion

		#region Helper Classes
		/// <summary>
		/// Orders decimal strings by value, so '9' sorts before '10'; each string must parse as an
		/// int.
		/// </summary>
		class NumericStringComparer : IComparer<string>
		{
			public int Compare( string x, string y )
			{
				if (int.Parse( x ) < int.Parse( y )) {
					return -1;
				} else if (int.Parse( x ) > int.Parse( y )) {
					return 1;
				} else {
					return 0;
				}
			}
		}
		#endregion
	}	
}
