/*
 * Drives arm-swing sprinting for an Autohand player. A repeating check reads both hands' last
 * velocities every checkInterval seconds and refreshes a countdown when a swing qualifies. A swing
 * qualifies only while the body already moves at baseSpeed or more, is grounded, is not climbing
 * and uses the default zero-grav profile. Update runs ArmSwingTimer each frame: while the
 * countdown is positive or manualSprint is set, max speed and acceleration take their sprint
 * values. Once the countdown runs out on the ground, speed eases back to the walking value stored
 * on the first check that found a player, and an optional boost sound fades out.
 */
using Autohand;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;
using System.Collections;
public class VXRLPlayerSprint : MonoBehaviour
{

  #region Vars
  [BoxGroup("Movement")][Range(1,20)] public float sprintSpeed = 5;
  [BoxGroup("Movement")][Range(1,40)] public float sprintAcceleration = 5;
  [BoxGroup("Movement")][Range(.1f,3)][Header("How long does it take to go from sprint speed back to normal")] public float dropToNormalTime = 5;
  [BoxGroup("Movement")][Header("How much time in seconds between each velocity check")] public float checkInterval = .1f;
  [BoxGroup("Movement")][Header("How hard do you have to swing your arm in order to register an Arm Swing")] public float swingThreshold = .3f;
  [BoxGroup("Movement")][Header("How long do you have to accomplish the Arm Swing Count")] public float decayTime = .5f;
  [BoxGroup("Movement")][Header("You have to already be moving this fast in order to run")] public float baseSpeed = .5f;
  [BoxGroup("Movement")] public bool requireAlternation = true;
  [BoxGroup("Movement")] [ShowIf("requireAlternation")][Header("Requires this many swings to reset timer")] public int armSwingCount = 3;
  [BoxGroup("Movement")][Header("Allows sprinting in the first place.")] public bool sprintingAllowed = true;
  [BoxGroup("State")] public bool isRunning, manualSprint;
  [BoxGroup("State")] public bool isWalking = true;

  [BoxGroup("Boost Sound")] public bool useBoostSound;

  [BoxGroup("Boost Sound")][ShowIf("useBoostSound")] public AudioSource boostSound;
  [BoxGroup("Boost Sound")][ShowIf("useBoostSound")] public bool boostSoundRequiresGrounded = true;
  [BoxGroup("Boost Sound")][ShowIf("useBoostSound")] public float boostSoundFadeTime = 2;
  /// <summary>
  /// Makes the Update setup (rigidBodySet and parenting the effect root) run once, on the first
  /// frame the player exists.
  /// </summary>
  bool firstTime;
  private float originalWalkSpeed, originalAcceleration, originalSoundVolume;
  /// <summary>
  /// Counts alternating swings toward armSwingCount and is zeroed once that count is reached.
  /// </summary>
  int swingCount;
  enum Hand
  {
    None,
    Left = 1,
    Right = 2
  }
  /// <summary>
  /// Seconds of sprint left; set to decayTime by a qualifying swing and reduced by the frame delta
  /// in ArmSwingTimer.
  /// </summary>
  float swingTimer;


