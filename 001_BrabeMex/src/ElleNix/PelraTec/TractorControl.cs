/*
 * Drives the tractor and keeps track of its session state. Engine, driving and gear state live in
 * a VehicleController, and the properties here pass reads and writes through to it. MountUp and
 * MountDown move the player in and out of the seat, report to TractorScoring and freeze or
 * unfreeze teleporting. Coroutines play the engine start and stop clips before the engine flag
 * changes. SetInput, called by TractorInput, turns steering, throttle and brake values into wheel
 * angle and torque, but only while the tractor is being driven and no automatic failure has
 * occurred. Obstacles report penalties through LogLightTouch and LogHit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ElleNix.PelraTec
{
    public class TractorControl : MonoBehaviour
    {
        [SerializeField] VehicleController vehicleController;

        float m_horizontalInput;
        float m_verticalInput;
        float m_breakingInput;
        float m_steeringAngle;

        [SerializeField] Animator animator;
        [SerializeField] AudioSource audioSource;
        [SerializeField] TractorScoring TractorScoringManager;
        [SerializeField] TractorScoringUI Dahsboard;
        [SerializeField] TractorScoringEndScreen EndScreen;

        /// <summary>
        /// An integer gear value read only when the gear enum is not Drive, Park or Reverse; the
        /// Gear setter writes it.
        /// </summary>
        [SerializeField] int GearShiftState;

        [SerializeField] GameObject SeatbeltCanvas;
        bool _isBuckled = false;

        [SerializeField] VXRLSitTrigger sitTrigger;

        [SerializeField] Rigidbody gearShift;
        [SerializeField] VehicleWheels drivingWheels;
        [SerializeField] VehicleWheels turningWheels;

        Rigidbody _rigidbody;

        [SerializeField] SerpantineGuideItem FirstGuideItem;

        [SerializeField] UnityEvent OnMount;
        [SerializeField] UnityEvent OnDismount;
        [SerializeField] UnityEvent OnEngineOn;
        [SerializeField] UnityEvent OnEngineOff;

        [SerializeField] AutoFail _autoFail;
        /// <summary>
        /// Set by AutoFail. From then on Steer, AccellerateTires and SetInput ignore input.
        /// </summary>
        private bool _hasFailed = false;

        public bool IsDriving {  get { return vehicleController.IsDriving; } set { vehicleController.IsDriving = value; } }
        public bool IsEngineOn { get { return vehicleController.IsEngineOn; } set { vehicleController.IsEngineOn = value; } }
        /// <summary>
        /// Keeps a second stop request from starting while the stop clip is still playing.
        /// </summary>
        private bool _engineStopping;

        private float maxSteerAngle {
            get
            {
                return vehicleController.MaxSteerAngle;
            }
        }
        private float motorForce {
            get
            {
                return vehicleController.MotorForce;
            }
        }
        private float breakingForce
        {
            get
            {
                return vehicleController.BrakingForce;
            }
        }

        public void SetGear(VehicleController.GearState s)
        {
            vehicleController.GearShift = s;
        }

        public VehicleController.GearState GetGearState
        {
            get
            {
                return vehicleController.GearShift;
            }
        }

        public void BuckleUp()
        {
            _isBuckled = true;
        }

        public void UnBuckle()
        {
            _isBuckled = false;
        }

        public bool IsBuckled
        {
            get
            {
                return _isBuckled;
            }
        }

        public void Start()
        {
            if (vehicleController == null)
            {
                vehicleController = new VehicleController();
            }

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (drivingWheels == null)
            {
                drivingWheels = new VehicleWheels();
            }

            if (turningWheels == null)
            {
                turningWheels = new VehicleWheels();
            }

            _rigidbody = GetComponent<Rigidbody>();
        }
        
        private void OnEnable()
        {
            // Every enable puts the vehicle back to not driving, engine off and Park, and clears
            // the dashboard.
            IsDriving = false;
            IsEngineOn = false;
            vehicleController.GearShift = VehicleController.GearState.Park;
            Dahsboard.Reset();

        }

        private int GearShiftMultiplier
        {
            get
            {
                // Drive gives forward torque (1), Reverse gives negated torque (-1) and Park gives
                // none (0).
                switch (vehicleController.GearShift)
                {
                    case VehicleController.GearState.Drive: return 1;
                    case VehicleController.GearState.Park: return 0;
                    case VehicleController.GearState.Reverse: return -1;
                }

                // keeping for deprecated legacy code
                switch (GearShiftState)
                {
                    case 0: return 0;
                    case 1: return 1;
                    case 2: return -1;
                }

                return 0;
            }
        }

        public int Gear
        {
            set
            {
                GearShiftState = value;
            }
        }

        public void TeleportToSeat()
        {

            sitTrigger.StartSitting();
        }
        private IEnumerator afterTeleportToSeat()
        {
            yield return null;
        }

        public void MountUp(bool isCorrect = true)
        {
            // A second mount while already driving is ignored, so the pre-op score is not
            // recounted.
            if (IsDriving) return;

            IsDriving = true;
            // Scoring runs before the teleport, so the pre-op checks are counted at the moment of
            // mounting.
            TractorScoringManager.Mount(isCorrect);
            TeleportToSeat();
            LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.Other, true);

            OnMount?.Invoke();

            // Starts the guide chain, so only the first marker responds until it is passed.
            FirstGuideItem?.Activate();
        }
        public void MountDown(Transform t, bool isCorrect = true)
        {
            // Unlike MountUp this has no guard, so it runs even when the player is not seated.
            // Dismounting always clears the buckle, so the player has to buckle again after the
            // next mount.
            IsDriving = false;
            UnBuckle();
            TractorScoringManager.Dismount(isCorrect);

            // The end screen data is shown here only for an incorrect dismount while the end
            // screen is active.
            if(EndScreen.IsActive && !isCorrect)
            {
                EndScreen.ShowData();
            }

            OnDismount?.Invoke();

            LocalPlayerManager.GetInstance.ManualTeleportPlayer(t);
            LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.Other, false);
        }


        private bool PlayClip(AudioClip clip, bool loop = false)
        {
            // Returns false when either the source or the clip is missing, so the callers skip
            // their wait and change the engine state right away.
            if(audioSource && clip)
            {
                audioSource.clip = clip;
                audioSource.loop = loop;
                audioSource.Play();

                return true;
            }

            return false;
        }

        public void AutoFail(string key)
        {
            _hasFailed = true;
            _autoFail?.TriggerFailure(key);
        }

        public void TurnKey()
        {
            if( !IsEngineOn)
            {
                StartEngine();
            }
            else
            {
                StopEngine();
            }
        }

        public void StartEngine()
        {
            if(!IsEngineOn)
            {
                StartCoroutine(mStartEngine());
                // OnEngineOn fires as soon as the start begins, while IsEngineOn stays false until
                // the start clip has finished.
                OnEngineOn?.Invoke();
            }
        }

        private IEnumerator mStartEngine()
        {
            // Starting while unbuckled triggers the automatic failure, but the engine still
            // starts. After that, _hasFailed blocks all driving input.
            if (!IsBuckled) {
                AutoFail("cysavo_tractor_fail_buckle");
            }

            if (PlayClip(vehicleController.EngineStart)) { 
                // The wait uses the length of the clip that was just assigned, so IsEngineOn turns
                // true only after the whole start sound has played.
                yield return new WaitForSeconds(audioSource.clip.length);
            }
            IsEngineOn = true;

            if (PlayClip(vehicleController.EngineIdle, true)) { 
                // This wait holds only this coroutine. The engine is already on and the idle loop
                // keeps playing afterwards.
                yield return new WaitForSeconds(audioSource.clip.length);
            }

            yield return null;
        }

        private bool _canStopEngine
        {
            get
            {
                // The engine can only be switched off in Park. Outside Park, StopEngine does
                // nothing.
                return IsEngineOn && vehicleController.GearShift == VehicleController.GearState.Park;
            }
        }

        public void StopEngine()
        {
            StartCoroutine(mStopEngine());
        }
        private IEnumerator mStopEngine()
        {
            if (_canStopEngine && !_engineStopping)
            {
                _engineStopping = true;
                // OnEngineOff is raised before the stop clip plays, and the engine flag clears
                // only after the clip.
                OnEngineOff?.Invoke();

                if (PlayClip(vehicleController.EngineStop)) { 
                    yield return new WaitForSeconds(audioSource.clip.length);
                }
                IsEngineOn = false;
                _engineStopping = false;
            }

            yield return null;
        }

        public void LogLightTouch(string obstacleKey = "cysavo_tractor_obstacle_obstacle")
        {
            LogDrivingError(1, "cysavo_tractor_fail_light_touch", obstacleKey);
        }

        public void LogHit(string obstacleKey = "cysavo_tractor_obstacle_obstacle")
        {
            LogDrivingError(2, "cysavo_tractor_fail_hit", obstacleKey);
        }

        public void LogDrivingError(int score, string errorKey, string obstacleKey)
        {
            // The error text gets the obstacle's translation as its parameter, so a single error
            // key can name different obstacles.
            VXRLTranslation param = new VXRLTranslation(errorKey)
                .WithParameters(new VXRLTranslation[] { new VXRLTranslation(obstacleKey) });

            TractorScoringManager.AddDrivingError(score, param);
        }

        public void Steer()
        {
            if (_hasFailed) return;
            // Time.deltaTime is used as the lerp factor, so the angle closes only a small share of
            // the gap per call. With a maximum of 30, full input, a current angle of 0 and a delta
            // of 0.02, the angle moves to 0.6.
            m_steeringAngle = Mathf.Lerp(m_steeringAngle, maxSteerAngle * m_horizontalInput, Time.deltaTime);
            turningWheels.steerAngle = m_steeringAngle;
        }

        public void AccellerateTires()
        {
            if (_hasFailed) return;

            int gearMulti = GearShiftMultiplier;
            int brakeMulti = 1;
            // At or below 0.1 speed the brake torque is zero, so braking does not hold the tractor
            // still when it is nearly stopped.
            if(_rigidbody.linearVelocity.magnitude <= .1f)
            {
                brakeMulti = 0;
            }

            // For example, throttle 0.5, motor force 100 and Reverse give -50 torque, and the same
            // input in Park gives 0.
            drivingWheels.motorTorque = gearMulti * (m_verticalInput * motorForce);
            if (m_breakingInput > 0)
            {
                drivingWheels.brakeTorque = brakeMulti * (m_breakingInput * breakingForce);

            }
            else
            {
                drivingWheels.brakeTorque = 0;
            }
        }

        public void Update()
        {
            // The seatbelt prompt shows only while the player is driving and unbuckled.
            SeatbeltCanvas.SetActive(IsDriving && !IsBuckled);
            // The lever's body stays kinematic, and so cannot be moved by physics, unless the
            // engine is on and the tractor is at or below 0.1 speed. Gears can only be changed
            // with the engine running and the tractor nearly stopped.
            gearShift.isKinematic = !IsEngineOn || _rigidbody.linearVelocity.magnitude > .1f;
        }

        public void FixedUpdate()
        {
           

        }

        public void SetInput(float acceleration, float steering, float breaking)
        {

            if (IsDriving && !_hasFailed)
            {
                // Steering is taken whenever the player is driving. Throttle and brake are only
                // stored and applied with the engine on, so with the engine off the last stored
                // values stay unused.
                m_horizontalInput = steering;
                
                Steer();
                if (IsEngineOn) { 
                    m_verticalInput = acceleration;
                    m_breakingInput = breaking;
                    AccellerateTires();
                }
            }

        }
    }
}
