/*
 * Tracks how many triggers of each movement profile the player currently overlaps, and switches to
 * the profile with the strictly highest count, falling back to profile 0 when no triggers are
 * active. Triggers call EnterTrigger and ExitTrigger with a profile index. SetState chooses a
 * profile, and SetSelectedProfile applies it: it passes the player body and the profile's
 * Rigidbody to PlayerBodyController.CopyRigidbodyComponent, then sets grounding, alternate
 * movement and stroke ability. Player references are looked up lazily and cached.
 */
using UnityEngine;

public class NewZeroGravHandler : MonoBehaviour
{
    [System.Serializable]
    public class Profile
    {
        public Rigidbody profileRB;
        public bool canStroke;
        public bool useGrounding;
        public bool useAltMovement;
    }

    [SerializeField] private Profile[] profiles;

    /// <summary>
    /// This starts at 0, so the SetSelectedProfile(0) call made from Awake returns early, and
    /// profile 0's settings are not applied at startup.
    /// </summary>
    [System.NonSerialized] public int selectedProfileIndex;

    public static NewZeroGravHandler Instance;

    private PlayerZeroG_MovementController _playerController;

    /// <summary>
    /// One counter per profile, indexed the same way as profiles. SetState never reads index 0.
    /// </summary>
    public int[] ProfileCounter;

    private PlayerZeroG_MovementController PlayerController
    {
        get
        {
            if (_playerController == null)
            {
                // Searched once and cached. The search runs again only after the cached object is
                // destroyed.
                _playerController = FindFirstObjectByType<PlayerZeroG_MovementController>();
            }

            return _playerController;
        }
    }

    private Autohand.AutoHandPlayer _ahPlayer;

    private Autohand.AutoHandPlayer AHPlayer
    {
        get
        {
            if (_ahPlayer == null)
            {
                // Stays null until LocalPlayerManager exists. Until then, SetSelectedProfile does
                // nothing.
                if (LocalPlayerManager.GetInstance)
                {
                    _ahPlayer = LocalPlayerManager.GetInstance.aHPlayer;
                }
            }

            return _ahPlayer;
        }
    }

    /// <summary>
    /// True when there is no instance at all.
    /// </summary>
    public static bool IsDefaultProfile => !Instance || Instance.selectedProfileIndex == 0;

    private void Awake()
    {
        // The first instance wins. Any later instance destroys its whole GameObject and skips
        // initialisation.
        if (!Instance)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        ProfileCounter = new int[profiles.Length];
        ResetProfiles();
    }

    public void ResetProfiles()
    {
        SetSelectedProfile(0);
        selectedProfileIndex = 0;
        for (int i = 0; i < ProfileCounter.Length; i++)
        {
            ProfileCounter[i] = 0;
        }
    }

    public void EnterTrigger(int profileIndex)
    {
        // An index outside the profiles range throws IndexOutOfRangeException.
        ProfileCounter[profileIndex]++;
        SetState();
    }

    public void ExitTrigger(int profileIndex)
    {
        // Clamps at zero, so unmatched exits cannot drive a counter negative.
        if (ProfileCounter[profileIndex] <= 0)
        {
            ProfileCounter[profileIndex] = 0;
        }
        else
        {
            ProfileCounter[profileIndex]--;
        }
        SetState();
    }

    /// <summary>
    /// Examples: counts [0,1,3] select 2, and [0,2,2,3] select 3 because the larger count clears
    /// the earlier tie. Counts [0,2,2] are a tie at the maximum, so the current profile stays in
    /// place rather than reverting to 0.
    /// </summary>
    private void SetState()
    {
        var highestCount = 0;
        var profileToSelect = 0;
        var hasTie = true;
        var areAllZero = true;

        for (int i = 1; i < ProfileCounter.Length; i++)
        {
            if (ProfileCounter[i] > 0)
            {
                areAllZero = false;
            }

            if (ProfileCounter[i] > highestCount)
            {
                highestCount = ProfileCounter[i];
                profileToSelect = i;
                hasTie = false;
            }
            else if (ProfileCounter[i] == highestCount && ProfileCounter[i] > 0)
            {
                hasTie = true;
            }
        }

        if (areAllZero)
        {
            SetSelectedProfile(0);
            return;
        }

        if (!hasTie && profileToSelect != 0)
        {
            SetSelectedProfile(profileToSelect);
        }
    }

    private void SetSelectedProfile(int newProfileIndex)
    {
        // The index is not updated when AHPlayer is missing, so a later call will try again.
        if (selectedProfileIndex == newProfileIndex || AHPlayer == null)
        {
            return;
        }

        selectedProfileIndex = newProfileIndex;
        var newProfile = profiles[selectedProfileIndex];

        PlayerBodyController.CopyRigidbodyComponent(AHPlayer.body, newProfile.profileRB);
        AHPlayer.useGrounding = newProfile.useGrounding;
        LocalPlayerManager.GetInstance.SetAltMovementState(LocalPlayerManager.AltMoveReason.ZeroGrav, newProfile.useAltMovement);
        PlayerController.ToggleCanStroke(newProfile.canStroke);
    }
}