  #region Debug
  [BoxGroup("Debug")] public bool DebugLogs = false;
  private Vector3 leftVelocity, rightVelocity;
  #endregion
  /// <summary>
  /// Looked up on every access, so it stays null until LocalPlayerManager has a player;
  /// CheckArmSwing returns early in that case.
  /// </summary>
  private AutoHandPlayer PlayerAH => LocalPlayerManager.GetInstance.aHPlayer;
  public UnityEvent runBegan, runEnded;
  [BoxGroup("BoostEffects")] public UnityEvent<Rigidbody> rigidBodySet;
  [BoxGroup("BoostEffects")][Tooltip("If applied, it'll put this transform as a child of the player's head.")] public Transform boostEffectRoot;
  #endregion
  Hand lastSwungHand;
  /// <summary>
  /// Kept so a new start or stop can halt the previous fade before the next one begins.
  /// </summary>
  IEnumerator speedCoroutine, soundCoroutine;
  /// <summary>
  /// Cleared when sprinting is turned off, so the next check after re-enabling captures the
  /// player's values again.
  /// </summary>
  private bool originalsSet;
  void OnEnable()
  {
    Debug.Log("SPRINT: BEGIN ENABLE");
    ToggleSprinting(sprintingAllowed);
  }
  private void OnDestroy() {
    if(boostEffectRoot)
      Destroy(boostEffectRoot.gameObject);
   
    StopSprintInstant();
  }
  public void ToggleSprinting(bool toggle){
    if(DebugLogs){
      Debug.Log("SPRINT: TOGGLE = " + toggle);
    }
    sprintingAllowed = toggle;
    if(sprintingAllowed){
      InvokeRepeating("CheckArmSwing", 0, checkInterval);
    } else {
      // CancelInvoke with no argument cancels every pending Invoke on this behaviour, not only
      // CheckArmSwing.
      CancelInvoke();
      if(originalsSet ){
        originalsSet = false;
      }
    }
  }
  public void SetSprintSpeed(float newSpeed){
    sprintSpeed = newSpeed;
  }
  public void SetSprintAcceleration(float newAccel){
    sprintAcceleration = newAccel;
  }
  void CheckArmSwing()
  {
    if (!PlayerAH) {
      if(DebugLogs){
        Debug.Log("SPRINT: NO AH PLAYER");
      }
      return;
    }
    if(!originalsSet){
      SetOriginals();
      originalsSet = true;
    }
    leftVelocity = PlayerAH.handLeft.handFollow.lastVelocity;
    rightVelocity = PlayerAH.handRight.handFollow.lastVelocity;
    // Swings made while the body moves slower than baseSpeed never refresh the timer.
    if(PlayerAH.body.linearVelocity.magnitude < baseSpeed){
      return;
    }
    // Silences the boost sound while airborne; the sprint itself continues until landing.
    if(useBoostSound && !PlayerAH.IsGrounded() && boostSoundRequiresGrounded){
      boostSound.volume = 0;
      boostSound.Pause();
    }
    if (!NewZeroGravHandler.IsDefaultProfile)
      return;
    if (PlayerAH.IsClimbing())
      return;
    if (!PlayerAH.IsGrounded())
      return;
      
    if (DebugLogs)
      Debug.Log("SPRINT: leftVelocity.magnitude: " + leftVelocity.magnitude);
    if (requireAlternation)
    {
      // A hand counts only if it was not the last to swing, and both hands crossing the threshold
      // together count nothing. With armSwingCount 3, the swings left, right, left set swingTimer
      // to decayTime (0.5) and reset the count.
      bool leftSwing = leftVelocity.magnitude > swingThreshold && lastSwungHand != Hand.Left;
      bool rightSwing = rightVelocity.magnitude > swingThreshold && lastSwungHand != Hand.Right;
      
      if (leftSwing && !rightSwing && lastSwungHand != Hand.Left)
      {
        lastSwungHand = Hand.Left;
        swingCount++;
      }
      else if (rightSwing && !leftSwing && lastSwungHand != Hand.Right)
      {
        lastSwungHand = Hand.Right;
        swingCount++;
      }
      
      if (swingCount >= armSwingCount)
      {
        swingTimer = decayTime;
        swingCount = 0;
      }
    }
    else
    {
      // Reset timer on any swing
      float avgMagnitude = (leftVelocity.magnitude + rightVelocity.magnitude) / 2f;
      if (avgMagnitude > swingThreshold)
      {
        swingTimer = decayTime;
      }
    }
  }

  void ArmSwingTimer()
  {
    // With manualSprint set, sprint holds whatever the timer says; the timer keeps dropping below
    // zero.
    if (swingTimer > 0 || manualSprint)
    {
      if (!isRunning && NewZeroGravHandler.IsDefaultProfile && !PlayerAH.IsClimbing())
        StartSprint();
      if (isWalking)
        isWalking=false;
      swingTimer -= Time.deltaTime;
    }
    if(swingTimer <= 0){
      if(!manualSprint){
        // Stops only when grounded, so a sprint that leaves the ground lasts until landing.
        if(isRunning && PlayerAH.IsGrounded())
          StopSprint();
        if(!isWalking)
          isWalking = true;
      }
    }
    // A profile change or climbing ends the run even under manualSprint.
    if (isRunning && !NewZeroGravHandler.IsDefaultProfile)
      StopSprint();
    if (isRunning && PlayerAH.IsClimbing())
      StopSprint();
  }
  
