// Stands in for Autohand's AutoHandPlayer: the player rig's settings, its hands, and move/turn/teleport (no physics here).
using UnityEngine;

namespace Autohand
{
    public partial class AutoHandPlayer : MonoBehaviour
    {
        static AutoHandPlayer instance;
        public static AutoHandPlayer Instance => instance != null ? instance : instance = FindObjectOfType<AutoHandPlayer>();

        public Transform trackingContainer;
        public Camera headCamera;
        public Hand handLeft, handRight;
        public Rigidbody body;
        public CapsuleCollider bodyCollider;

        public float maxMoveSpeed = 1.5f;
        public float moveAcceleration = 10f;
        public RotationType rotationType = RotationType.snap;
        public float snapTurnAngle = 30f;
        public float smoothTurnSpeed = 180f;

        public bool useGrounding = true;
        public float maxStepHeight = 0.3f;
        public float maxStepAngle = 30f;
        public float groundingPenetrationOffset = 0.1f;
        public bool useSmoothStep = true;
        public float stepSmoothSpeed = 15f;

        public bool autoAdjustColliderHeight = true;
        public Vector2 minMaxHeight = new Vector2(0.7f, 2.5f);
        public float heightOffset;
        public float heightSmoothSpeed = 10f;
        public bool crouching;
        public float crouchHeight = 0.6f;
        public bool showHeight;
        public bool useHeadCollision = true;
        public float headRadius = 0.15f;
        public float maxHeadDistance = 0.3f;
        public bool bodyFollowsHead = true;

        Vector2 moveAxis;
        float turnAxis;
        bool turnHeld;
        float groundingDisabledUntil;

        protected virtual void Awake()
        {
            if (body == null) body = GetComponent<Rigidbody>();
            if (bodyCollider == null) bodyCollider = GetComponent<CapsuleCollider>();
            if (instance == null) instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        /// <summary>
        /// Only stores the axis. jumping and useHeadDirection are ignored, and Update moves along
        /// the rig's own facing. Autohand can move along the head's direction instead.
        /// </summary>
        public void Move(Vector2 axis, bool jumping = false, bool useHeadDirection = true) => moveAxis = axis;

        public void Turn(float turnAxis) => this.turnAxis = turnAxis;

        protected virtual void Update()
        {
            if (moveAxis != Vector2.zero)
            {
                var dir = transform.rotation * new Vector3(moveAxis.x, 0f, moveAxis.y);
                transform.position += Vector3.ClampMagnitude(dir, 1f) * (maxMoveSpeed * Time.deltaTime);
            }
            if (rotationType == RotationType.snap)
            {
                if (Mathf.Abs(turnAxis) > 0.7f && !turnHeld)
                {
                    turnHeld = true;
                    AddRotation(Quaternion.Euler(0f, Mathf.Sign(turnAxis) * snapTurnAngle, 0f));
                }
                else if (Mathf.Abs(turnAxis) < 0.4f) turnHeld = false;
            }
            else if (turnAxis != 0f)
                AddRotation(Quaternion.Euler(0f, turnAxis * smoothTurnSpeed * Time.deltaTime, 0f));
        }

        public void SetPosition(Vector3 position) => transform.position = position;

        public void SetRotation(Quaternion rotation) => transform.rotation = rotation;

        public void AddRotation(Quaternion addRotation) => transform.rotation = addRotation * transform.rotation;

        // No ground to stand on here: grounded whenever grounding is on and not switched off for a while.
        public bool IsGrounded() => useGrounding && Time.time >= groundingDisabledUntil;

        public void DisableGrounding(float seconds) => groundingDisabledUntil = Time.time + seconds;

        /// <summary>
        /// jumpPower is ignored here: nothing is lifted, and grounding is only switched off for 0.1
        /// seconds. Autohand pushes the body upward.
        /// </summary>
        public void Jump(float jumpPower) => DisableGrounding(0.1f);

        // Climbing while a hand holds something Climbable.
        public bool IsClimbing() => Climbs(handLeft) || Climbs(handRight);

        static bool Climbs(Hand hand) => hand != null && hand.holdingObj != null && hand.holdingObj.GetComponent<Climbable>() != null;
    }
}
