/*
 * Makes a grabbable particle fly erratically for a short time once no hand holds it, on every
 * client of a Photon room. The release listener broadcasts a telegram whose handler turns off
 * gravity and damping and starts a trail and a wobble sound. Update then applies a random velocity
 * change at each interval until the timer runs out. Stopping restores gravity and a damping of
 * 0.5, stops the trail emitting and marks it for fading.
 */
using UnityEngine;
using Photon.Pun;
using Autohand;
using TelegramSystem;

[RequireComponent(typeof(Rigidbody), typeof(Grabbable))]
public class UnstableParticle : MonoBehaviourPun, ILazyTelegram
{
	[Header("Unstable Settings")]
	[SerializeField] private float unstableDuration = 2f;
	[SerializeField] private float minForce = 2f;
	[SerializeField] private float maxForce = 10f;
	[SerializeField] private float minTorque = 1f;
	[SerializeField] private float maxTorque = 5f;
	[SerializeField] private float directionChangeInterval = 0.2f;

	[Header("Trail Settings")]
	[SerializeField] private TrailRenderer trail;
	[SerializeField] private AudioSource wobbleAudio;
	[SerializeField] private float trailFadeTime = 0.5f;

	private Rigidbody rb;
	private Grabbable grabbable;

	private bool isUnstable;
	private bool trailFading;
	private float unstableTimer;
	private float nextDirectionChangeTime;

	private void Awake()
	{
		rb = GetComponent<Rigidbody>();
		grabbable = GetComponent<Grabbable>();

		grabbable.onRelease.AddListener(OnRelease);

		if (trail != null)
			trail.enabled = false;
	}

	private void Update()
	{
		if (isUnstable)
		{
			unstableTimer -= Time.deltaTime;

			if (Time.time >= nextDirectionChangeTime)
			{
				ApplyRandomImpulse();
				nextDirectionChangeTime = Time.time + directionChangeInterval;
			}

			if (unstableTimer <= 0f)
			{
				StopUnstableBehavior();
			}
		}
		else if (trailFading && trail != null && !trail.emitting)
		{
			if (trail.time <= 0f)
			{
				trailFading = false;
				trail.enabled = false;
			}
		}
	}

	private void OnRelease(Hand hand, Grabbable grabbable)
	{
		// Returns while HeldCount is nonzero, so only a release that leaves no holders starts the
		// effect.
		if (grabbable.HeldCount(true, true, true) != 0) return;

		// Trigger behavior across all clients
		StartUnstableBehaviorNetworked();
	}

	private void StartUnstableBehaviorNetworked()
	{
		// Every client runs the handler itself, so the random impulses are drawn separately on
		// each client.
		photonView.SendTelegram("StartUnstable", RpcTarget.All);
	}

	private void StartUnstableBehavior()
	{
		isUnstable = true;
		// A second StartUnstable during the effect resets the timer to the full duration.
		unstableTimer = unstableDuration;
		// The first impulse comes one interval after the start; with the defaults of 2 s and 0.2
		// s, that gives about ten impulses.
		nextDirectionChangeTime = Time.time + directionChangeInterval;

		rb.useGravity = false;
		rb.linearDamping = 0f;
		rb.angularDamping = 0f;

		if (trail != null)
		{
			trail.time = trailFadeTime;
			trail.Clear();
			trail.enabled = true;
			trail.emitting = true;

			if (!trail.gameObject.activeInHierarchy)
				trail.gameObject.SetActive(true);
		}

		wobbleAudio.Play();
	}

	private void StopUnstableBehavior()
	{
		wobbleAudio.Stop();

		isUnstable = false;
		rb.useGravity = true;
		rb.linearDamping = 0.5f;
		rb.angularDamping = 0.5f;

		if (trail != null)
		{
			trail.emitting = false;
			trailFading = true;
		}
	}

	private void ApplyRandomImpulse()
	{
		if (rb == null) return;

		Vector3 dir = Random.onUnitSphere;
		float force = Random.Range(minForce, maxForce);
		float torque = Random.Range(minTorque, maxTorque);

		// VelocityChange ignores mass; with the defaults, each kick adds 2 to 10 m/s in a random
		// direction.
		rb.AddForce(dir * force, ForceMode.VelocityChange);
		rb.AddTorque(Random.onUnitSphere * torque, ForceMode.VelocityChange);
	}

	public void LazyRegister()
	{
		// Uses the inherited photonView, so no field setup is needed before registering.
		Telegram.Register("StartUnstable", photonView, StartUnstableBehavior);
	}
}