  public void SetOriginals(){
    originalWalkSpeed = PlayerAH.maxMoveSpeed;
    originalAcceleration = PlayerAH.moveAcceleration;
    if(useBoostSound)
      originalSoundVolume = boostSound.volume;
  }
  public void StartSprint()
  {
    isRunning=true;
    // Stopping a drop-back lerp that is still running keeps it from overwriting the sprint speed
    // set below.
    if(speedCoroutine!=null)
      StopCoroutine(speedCoroutine);
    if(soundCoroutine!=null)
      StopCoroutine(soundCoroutine);
    soundCoroutine = LerpSoundEffect(true, boostSoundFadeTime);
    StartCoroutine(soundCoroutine);
    PlayerAH.maxMoveSpeed = sprintSpeed;
    PlayerAH.moveAcceleration = sprintAcceleration;
    runBegan.Invoke();
  }
  public void StopSprint()
  {
    isRunning = false;

    if(speedCoroutine!=null)
      StopCoroutine(speedCoroutine);
    // Speed eases down from its current value, but acceleration is restored at once; clearing
    // lastSwungHand lets either hand begin the next run.
    speedCoroutine = LerpSpeed(PlayerAH.maxMoveSpeed, originalWalkSpeed, dropToNormalTime);
    StartCoroutine(speedCoroutine);
    if(soundCoroutine!=null)
      StopCoroutine(soundCoroutine);
    soundCoroutine = LerpSoundEffect(false, boostSoundFadeTime);
    StartCoroutine(soundCoroutine);
    
    PlayerAH.moveAcceleration = originalAcceleration;
    lastSwungHand = Hand.None;
    runEnded.Invoke();
  }
  /// <summary>
  /// Skips all coroutines because it runs from OnDestroy, when coroutines can no longer run.
  /// </summary>
  public void StopSprintInstant()
  {
    isRunning = false;
    PlayerAH.maxMoveSpeed = originalWalkSpeed;
    if(useBoostSound){
      boostSound.volume = 0;
      boostSound.Pause();
    }
    PlayerAH.moveAcceleration = originalAcceleration;
    lastSwungHand = Hand.None;
   
    runEnded.Invoke();
  }

  IEnumerator LerpSpeed(float from, float to, float duration) {
        float elapsed = 0f;
        while (elapsed < duration) {
            elapsed += Time.deltaTime;
            // For example, going from 5 to 2 over 1 s gives 3.5 at 0.5 s; the assignment after the
            // loop lands exactly on the target, since elapsed overshoots.
            PlayerAH.maxMoveSpeed = Mathf.Lerp(from, to, elapsed / duration);
            yield return null;
        }
        PlayerAH.maxMoveSpeed = to;
    }

    IEnumerator LerpSoundEffect(bool fadeIn, float duration) {
      if (!useBoostSound)
        yield break;
      float elapsed = 0f;
      if (fadeIn) {
        // A clip paused partway resumes from that point, otherwise it restarts. Fading from the
        // current volume lets an interrupted fade-out reverse smoothly.
        if (boostSound.time > 0 && boostSound.time < boostSound.clip.length) {
          boostSound.UnPause();
        } else {
          boostSound.Play();
        }
        float currentVolume = boostSound.volume;
        while (elapsed < duration) {
          elapsed += Time.deltaTime;
          boostSound.volume = Mathf.Lerp(currentVolume, originalSoundVolume, elapsed / duration);
          yield return null;
        }
        boostSound.volume = originalSoundVolume;
      } else {
        float currentVolume = boostSound.volume;
        while (elapsed < duration) {
          elapsed += Time.deltaTime;
          boostSound.volume = Mathf.Lerp(currentVolume, 0f, elapsed / duration);
          yield return null;
        }
        boostSound.volume = 0f;
        boostSound.Pause();
      }
    }

    void Update()
    {
      ArmSwingTimer();
      if(PlayerAH && !firstTime){
        firstTime = true;
        rigidBodySet.Invoke(PlayerAH.body);
        if(boostEffectRoot != null){
          boostEffectRoot.parent = LocalPlayerManager.GetInstance.GetLocalHead;
          boostEffectRoot.localPosition = Vector3.zero;
        }
      }
     }
}
