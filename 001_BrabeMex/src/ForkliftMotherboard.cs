/*
 * Central controller for a physics forklift. Each FixedUpdate it turns steering-wheel squeezes or
 * a keyboard key into smoothed drive and brake values, slows the Rigidbody directly for manual
 * braking and coasting, and ramps a stopped-hold brake torque once the vehicle is at rest. It also
 * polls three ConfigurableJoint levers into the Vertical, Horizontal and Tilt animator floats and
 * reads a hinge steering wheel into a speed-scaled steer value. Results leave through FloatEvents
 * such as OnDrive, OnBrake, OnSteer and OnParkingBrake, and through public query methods that
 * return per-wheel drive and steer eligibility, torque multipliers and brake torques. The
 * operational flag gates input, hydraulics and braking, and turning it off zeroes every input
 * value and broadcasts zeros. Lever and wheel rest poses are captured a few physics steps after
 * Start, and the warnings are checked each time OnDrive fires.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class ForkliftMotherboard : MonoBehaviour
{
   private Rigidbody rb;
   /// <summary>
   /// Current gear, which starts in Neutral; Update and GetDriveSpeedTorqueMultiplier read it only
   /// to choose between the forward and reverse speed limits.
   /// </summary>
   public Gear gear = Gear.Neutral;

   /// <summary>
   /// Local-space centre of mass that Awake writes to the Rigidbody, but only when
   /// overrideCenterOfMass is on.
   /// </summary>
   [SerializeField] private Vector3 centerOfMassOverride = new Vector3(0, 0.6f, 0);

   public System.Action ResetWheels;

   /// <summary>
   /// Every float that comes from physics or the Inspector passes through this helper, so a NaN or
   /// an infinity becomes 0 instead of spreading into velocities, joint springs or events.
   /// </summary>
   public static float SafeFloat(float value)
   {
      if (float.IsNaN(value) || float.IsInfinity(value))
      {
         return 0.0f;
      }

      return value;
   }
   
   public Vector3 Position
   {
      get
      {
         return transform.position;
      }
      set
      {
         transform.position = value;
      }
   }

   public Quaternion Rotation
   {
      get
      {
         return transform.rotation;
      }
      set
      {
         transform.rotation = value;
      }
   }
       
   /// <summary>
   /// Zeroes linear and angular velocity and wakes the body so the next physics step simulates it
   /// from rest; it does nothing when Awake found no Rigidbody.
   /// </summary>
   public void ResetRigidBody()
   {
      if (rb)
      {
         rb.linearVelocity = Vector3.zero;
         rb.angularVelocity = Vector3.zero;
         rb.WakeUp();
      }
   }

   /// <summary>
   /// Turns one grabbable ConfigurableJoint handle into a signed output from -1 to 1 by measuring
   /// how far its local X rotation has turned from the pose captured in Cache. The output is forced
   /// to 0 while the handle is not held, for a short time after release, and inside an angle dead
   /// zone around neutralAngle.
   /// </summary>
   [System.Serializable]
   public class ConfigurableJointLever
   {
      [Header("Source")]
      [SerializeField] private ConfigurableJoint joint;
      [SerializeField] private Grabbable grabbable;

      /// <summary>
      /// When requireGrabbedToRead is on, a lever that nobody holds reads 0 even if physics leaves
      /// it tilted.
      /// </summary>
      [Header("Grab Behavior")]
      [SerializeField] private bool requireGrabbedToRead = true;
      [Tooltip("Extra time after release where output is forced to 0, even if AutoHand briefly still reports weird values.")]
      [SerializeField] private float neutralLockAfterReleaseSeconds = 0.15f;

      /// <summary>
      /// These angles are deltas from the cached rest rotation, not absolute Euler angles. With the
      /// defaults (neutral 30, negative end 10, positive end 60), a delta of 45 maps to +0.5 and a
      /// delta of 20 maps to -0.5.
      /// </summary>
      [Header("Angle Mapping While Grabbed")]
      [SerializeField] private float neutralAngle = 30.0f;
      [SerializeField] private float maxNegativeAngle = 10.0f;
      [SerializeField] private float maxPositiveAngle = 60.0f;
      [Tooltip("Angle range around neutralAngle that outputs 0.")]
      [SerializeField] private float neutralAngleDeadZone = 1.0f;
      [SerializeField, Range(0.0f, 0.5f)] private float outputDeadZone = 0.05f;
      [SerializeField] private float outputMultiplier = 1.0f;

      [Header("Output")]
      [SerializeField] private bool invert = false;
      [Tooltip("How much the output must change before OnChanged fires.")]
      [SerializeField] private float changeThreshold = 0.001f;

      public FloatEvent OnChanged;

      [Header("Debug")]
      [ReadOnly] public bool isGrabbed;
      [ReadOnly] public float rawAngle;
      [ReadOnly] public float signedValue;

      /// <summary>
      /// Rest rotation recorded by Cache; ReadAngularXAngle measures against it, so re-caching
      /// moves the zero point.
      /// </summary>
      private Quaternion startLocalRotation;
      /// <summary>
      /// Time.time until which output is held at 0; ReadSigned sets it when it sees the handle go
      /// from held to released.
      /// </summary>
      private float forceNeutralUntilTime = 0.0f;
      private bool wasGrabbed = false;
      /// <summary>
      /// NaN means nothing has been broadcast yet, so the first UpdateAndInvoke always fires
      /// OnChanged.
      /// </summary>
      private float previousSignedValue = float.NaN;
      private bool cached = false;

      public bool HasJoint
      {
         get
         {
            return joint != null;
         }
      }

      /// <summary>
      /// Captures the rest pose and resets the change-tracking state. When there is no joint it
      /// returns with cached still false, and ReadSigned returns 0 before it would try again.
      /// </summary>
      public void Cache()
      {
         cached = false;

         if (joint == null)
         {
            return;
         }

         startLocalRotation = joint.transform.localRotation;

         previousSignedValue = float.NaN;
         forceNeutralUntilTime = 0.0f;
         // Seeding wasGrabbed with the current state keeps a lever that is already held at cache
         // time from being treated as just released on the next read.
         wasGrabbed = IsCurrentlyGrabbed();

         cached = true;
      }

      /// <summary>
      /// Reads the lever and fires OnChanged only when the value has moved by at least
      /// changeThreshold since the last fired value. previousSignedValue is updated only when the
      /// event fires, so a slow drift adds up until it crosses the threshold.
      /// </summary>
      public float UpdateAndInvoke()
      {
         float value = ReadSigned();

         OnChanged ??= new FloatEvent();

         if (float.IsNaN(previousSignedValue) ||
             Mathf.Abs(value - previousSignedValue) >= changeThreshold)
         {
            previousSignedValue = value;
            OnChanged?.Invoke(value);
         }

         return value;
      }

      /// <summary>
      /// Produces the lever output. It first tracks the grab-to-release edge, then returns 0 if the
      /// lever is not held, is inside the post-release lock, or sits within neutralAngleDeadZone of
      /// neutralAngle. Otherwise it maps the angle linearly toward whichever end is on that side.
      /// </summary>
      public float ReadSigned()
      {
         if (joint == null)
         {
            return 0.0f;
         }

         // Caches on demand, so a lever that is polled before CacheLeverNeutrals runs takes its
         // rest pose from its first read.
         if (!cached)
         {
            Cache();
         }

         isGrabbed = IsCurrentlyGrabbed();

         // The release lock is armed only on the frame the hold ends. With the default 0.15 s,
         // output stays 0 until Time.time passes release + 0.15.
         if (wasGrabbed && !isGrabbed)
         {
            forceNeutralUntilTime = Time.time + neutralLockAfterReleaseSeconds;
         }

         wasGrabbed = isGrabbed;

         // rawAngle is written even when the output is then forced to 0, so the debug field always
         // shows the live angle.
         rawAngle = ReadAngularXAngle();
         rawAngle = SafeFloat(rawAngle);

         if (requireGrabbedToRead && !isGrabbed)
         {
            return SetOutput(0.0f);
         }

         if (Time.time < forceNeutralUntilTime)
         {
            return SetOutput(0.0f);
         }

         // With neutral 30 and dead zone 1, any delta from 29 to 31 inclusive outputs exactly 0.
         if (Mathf.Abs(rawAngle - neutralAngle) <= neutralAngleDeadZone)
         {
            return SetOutput(0.0f);
         }

         float value;

         // InverseLerp toward maxNegativeAngle gives the fraction of the way to that end, and
         // Clamp01 caps it at 1 once the angle goes past the end. Negating it makes this side
         // negative.
         if (rawAngle < neutralAngle)
         {
            value = -Mathf.Clamp01(Mathf.InverseLerp(
               neutralAngle,
               maxNegativeAngle,
               rawAngle));
         }
         else
         {
            value = Mathf.Clamp01(Mathf.InverseLerp(
               neutralAngle,
               maxPositiveAngle,
               rawAngle));
         }

         return SetOutput(value);
      }

      /// <summary>
      /// Remaps the signed output onto 0 to 1, so -1 becomes 0, a neutral 0 becomes 0.5 and +1
      /// becomes 1.
      /// </summary>
      public float Read01()
      {
         return Mathf.InverseLerp(-1.0f, 1.0f, ReadSigned());
      }

      /// <summary>
      /// Applies the output multiplier, then inversion, then a clamp to -1 to 1, then the output
      /// dead zone, in that order. A raw 0.03 with multiplier 1 becomes 0 under the 0.05 dead zone,
      /// while 0.03 with multiplier 2 becomes 0.06 and passes. The result is kept in signedValue
      /// for the Inspector.
      /// </summary>
      private float SetOutput(float value)
      {
         value = SafeFloat(value);
         value *= outputMultiplier;

         if (invert)
         {
            value = -value;
         }

         value = Mathf.Clamp(value, -1.0f, 1.0f);

         if (Mathf.Abs(value) < outputDeadZone)
         {
            value = 0.0f;
         }

         signedValue = SafeFloat(value);
         return signedValue;
      }

      /// <summary>
      /// A lever counts as held when its Grabbable reports at least one hand; it counts as not held
      /// when no Grabbable is assigned.
      /// </summary>
      private bool IsCurrentlyGrabbed()
      {
         if (grabbable == null)
         {
            return false;
         }

         List<Hand> hands = grabbable.GetHeldBy();
         return hands != null && hands.Count > 0;
      }

      /// <summary>
      /// DeltaAngle returns the shortest signed difference in the range -180 to 180. Going from a
      /// rest X of 350 to a current X of 10 therefore gives +20, not -340.
      /// </summary>
      private float ReadAngularXAngle()
      {
         float neutralX = startLocalRotation.eulerAngles.x;
         float currentX = joint.transform.localRotation.eulerAngles.x;

         return Mathf.DeltaAngle(neutralX, currentX);
      }
   }

   [Header("Config Joint Lever Neutral Cache")]
   [SerializeField] private bool cacheLeverNeutralsAfterPhysicsSettles = true;
   /// <summary>
   /// Number of physics steps Start waits before it captures lever and wheel rest poses.
   /// </summary>
   [SerializeField, Min(0)] private int neutralCacheFixedFrames = 2;

   public ConfigurableJointLever VerticalLever = new ConfigurableJointLever();
   public ConfigurableJointLever HorizontalLever = new ConfigurableJointLever();
   public ConfigurableJointLever TiltLever = new ConfigurableJointLever();

   /// <summary>
   /// Runs as a coroutine so rest poses can be captured after the joints have had a few physics
   /// steps to settle. Until then, the reads in FixedUpdate cache each lever on first use, and
   /// CacheLeverNeutrals later replaces that capture.
   /// </summary>
   private IEnumerator Start()
   {
      if (!cacheLeverNeutralsAfterPhysicsSettles)
      {
         CacheLeverNeutrals();
         yield break;
      }

      // Each WaitForFixedUpdate resumes after one physics step, so the default of 2 captures poses
      // after two steps. A value of 0 caches on the first pass without waiting.
      for (int i = 0; i < neutralCacheFixedFrames; i++)
      {
         yield return new WaitForFixedUpdate();
      }

      CacheLeverNeutrals();
   }

   /// <summary>
   /// Re-captures the rest pose of all three levers and the steering wheel. It is also available
   /// from the component context menu for setting up in the Editor.
   /// </summary>
   [ContextMenu("Cache Lever Neutrals Now")]
   public void CacheLeverNeutrals()
   {
      VerticalLever.Cache();
      HorizontalLever.Cache();
      TiltLever.Cache();

      if (steeringWheel != null)
      {
         steeringWheel.Cache();
      }
   }
   
    /// <summary>
    /// Only when this is on does Awake replace the Rigidbody's computed centre of mass with
    /// centerOfMassOverride.
    /// </summary>
    [Header("Rigidbody Center Of Mass")]
    [SerializeField] private bool overrideCenterOfMass = false;

   // --- Operational / Engine ---
   [SerializeField] private ForkliftExtraFunctions ignitionKeyFunctions;
   /// <summary>
   /// Forwarded to the ignition key's ForceIgnitionKeyState only when the Operational property
   /// setter changes the state.
   /// </summary>
   [Tooltip("Usually false. If true, forcing Operational on/off from this script will also invoke the ignition key UnityEvents.")]
   [SerializeField] private bool invokeIgnitionKeyEventsWhenForcedByMotherboard = false;
   /// <summary>
   /// Master engine flag; drive and brake polling, manual braking, stopped hold and hydraulic
   /// movement all check it first.
   /// </summary>
   private bool operational = false;

   /// <summary>
   /// Setting this property also pushes the new state to the ignition key, unlike the other engine
   /// methods below.
   /// </summary>
   public bool Operational
   {
      get
      {
         return operational;
      }
      set
      {
         SetOperational(value, true);
      }
   }

   /// <summary>
   /// ToggleEngine, EngageEngine, KillEngine and the ignition handlers all pass false for syncing,
   /// so a state change that came from the key is not forced back onto it.
   /// </summary>
   public void ToggleEngine()
   {
      SetOperational(!operational, false);
   }

   public void EngageEngine()
   {
      SetOperational(true, false);
   }

   public void KillEngine()
   {
      SetOperational(false, false);
   }

   public void HandleIgnitionKeyTurnedOn()
   {
      SetOperational(true, false);
   }

   public void HandleIgnitionKeyTurnedOff()
   {
      SetOperational(false, false);
   }

   // --- Wheel Drive / Brake Input ---
   public enum BrakeControlMode
   {
      DesktopKeyboardCtrl,
      VRNonTeleportHandWheelSqueeze
   }

   /// <summary>
   /// Drive comes from a held steering-wheel squeeze. Brake comes either from a keyboard key or, in
   /// VR mode, from a squeeze by the non-teleport hand.
   /// </summary>
   [Header("Wheel Drive / Brake Input")]
   [SerializeField] private BrakeControlMode brakeControlMode = BrakeControlMode.VRNonTeleportHandWheelSqueeze;
   [SerializeField] private Key desktopBrakeKey = Key.LeftShift;
   /// <summary>
   /// The squeeze values are what a held squeeze contributes before smoothing and curves; they are
   /// clamped to 0 to 1 when read.
   /// </summary>
   [SerializeField] private float wheelSqueezeDriveValue = 1.0f;
   [SerializeField] private float wheelSqueezeBrakeValue = 1.0f;
   /// <summary>
   /// When on, a raw brake above 0.1 replaces the drive target with 0 for that step.
   /// </summary>
   [SerializeField] private bool brakeOverridesDrive = true;

   /// <summary>
   /// If requireTeleportHandForVRDrive is false, any hand other than the non-teleport hand can
   /// squeeze to drive.
   /// </summary>
   [SerializeField] private bool requireTeleportHandForVRDrive = true;
   [SerializeField] private bool requireNonTeleportHandForVRBrake = true;

   /// <summary>
   /// Manual braking slows the Rigidbody's horizontal velocity directly at manualBrakeDeceleration
   /// scaled by brake input, and snaps to a stop below manualBrakeStopSnapSpeed.
   /// </summary>
   [Header("Rigidbody Manual Brake")]
   [SerializeField] private bool useRigidbodyManualBrake = true;
   [Tooltip("Smooth braking deceleration in m/s^2. Around 0.6-1.5 is usually forklift-feeling.")]
   [SerializeField, Min(0.0f)] private float manualBrakeDeceleration = 0.9f;
   [Tooltip("Only snap to fully stopped below this tiny speed.")]
   [SerializeField, Min(0.0f)] private float manualBrakeStopSnapSpeed = 0.01f;

   /// <summary>
   /// Drive input moves toward its target at one of three rates per second and then passes through
   /// value^driveResponsePower.
   /// </summary>
   [Header("Drive Feel")]
   [SerializeField] private bool smoothDriveInput = true;
   [Tooltip("How fast drive input rises toward full throttle. Higher = snappier.")]
   [SerializeField, Min(0.0f)] private float driveAccelerationRate = 2.0f;
   [Tooltip("How fast drive input falls when throttle is released.")]
   [SerializeField, Min(0.0f)] private float driveReleaseRate = 5.0f;
   [Tooltip("How fast drive input is cut when braking.")]
   [SerializeField, Min(0.0f)] private float driveBrakeCutRate = 12.0f;
   [Tooltip("1 = linear. Higher than 1 softens the beginning of throttle.")]
   [SerializeField, Min(0.01f)] private float driveResponsePower = 1.25f;

   [Header("Brake Feel")]
   [SerializeField] private bool smoothBrakeInput = true;
   [Tooltip("How fast brake input rises toward full brake. Lower = softer braking.")]
   [SerializeField, Min(0.0f)] private float brakeRiseRate = 2.5f;
   [Tooltip("How fast brake input releases.")]
   [SerializeField, Min(0.0f)] private float brakeReleaseRate = 8.0f;
   [Tooltip("1 = linear. Higher than 1 softens initial brake bite.")]
   [SerializeField, Min(0.01f)] private float brakeResponsePower = 1.5f;

   /// <summary>
   /// Manual brake torque is scaled from lowSpeedManualBrakeMultiplier up to full strength as
   /// horizontal speed rises between the two speeds below.
   /// </summary>
   [Header("Manual Brake Anti-Lock")]
   [SerializeField] private bool scaleManualBrakeAtLowSpeed = true;
   [Tooltip("At or below this flat speed, manual brake torque is multiplied by Low Speed Manual Brake Multiplier.")]
   [SerializeField, Min(0.0f)] private float manualBrakeZeroStrengthSpeed = 0.15f;
   [Tooltip("At or above this flat speed, manual brake torque can use full strength.")]
   [SerializeField, Min(0.01f)] private float manualBrakeFullStrengthSpeed = 1.5f;
   [SerializeField, Range(0.0f, 1.0f)] private float lowSpeedManualBrakeMultiplier = 0.10f;

   /// <summary>
   /// Lock reduction applies only when the vehicle is moving faster than wheelLockMinVehicleSpeed,
   /// the wheel's rpm is at or below the threshold, and its grounded forward slip reaches
   /// wheelLockForwardSlipThreshold.
   /// </summary>
   [SerializeField] private bool reduceBrakeOnWheelLock = true;
   [SerializeField, Min(0.0f)] private float wheelLockMinVehicleSpeed = 0.35f;
   [SerializeField, Min(0.0f)] private float lockedWheelRpmThreshold = 5.0f;
   [SerializeField, Min(0.0f)] private float wheelLockForwardSlipThreshold = 0.65f;
   [SerializeField, Range(0.0f, 1.0f)] private float lockedWheelBrakeMultiplier = 0.25f;

   /// <summary>
   /// Last scale computed by GetManualBrakeTorque, shown for debugging.
   /// </summary>
   [ReadOnly, SerializeField] private float currentManualBrakeSpeedScale = 1.0f;

   /// <summary>
   /// Drive torque multiplier fades from 1 at torqueFadeStartSpeed to 0 at the gear's maximum
   /// speed.
   /// </summary>
   [Header("Speed Limiting")]
   [SerializeField] private bool limitDriveSpeed = true;
   [Tooltip("Speed where torque begins fading out, in meters per second.")]
   [SerializeField, Min(0.0f)] private float torqueFadeStartSpeed = 3.0f;
   [Tooltip("Approx max forward speed in meters per second. 4 m/s is about 9 mph.")]
   [SerializeField, Min(0.1f)] private float maxForwardSpeed = 4.0f;
   [Tooltip("Approx max reverse speed in meters per second. 2.5 m/s is about 5.6 mph.")]
   [SerializeField, Min(0.1f)] private float maxReverseSpeed = 2.5f;

   /// <summary>
   /// With no drive, brake or parking brake input, the vehicle coasts under a gentle
   /// mass-independent deceleration. Once it is at or below stoppedHoldSpeed for stoppedHoldDelay,
   /// a hold torque ramps in.
   /// </summary>
   [Header("Coast / Stopped Hold")]
   [SerializeField] private bool applyCoastDragWhenNoInput = true;
   [Tooltip("Gentle Rigidbody deceleration while rolling with no accel/brake input. This is not WheelCollider brake torque.")]
   [SerializeField, Min(0.0f)] private float coastDeceleration = 0.18f;
   [Tooltip("Coast drag only runs above this flat speed.")]
   [SerializeField, Min(0.0f)] private float coastDragMinSpeed = 0.005f;
   [Tooltip("When flat speed is this tiny, horizontal Rigidbody velocity is snapped to zero so it cannot creep forever.")]
   [SerializeField, Min(0.0f)] private float coastStopSnapSpeed = 0.025f;

   [SerializeField] private bool applyStoppedHoldWhenNoInput = true;
   [Tooltip("WheelCollider brake torque used only after the Rigidbody has basically stopped.")]
   [SerializeField, Min(0.0f)] private float stoppedHoldBrakeTorque = 2500.0f;
   [Tooltip("Stopped hold brake is only allowed at or below this flat speed.")]
   [SerializeField, Min(0.0f)] private float stoppedHoldSpeed = 0.06f;
   [Tooltip("Delay before stopped hold starts after the forklift reaches near-zero speed.")]
   [SerializeField, Min(0.0f)] private float stoppedHoldDelay = 0.15f;
   [Tooltip("How quickly stopped hold brake comes in once eligible.")]
   [SerializeField, Min(0.0f)] private float stoppedHoldRampUpRate = 12000.0f;
   /// <summary>
   /// These two thresholds decide what counts as drive or brake input for stopped hold, for waking
   /// the body, and for DriverIsRequestingDrive.
   /// </summary>
   [SerializeField, Range(0.0f, 1.0f)] private float stoppedHoldDriveInputThreshold = 0.03f;
   [SerializeField, Range(0.0f, 1.0f)] private float stoppedHoldManualBrakeThreshold = 0.03f;

   /// <summary>
   /// Chooses wheels by the sign of their local Z position; MatchesAxleMode applies it.
   /// </summary>
   public enum WheelAxleMode
   {
      AllWheels,
      FrontLocalPositiveZ,
      RearLocalNegativeZ
   }

   [Header("Axle Behavior")]
   [Tooltip("FrontLocalPositiveZ means wheels with localPosition.z > 0. RearLocalNegativeZ means wheels with localPosition.z <= 0.")]
   [SerializeField] private WheelAxleMode driveAxleMode = WheelAxleMode.RearLocalNegativeZ;
   [Tooltip("FrontLocalPositiveZ means wheels with localPosition.z > 0. RearLocalNegativeZ means wheels with localPosition.z <= 0.")]
   [SerializeField] private WheelAxleMode steeringAxleMode = WheelAxleMode.FrontLocalPositiveZ;

   /// <summary>
   /// Steering moves toward the target at steeringRiseRate while the magnitude grows and at
   /// steeringReturnRate otherwise.
   /// </summary>
   [Header("Steering Feel")]
   [SerializeField] private bool smoothSteeringInput = true;
   [Tooltip("How quickly steering moves toward the target input.")]
   [SerializeField, Min(0.0f)] private float steeringRiseRate = 4.0f;
   [Tooltip("How quickly steering returns toward center.")]
   [SerializeField, Min(0.0f)] private float steeringReturnRate = 8.0f;

   /// <summary>
   /// Steer authority scales from 1 below fullSteerBelowSpeed down to highSpeedSteerMultiplier at
   /// highSpeedSteerAtSpeed and above.
   /// </summary>
   [SerializeField] private bool reduceSteerAtSpeed = true;
   [Tooltip("Below this speed, full steering angle is allowed.")]
   [SerializeField, Min(0.0f)] private float fullSteerBelowSpeed = 0.75f;
   [Tooltip("At or above this speed, steering is reduced to High Speed Steer Multiplier.")]
   [SerializeField, Min(0.01f)] private float highSpeedSteerAtSpeed = 4.0f;
   [SerializeField, Range(0.0f, 1.0f)] private float highSpeedSteerMultiplier = 0.45f;
   /// <summary>
   /// Last speed-based steer multiplier, written by SetSteerInput.
   /// </summary>
   [ReadOnly, SerializeField] private float effectiveSteerMultiplier = 1.0f;

   /// <summary>
   /// Lever spring step used by HardSetParkingBrakeValue when it sets the parking brake on; the off
   /// step is parkingBrakeOffStep.
   /// </summary>
   [SerializeField] private int parkingBrakeOnStep = 1;

   // --- Hydraulic controls ---
   [Header("Hydraulic Controls")]
   public AnimatorDrivenFloat Vertical;
   public AudioSequence VerticalSequence;
   public AnimatorDrivenFloat Horizontal;
   public AudioSequence HorizontalSequence;
   public AnimatorDrivenFloat Tilt;
   public AudioSequence TiltSequence;

   private Animator animator;

   // --- Axle & Motor ---
   [Header("Engine")]
   public EngineAudio engineAudio;

   [Header("Other Controls")]
   public HingeSteeringWheel steeringWheel = new HingeSteeringWheel();
   public float wheelCorrection = 1f;
   public float maxAngle = 30f;

   public float maxTorque = 1200f;
   /// <summary>
   /// Full manual brake torque per wheel before the low-speed and lock scaling in
   /// GetManualBrakeTorque.
   /// </summary>
   public float brakeTorque = 8000f;

   /// <summary>
   /// Passed with stepsBelow and stepsAbove to WheelCollider.ConfigureVehicleSubsteps. Wheels use
   /// stepsBelow substeps under criticalSpeed and stepsAbove at or over it.
   /// </summary>
   public float criticalSpeed = 5f;
   public int stepsBelow = 5;
   public int stepsAbove = 1;

   public GameObject wheelShape;
   /// <summary>
   /// Every WheelCollider under this object, including inactive ones, gathered in Awake; Wheels
   /// exposes it and ResetWheelsTransformations indexes it.
   /// </summary>
   private WheelCollider[] m_Wheels;

   /// <summary>
   /// Reads a HingeJoint steering wheel as a signed value from -1 to 1 proportional to hinge.angle
   /// over the limit span. It can also drive the wheel to a given value by setting the spring
   /// target and snapping the transform. In cruise mode it can optionally stiffen a spring that
   /// pulls back to centre.
   /// </summary>
   [System.Serializable]
   public class HingeSteeringWheel
   {
      [Header("Source")]
      [SerializeField] private PhysicsGadgetHingeAngleReader angleReader;
      [SerializeField] private HingeJoint hinge;
      [SerializeField] private Rigidbody rb;

      /// <summary>
      /// When on, OnDrive sets the spring target to 0 and stiffens the spring with cruise speed.
      /// </summary>
      [Header("Cruise Compatibility")]
      [SerializeField] private bool recenterSpringOnCruise = false;

      /// <summary>
      /// These flags decide how SetSteerValue moves the wheel: through the joint spring target, by
      /// rewriting the transform, or both.
      /// </summary>
      [Header("Hard Set")]
      [SerializeField] private bool setSpringTargetOnHardSet = true;
      [SerializeField] private bool snapTransformOnHardSet = true;

      /// <summary>
      /// The spring reaches base × cruiseSpringMultiplier at cruiseSpeedForFullSpring and
      /// interpolates linearly below it.
      /// </summary>
      [SerializeField] private float cruiseSpringMultiplier = 2.0f;
      [SerializeField] private float cruiseSpeedForFullSpring = 5.0f;

      [SerializeField, Range(0.0f, 0.5f)] private float outputDeadZone = 0.02f;
      [SerializeField] private float outputMultiplier = 1.0f;

      [Header("Output")]
      [SerializeField] private bool invert = false;
      [Tooltip("How much the output must change before OnChanged fires.")]
      [SerializeField] private float changeThreshold = 0.001f;

      public FloatEvent OnChanged;

      [Header("Debug")]
      [ReadOnly] public float angle;
      [ReadOnly] public float rawValue;
      [ReadOnly] public float value;
      [ReadOnly] public float lastCruiseValue;

      /// <summary>
      /// Rest rotation that SetSteerValue rotates from when it snaps the transform.
      /// </summary>
      private Quaternion startLocalRotation;
      /// <summary>
      /// Spring stiffness captured in Cache; OnDrive always lerps from this captured value, so
      /// repeated calls do not compound.
      /// </summary>
      private float cachedBaseSpring;
      private float previousValue = float.NaN;
      private bool cached = false;

      /// <summary>
      /// Live hinge angle when a hinge is known; otherwise it returns the angle last stored by
      /// ReadSigned or SetSteerValue.
      /// </summary>
      public float TotalAngle
      {
         get
         {
            if (hinge != null)
            {
               return SafeFloat(hinge.angle);
            }

            return angle;
         }
      }

      /// <summary>
      /// True if either source is assigned. A reader on its own is enough because Cache looks for
      /// the hinge on the reader's GameObject.
      /// </summary>
      public bool HasReader
      {
         get
         {
            return angleReader != null || hinge != null;
         }
      }

      /// <summary>
      /// Fills in a missing hinge and Rigidbody from the reader's GameObject, then a missing
      /// Rigidbody from the hinge. It then records the rest rotation and base spring. It marks
      /// itself cached even without a hinge, so the lookup is not retried until Cache is called
      /// again.
      /// </summary>
      public void Cache()
      {
         cached = false;

         if (angleReader != null)
         {
            if (hinge == null)
            {
               hinge = angleReader.GetComponent<HingeJoint>();
            }

            if (rb == null)
            {
               rb = angleReader.GetComponent<Rigidbody>();
            }
         }

         if (hinge != null)
         {
            if (rb == null)
            {
               rb = hinge.GetComponent<Rigidbody>();
            }

            startLocalRotation = hinge.transform.localRotation;
            cachedBaseSpring = SafeFloat(hinge.spring.spring);
         }

         previousValue = float.NaN;
         cached = true;
      }

      /// <summary>
      /// Same change-threshold broadcast as the lever: the first call fires, and later calls fire
      /// only when the value has moved at least changeThreshold from the last fired value.
      /// </summary>
      public float UpdateAndInvoke()
      {
         float value = ReadSigned();

         OnChanged ??= new FloatEvent();

         if (float.IsNaN(previousValue) || Mathf.Abs(value - previousValue) >= changeThreshold)
         {
            previousValue = value;
            OnChanged?.Invoke(value);
         }

         return value;
      }

      /// <summary>
      /// Converts hinge.angle into a fraction of the limit span doubled. With limits -90 to 90 the
      /// span is 180, so an angle of 45 gives 0.5 and an angle of 90 gives 1. The multiplier and
      /// inversion follow, then a clamp to -1 to 1 and the dead zone.
      /// </summary>
      public float ReadSigned()
      {
         if (!cached)
         {
            Cache();
         }

         if (hinge == null)
         {
            return 0.0f;
         }

         angle = SafeFloat(hinge.angle);

         float range = hinge.limits.max - hinge.limits.min;
         range = SafeFloat(range);

         // Limits with no span, such as both set to 0, would divide by zero, so the raw value is
         // forced to 0.
         if (Mathf.Abs(range) <= 0.0001f)
         {
            rawValue = 0.0f;
         }
         else
         {
            rawValue = (angle / range) * 2.0f;
         }

         rawValue = SafeFloat(rawValue);
         value = rawValue * outputMultiplier;

         if (invert)
         {
            value = -value;
         }

         value = Mathf.Clamp(SafeFloat(value), -1.0f, 1.0f);

         if (Mathf.Abs(value) < outputDeadZone)
         {
            value = 0.0f;
         }

         return value;
      }

      /// <summary>
      /// Receives a cruise speed, stores it and refreshes the reading. With recentering on, cruise
      /// 2.5 against the default full-spring speed of 5 gives alpha 0.5, so the spring becomes base
      /// × 1.5.
      /// </summary>
      public void OnDrive(float cruiseValue)
      {
         if (!cached)
         {
            Cache();
         }

         if (hinge == null)
         {
            return;
         }

         lastCruiseValue = SafeFloat(cruiseValue);
         ReadSigned();

         if (!recenterSpringOnCruise)
         {
            return;
         }

         JointSpring spring = hinge.spring;

         // A full-spring speed of nearly zero is treated as always at full strength instead of
         // dividing by it.
         float alpha = cruiseSpeedForFullSpring <= 0.0001f
            ? 1.0f
            : Mathf.Clamp01(Mathf.Abs(lastCruiseValue) / cruiseSpeedForFullSpring);

         spring.targetPosition = 0;

         spring.spring = Mathf.Lerp(
            cachedBaseSpring,
            cachedBaseSpring * cruiseSpringMultiplier,
            alpha);

         spring.spring = SafeFloat(spring.spring);

         hinge.spring = spring;
         hinge.useSpring = true;
      }

      /// <summary>
      /// Forces the wheel to a normalized position. The value is clamped, inverted if set, and
      /// mapped across the hinge limits. The spring target and/or transform are set, the Rigidbody
      /// is stopped, and the debug fields are overwritten.
      /// </summary>
      public void SetSteerValue(float normalizedValue)
      {
         if (!cached)
         {
            Cache();
         }

         if (hinge == null)
         {
            return;
         }

         normalizedValue = Mathf.Clamp(SafeFloat(normalizedValue), -1.0f, 1.0f);

         // Inversion is applied before the value becomes an angle. With symmetric limits and
         // multiplier 1, a later ReadSigned therefore returns the same value that was set.
         float outputAdjusted = invert
            ? -normalizedValue
            : normalizedValue;

         // With limits -90 to 90, a value of 0.5 becomes InverseLerp 0.75 and then an angle of 45.
         float targetAngle = NormalizedValueToHingeAngle(outputAdjusted);

         if (setSpringTargetOnHardSet)
         {
            JointSpring spring = hinge.spring;
            spring.targetPosition = targetAngle;

            hinge.spring = spring;
            hinge.useSpring = true;
         }

         if (snapTransformOnHardSet)
         {
            // A zero hinge axis would give no valid rotation, so the local X axis is used instead.
            Vector3 joinAxis = hinge.axis.sqrMagnitude > 0.0001f
               ? hinge.axis.normalized
               : Vector3.right;

            hinge.transform.localRotation =
               startLocalRotation * Quaternion.AngleAxis(targetAngle, joinAxis);
         }

         // Clearing the wheel body's velocities keeps leftover spin from carrying it away from the
         // pose that was just set.
         if (rb != null)
         {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
         }

         angle = targetAngle;
         rawValue = outputAdjusted;
         value = normalizedValue;

         // Resetting to NaN makes the next UpdateAndInvoke fire OnChanged whatever the new value
         // is.
         previousValue = float.NaN;
      }

      public void SetSteerValueAngle(float normalizedValue)
      {
         SetSteerValue(normalizedValue);
      }

      /// <summary>
      /// Linear map of -1 to 1 onto limits.min to limits.max, so 0 lands at the midpoint of the
      /// limits and not necessarily at angle 0.
      /// </summary>
      private float NormalizedValueToHingeAngle(float normalizedValue)
      {
         if (hinge == null)
         {
            return 0.0f;
         }

         JointLimits limits = hinge.limits;
         float lerp = Mathf.InverseLerp(-1.0f, 1.0f, normalizedValue);
         float targetAngle = Mathf.Lerp(limits.min, limits.max, lerp);

         return SafeFloat(targetAngle);
      }
   }

   // --- Fork collision prevention ---
   [Header("Fork Collision")]
   public LayerMask layerMaskForks;
   public Collider ForkColliderLeft;
   public Collider ForkColliderRight;

   struct ForkCastContext
   {
      public float sheer;
      public ForkliftMotherboard motherboard;
   }

   /// <summary>
   /// Shifts the box centre vertically by the collider's half height, up for positive sheer and
   /// down for negative. It then sweeps the box 'maxDistance' along the given direction against
   /// layerMaskForks, so only the face leading the motion is probed.
   /// </summary>
   bool ForkBoxCast(Collider collider, Vector3 direction, float maxDistance, ref ForkCastContext context)
   {
      return Physics.BoxCast(
         collider.bounds.center + new Vector3(0, collider.bounds.extents.y * context.sheer, 0),
         collider.bounds.extents,
         direction,
         collider.transform.rotation,
         maxDistance,
         layerMaskForks);
   }

   /// <summary>
   /// Returns whether the forks may move in the sign of value. A zero input always passes, and a
   /// hit by either fork within 0.05 units in the collider's up or down direction blocks the move.
   /// </summary>
   private bool ProcessVertical(float value)
   {
      ForkCastContext context;
      context.motherboard = this;

      value = SafeFloat(value);

      if (Mathf.Approximately(value, 0.0f))
      {
         return true;
      }

      context.sheer = Mathf.Sign(value);
      float castDistance = 0.05f;

      if (ForkColliderLeft != null &&
          ForkBoxCast(ForkColliderLeft, ForkColliderLeft.transform.up * context.sheer, castDistance, ref context))
      {
         return false;
      }

      if (ForkColliderRight != null &&
          ForkBoxCast(ForkColliderRight, ForkColliderRight.transform.up * context.sheer, castDistance, ref context))
      {
         return false;
      }

      return true;
   }

   // --- Parking Brake ---
   [Header("Parking Brake")]
   [SerializeField] private Autohand.PhysicsGadgetLever parkingBreakLever;

   // --- Gears ---
   public enum Gear
   {
      /// <summary>
      /// The numeric values run Reverse, Neutral, Drive, which is the reverse of the lever step
      /// order used by GearFromLeverStep.
      /// </summary>
      Reverse = 0,
      Neutral = 1,
      Drive = 2
   }

   /// <summary>
   /// Awake replaces any null event; OnDrive and OnBrake fire every physics step while operational.
   /// </summary>
   public FloatEvent OnDrive;
   public FloatEvent OnBrake;
   public FloatEvent OnParkingBrake;
   public UnityEvent OnGearShift;
   public FloatEvent OnCruise;
   public FloatEvent OnCruiseNormalized;
   public FloatEvent OnSteer;
   public UnityEvent OnUpdate;
   public UnityEvent OnReverseHorn;

   private float parkingBrakeValue = 0f;
   private float steerValue = 0f;

   private const float testVelocity = 1.0f;

   public GrabToggle ForwardReverseLever;
   public GrabControl reverseHorn;
   [Header("Warnings")]
   public Warning incorrectForkHeightWarning;
   public Warning incorrectForkHeightWarningEs;
   public Warning reverseHornWarning;
   public Warning reverseHornWarningEs;
   public Warning shiftGearsWarning;
   public Warning shiftGearsWarningEs;
   public WarningSystem warningPanel;

   [ReadOnly] public Transform Load;
   [ReadOnly] public bool forksInserted;

   /// <summary>
   /// Both hand properties return null when no LocalPlayerManager instance exists, and the
   /// IsTeleportHand and IsNonTeleportHand checks then report false.
   /// </summary>
   private Autohand.Hand TeleportHand
   {
      get
      {
         if (LocalPlayerManager.GetInstance == null)
         {
            return null;
         }

         return LocalPlayerManager.GetInstance.TeleportHand.Hand;
      }
   }

   private Autohand.Hand NonTeleportHand
   {
      get
      {
         if (LocalPlayerManager.GetInstance == null)
         {
            return null;
         }

         return LocalPlayerManager.GetInstance.NonTeleportHand.Hand;
      }
   }

   /// <summary>
   /// Switching modes also clears both squeeze flags, so a squeeze held across the switch does not
   /// stay latched.
   /// </summary>
   public void UseDesktopDrivingControls()
   {
      desktopDrivingControlsActive = true;
      brakeControlMode = BrakeControlMode.DesktopKeyboardCtrl;

      wheelDriveSqueezeHeld = false;
      wheelBrakeSqueezeHeld = false;
   }

   public void UseVRDrivingControls()
   {
      desktopDrivingControlsActive = false;
      brakeControlMode = BrakeControlMode.VRNonTeleportHandWheelSqueeze;

      wheelDriveSqueezeHeld = false;
      wheelBrakeSqueezeHeld = false;
   }

   /// <summary>
   /// Parameterless handlers only drive; they are also the fallback when a hand-aware handler
   /// receives a null hand.
   /// </summary>
   public void HandleSteeringWheelSqueezeStarted()
   {
      wheelDriveSqueezeHeld = true;
   }

   public void HandleSteeringWheelSqueezeStopped()
   {
      wheelDriveSqueezeHeld = false;
   }

   /// <summary>
   /// In desktop mode any squeeze drives. In VR the non-teleport hand brakes (only when the brake
   /// mode is the VR one) and never drives. The teleport hand drives, and so does any other hand
   /// when the teleport hand is not required.
   /// </summary>
   public void HandleSteeringWheelSqueezeStarted(Autohand.Hand hand, Autohand.Grabbable grabbable)
   {
      if (hand == null)
      {
         HandleSteeringWheelSqueezeStarted();
         return;
      }

      if (desktopDrivingControlsActive)
      {
         wheelDriveSqueezeHeld = true;
         return;
      }

      if (IsNonTeleportHand(hand))
      {
         if (brakeControlMode == BrakeControlMode.VRNonTeleportHandWheelSqueeze)
         {
            wheelBrakeSqueezeHeld = true;
         }

         return;
      }

      if (IsTeleportHand(hand) || !requireTeleportHandForVRDrive)
      {
         wheelDriveSqueezeHeld = true;
      }
   }

   public void HandleSteeringWheelSqueezeStopped(Autohand.Hand hand, Autohand.Grabbable grabbable)
   {
      if (hand == null)
      {
         HandleSteeringWheelSqueezeStopped();
         return;
      }

      if (desktopDrivingControlsActive)
      {
         wheelDriveSqueezeHeld = false;
         return;
      }

      // Releasing with the non-teleport hand always clears the brake flag, whatever the brake
      // mode, so a brake set before a mode change cannot stick.
      if (IsNonTeleportHand(hand))
      {
         wheelBrakeSqueezeHeld = false;
         return;
      }

      if (IsTeleportHand(hand) || !requireTeleportHandForVRDrive)
      {
         wheelDriveSqueezeHeld = false;
      }
   }

   private bool IsTeleportHand(Autohand.Hand hand)
   {
      Autohand.Hand teleportHand = TeleportHand;

      return teleportHand != null && hand == teleportHand;
   }

   private bool IsNonTeleportHand(Autohand.Hand hand)
   {
      Autohand.Hand nonTeleportHand = NonTeleportHand;

      return nonTeleportHand != null && hand == nonTeleportHand;
   }

   /// <summary>
   /// Binds the three animator floats to their parameter names, routes drive values to the engine
   /// audio, and registers the warning predicates. OnEnable later removes and re-adds the same
   /// predicates.
   /// </summary>
   private void InitControlSystem()
   {
      animator = GetComponent<Animator>();

      Vertical.Init(animator, "Vertical");
      Horizontal.Init(animator, "Horizontal");
      Tilt.Init(animator, "Tilt");

      if (engineAudio != null)
      {
         OnDrive.AddListener(engineAudio.SetDriveValue);
      }

      if (incorrectForkHeightWarning != null)
      {
         incorrectForkHeightWarning.shouldThrow += IncorrectForksHeight;
      }

      if (reverseHornWarning != null)
      {
         reverseHornWarning.shouldThrow += NotGrabbingAssistGripWhileInReverse;
      }

      if (shiftGearsWarning != null)
      {
         shiftGearsWarning.shouldThrow += ShiftGearsWarning;
      }
   }

   /// <summary>
   /// Events and control objects are ensured before any listener is added or any lever is touched,
   /// so serialized nulls cannot throw here.
   /// </summary>
   void Awake()
   {
      EnsureEvents();
      EnsureControlObjects();

      // Every OnDrive broadcast, which happens each operational physics step, has the warning
      // panel re-check the three warnings; it does nothing when no panel is assigned.
      OnDrive.AddListener(delegate (float value)
      {
         if (!warningPanel)
         {
            return;
         }

         if (incorrectForkHeightWarning != null)
         {
            warningPanel.ProcessWarning(incorrectForkHeightWarning);
         }

         if (reverseHornWarning != null)
         {
            warningPanel.ProcessWarning(reverseHornWarning);
         }

         if (shiftGearsWarning != null)
         {
            warningPanel.ProcessWarning(shiftGearsWarning);
         }
      });

      rb = GetComponent<Rigidbody>();

      if (rb != null && overrideCenterOfMass)
      {
         rb.centerOfMass = centerOfMassOverride;
      }

      m_Wheels = GetComponentsInChildren<WheelCollider>(true);
      ConfigureWheelSubsteps();

      // One VehicleWheel is constructed for each collider and given this component; the instances
      // are not stored here.
      for (int i = 0; i < m_Wheels.Length; ++i)
      {
         new VehicleWheel(m_Wheels[i], this);
      }

      InitControlSystem();
   }

   private void EnsureEvents()
   {
      OnDrive ??= new FloatEvent();
      OnBrake ??= new FloatEvent();
      OnParkingBrake ??= new FloatEvent();
      OnGearShift ??= new UnityEvent();
      OnCruise ??= new FloatEvent();
      OnCruiseNormalized ??= new FloatEvent();
      OnSteer ??= new FloatEvent();
      OnUpdate ??= new UnityEvent();
      OnReverseHorn ??= new UnityEvent();
   }

   private void EnsureControlObjects()
   {
      VerticalLever ??= new ConfigurableJointLever();
      HorizontalLever ??= new ConfigurableJointLever();
      TiltLever ??= new ConfigurableJointLever();
      steeringWheel ??= new HingeSteeringWheel();
   }

   /// <summary>
   /// Order matters: input is polled first so braking, coasting and hold use this step's brake
   /// value, and the brake events are broadcast last with the values settled.
   /// </summary>
   void FixedUpdate()
   {
      PollDriveAndBrakeInput();
      ApplyRigidbodyManualBrake();
      ApplyCoastAndStoppedHold();
      PollJointLevers();
      PollSteeringWheel();
      RefreshWheelBrakeTorque();
   }

   /// <summary>
   /// Publishes full 3D speed every frame, with anything under 0.01 reported as 0. It also
   /// publishes speed normalized by the current gear's limit: 2 m/s in Drive against a 4 m/s limit
   /// gives 0.5. It does nothing when there are no wheels.
   /// </summary>
   void Update()
   {
      if (m_Wheels == null || m_Wheels.Length == 0)
      {
         return;
      }

      float speed = rb != null ? SafeFloat(rb.linearVelocity.magnitude) : 0.0f;

      if (speed < 0.01f)
      {
         speed = 0.0f;
      }

      OnCruise?.Invoke(speed);

      float maxSpeed = gear == Gear.Reverse ? maxReverseSpeed : maxForwardSpeed;
      maxSpeed = Mathf.Max(0.1f, maxSpeed);

      OnCruiseNormalized?.Invoke(Mathf.Clamp01(speed / maxSpeed));
      OnUpdate?.Invoke();
   }

   /// <summary>
   /// Slows horizontal motion directly, leaving vertical velocity as it is. At full brake, 0.9 m/s²
   /// and a 0.02 s fixed step remove 0.018 m/s per step, so 3 m/s takes about 167 steps, or 3.3 s.
   /// </summary>
   private void ApplyRigidbodyManualBrake()
   {
      if (!useRigidbodyManualBrake)
      {
         return;
      }

      if (rb == null)
      {
         return;
      }

      if (!operational)
      {
         return;
      }

      if (brakeTriggerValue <= 0.001f)
      {
         return;
      }

      Vector3 velocity = rb.linearVelocity;
      Vector3 flatVelocity = velocity;
      flatVelocity.y = 0.0f;

      float speed = flatVelocity.magnitude;

      // At or below the snap speed the horizontal velocity is zeroed at once rather than shrinking
      // toward zero.
      if (speed <= manualBrakeStopSnapSpeed)
      {
         velocity.x = 0.0f;
         velocity.z = 0.0f;
         rb.linearVelocity = velocity;
         return;
      }

      float decelerationThisFrame = manualBrakeDeceleration * brakeTriggerValue * Time.fixedDeltaTime;
      float newSpeed = Mathf.Max(0.0f, speed - decelerationThisFrame);

      Vector3 flatDirection = flatVelocity.normalized;
      Vector3 newFlatVelocity = flatDirection * newSpeed;

      rb.linearVelocity = new Vector3(
         newFlatVelocity.x,
         velocity.y,
         newFlatVelocity.z);
   }

   /// <summary>
   /// Removing each predicate before adding it keeps exactly one subscription, even though
   /// InitControlSystem already added one in Awake and the component may be enabled many times.
   /// </summary>
   private void OnEnable()
   {
      if (incorrectForkHeightWarning != null)
      {
         incorrectForkHeightWarning.shouldThrow -= IncorrectForksHeight;
         incorrectForkHeightWarning.shouldThrow += IncorrectForksHeight;
      }

      if (reverseHornWarning != null)
      {
         reverseHornWarning.shouldThrow -= NotGrabbingAssistGripWhileInReverse;
         reverseHornWarning.shouldThrow += NotGrabbingAssistGripWhileInReverse;
      }

      if (shiftGearsWarning != null)
      {
         shiftGearsWarning.shouldThrow -= ShiftGearsWarning;
         shiftGearsWarning.shouldThrow += ShiftGearsWarning;
      }
   }

   private void OnDisable()
   {
      if (incorrectForkHeightWarning != null)
      {
         incorrectForkHeightWarning.shouldThrow -= IncorrectForksHeight;
      }

      if (reverseHornWarning != null)
      {
         reverseHornWarning.shouldThrow -= NotGrabbingAssistGripWhileInReverse;
      }

      if (shiftGearsWarning != null)
      {
         shiftGearsWarning.shouldThrow -= ShiftGearsWarning;
      }
   }

   /// <summary>
   /// Applies criticalSpeed, stepsBelow and stepsAbove to every non-null wheel. It can be re-run
   /// from the context menu after those fields are edited.
   /// </summary>
   [ContextMenu("Configure Wheel Substeps Now")]
   private void ConfigureWheelSubsteps()
   {
      if (m_Wheels == null)
      {
         return;
      }

      for (int i = 0; i < m_Wheels.Length; ++i)
      {
         if (m_Wheels[i] == null)
         {
            continue;
         }

         m_Wheels[i].ConfigureVehicleSubsteps(criticalSpeed, stepsBelow, stepsAbove);
      }
   }

   /// <summary>
   /// Builds raw drive and brake targets, lets brake cancel drive, wakes the body on real input,
   /// smooths each value toward its target, shapes it with a power curve, and broadcasts both. With
   /// the brake rise rate of 2.5 and a 0.02 s step, brake climbs 0.05 per step and reaches full in
   /// 0.4 s. It then goes out as 0.5^1.5 ≈ 0.35 at the halfway point.
   /// </summary>
   private void PollDriveAndBrakeInput()
   {
      if (!operational)
      {
         return;
      }

      float driveInput = wheelDriveSqueezeHeld ? wheelSqueezeDriveValue : 0.0f;
      driveInput = Mathf.Clamp01(SafeFloat(driveInput));

      rawBrakeInput = Mathf.Clamp01(SafeFloat(GetBrakeInputValue()));

      if (brakeOverridesDrive && rawBrakeInput > 0.1f)
      {
         driveInput = 0.0f;
      }

      rawDriveTargetValue = driveInput;

      // A sleeping Rigidbody would ignore the new input, so any drive or brake above the hold
      // thresholds wakes it.
      if (rb != null)
      {
         if (driveInput > stoppedHoldDriveInputThreshold || rawBrakeInput > stoppedHoldManualBrakeThreshold)
         {
            rb.WakeUp();
         }
      }

      if (smoothBrakeInput)
      {
         float brakeRate = rawBrakeInput > smoothedBrakeInput
            ? brakeRiseRate
            : brakeReleaseRate;

         smoothedBrakeInput = Mathf.MoveTowards(
            smoothedBrakeInput,
            rawBrakeInput,
            Mathf.Max(0.0f, brakeRate) * Time.fixedDeltaTime);
      }
      else
      {
         smoothedBrakeInput = rawBrakeInput;
      }

      brakeTriggerValue = ApplyBrakeResponseCurve(smoothedBrakeInput);
      // Cleared each step here and set again by GetManualBrakeTorque when it reduces a locked
      // wheel's brake.
      wheelLockReductionActive = false;

      if (smoothDriveInput)
      {
         float driveRate;

         // While braking, drive falls at driveBrakeCutRate, by default 12/s or 0.24 per 0.02 s
         // step, which is faster than the normal release.
         if (rawBrakeInput > 0.1f)
         {
            driveRate = driveBrakeCutRate;
         }
         else if (driveInput > smoothedDriveInput)
         {
            driveRate = driveAccelerationRate;
         }
         else
         {
            driveRate = driveReleaseRate;
         }

         smoothedDriveInput = Mathf.MoveTowards(
            smoothedDriveInput,
            driveInput,
            Mathf.Max(0.0f, driveRate) * Time.fixedDeltaTime);
      }
      else
      {
         smoothedDriveInput = driveInput;
      }

      driveTriggerValue = ApplyDriveResponseCurve(smoothedDriveInput);

      OnDrive?.Invoke(driveTriggerValue);
      OnBrake?.Invoke(brakeTriggerValue);
   }

   /// <summary>
   /// Runs only with no drive, manual brake or parking brake input. Above stoppedHoldSpeed it
   /// applies coast drag. At or below it, a timer must reach stoppedHoldDelay, after which the hold
   /// torque ramps in and the body is stopped and put to sleep once speed is tiny.
   /// </summary>
   private void ApplyCoastAndStoppedHold()
   {
      if (!operational || rb == null)
      {
         ClearStoppedHoldImmediate();
         return;
      }

      bool driverRequestingDrive = DriverIsRequestingDrive();
      bool manualBrakeHeld = brakeTriggerValue > stoppedHoldManualBrakeThreshold;
      bool parkingBrakeHeld = parkingBrakeValue > stoppedHoldManualBrakeThreshold;

      if (driverRequestingDrive || manualBrakeHeld || parkingBrakeHeld)
      {
         ClearStoppedHoldImmediate();
         return;
      }

      if (!applyStoppedHoldWhenNoInput && !applyCoastDragWhenNoInput)
      {
         ClearStoppedHoldImmediate();
         return;
      }

      currentFlatSpeed = CurrentFlatSpeed();

      // Moving again resets the hold timer, so the delay is counted from the most recent time the
      // vehicle slowed to hold speed.
      if (currentFlatSpeed > stoppedHoldSpeed)
      {
         ClearStoppedHoldImmediate();

         if (applyCoastDragWhenNoInput && currentFlatSpeed > coastDragMinSpeed)
         {
            Vector3 coastVelocity = rb.linearVelocity;
            coastVelocity.y = 0.0f;

            if (coastVelocity.sqrMagnitude > 0.000001f)
            {
               // ForceMode.Acceleration ignores mass, so the default 0.18 removes about 0.0036 m/s
               // per 0.02 s step whatever the vehicle weighs.
               Vector3 coastForce = -coastVelocity.normalized * coastDeceleration;
               rb.AddForce(coastForce, ForceMode.Acceleration);
            }
         }

         return;
      }

      stoppedHoldTimer += Time.fixedDeltaTime;

      // While the delay runs, no hold torque is given, but slow residual motion still gets coast
      // drag.
      if (stoppedHoldTimer < stoppedHoldDelay)
      {
         currentStoppedHoldBrakeTorque = 0.0f;

         if (applyCoastDragWhenNoInput && currentFlatSpeed > coastDragMinSpeed)
         {
            Vector3 coastVelocity = rb.linearVelocity;
            coastVelocity.y = 0.0f;

            if (coastVelocity.sqrMagnitude > 0.000001f)
            {
               Vector3 coastForce = -coastVelocity.normalized * coastDeceleration;
               rb.AddForce(coastForce, ForceMode.Acceleration);
            }
         }

         return;
      }

      if (!applyStoppedHoldWhenNoInput)
      {
         ClearStoppedHoldImmediate();
         return;
      }

      // At 12000 torque per second and a 0.02 s step the hold rises 240 per step, reaching the
      // default 2500 in 11 steps.
      currentStoppedHoldBrakeTorque = Mathf.MoveTowards(
         currentStoppedHoldBrakeTorque,
         stoppedHoldBrakeTorque,
         stoppedHoldRampUpRate * Time.fixedDeltaTime);

      currentStoppedHoldBrakeTorque = SafeFloat(currentStoppedHoldBrakeTorque);

      // Below coastStopSnapSpeed the horizontal and angular motion is zeroed and the body is put
      // to sleep, so the vehicle does not creep.
      if (currentFlatSpeed <= coastStopSnapSpeed)
      {
         StopFlatAndAngularVelocity();

         if (rb != null)
         {
            rb.Sleep();
         }
      }
   }

   private void StopFlatAndAngularVelocity()
   {
      if (rb == null)
      {
         return;
      }

      Vector3 velocity = rb.linearVelocity;
      velocity.x = 0.0f;
      velocity.z = 0.0f;
      rb.linearVelocity = velocity;

      rb.angularVelocity = Vector3.zero;
   }

   /// <summary>
   /// Resets both the delay timer and the ramped torque, so any interruption makes the hold start
   /// over from zero after the full delay.
   /// </summary>
   private void ClearStoppedHoldImmediate()
   {
      stoppedHoldTimer = 0.0f;
      currentStoppedHoldBrakeTorque = 0.0f;
   }

   /// <summary>
   /// Re-broadcasts the current brake and parking-brake values. When the engine is off,
   /// PollDriveAndBrakeInput returns early, so this is the only per-step brake broadcast.
   /// </summary>
   private void RefreshWheelBrakeTorque()
   {
      OnBrake?.Invoke(brakeTriggerValue);
      OnParkingBrake?.Invoke(parkingBrakeValue);
   }

   /// <summary>
   /// Power curves over a 0 to 1 input: a driveResponsePower of 1.25 turns 0.5 into about 0.42,
   /// softening the start while 0 and 1 stay fixed.
   /// </summary>
   private float ApplyDriveResponseCurve(float value)
   {
      value = Mathf.Clamp01(SafeFloat(value));

      float power = Mathf.Max(0.01f, driveResponsePower);
      return Mathf.Pow(value, power);
   }

   private float ApplyBrakeResponseCurve(float value)
   {
      value = Mathf.Clamp01(SafeFloat(value));

      float power = Mathf.Max(0.01f, brakeResponsePower);
      return Mathf.Pow(value, power);
   }

   /// <summary>
   /// Returns the configured brake value while the keyboard key or the VR brake squeeze is held,
   /// and 0 otherwise.
   /// </summary>
   private float GetBrakeInputValue()
   {
      switch (brakeControlMode)
      {
         case BrakeControlMode.DesktopKeyboardCtrl:
            if (!IsKeyboardKeyPressed(desktopBrakeKey))
            {
               return 0.0f;
            }

            return wheelSqueezeBrakeValue;

         case BrakeControlMode.VRNonTeleportHandWheelSqueeze:
            if (!wheelBrakeSqueezeHeld)
            {
               return 0.0f;
            }

            return wheelSqueezeBrakeValue;

         default:
            return 0.0f;
      }
   }

   private bool IsKeyboardKeyPressed(Key key)
   {
      Keyboard keyboard = Keyboard.current;

      if (keyboard == null)
      {
         return false;
      }

      // Key.None is treated as unbound rather than being passed to the keyboard indexer.
      if (key == Key.None)
      {
         return false;
      }

      return keyboard[key].isPressed;
   }

   /// <summary>
   /// The levers are read even with the engine off, so their OnChanged events and debug fields stay
   /// live. Only the hydraulic movement and its audio are gated.
   /// </summary>
   private void PollJointLevers()
   {
      float verticalValue = VerticalLever.UpdateAndInvoke();
      float horizontalValue = HorizontalLever.UpdateAndInvoke();
      float tiltValue = TiltLever.UpdateAndInvoke();

      verticalValue = SafeFloat(verticalValue);
      horizontalValue = SafeFloat(horizontalValue);
      tiltValue = SafeFloat(tiltValue);

      if (!operational)
      {
         VerticalSequence?.End();
         HorizontalSequence?.End();
         TiltSequence?.End();
         return;
      }

      IncrementVertical(verticalValue);
      IncrementHorizontal(horizontalValue);
      IncrementTilt(tiltValue);
   }

   private void PollSteeringWheel()
   {
      if (steeringWheel == null)
      {
         return;
      }

      if (!steeringWheel.HasReader)
      {
         return;
      }

      float sourceValue = steeringWheel.UpdateAndInvoke();
      SetSteerInput(sourceValue, false);
   }

   /// <summary>
   /// Takes a wheel reading, scales it by the speed-based steer multiplier, flips its sign, and
   /// moves steerValue toward it unless hardSet or smoothing is off. The sign flip means a wheel
   /// reading of +1 becomes a steer value of -1.
   /// </summary>
   private void SetSteerInput(float value, bool hardSet)
   {
      value = SafeFloat(value);
      rawSteerInput = value;

      effectiveSteerMultiplier = GetSteerSpeedMultiplier();

      float target = -value * effectiveSteerMultiplier;
      target = Mathf.Clamp(target, -1.0f, 1.0f);

      if (hardSet || !smoothSteeringInput)
      {
         steerValue = target;
      }
      else
      {
         // The rise rate applies only when the target's magnitude exceeds the current one. Going
         // from 0.5 toward -0.3 uses the return rate, 8/s or 0.16 per 0.02 s step.
         float steerRate = Mathf.Abs(target) > Mathf.Abs(steerValue)
            ? steeringRiseRate
            : steeringReturnRate;

         steerValue = Mathf.MoveTowards(
            steerValue,
            target,
            Mathf.Max(0.0f, steerRate) * Time.fixedDeltaTime);
      }

      OnSteer?.Invoke(steerValue);
   }

   /// <summary>
   /// Between the two speeds the multiplier is interpolated linearly. At 2.375 m/s with the
   /// defaults 0.75 and 4, alpha is 0.5 and the multiplier is 0.725.
   /// </summary>
   private float GetSteerSpeedMultiplier()
   {
      if (!reduceSteerAtSpeed)
      {
         return 1.0f;
      }

      float speed = CurrentSpeed();

      if (speed <= fullSteerBelowSpeed)
      {
         return 1.0f;
      }

      if (speed >= highSpeedSteerAtSpeed)
      {
         return highSpeedSteerMultiplier;
      }

      float alpha = Mathf.InverseLerp(
         fullSteerBelowSpeed,
         highSpeedSteerAtSpeed,
         speed);

      return Mathf.Lerp(1.0f, highSpeedSteerMultiplier, alpha);
   }

   /// <summary>
   /// Moves the physical wheel and then sets steerValue directly, bypassing smoothing. The
   /// speed-based multiplier and sign flip still apply.
   /// </summary>
   public void HardSetSteerValue(float value)
   {
      value = SafeFloat(value);

      if (steeringWheel != null)
      {
         steeringWheel.SetSteerValue(value);
      }

      SetSteerInput(value, true);
   }

   /// <summary>
   /// Passes the cruise value to the wheel so it can stiffen its recentering spring when that
   /// option is on.
   /// </summary>
   public void OnSteeringWheelDrive(float cruiseValue)
   {
      cruiseValue = SafeFloat(cruiseValue);

      if (steeringWheel != null)
      {
         steeringWheel.OnDrive(cruiseValue);
      }
   }

   /// <summary>
   /// The setter goes through the smoothed path, so assigning a value moves steerValue only one
   /// step toward it.
   /// </summary>
   public float SteerValue
   {
      get
      {
         return steerValue;
      }
      set
      {
         SetSteerInput(value, false);
      }
   }

   public float ParkingBrakeValue
   {
      get
      {
         return parkingBrakeValue;
      }
      set
      {
         SetParkingBrakeValue(value);
      }
   }

   /// <summary>
   /// Clamps to 0 to 1 without moving the lever or broadcasting; the value goes out on the next
   /// RefreshWheelBrakeTorque.
   /// </summary>
   public void SetParkingBrakeValue(float value)
   {
      parkingBrakeValue = Mathf.Clamp01(SafeFloat(value));
   }

   public void SetParkingBrakeOff()
   {
      SetParkingBrakeValue(0.0f);
   }

   public void SetParkingBrakeOn()
   {
      SetParkingBrakeValue(1.0f);
   }

   /// <summary>
   /// Snaps the parking brake to fully on or off at a 0.5 threshold and moves the lever's spring to
   /// the matching step. It also clears stopped hold and broadcasts at once.
   /// </summary>
   public void HardSetParkingBrakeValue(float value)
   {
      parkingBrakeValue = SafeFloat(value) >= 0.5f ? 1.0f : 0.0f;

      if (parkingBreakLever != null)
      {
         int step = parkingBrakeValue >= 0.5f ? parkingBrakeOnStep : parkingBrakeOffStep;
         parkingBreakLever.SetSpring(step);
      }

      ClearStoppedHoldImmediate();
      OnParkingBrake?.Invoke(parkingBrakeValue);
   }

   public float GetGearDriveDirection()
   {
      switch (gear)
      {
         case Gear.Reverse:
            return -1.0f;

         case Gear.Drive:
            return 1.0f;

         case Gear.Neutral:
         default:
            return 0.0f;
      }
   }

   /// <summary>
   /// Rounds a float step to the nearest integer, so 1.6 becomes 2, which selects Reverse.
   /// </summary>
   public void SetGearFromLeverStep(float step)
   {
      SetGearFromLeverStep(Mathf.RoundToInt(SafeFloat(step)));
   }

   public void SetGearFromLeverStep(int step)
   {
      step = Mathf.Clamp(step, 0, 2);
      SetGear(GearFromLeverStep(step));
   }

   /// <summary>
   /// Lever steps run Drive, Neutral, Reverse from 0 to 2. Out-of-range values are clamped before
   /// this is called, and any other value falls back to Neutral.
   /// </summary>
   private Gear GearFromLeverStep(int step)
   {
      switch (step)
      {
         case 0:
            return Gear.Drive;

         case 1:
            return Gear.Neutral;

         case 2:
            return Gear.Reverse;

         default:
            return Gear.Neutral;
      }
   }

   private int LeverStepFromGear(Gear gear)
   {
      switch (gear)
      {
         case Gear.Drive:
            return 0;

         case Gear.Neutral:
            return 1;

         case Gear.Reverse:
            return 2;

         default:
            return 1;
      }
   }

   public WheelCollider[] Wheels
   {
      get { return m_Wheels; }
   }

   // --- Extra Motor Drive Logic ---
   public bool ShouldWheelDrive(WheelCollider wheel)
   {
      return MatchesAxleMode(wheel, driveAxleMode);
   }

   public bool ShouldWheelSteer(WheelCollider wheel)
   {
      return MatchesAxleMode(wheel, steeringAxleMode);
   }

   /// <summary>
   /// A wheel exactly at local z = 0 counts as rear, not front, and AllWheels matches every
   /// non-null wheel.
   /// </summary>
   private bool MatchesAxleMode(WheelCollider wheel, WheelAxleMode mode)
   {
      if (wheel == null)
      {
         return false;
      }

      switch (mode)
      {
         case WheelAxleMode.AllWheels:
            return true;

         case WheelAxleMode.FrontLocalPositiveZ:
            return wheel.transform.localPosition.z > 0.0f;

         case WheelAxleMode.RearLocalNegativeZ:
            return wheel.transform.localPosition.z <= 0.0f;

         default:
            return false;
      }
   }

   /// <summary>
   /// Scales drive torque down near the gear's top speed. Forward at 3.5 m/s with a fade start of 3
   /// and a maximum of 4 gives 0.5. The speed is the full velocity magnitude, with the gear
   /// selecting only which limit applies.
   /// </summary>
   public float GetDriveSpeedTorqueMultiplier()
   {
      if (!limitDriveSpeed)
      {
         return 1.0f;
      }

      float speed = CurrentSpeed();

      float maxSpeed = gear == Gear.Reverse
         ? maxReverseSpeed
         : maxForwardSpeed;

      maxSpeed = Mathf.Max(0.1f, maxSpeed);

      // The fade start is capped just below the maximum. With the default reverse limit of 2.5 it
      // becomes 2.49, so reverse torque drops from full to zero over 0.01 m/s.
      float fadeStart = Mathf.Clamp(torqueFadeStartSpeed, 0.0f, maxSpeed - 0.01f);

      if (speed <= fadeStart)
      {
         return 1.0f;
      }

      if (speed >= maxSpeed)
      {
         return 0.0f;
      }

      return Mathf.InverseLerp(maxSpeed, fadeStart, speed);
   }

   /// <summary>
   /// Any one of the squeeze flag, raw target, smoothed value or curved value above the threshold
   /// counts. A held squeeze therefore counts as a request even before smoothing has raised the
   /// value.
   /// </summary>
   public bool DriverIsRequestingDrive()
   {
      return wheelDriveSqueezeHeld ||
             rawDriveTargetValue > stoppedHoldDriveInputThreshold ||
             smoothedDriveInput > stoppedHoldDriveInputThreshold ||
             driveTriggerValue > stoppedHoldDriveInputThreshold;
   }

   /// <summary>
   /// Re-checks the same disqualifying conditions as ApplyCoastAndStoppedHold at the moment of the
   /// call, then returns the torque that method last ramped to.
   /// </summary>
   public float GetStoppedHoldBrakeTorque()
   {
      if (!applyStoppedHoldWhenNoInput || !operational)
      {
         return 0.0f;
      }

      if (DriverIsRequestingDrive())
      {
         return 0.0f;
      }

      if (brakeTriggerValue > stoppedHoldManualBrakeThreshold)
      {
         return 0.0f;
      }

      if (parkingBrakeValue > stoppedHoldManualBrakeThreshold)
      {
         return 0.0f;
      }

      if (CurrentFlatSpeed() > stoppedHoldSpeed)
      {
         return 0.0f;
      }

      return SafeFloat(currentStoppedHoldBrakeTorque);
   }

   /// <summary>
   /// Computes a wheel's manual brake torque. Full input gives 8000 by default. At 0.825 m/s,
   /// halfway between 0.15 and 1.5, the speed scale is Lerp(0.1, 1, 0.5) = 0.55, giving 4400. A
   /// locked wheel would then be cut to 25%, or 1100.
   /// </summary>
   public float GetManualBrakeTorque(WheelCollider wheel, float brakeInput)
   {
      brakeInput = Mathf.Clamp01(SafeFloat(brakeInput));

      // No brake input gives zero torque and resets the debug scale and lock flag.
      if (brakeInput <= 0.0f)
      {
         currentManualBrakeSpeedScale = 1.0f;
         wheelLockReductionActive = false;
         return 0.0f;
      }

      float finalTorque = brakeInput * brakeTorque;
      finalTorque = SafeFloat(finalTorque);

      currentManualBrakeSpeedScale = GetManualBrakeSpeedScale();

      if (scaleManualBrakeAtLowSpeed)
      {
         finalTorque *= currentManualBrakeSpeedScale;
      }

      if (ShouldReduceBrakeForWheelLock(wheel))
      {
         wheelLockReductionActive = true;
         finalTorque *= lockedWheelBrakeMultiplier;
      }

      return SafeFloat(finalTorque);
   }

   /// <summary>
   /// Returns lowSpeedManualBrakeMultiplier at or below the zero-strength speed, rises linearly to
   /// 1 at the full-strength speed, and stays at 1 above that.
   /// </summary>
   private float GetManualBrakeSpeedScale()
   {
      if (!scaleManualBrakeAtLowSpeed)
      {
         return 1.0f;
      }

      float zeroStrengthSpeed = Mathf.Max(0.0f, manualBrakeZeroStrengthSpeed);
      // Keeping the full-strength speed at least 0.001 above the zero-strength speed means
      // InverseLerp always has a non-empty range.
      float fullStrengthSpeed = Mathf.Max(zeroStrengthSpeed + 0.001f, manualBrakeFullStrengthSpeed);

      float alpha = Mathf.InverseLerp(zeroStrengthSpeed, fullStrengthSpeed, CurrentFlatSpeed());
      alpha = Mathf.Clamp01(SafeFloat(alpha));

      return Mathf.Lerp(lowSpeedManualBrakeMultiplier, 1.0f, alpha);
   }

   private bool ShouldReduceBrakeForWheelLock(WheelCollider wheel)
   {
      if (!reduceBrakeOnWheelLock)
      {
         return false;
      }

      if (wheel == null)
      {
         return false;
      }

      if (rb == null)
      {
         return false;
      }

      if (CurrentFlatSpeed() < wheelLockMinVehicleSpeed)
      {
         return false;
      }

      if (Mathf.Abs(SafeFloat(wheel.rpm)) > lockedWheelRpmThreshold)
      {
         return false;
      }

      WheelHit hit;

      // A wheel with no ground contact has no forward slip to judge, so it is never treated as
      // locked.
      if (!wheel.GetGroundHit(out hit))
      {
         return false;
      }

      return Mathf.Abs(SafeFloat(hit.forwardSlip)) >= wheelLockForwardSlipThreshold;
   }

   /// <summary>
   /// Restores wheel local poses by index, up to the shorter of the two arrays; extra entries on
   /// either side are ignored.
   /// </summary>
   public void ResetWheelsTransformations(Transformation[] transformations)
   {
      if (m_Wheels == null || transformations == null)
      {
         return;
      }

      int count = Mathf.Min(m_Wheels.Length, transformations.Length);

      for (int i = 0; i < count; ++i)
      {
         Transform wheelTransform = m_Wheels[i].transform;

         wheelTransform.localPosition = transformations[i].Position;
         wheelTransform.localRotation = transformations[i].Rotation;
      }
   }

   /// <summary>
   /// Does nothing when the state is unchanged, so repeated calls do not restart the engine audio
   /// or re-broadcast zeros.
   /// </summary>
   private void SetOperational(bool value, bool syncIgnitionKey)
   {
      if (operational == value)
      {
         return;
      }

      operational = value;

      if (syncIgnitionKey && ignitionKeyFunctions != null)
      {
         ignitionKeyFunctions.ForceIgnitionKeyState(value, invokeIgnitionKeyEventsWhenForcedByMotherboard);
      }

      if (operational)
      {
         if (rb != null)
         {
            rb.WakeUp();
         }

         if (engineAudio != null)
         {
            engineAudio.HardStart();
         }
      }
      else
      {
         // Shutting down clears every drive, brake and steer value and the hold. It broadcasts
         // zeros, plus the unchanged parking-brake value, so listeners drop to idle immediately.
         rawDriveTargetValue = 0.0f;
         smoothedDriveInput = 0.0f;
         driveTriggerValue = 0.0f;
         rawBrakeInput = 0.0f;
         smoothedBrakeInput = 0.0f;
         brakeTriggerValue = 0.0f;
         rawSteerInput = 0.0f;
         steerValue = 0.0f;
         ClearStoppedHoldImmediate();

         OnDrive?.Invoke(0.0f);
         OnBrake?.Invoke(0.0f);
         OnParkingBrake?.Invoke(parkingBrakeValue);
         OnSteer?.Invoke(0.0f);

         VerticalSequence?.End();
         HorizontalSequence?.End();
         TiltSequence?.End();

         if (engineAudio != null)
         {
            engineAudio.TurnOffEngine();
         }
      }
   }
   
   /// <summary>
   /// Cycles Reverse to Neutral to Drive and back to Reverse.
   /// </summary>
   public void ShiftGear()
   {
      if (gear == Gear.Reverse)
      {
         SetGear(Gear.Neutral);
      }
      else if (gear == Gear.Neutral)
      {
         SetGear(Gear.Drive);
      }
      else
      {
         SetGear(Gear.Reverse); 
      }
   }

   public void ShiftGear(int step)
   {
      SetGearFromLeverStep(step);
   }

   public void ShiftGear(float step)
   {
      SetGearFromLeverStep(step);
   }

   public void HardShiftGear(Gear newGear)
   {
      HardSetGear(newGear);
   }

   /// <summary>
   /// Sets the gear and also moves the forward/reverse lever to the matching step, so the physical
   /// control agrees with the gear.
   /// </summary>
   public void HardSetGear(Gear newGear)
   {
      SetGear(newGear);

      if (ForwardReverseLever != null)
      {
         ForwardReverseLever.HardSetValue(LeverStepFromGear(gear));
      }
   }

   public void SetGearReverse()
   {
      SetGear(Gear.Reverse);
   }

   public void SetGearNeutral()
   {
      SetGear(Gear.Neutral);
   }

   public void SetGearDrive()
   {
      SetGear(Gear.Drive);
   }

   /// <summary>
   /// Always takes effect and fires OnGearShift, even when the new gear equals the current one. It
   /// clears stopped hold and re-broadcasts brake values straight away.
   /// </summary>
   public void SetGear(Gear newGear)
   {
      gear = newGear;
      ClearStoppedHoldImmediate();

      if (engineAudio != null)
      {
         engineAudio.ShiftGear(gear);
      }

      OnGearShift?.Invoke();

      RefreshWheelBrakeTorque();
   }

   /// <summary>
   /// Moves the Vertical float only if neither fork's probe is blocked in that direction. The audio
   /// sequence begins only when the value actually changed, so reaching a limit or being blocked
   /// ends the sound.
   /// </summary>
   public void IncrementVertical(float direction)
   {
      direction = SafeFloat(direction);

      if (!operational)
      {
         VerticalSequence?.End();
         return;
      }

      float oldValue = Vertical.value;
      bool canMove = ProcessVertical(direction);

      if (canMove)
      {
         Vertical.Increment(direction);
      }

      if (oldValue != Vertical.value && canMove)
      {
         VerticalSequence?.Begin();

         if (VerticalSequence != null && VerticalSequence.ContinuousSource != null)
         {
            VerticalSequence.ContinuousSource.volume = Mathf.Abs(direction);
            // Volume follows lever deflection, and pitch runs from 0.8 at rest to 1.0 at full. A
            // deflection of 0.5 gives volume 0.5 and pitch 0.9.
            VerticalSequence.ContinuousSource.pitch = Mathf.Abs(direction) * 0.2f + 0.8f;
         }
      }
      else
      {
         VerticalSequence?.End();
      }
   }

   /// <summary>
   /// Same pattern as IncrementVertical but without the fork collision check; audio plays only
   /// while the value is changing.
   /// </summary>
   public void IncrementHorizontal(float direction)
   {
      direction = SafeFloat(direction);

      if (!operational)
      {
         HorizontalSequence?.End();
         return;
      }

      float oldValue = Horizontal.value;

      Horizontal.Increment(direction);

      if (oldValue != Horizontal.value)
      {
         HorizontalSequence?.Begin();

         if (HorizontalSequence != null && HorizontalSequence.ContinuousSource != null)
         {
            HorizontalSequence.ContinuousSource.volume = Mathf.Abs(direction);
            HorizontalSequence.ContinuousSource.pitch = Mathf.Abs(direction) * 0.2f + 0.8f;
         }
      }
      else
      {
         HorizontalSequence?.End();
      }
   }

   /// <summary>
   /// Same pattern as IncrementHorizontal for the Tilt float.
   /// </summary>
   public void IncrementTilt(float direction)
   {
      direction = SafeFloat(direction);

      if (!operational)
      {
         TiltSequence?.End();
         return;
      }

      float oldValue = Tilt.value;

      Tilt.Increment(direction);

      if (oldValue != Tilt.value)
      {
         TiltSequence?.Begin();

         if (TiltSequence != null && TiltSequence.ContinuousSource != null)
         {
            TiltSequence.ContinuousSource.volume = Mathf.Abs(direction);
            TiltSequence.ContinuousSource.pitch = Mathf.Abs(direction) * 0.2f + 0.8f;
         }
      }
      else
      {
         TiltSequence?.End();
      }
   }

   /// <summary>
   /// Fires when the Vertical value is at or below 0.04 or at or above 0.10 while speed exceeds 1
   /// m/s and no Load is set.
   /// </summary>
   private bool IncorrectForksHeight()
   {
      if ((Vertical.value <= 0.04f || Vertical.value >= 0.10f) &&
          CurrentSpeed() > 1.0f &&
          !Load)
      {
         return true;
      }

      return false;
   }

   private bool IncorrectForksHeightWithLoad()
   {
      if ((Vertical.value <= 0.04f || Vertical.value >= 0.10f) && CurrentSpeed() > 1.0f && Load)
      {
         return true;
      }

      return false;
   }

   /// <summary>
   /// Fires when the vehicle is in Reverse above 1 m/s and the reverse horn control is not active;
   /// it never fires without a Rigidbody or horn control.
   /// </summary>
   private bool NotGrabbingAssistGripWhileInReverse()
   {
      if (rb == null)
      {
         return false;
      }

      if (gear == Gear.Reverse &&
          reverseHorn != null &&
          reverseHorn.State != InteractableState.Active &&
          rb.linearVelocity.magnitude > 1.0f)
      {
         return true;
      }

      return false;
   }

   /// <summary>
   /// Fires when the driver applies more than 0.1 drive with the engine running but the gear in
   /// Neutral.
   /// </summary>
   private bool ShiftGearsWarning()
   {
      if (gear == Gear.Neutral && operational && driveTriggerValue > 0.1f)
      {
         return true;
      }

      return false;
   }

   public void HonkReverseHorn()
   {
      OnReverseHorn?.Invoke();
   }

   /// <summary>
   /// Full 3D speed, used for steering reduction, the drive torque fade and the warnings.
   /// </summary>
   private float CurrentSpeed()
   {
      if (rb == null)
      {
         return 0.0f;
      }

      return SafeFloat(rb.linearVelocity.magnitude);
   }

   /// <summary>
   /// Horizontal speed with vertical motion removed, used for braking, coasting, stopped hold and
   /// lock detection, so falling or bouncing does not count as travel.
   /// </summary>
   private float CurrentFlatSpeed()
   {
      if (rb == null)
      {
         return 0.0f;
      }

      Vector3 flatVelocity = rb.linearVelocity;
      flatVelocity.y = 0.0f;

      return SafeFloat(flatVelocity.magnitude);
   }

   public bool UseWheelColliderManualBrakeTorque
   {
      get
      {
         return useWheelColliderManualBrakeTorque;
      }
   }

   [SerializeField] private bool useWheelColliderManualBrakeTorque;
   [ReadOnly, SerializeField] private bool wheelLockReductionActive;
   /// <summary>
   /// Runtime state written by the input, brake and hold methods, serialized only so it can be
   /// watched in the Inspector.
   /// </summary>
   [ReadOnly, SerializeField] private float currentStoppedHoldBrakeTorque;
   [ReadOnly, SerializeField] private float stoppedHoldTimer;
   [ReadOnly, SerializeField] private float currentFlatSpeed;
   [ReadOnly, SerializeField] private bool desktopDrivingControlsActive;
   [ReadOnly, SerializeField] private bool wheelDriveSqueezeHeld;
   [ReadOnly, SerializeField] private bool wheelBrakeSqueezeHeld;
   [ReadOnly, SerializeField] private float rawDriveTargetValue;
   [ReadOnly, SerializeField] private float smoothedDriveInput;
   [ReadOnly, SerializeField] private float driveTriggerValue;
   [ReadOnly, SerializeField] private float rawBrakeInput;
   [ReadOnly, SerializeField] private float smoothedBrakeInput;
   [ReadOnly, SerializeField] private float brakeTriggerValue;
   [ReadOnly, SerializeField] private float rawSteerInput;
   [SerializeField] private int parkingBrakeOffStep;
}
