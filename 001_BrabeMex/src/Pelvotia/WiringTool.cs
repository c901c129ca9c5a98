/*
 * Drives a held tool that wires sockets on spawned objects, running only on the client that owns
 * its PhotonView. In the idle state it raycasts for a socket and can delete that socket's wires.
 * Releasing the draw button on a socket enters drawing, which raycasts for a second socket, checks
 * the pair each frame and keeps it in _target2. Leaving drawing creates the wire if _target2 is
 * set. WiringManager events and the tool's own actions feed a capped log filtered by verbosity
 * flags, and a second panel names the socket being aimed at.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autohand;
using CreatorSpace;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.XR;
using BrabeMex.Startup;
using Debug = UnityEngine.Debug;

namespace Pelvotia
{
	[RequireComponent(typeof(Grabbable))]
	public class WiringTool : PunStateMachine
	{
		/// <summary>
		/// Caps both the stored log entries and the number of lines rendered.
		/// </summary>
		[SerializeField] private int maxLogLines = 17;
		[Flags]
		public enum VerbMode 
		{
			NONE = 0,
			BASIC = 1 << 0,
			LOG = 1 << 1,
			ERROR = 1 << 2
		}
		[SerializeField] private TMP_Text waila;
		[SerializeField] private TMP_Text log;
		[SerializeField] private InputAction drawActionLeft;
		[SerializeField] private InputAction drawActionRight;
		[SerializeField] private InputAction deleteActionLeft;
		[SerializeField] private InputAction deleteActionRight;
		[SerializeField] private Grabbable grabbable;
		[SerializeField] private LayerMask defaultMask;
		[SerializeField] private LayerMask bubbleMask;
		[SerializeField] private ParticleSystem muzzle;
		[SerializeField] private ParticleSystem flare;
		[SerializeField] private LineRenderer validPrefab;
		[SerializeField] private LineRenderer invalidPrefab;
		[SerializeField] private Transform rayOrigin;
		[SerializeField] private LineRenderer wire;
		[SerializeField] private LineRenderer laser;
		/// <summary>
		/// Read once per tool by the verbMode initializer, so tools start with ERROR entries
		/// hidden; changing it later affects only tools created afterwards.
		/// </summary>
		public static VerbMode DefaultVerbConfig = VerbMode.BASIC | VerbMode.LOG;
		private readonly Vector3[] _wirePoints = new Vector3[2];
		private readonly Vector3[] _laserPoints = new Vector3[2];
		private (string key, string fallback) NoTarget = new("pelvotia_no_target", "No Target");
		private VerbMode verbMode = DefaultVerbConfig;
		private ISocket _target1, _target2;
		private LayerMask _scanMask;
		private bool _scanForBubbles, _didHit;
		private RaycastHit _hit;
		private SelectionBubble _lastErrorSource;
		private Exception _lastError;
		private string _lastMessage;
		private int _lastDelete;
		private string lastWailaKey;

		// Cache current VFX template to avoid repeating replacing
		private LineRenderer _currentVfxTemplate;
		private readonly List<LogEntry> _logEntries = new();
		private readonly StringBuilder _logBuilder = new(1024);
		/// <summary>
		/// TextMeshPro rich text: a 5% left margin with a -5% first-line indent makes each entry
		/// start flush while its wrapped lines hang indented.
		/// </summary>
		private const string LogBlockOpen = "<margin-left=5%><line-indent=-5%>";
		private const string LogBlockClose = "</line-indent></margin>";
		private readonly struct LogEntry
		{
			public readonly string Text;
			public readonly VerbMode Mode;

			public LogEntry(string text, VerbMode mode)
			{
				Text = text;
				Mode = mode;
			}
		}
		/// <summary>
		/// Only the draw button on the side of the first holding hand counts, and the result is
		/// false whenever the tool isn't held.
		/// </summary>
		private bool DrawReleased()
		{
			if (!grabbable.IsHeld())
			{
				return false;
			}
			var left = grabbable.heldBy[0].left;
			if (drawActionLeft.WasReleasedThisFrame() && left)
			{
				return true;
			}

			if (drawActionRight.WasReleasedThisFrame() && !left)
			{
				return true;
			}

			return false;
		}

		public override void OnEnable()
		{
			// Non-owners skip all setup, so remote copies never enable input or subscribe to
			// WiringManager events.
			if (!photonView.IsMine)
			{
				return;
			}

			base.OnEnable();
			_currentVfxTemplate = null;
			drawActionLeft.Enable();
			drawActionRight.Enable();
			deleteActionLeft.Enable();
			deleteActionRight.Enable();
			WiringManager.OnNodeError += HandleError;
			WiringManager.OnNodeMessage += HandleMessage;
			WiringManager.OnOverflow += HandleOverflow;
		}

		public override void OnDisable()
		{
			if (!photonView.IsMine)
			{
				return;
			}

			base.OnDisable();
			drawActionLeft.Disable();
			drawActionRight.Disable();
			deleteActionLeft.Disable();
			deleteActionRight.Disable();
			WiringManager.OnNodeError -= HandleError;
			WiringManager.OnNodeMessage -= HandleMessage;
			WiringManager.OnOverflow -= HandleOverflow;
		}

		public override void Start()
		{
			if (!photonView.IsMine)
			{
				return;
			}

			base.Start();
			WiringManager.RenderLines = true;
			// States and transitions have to be registered before the machine starts in idle.
			StateDefinition();
			StartMachine("idle", true, true);
		}

		public override void Update()
		{
			if (!photonView.IsMine)
			{
				return;
			}

			base.Update();

			// With no Grabbable reference the laser stays on; otherwise it shows only while held,
			// and the flare follows the same rule.
			var shouldBeEnabled = !grabbable || grabbable.IsHeld();

			// Only touch the renderer when the state changes
			if (laser.enabled != shouldBeEnabled)
			{
				laser.enabled = shouldBeEnabled;
			}
			
			if (shouldBeEnabled)
			{
				if (!flare.isPlaying) flare.Play();
			}
			else
			{
				if (flare.isPlaying) flare.Stop();
			}
		}

		public override void OnDestroy()
		{
			if (!photonView.IsMine)
			{
				return;
			}

			base.OnDestroy();
			if (photonView.IsMine)
				WiringManager.RenderLines = false;
		}

		private void LogToConsole(VXRLTranslation logTranslation, VerbMode mode = VerbMode.BASIC)
		{
			// A combined mode or NONE falls through to the basic prefix.
			var modePrefix = mode switch
			{
				VerbMode.LOG => "common_log",
				VerbMode.ERROR => "common_error",
				_ => "common_basic"
			};

			var prefix = VXRLTranslationHandler.Translate(modePrefix);
			var message = VXRLTranslationHandler.Translate(logTranslation);
		
			// Entries are kept whatever verbMode is and filtered only when displayed, so enabling
			// a level later reveals its earlier entries; the oldest entry goes once the count
			// exceeds maxLogLines.
			_logEntries.Add(new LogEntry($"[{prefix}] {message}", mode));
			if (_logEntries.Count > maxLogLines)
			{
				_logEntries.RemoveAt(0);
			}

			RefreshLogDisplay();
		}

		private void RefreshLogDisplay()
		{
			if (!log)
			{
				return;
			}

			_logBuilder.Clear();
			var visibleCount = 0;

			foreach (var entry in _logEntries)
			{
				if (!HasVerbFlag(verbMode, entry.Mode))
				{
					continue;
				}

				// The opening tags precede only the first visible entry and newlines separate the
				// rest, so the whole log forms one tagged block.
				if (visibleCount == 0)
				{
					_logBuilder.Append(LogBlockOpen);
				}
				else
				{
					_logBuilder.Append('\n');
				}

				_logBuilder.Append(entry.Text);
				visibleCount++;

				if (visibleCount >= maxLogLines)
				{
					break;
				}
			}

			// With nothing visible the close tag is skipped and the panel is simply cleared.
			if (visibleCount == 0)
			{
				if (!string.IsNullOrEmpty(log.text))
				{
					log.text = string.Empty;
				}

				return;
			}

			_logBuilder.Append(LogBlockClose);

			var newText = _logBuilder.ToString();
			if (!string.Equals(log.text, newText, StringComparison.Ordinal))
			{
				log.text = newText;
			}
		}

		private static bool HasVerbFlag(VerbMode value, VerbMode flag)
		{
			// True only if every bit of flag is set: value BASIC|LOG with flag ERROR gives false,
			// and flag NONE always gives true.
			return (value & flag) == flag;
		}

		private void HandleError(SelectionBubble source, Exception ex)
		{
			_lastErrorSource = source;
			_lastError = ex;

			LogToConsole(
				VXRLTranslation.AsFormatting("{0}: {1}", 
				_lastErrorSource.Info.SpawnableName, 
				_lastError.Message),
				VerbMode.ERROR
			);
		}

		private void HandleMessage(string message)
		{
			_lastMessage = message;

			LogToConsole(VXRLTranslation.AsPlainText(_lastMessage), VerbMode.LOG);
		}

		private void HandleOverflow(SelectionBubble source, int socket)
		{
			_lastErrorSource = source;

			LogToConsole(new VXRLTranslation("pelvotia_log_overflow").WithParameters(new VXRLTranslation[] { _lastErrorSource.Info.SpawnableName }), VerbMode.BASIC);
		}

		private void Scan()
		{
			var origin = rayOrigin.position;
			var direction = rayOrigin.forward;
			// The 100 m range matches the laser's fallback length in SetLaser; the result is left
			// in fields that the state callbacks read.
			_didHit = Physics.Raycast(origin, direction, out _hit, 100f, _scanMask);
		}

		private void SetLaser()
		{
			var origin = rayOrigin.position;
			_laserPoints[0] = origin;
			_laserPoints[1] = _didHit ? _hit.point : origin + (rayOrigin.forward * 100f);
			laser.SetPositions(_laserPoints);
		}

		private void SetWire()
		{
			_wirePoints[0] = rayOrigin.position;
			// Needs _target1 to be set; only the drawing state calls this, and that state is
			// entered only with a target.
			_wirePoints[1] = _target1.GetSocketTransform().position;
			wire.SetPositions(_wirePoints);
		}

		private void SetVFX(LineRenderer template)
		{
			if (_currentVfxTemplate == template) return;
			_currentVfxTemplate = template;
			
			laser.CopyFromTemplate(template);

			var muzzleMain = muzzle.main;
			var particleColor = muzzleMain.startColor;
			particleColor.color = template.startColor;
			muzzleMain.startColor = particleColor;

			var flareMain = flare.main;
			flareMain.startColor = particleColor;
		}

		private void SetWailaText((string key, string fallbackText) keyAndFallbackText)
		{
			if (!waila ||
			    string.Equals(lastWailaKey, keyAndFallbackText.key, StringComparison.Ordinal))
				return;
			lastWailaKey = keyAndFallbackText.key;
			VXRLTranslationHandler.TranslateImmediate(waila,
				new VXRLTranslation(lastWailaKey).WithFallbackText(keyAndFallbackText.fallbackText));
		}
		
		public void SetVerbosity(VerbMode flag, bool value)
		{
			// Does nothing when the flag already matches value; otherwise XOR flips it and the log
			// is redrawn with the new filter.
			if (value && HasVerbFlag(verbMode, flag) || !value && !HasVerbFlag(verbMode, flag)) return;
			verbMode ^= flag;
			RefreshLogDisplay();
		}
		
		public VerbMode GetVerbosity()
		{
			return verbMode;
		}

		private Hand _heldBy;
		
		public void OnGrabbed()
		{
			if (!grabbable) return;
			if (grabbable.heldBy is null || grabbable.heldBy.Count == 0) return;
			
			// The hand is stored even when no freeze follows, so OnReleased lifts the freeze
			// whenever the tool was held.
			_heldBy = grabbable.heldBy[0];
			// Teleport is frozen only when the holding hand is the teleport hand: a left hand with
			// left teleport, or a right hand with right teleport.
			if (_heldBy.left && VXRSettingsManager.Instance.TeleportButtonRight)
				return;
			if (!_heldBy.left && !VXRSettingsManager.Instance.TeleportButtonRight)
				return;
			
			LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.WireTool, true);
		}

		public void OnReleased()
		{
			if (!grabbable) return;
			if (!_heldBy) return;
			
			LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.WireTool, false);
			_heldBy = null;
		}

		private void StateDefinition()
		{
			RegisterState("idle",
				onEnter: () =>
				{
					// Die kollision um strahlen zu verschießen ist die defaultMask
					_scanMask = defaultMask;
					SetLaser();
				},
				onExit: () =>
				{
					// Clears the last hit so drawing begins from its own scan; _target1 is kept
					// for drawing to use.
					_didHit = false;
					_hit = default;
					SetWailaText(NoTarget);
				},
				onUpdate: () =>
				{
					Scan();
					// Here only the hit collider's own object is checked for a socket, whereas
					// drawing also searches its parents.
					_target1 = _didHit
						? _hit.collider.gameObject.GetComponent<ISocket>()
						: null;
					SetVFX(_didHit ? validPrefab : invalidPrefab);
					if (!grabbable.IsHeld() || _target1 is null)
						SetWailaText(NoTarget);
					else
					{
						var leftHand = grabbable.heldBy[0].left;
						SetWailaText(_target1.GetKeyAndFallbackName());

						var deleteInput = (leftHand && deleteActionLeft.WasPerformedThisFrame()) ||
						                  (!leftHand && deleteActionRight.WasPerformedThisFrame());

						if (deleteInput)
						{
							// The count is read before removal so the log can report it; a count
							// of 1 selects the singular message.
							_lastDelete = _target1.GetWireCount();
							WiringManager.RemoveAllWires(_target1);

							if (_lastDelete == 1)
								LogToConsole(new VXRLTranslation("pelvotia_log_delete_1"));
							else
								LogToConsole(new VXRLTranslation("pelvotia_log_delete")
									.WithParameters(new VXRLTranslation[] { _lastDelete.ToString() }));
						}
					}
				},

				onLateUpdate: () => SetLaser()
			);

			RegisterState("drawing",
				onEnter: () =>
				{
					// A first target that is a receiver able to take SelectionBubble values
					// switches the ray to bubbleMask, so the second pick lands on bubbles.
					_scanForBubbles = _target1 is IReceiver &&
					                  Conversions.CanConvert(typeof(SelectionBubble), _target1.GetSocketType());

					_scanMask = _scanForBubbles ? bubbleMask : defaultMask;

					// Enable "laser" visuals
					muzzle.Play();
					wire.enabled = true;
					SetWire();

					SetLaser();
				},
				onExit: () =>
				{
					// Disable "laser" visuals
					muzzle.Stop();
					SetWailaText(NoTarget);

					// Die kollision um strahlen zu verschießen ist wieder die defaultMask
					_scanMask = defaultMask;
					wire.enabled = false;
					_didHit = false;
					_hit = default;

					// With no valid second socket at exit nothing is wired and the first target is
					// dropped.
					if (_target2 is null)
					{
						_target1 = null;
						return;
					}

					// Setup sender and receiver
					ISender sender;
					IReceiver receiver;
					// Orders the pair so the wire runs from sender to receiver, whichever socket
					// was picked first.
					if (_target1 is ISender)
					{
						sender = _target1 as ISender;
						receiver = _target2 as IReceiver;
					}
					else
					{
						sender = _target2 as ISender;
						receiver = _target1 as IReceiver;
					}

					if (sender is not null && receiver is not null)
					{
						try
						{
							// A flow sender loses its existing wires first, so it keeps one
							// outgoing wire.
							if (sender.GetSocketType() == typeof(IFlow))
								WiringManager.RemoveAllWires(sender);

							// A non-flow receiver whose type isn't an array is cleared first so it
							// holds a single input; array-typed receivers accumulate wires.
							if (receiver.GetSocketType() != typeof(IFlow) &&
							    receiver.GetSocketType() is { IsArray: false } &&
							    receiver.GetWireCount() > 0)
								WiringManager.RemoveAllWires(receiver);

							WiringManager.AddWire(sender, receiver);
							LogToConsole(new VXRLTranslation("pelvotia_log_success"));
						}
						catch (InvalidOperationException)
						{
							Debug.LogError("Can only connect sockets that are part of spawnables");
						}
					}
					else
					{
						Debug.LogError("Null socket!");
					}

					_target1 = null;
					_target2 = null;
				},

				onUpdate: () =>
				{
					Scan();

					if (_didHit)
					{
						var target2 = _hit.collider.gameObject.GetComponentInParent<ISocket>();
						if (target2 is not null)
							SetWailaText(target2.GetKeyAndFallbackName());
						if (target2 is null)
						{
							// NOT A TARGET
							if (DrawReleased())
							{
								LogToConsole(
									new VXRLTranslation(_scanForBubbles ? "pelvotia_log_bubble_invalid" : "pelvotia_log_target_invalid"));
							}

							SetVFX(invalidPrefab);
							_target2 = null;
						}
						else
						{
							// Pelvotia checks
							var viewId1 = 0;
							var viewId2 = 0;
							// Both sockets must report a view ID and the two IDs must differ for
							// the pair to pass.
							var haveSockets = _target1.GetSocketViewId(out viewId1) && target2.GetSocketViewId(out viewId2);
							var isSender = _target1 is ISender;
							// A sender must meet a receiver, or a receiver a sender; two of a kind
							// fail.
							var isValidPair =
								isSender
									? target2 is IReceiver
									: _target1 is IReceiver && target2 is ISender;
							var canConvert = false;

							if (isValidPair)
							{
								// Conversion is checked from the sender's type to the receiver's
								// type, whichever end was picked first.
								var socketType1 = _target1.GetSocketType();
								var socketType2 = target2.GetSocketType();

								// Convertibility based on socket types
								canConvert = isSender
									? Conversions.CanConvert(socketType1, socketType2)
									: Conversions.CanConvert(socketType2, socketType1);
							}

							var isValid = isValidPair && canConvert && haveSockets && (viewId1 != viewId2);

							// Each check builds on the one before: pairs already connected are
							// rejected, then the second socket must be owned locally.
							var notYetWired = isValid && !WiringManager.HasConnection(_target1, target2);
							var ownershipChecksOut =
								notYetWired && target2.IsMine();

							// Console Logging
							if (DrawReleased())
							{
								// Only on the release frame, the first failing check is logged; a
								// missing view ID and a shared one both give the same-object
								// message.
								if (!isValidPair)
									LogToConsole(
										new VXRLTranslation(isSender ? "pelvotia_log_outputs" : "pelvotia_log_inputs"));
								else if (!canConvert)
									LogToConsole(new VXRLTranslation("pelvotia_log_convert"));
								else if (!isValid)
									LogToConsole(new VXRLTranslation("pelvotia_log_same"));
								else if (!notYetWired)
									LogToConsole(new VXRLTranslation("pelvotia_log_already"));
								else if (!ownershipChecksOut)
									LogToConsole(new VXRLTranslation("pelvotia_log_ownership"));
							}

							var valid = ownershipChecksOut;
							SetVFX(valid ? validPrefab : invalidPrefab);
							// _target2 keeps the candidate only while every check passes, and
							// onExit wires exactly that pair.
							_target2 = valid ? target2 : null;
						}
					}
					else
					{
						SetVFX(invalidPrefab);
						_target2 = null;
					}
				},
				onLateUpdate: () =>
				{
					SetLaser();
					SetWire();
				}
			);

			// Releasing the draw button while aimed at a socket starts drawing.
			RegisterTransition("idle", "drawing", false,
				() => DrawReleased() && _target1 is not null &&
				      (!grabbable || (grabbable && grabbable.IsHeld())));

			// Drawing ends on the next draw release or when the tool is let go, and in either case
			// onExit decides whether to wire.
			RegisterTransition("drawing", "idle", false,
				() => DrawReleased() || grabbable && !grabbable.IsHeld());
		}
	}
}
