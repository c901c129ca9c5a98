using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using CW.Common;
using Photon.Pun;
using UnityEngine.Events;
using UMA;
/// <summary>
/// Drives this mannequin's skeleton from the local player's UMA avatar by adding a CwFollow to each
/// chosen bone of sourceAnimator and pointing it at the matching avatar bone. Bone maps and
/// followers are rebuilt whenever InitializeAllBones runs.
/// </summary>
public class SolteniaPatientDummy : MonoBehaviour {
	[Header("Bone Selection")]
	[SerializeField] List<HumanBodyBones> allowedBones = new List<HumanBodyBones>();

	[Header("Follow Settings")]
	[SerializeField] bool followPosition = true;
	[SerializeField] bool followRotation = true;
	/// <summary>
	/// Used for any bone that has no enabled entry in boneDampingOverrides.
	/// </summary>
	[SerializeField] float defaultDamping = 10f;
	[SerializeField] CwFollow.UpdateType updateType = CwFollow.UpdateType.LateUpdate;

	[Header("Animator References")]
	[SerializeField] Animator sourceAnimator;

	[Header("Per-Bone Damping Overrides")]
	[SerializeField] List<BoneDampingOverride> boneDampingOverrides = new List<BoneDampingOverride>();
	
	[Header("Debug")]
	[SerializeField] bool showDebugInfo = true;
	private Animator targetAnimator;
	/// <summary>
	/// Keyed by HumanBodyBones; a bone is present only when its animator maps it, so the two maps
	/// can hold different key sets.
	/// </summary>
	private Dictionary<HumanBodyBones, Transform> sourceBones = new Dictionary<HumanBodyBones, Transform>();
	private Dictionary<HumanBodyBones, Transform> targetBones = new Dictionary<HumanBodyBones, Transform>();
	/// <summary>
	/// One follower per bone; SetupBoneFollower destroys the old one before adding another, so
	/// repeated setups do not stack components.
	/// </summary>
	private Dictionary<HumanBodyBones, CwFollow> boneFollowers = new Dictionary<HumanBodyBones, CwFollow>();
	
