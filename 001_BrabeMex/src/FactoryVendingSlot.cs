/*
 * Holds one vending slot's item and plays a spring animation that pushes the item out when the
 * machine calls Dispense. Dispense chains four LeanTween stages on the spring's Y scale and
 * applies the impulse between the second and third. After the last stage it marks the slot empty,
 * drops its item reference and raises OnDispenseComplete.
 */
using System;
using Estrada;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactoryVendingSlot : MonoBehaviour
{
    public delegate void OnDispenseCompleteDelegate(FactoryVendingSlot slot);
    public OnDispenseCompleteDelegate OnDispenseComplete;

    [Header("Tuning")]
    [SerializeField] private float impulseStrength = 2.5f;
    [SerializeField] private float compressTime = 0.10f;
    [SerializeField] private float reboundToOriginalTime = 0.08f;
    [SerializeField] private float overshootTime = 0.07f;
    [SerializeField] private float settleTime = 0.12f;

    [Header("References")]
    public GameObject itemPrefab;
    public Transform itemSpawnTransform;
    public bool isEmpty;
    public Rigidbody itemRb;

    [SerializeField] Transform spring;

    [Header("Audio")]
    [SerializeField] AudioSource springWindSound;
    [SerializeField] AudioSource springHitSound;
    [SerializeField] AudioSource objectFallSound;

    Vector3 _springBaseScale;
    bool _isDispensing;
    /// <summary>
    /// Becomes false once Dispense finishes and clears itemRb; the machine checks it before
    /// charging.
    /// </summary>
    public bool HasItem => itemRb != null;
    public int cost;
    public string description;
    public int translationIndex;
    public string translationKey;

    /// <summary>
    /// Scaled by impulseStrength and applied as a world-space impulse, e.g. the defaults give 2.5
    /// along negative X.
    /// </summary>
    [SerializeField] private Vector3 impluseVector = new Vector3(-1, 0, 0);

    int _tweenId = -1;

    void Awake()
    {
        if (spring)
        {
            _springBaseScale = spring.localScale;
        }
    }

    [Button()]
    public void Dispense()
    {
        if (!spring || !itemRb)
        {
            return;
        }

        // A second call mid-animation cancels the running stage and restores the base scale, so
        // the base read below is the rest scale rather than a squashed one.
        if (_isDispensing)
        {
            CancelTween();
        }

        itemRb.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.both;
        // The item becomes grabbable and subject to physics before the spring moves.
        itemRb.isKinematic = false;

        springWindSound.Play();

        _isDispensing = true;
        _springBaseScale = spring.localScale;

        float y0 = _springBaseScale.y;

        // Make compression clearly visible
        float yCompressed = y0 * 0.25f;

        // Overshoot beyond start
        float yOvershoot = y0 * 2f;

        // With y0 = 1 and default times the scale goes 1 to 0.25 in 0.10 s, back to 1 in 0.08 s,
        // to 2 in 0.07 s and back to 1 in 0.12 s, about 0.37 s in all; each stage's id is kept so
        // CancelTween can stop whichever stage is running.
        _tweenId = TweenSpringY(y0, yCompressed, compressTime, LeanTweenType.linear, () =>
        {
            _tweenId = TweenSpringY(yCompressed, y0, reboundToOriginalTime, LeanTweenType.linear, () =>
            {
                // END OF COMPRESSION -> APPLY IMPULSE HERE
                itemRb.AddForce(impluseVector * impulseStrength, ForceMode.Impulse);
                springHitSound.Play();

                _tweenId = TweenSpringY(y0, yOvershoot, overshootTime, LeanTweenType.linear, () =>
                {
                    _tweenId = TweenSpringY(yOvershoot, y0, settleTime, LeanTweenType.linear, () =>
                    {
                        // Ensure we end exactly at base
                        SetSpringY(y0);

                        _isDispensing = false;
                        // The item has left the slot: it no longer has one to sell.
                        isEmpty = true;
                        itemRb = null;
                        OnDispenseComplete?.Invoke(this);
                        objectFallSound.Play();
                        _tweenId = -1;
                    });
                });
            });
        });
    }

    int TweenSpringY(float fromY, float toY, float time, LeanTweenType ease, Action onComplete)
    {
        float t = 0f;

        // Tweens a plain 0 to 1 value and lerps the Y itself, so only the spring's Y scale
        // changes.
        return LeanTween.value(gameObject, 0f, 1f, time)
            .setEase(ease)
            .setOnUpdate((float v) =>
            {
                t = v;
                float y = Mathf.Lerp(fromY, toY, t);
                SetSpringY(y);
            })
            .setOnComplete(() => onComplete?.Invoke())
            .id;
    }

    void SetSpringY(float y)
    {
        var s = spring.localScale;
        s.y = y;
        spring.localScale = s;
    }

    void CancelTween()
    {
        if (_tweenId != -1)
        {
            LeanTween.cancel(_tweenId);
        }
        // -1 marks that no tween stage is active.
        _tweenId = -1;
        _isDispensing = false;

        if (spring)
        {
            spring.localScale = _springBaseScale;
        }
    }
}
