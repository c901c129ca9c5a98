/*
 * Moves a desktop player with a CharacterController each frame, using the Horizontal and Vertical
 * input axes relative to the camera, at normal or Shift-boosted speed, plus accumulated gravity.
 * It also turns the avatar to follow the camera's yaw. Awake keeps the first instance in Instance
 * and destroys the GameObject of any later copy. EnableMovement and DisableMovement gate only the
 * input-driven move; gravity still applies while movement is disabled.
 */
using UnityEngine;
using NaughtyAttributes;

public class PlayerMovement_Desktop : MonoBehaviour
{
    [Header("Player References")]
    public CharacterController playerController;
    public Transform cameraTransform;
    public Transform playerAvatar;

    [Header("Movement Settings")]
    public float speed = 8f;
    public float boostedSpeed = 12f;
    public float gravity = -9.81f;
    public float groundDistance = 0.4f;

    [Header("Ground Check")]
    public Transform groundCheck;
    public LayerMask groundMask;

    public bool allowMovement = true;
    public bool allowSprint = true;

    /// <summary>
    /// Only the y component ever changes; gravity builds it up, and it is applied as a second Move
    /// each frame.
    /// </summary>
    Vector3 velocity;
    bool isGrounded;
    private float speedValue;

    /// <summary>
    /// Pitch and roll captured at Start stay fixed on the avatar, so only yaw follows the camera.
    /// </summary>
    private Vector3 startingRotation;

    private static PlayerMovement_Desktop _instance;

    public static PlayerMovement_Desktop Instance { get { return _instance; } }
    private void Awake()
    {
        // If there is an instance already, destroy and replace it
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        _instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        // speedValue starts at speed. If allowSprint is later turned off, speedValue keeps
        // whatever value it last had.
        speedValue = speed;
        startingRotation = transform.rotation.eulerAngles;
    }

    // Update is called once per frame
    void Update()
    {
        //Calculate sprinting
        if (allowSprint)
            if (Input.GetKey(KeyCode.LeftShift))
            { speedValue = boostedSpeed; }
            else
            { speedValue = speed; }

        //Check if the player is grounded
        isGrounded = Physics.CheckSphere(groundCheck.position, groundDistance, groundMask);
        // When grounded and falling, vertical speed is held at -2 instead of growing, which keeps
        // a small downward push on the controller.
        if (isGrounded && velocity.y < 0)
        {
            velocity.y = -2f;
        }

        float x = Input.GetAxis("Horizontal");
        float z = Input.GetAxis("Vertical");

        Vector3 move = cameraTransform.right * x + cameraTransform.forward * z;

        // Limits diagonal input: axes of (1, 1) would give a length of about 1.41 and are scaled
        // back to 1.
        if(move.magnitude > 1.0f)
        {
            move /= move.magnitude;
        }

        if (allowMovement)
            playerController.Move(move * speedValue * Time.deltaTime);

        //Calculate gravity
        velocity.y += gravity * Time.deltaTime;

        playerController.Move(velocity * Time.deltaTime);

        //Calculate the rotation for the player avatar
        Quaternion tempCamRotation = cameraTransform.localRotation;
        Vector3 tempAvatarRotation = tempCamRotation.eulerAngles;

        tempAvatarRotation.y = cameraTransform.localRotation.eulerAngles.y;
        // Pitch and roll are replaced by the starting values, so camera tilt never leans the
        // avatar.
        tempAvatarRotation.x = startingRotation.x;
        tempAvatarRotation.z = startingRotation.z;

        playerAvatar.localRotation = Quaternion.Euler(tempAvatarRotation);
    }

    /// <summary>
    /// Enables movement functionality
    /// </summary>
    public void EnableMovement()
    {
        allowMovement = true;
    }

    /// <summary>
    /// Disables movement functionality
    /// </summary>
    public void DisableMovement()
    {
        allowMovement = false;
    }
}