	/// <summary>
	/// Entries are scanned in list order and the first enabled match for a bone wins, so later
	/// duplicates are ignored.
	/// </summary>
	[System.Serializable]
	public class BoneDampingOverride
	{
		public HumanBodyBones bone;
		public float damping = 10f;
		public bool enabled = true;
	}
	/// <summary>
	/// Nothing in this file assigns this delegate, so the RemoveListener call is skipped while it
	/// stays null.
	/// </summary>
	private UnityAction<UMAData> characterCreatedDelegate;
	void Start()
	{
		StartCoroutine(SubscribeToCharacterCreated());
	}
	void OnDestroy()
	{
		UnsubscribeFromCharacterCreated();
	}
	/// <summary>
	/// Waits until PUN is connected and a master client exists before reading the local avatar,
	/// which would otherwise not be ready yet. Despite the name, it calls OnCharacterCreated
	/// directly once instead of adding a listener.
	/// </summary>
	IEnumerator SubscribeToCharacterCreated()
	{
		yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
		yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);
		// LocalPlayerManager, its avatarController and umaAvatar may still be null at this
		// point, so wait for them as well.
		yield return new WaitUntil(() => LocalPlayerManager.GetInstance != null &&
			LocalPlayerManager.GetInstance.avatarController != null &&
			LocalPlayerManager.GetInstance.avatarController.umaAvatar != null);
		OnCharacterCreated(LocalPlayerManager.GetInstance.avatarController.umaAvatar.umaData);
		if (showDebugInfo) Debug.Log("Subscribed to character creation event");
	}
	/// <summary>
	/// Null-checks the whole chain because on teardown the player manager or avatar may already be
	/// gone.
	/// </summary>
	void UnsubscribeFromCharacterCreated()
	{
		if (LocalPlayerManager.GetInstance != null && 
			LocalPlayerManager.GetInstance.avatarController != null && 
			LocalPlayerManager.GetInstance.avatarController.umaAvatar != null && 
			characterCreatedDelegate != null)
		{
			LocalPlayerManager.GetInstance.avatarController.umaAvatar.CharacterCreated.RemoveListener(characterCreatedDelegate);
		}
	}
	void OnCharacterCreated(UMAData umaData)
	{
		if (showDebugInfo)
		{
			Debug.Log("Character created - automatically initializing bones...");
		}
		
		// Wait a frame to ensure the character is fully set up
		StartCoroutine(InitializeBonesOnNextFrame());
	}
	
	/// <summary>
	/// Deferred by one frame so the UMA skeleton and Animator exist before bone transforms are
	/// read.
	/// </summary>
	private IEnumerator InitializeBonesOnNextFrame()
	{
		yield return null; // Wait one frame
		InitializeAllBones();
	}
	
	/// <summary>
	/// Get the Animator component from the correct GameObject (DynamicCharacterAvatar or UMARoot)
	/// </summary>
	private Animator GetTargetAnimator()
	{
		try
		{
			if (LocalPlayerManager.GetInstance != null && 
				LocalPlayerManager.GetInstance.avatarController != null)
			{
				// First, try to get the Animator from the DynamicCharacterAvatar GameObject
				if (LocalPlayerManager.GetInstance.avatarController.umaAvatar != null)
				{
					GameObject avatarGameObject = LocalPlayerManager.GetInstance.avatarController.umaAvatar.gameObject;
					Animator avatarAnimator = avatarGameObject.GetComponentInChildren<Animator>();
					
					if (avatarAnimator != null)
					{
						if (showDebugInfo)
						{
							Debug.Log($"Found target animator: {avatarAnimator.name} on DynamicCharacterAvatar GameObject: {avatarGameObject.name}");
						}
						return avatarAnimator;
					}
					else
					{
						if (showDebugInfo)
						{
							Debug.LogWarning($"No Animator found on DynamicCharacterAvatar GameObject: {avatarGameObject.name}");
						}
					}
				}
				
				// Fallback: try to get the Animator from the UMARoot GameObject
				if (LocalPlayerManager.GetInstance.avatarController.UMARoot != null)
				{
					Animator umaRootAnimator = LocalPlayerManager.GetInstance.avatarController.UMARoot.GetComponentInChildren<Animator>();
					if (umaRootAnimator != null)
					{
						if (showDebugInfo)
						{
							Debug.Log($"Found target animator: {umaRootAnimator.name} in UMARoot");
						}
						return umaRootAnimator;
					}
				}
				
				// Final fallback: try to get the Animator from the avatarController GameObject
				Animator avatarControllerAnimator = LocalPlayerManager.GetInstance.avatarController.GetComponentInChildren<Animator>();
				if (avatarControllerAnimator != null)
				{
					if (showDebugInfo)
					{
						Debug.Log($"Found target animator: {avatarControllerAnimator.name} in avatarController");
					}
					return avatarControllerAnimator;
				}
				
				Debug.LogWarning("No Animator component found on DynamicCharacterAvatar GameObject, UMARoot, or avatarController");
			}
			else
			{
				Debug.LogWarning("LocalPlayerManager or avatarController is null");
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError($"Error getting target animator: {e.Message}");
		}
		
		return null;
	}
	
	/// <summary>
	/// Editor button; caches the result so InitializeAllBones reuses it instead of searching again.
	/// </summary>
	[NaughtyAttributes.Button("Find Target Animator")]
	private void FindTargetAnimator()
	{
		targetAnimator = GetTargetAnimator();
		if (targetAnimator != null)
		{
			Debug.Log($"Target animator found: {targetAnimator.name} on GameObject: {targetAnimator.gameObject.name}");
		}
		else
		{
			Debug.LogError("Failed to find target animator!");
		}
	}
	
	/// <summary>
	/// Both maps are cleared and refilled, then followers are set up for allowedBones. A target
	/// animator found earlier is kept even if the avatar was rebuilt since.
	/// </summary>
	[NaughtyAttributes.Button("Initialize All Bones")]
	private void InitializeAllBones()
	{
		// Auto-find target animator if not set
		if (targetAnimator == null)
		{
			targetAnimator = GetTargetAnimator();
		}
		
		// sourceAnimator must be assigned in the inspector; only the target is found
		// automatically.
		if (sourceAnimator == null || targetAnimator == null)
		{
			Debug.LogError("Source or Target Animator is null!");
			return;
		}

		sourceBones.Clear();
		targetBones.Clear();

		// Get all humanoid bones from both animators
		var humanBodyBones = System.Enum.GetValues(typeof(HumanBodyBones));
		
		foreach (HumanBodyBones boneType in humanBodyBones)
		{
			// LastBone is the enum's count marker and GetBoneTransform does not accept it.
			if (boneType == HumanBodyBones.LastBone) continue; // Skip the last bone as it's not a real bone
			
			// Returns null for optional bones the rig does not map, such as toes, jaw or fingers;
			// those are skipped below.
			Transform sourceBone = sourceAnimator.GetBoneTransform(boneType);
			Transform targetBone = targetAnimator.GetBoneTransform(boneType);
			
			if (sourceBone != null)
			{
				sourceBones[boneType] = sourceBone;
			}
			
			if (targetBone != null)
			{
				targetBones[boneType] = targetBone;
			}
		}
		
		// Auto-setup followers if allowed bones are configured
		SetupBoneFollowers();
		
		if (showDebugInfo)
		{
			Debug.Log($"Initialized {sourceBones.Count} source bones and {targetBones.Count} target bones");
		}
	}
	
	/// <summary>
	/// Replaces the list with every HumanBodyBones value, not just those the current rigs map;
	/// unmapped ones are reported when followers are set up.
	/// </summary>
	[NaughtyAttributes.Button("Add All Bones to Allowed List")]
	private void AddAllBonesToAllowedList()
	{
		allowedBones.Clear();
		var availableBones = GetAllAvailableBones();
		allowedBones.AddRange(availableBones);
		
		if (showDebugInfo)
		{
			Debug.Log($"Added {allowedBones.Count} bones to allowed list");
		}
	}
	
	/// <summary>
	/// Replaces any existing overrides. Larger damping means faster catch-up in CwFollow, so here
	/// the head follows fastest and hands and feet lag most.
	/// </summary>
	[NaughtyAttributes.Button("Create Default Bone Damping Overrides")]
	private void CreateDefaultBoneDampingOverrides()
	{
		boneDampingOverrides.Clear();
		
		// Add some common bone damping overrides
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.Head, damping = 15f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.Neck, damping = 12f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.Spine, damping = 8f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftShoulder, damping = 10f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightShoulder, damping = 10f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftUpperArm, damping = 8f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightUpperArm, damping = 8f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftLowerArm, damping = 6f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightLowerArm, damping = 6f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftHand, damping = 4f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightHand, damping = 4f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftUpperLeg, damping = 8f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightUpperLeg, damping = 8f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftLowerLeg, damping = 6f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightLowerLeg, damping = 6f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.LeftFoot, damping = 4f, enabled = true });
		boneDampingOverrides.Add(new BoneDampingOverride { bone = HumanBodyBones.RightFoot, damping = 4f, enabled = true });
		
		if (showDebugInfo)
		{
			Debug.Log($"Created {boneDampingOverrides.Count} default bone damping overrides");
		}
	}
	
	[NaughtyAttributes.Button("Clear Allowed Bones List")]
	private void ClearAllowedBonesList()
	{
		allowedBones.Clear();
		
		if (showDebugInfo)
		{
			Debug.Log("Cleared allowed bones list");
		}
	}

	[NaughtyAttributes.Button("Setup Bone Followers")]
	public void SetupBoneFollowers()
	{
		if (sourceBones.Count == 0 || targetBones.Count == 0)
		{
			Debug.LogWarning("Bones not initialized. Call InitializeAllBones() first.");
			return;
		}

		// Only set up followers for allowed bones
		int successCount = 0;
		foreach (var boneType in allowedBones)
		{
			if (sourceBones.TryGetValue(boneType, out Transform sourceBone) && 
				targetBones.TryGetValue(boneType, out Transform targetBone))
			{
				if (SetupBoneFollower(boneType, sourceBone, targetBone))
				{
					successCount++;
				}
			}
			else if (showDebugInfo)
			{
				// A duplicate in allowedBones re-runs setup for that bone and replaces its
				// follower, so it is counted twice.
				Debug.LogWarning($"Could not find bone {boneType} in source or target animator");
			}
		}
		
		if (showDebugInfo)
		{
			Debug.Log($"Successfully setup {successCount} bone followers");
		}
	}
	
	
	[NaughtyAttributes.Button("Setup All Bone Followers")]
	public void SetupAllBoneFollowers()
	{
		if (sourceBones.Count == 0 || targetBones.Count == 0)
		{
			Debug.LogWarning("Bones not initialized. Call InitializeAllBones() first.");
			return;
		}

		int successCount = 0;
		foreach (var bonePair in sourceBones)
		{
			HumanBodyBones boneType = bonePair.Key;
			Transform sourceBone = bonePair.Value;
			
			if (targetBones.TryGetValue(boneType, out Transform targetBone))
			{
				if (SetupBoneFollower(boneType, sourceBone, targetBone))
				{
					successCount++;
				}
			}
		}
		
		if (showDebugInfo)
		{
			Debug.Log($"Successfully setup {successCount} bone followers");
		}
	}

	[NaughtyAttributes.Button("Remove All Bone Followers")]
	public void RemoveAllBoneFollowersButton()
	{
		RemoveAllBoneFollowers();
	}
	
	[NaughtyAttributes.Button("Show Follower Status")]
	public void ShowFollowerStatus()
	{
		if (showDebugInfo)
		{
			string status = GetFollowerStatus();
			Debug.Log(status);
		}
	}

	[NaughtyAttributes.Button("Unparent All Bones")]
	public void UnparentAllBones()
	{
		if (sourceBones.Count == 0)
		{
			Debug.LogWarning("Bones not initialized. Call InitializeAllBones() first.");
			return;
		}

		int successCount = 0;
		foreach (var bonePair in sourceBones)
		{
			Transform sourceBone = bonePair.Value;
			if (UnparentBone(sourceBone))
			{
				successCount++;
			}
		}
		
		if (showDebugInfo)
		{
			Debug.Log($"Successfully unparented {successCount} bones");
		}
	}
	
	/// <summary>
	/// Set any bone to follow another bone's transform for all chosen properties
	/// </summary>
	/// <param name="boneType">The type of bone to set up following</param>
	/// <param name="sourceBone">The bone that will follow (child)</param>
	/// <param name="targetBone">The bone to follow (parent)</param>
	/// <returns>True if setup was successful, false otherwise</returns>
	private bool SetupBoneFollower(HumanBodyBones boneType, Transform sourceBone, Transform targetBone)
	{
		if (sourceBone == null || targetBone == null)
		{
			Debug.LogError("Source or target bone is null!");
			return false;
		}

		try
		{
			// Check if a follower already exists for this bone
			if (boneFollowers.TryGetValue(boneType, out CwFollow existingFollower))
			{
				if (existingFollower != null)
				{
					// DestroyImmediate removes the component now rather than at end of frame, so
					// two followers never drive the same bone at once.
					DestroyImmediate(existingFollower);
				}
				boneFollowers.Remove(boneType);
			}
			
			// Add CwFollow component to the source bone (the one that will follow)
			var follower = sourceBone.gameObject.AddComponent<CwFollow>();
			
			// Configure the follower
			follower.Target = targetBone;
			follower.Follow = CwFollow.FollowType.TargetTransform; // Follow the target transform
			follower.FollowIn = updateType; // Use configurable update type
			follower.Rotate = followRotation;
			
			// Get damping from overrides or use default
			float dampingToUse = GetDampingForBone(boneType);
			follower.Damping = dampingToUse;
			
			// Store the follower for later reference
			boneFollowers[boneType] = follower;
			
			if (showDebugInfo)
			{
				Debug.Log($"Setup follower for {sourceBone.name} to follow {targetBone.name} with damping {dampingToUse}");
			}
			
			return true;
		}
		catch (System.Exception e)
		{
			Debug.LogError($"Failed to setup follower for {sourceBone.name}: {e.Message}");
			return false;
		}
	}

	/// <summary>
	/// Get the damping value for a specific bone, checking overrides first
	/// </summary>
	/// <param name="boneType">The bone type to get damping for</param>
	/// <returns>The damping value to use</returns>
	private float GetDampingForBone(HumanBodyBones boneType)
	{
		// Check if there's an override for this bone
		foreach (var overrideItem in boneDampingOverrides)
		{
			if (overrideItem.bone == boneType && overrideItem.enabled)
			{
				return overrideItem.damping;
			}
		}
		
		// Return default damping if no override found
		return defaultDamping;
	}

	/// <summary>
	/// Unparent a bone (remove it from its parent hierarchy)
	/// </summary>
	/// <param name="bone">The bone to unparent</param>
	/// <returns>True if unparenting was successful, false otherwise</returns>
	private bool UnparentBone(Transform bone)
	{
		if (bone == null)
		{
			Debug.LogError("Bone is null!");
			return false;
		}

		try
		{
			// Unparent the bone (set parent to null)
			bone.SetParent(null, true);
			
			if (showDebugInfo)
			{
				Debug.Log($"Unparented {bone.name}");
			}
			
			return true;
		}
		catch (System.Exception e)
		{
			Debug.LogError($"Failed to unparent {bone.name}: {e.Message}");
			return false;
		}
	}

	/// <summary>
	/// Get all available bone types from the Unity HumanBodyBones enum
	/// </summary>
	/// <returns>List of all available HumanBodyBones</returns>
	public List<HumanBodyBones> GetAllAvailableBones()
	{
		return System.Enum.GetValues(typeof(HumanBodyBones))
			.Cast<HumanBodyBones>()
			.Where(bone => bone != HumanBodyBones.LastBone) // Skip the last bone as it's not a real bone
			.ToList();
	}

	/// <summary>
	/// Add a bone to the allowed list
	/// </summary>
	/// <param name="bone">The bone to add to the allowed list</param>
	public void AddAllowedBone(HumanBodyBones bone)
	{
		if (!allowedBones.Contains(bone))
		{
			allowedBones.Add(bone);
		}
	}

	/// <summary>
	/// Remove a bone from the allowed list
	/// </summary>
	/// <param name="bone">The bone to remove from the allowed list</param>
	public void RemoveAllowedBone(HumanBodyBones bone)
	{
		allowedBones.Remove(bone);
	}

	/// <summary>
	/// Clear all allowed bones
	/// </summary>
	public void ClearAllowedBones()
	{
		allowedBones.Clear();
	}

	/// <summary>
	/// Set the allowed bones list
	/// </summary>
	/// <param name="bones">The list of bones to set as allowed</param>
	public void SetAllowedBones(List<HumanBodyBones> bones)
	{
		// Copies the list so later changes to the caller's list do not affect this one; a null
		// argument throws.
		allowedBones = new List<HumanBodyBones>(bones);
	}

	/// <summary>
	/// Get the current bone mapping status
	/// </summary>
	/// <returns>A string describing the current bone mapping status</returns>
	public string GetBoneMappingStatus()
	{
		string status = "Bone Mapping Status:\n";
		status += $"Source Bones: {sourceBones.Count}\n";
		status += $"Target Bones: {targetBones.Count}\n";
		status += $"Allowed Bones: {allowedBones.Count}\n";
		
		if (allowedBones.Count > 0)
		{
			status += "Allowed Bones:\n";
			foreach (var bone in allowedBones)
			{
				status += $"  - {bone}\n";
			}
		}
		
		return status;
	}

	/// <summary>
	/// Enable or disable following for a specific bone
	/// </summary>
	/// <param name="boneType">The bone type to set following for</param>
	/// <param name="enabled">Whether to enable following</param>
	public void SetBoneFollowingEnabled(HumanBodyBones boneType, bool enabled)
	{
		// Only changes followers that already exist; bones without one are silently ignored.
		if (boneFollowers.TryGetValue(boneType, out CwFollow follower) && follower != null)
		{
			follower.enabled = enabled;
			if (showDebugInfo)
			{
				Debug.Log($"{(enabled ? "Enabled" : "Disabled")} following for {boneType}");
			}
		}
	}
	
	/// <summary>
	/// Set the damping value for a specific bone follower
	/// </summary>
	/// <param name="boneType">The bone type to set damping for</param>
	/// <param name="damping">The new damping value</param>
	public void SetBoneDamping(HumanBodyBones boneType, float damping)
	{
		// Changes the live follower only; the inspector overrides are not updated, so the next
		// setup resets this value.
		if (boneFollowers.TryGetValue(boneType, out CwFollow follower) && follower != null)
		{
			follower.Damping = damping;
			if (showDebugInfo)
			{
				Debug.Log($"Set damping for {boneType} to {damping}");
			}
		}
	}

	public void RemoveAllBoneFollowers()
	{
		// DestroyImmediate is usable in both edit and play mode, so this also works from the
		// inspector button.
		foreach (var follower in boneFollowers.Values)
		{
			if (follower != null)
			{
				DestroyImmediate(follower);
			}
		}
		boneFollowers.Clear();
		
		if (showDebugInfo)
		{
			Debug.Log("Removed all bone followers");
		}
	}

	/// <summary>
	/// Get the current status of all bone followers
	/// </summary>
	/// <returns>A string describing the current follower status</returns>
	public string GetFollowerStatus()
	{
		string status = "Bone Follower Status:\n";
		status += $"Total Followers: {boneFollowers.Count}\n";
		
		foreach (var follower in boneFollowers)
		{
			// Unity-null check; an entry can point to a component destroyed elsewhere, which reads
			// as null.
			if (follower.Value != null)
			{
				status += $"  - {follower.Key}: Damping={follower.Value.Damping}, Enabled={follower.Value.enabled}\n";
			}
			else
			{
				status += $"  - {follower.Key}: NULL\n";
			}
		}
		
		return status;
	}
}
