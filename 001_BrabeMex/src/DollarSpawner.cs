/*
 * Pays out dollars over time. BeginPayout starts a coroutine that shows the dispense visuals,
 * plays a jingle and waits payoutStartDelay. It then loops a dispense sound and spawns dollars
 * from the inherited objectPool at dollarsPerSecond, and finally stops the sounds and hides the
 * visuals. With spawnStacks on, the total is split into five-dollar stacks plus leftover singles.
 * Inside a Photon room only the master client spawns, while the audio and visuals run wherever the
 * routine runs. Each spawn method takes one object from the pool, initializes its AlgebraDollar
 * with the pool and wallColliders, applies the inherited spawn impulse and plays a pitch-varied
 * drop sound.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// DollarSpawner.cs
/// This class handles the spawning of dollar objects into the game world,
/// and plays sounds at appropriate times.
/// </summary>
public class DollarSpawner : GenericSpawner
{
    [Header("Reward Timing")]
    [SerializeField, Min(0.01f)] private float spawnInterval = 0.05f;
    [SerializeField, Min(0f)] private float payoutStartDelay = 2f;

    [Header("Payout Pace")]
    [SerializeField, Min(1f)] private float dollarsPerSecond = 12f;

    [SerializeField] private bool spawnStacks = true;

    [Header("Audio")]
    [SerializeField] private AudioSource jingleSource;
    [SerializeField] private AudioSource dispenseLoopSource;
    [SerializeField] private AudioSource moneyDropSource;

    [SerializeField] private Vector2 moneyDropPitchRange = new Vector2(0.85f, 1.15f);

    [Header("Dispense UI")]
    [Tooltip("Enable this object while dispensing (ex: logo sprite background root).")]
    [SerializeField] private GameObject logoBackgroundObject;
    
    [Tooltip("This sprite flashes enabled/disabled while dispensing.")]
    [SerializeField] private SpriteRenderer foregroundFlashingSprite;
    [Header("Foreground Flash")]
    [SerializeField, Min(0.01f)] private float flashInterval = 0.12f;
    
    [Tooltip("This sprite lerps rainbow colors while dispensing.")]
    [SerializeField] private SpriteRenderer backgroundRainbowSprite;
    [Header("Rainbow")]
    [SerializeField, Min(0.01f)] private float rainbowSpeed = 1f;
    [SerializeField] private float rainbowSaturation = 1f;
    [SerializeField] private float rainbowValue = 1f;

    private Coroutine payoutRoutine;
    private Coroutine flashRoutine;
    private Coroutine rainbowRoutine;

    /// <summary>
    /// Blocks overlapping payouts and also drives the flash and rainbow loops, which keep running
    /// only while it is true.
    /// </summary>
    private bool isPayingOut;
    
    /// <summary>
    /// Spawns a random dollar object from the pool (single or stack)
    /// and initializes it. Overrides the base method.
    /// </summary>
    [Button]
    public override void SpawnObject()
    {
        // Null when the pool cannot serve, including on a non-master client, where the pool only
        // forwards the request.
        GameObject dollarObj = objectPool.GetRandomObj(spawnTransform.position, Quaternion.identity);

        if (dollarObj == null)
        {
            return;
        }

        if (!dollarObj.TryGetComponent(out AlgebraDollar dollar))
        {
            return;
        }

        dollar.Initialize(objectPool, wallColliders);
        ApplySpawnImpulse(dollar.GetComponent<Rigidbody>());
        PlayMoneyDropSound();
    }

    /// <summary>
    /// Spawns a single dollar from the pool, initializes it, and plays the money drop sound.
    /// </summary>
    public void SpawnSingleDollar()
    {
        // The key must match one the pool registered; an unknown key makes the pool log an error
        // and return null.
        GameObject dollarObj = objectPool.GetObj(spawnTransform.position, Quaternion.identity, "Money_Dollar");

        if (dollarObj == null)
        {
            return;
        }

        if (!dollarObj.TryGetComponent(out AlgebraDollar dollar))
        {
            return;
        }

        dollar.Initialize(objectPool, wallColliders);
        ApplySpawnImpulse(dollar.GetComponent<Rigidbody>());
        PlayMoneyDropSound();
    }

    /// <summary>
    /// Spawns a dollar stack from the pool, initializes it, and plays the money drop sound.
    /// </summary>
    public void SpawnDollarStack()
    {
        GameObject dollarObj = objectPool.GetObj(spawnTransform.position, Quaternion.identity, "Money_Dollar Stack");

        if (dollarObj == null)
        {
            return;
        }

        if (!dollarObj.TryGetComponent(out AlgebraDollar dollarStack))
        {
            return;
        }

        dollarStack.Initialize(objectPool, wallColliders);
        ApplySpawnImpulse(dollarStack.GetComponent<Rigidbody>());
        PlayMoneyDropSound();
    }

    /// <summary>
    /// Test method to manually trigger a payout of dollars.
    /// </summary>
    [Button]
    public void TestPayout()
    {
        // With spawnStacks on, 17 pays out as three stacks and two singles.
        BeginPayout(17);
    }

    /// <summary>
    /// Begins a payout routine to spawn a specified number of dollars.
    /// If a payout is already in progress, it will not start a new one.
    /// </summary>
    /// <param name="totalDollars">The total number of dollars to spawn</param>
    public void BeginPayout(int totalDollars)
    {
        if (totalDollars <= 0)
        {
            return;
        }

        // A request that arrives during a payout is dropped, not queued.
        if (isPayingOut)
        {
            return;
        }

        if (payoutRoutine != null)
        {
            StopCoroutine(payoutRoutine);
        }

        payoutRoutine = StartCoroutine(PayoutRoutine(totalDollars));
    }

    /// <summary>
    /// A routine that is able to set dispense visuals and audio. It spawns dollars from this spawner over time.
    /// </summary>
    private IEnumerator PayoutRoutine(int totalDollars)
    {
        // Set before the visual coroutines start, because their loops test this flag and would
        // exit at once if it were still false.
        isPayingOut = true;
        SetDispenseVisuals(true);
        StartDispenseVisualCoroutines();

        if (jingleSource != null)
        {
            jingleSource.Play();
        }

        if (payoutStartDelay > 0f)
        {
            yield return new WaitForSeconds(payoutStartDelay);
        }

        if (dispenseLoopSource != null)
        {
            // Forced to loop so the sound lasts the whole payout; only the Stop after the spawn
            // loops ends it.
            dispenseLoopSource.loop = true;
            dispenseLoopSource.Play();
        }

        // Checked once, after the delay. Clients that cannot spawn still wait through the same
        // timing, so their sound and visuals last as long as the master's.
        bool canSpawn = !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

        // Min(1) keeps the inspector value at one or more, so this stays finite; at 12 per second
        // each dollar takes about 0.083 s.
        float secondsPerDollar = 1f / dollarsPerSecond;

        if (spawnStacks)
        {
            // Example: 17 dollars gives 3 stacks and 2 singles. A stack waits five dollars' time,
            // so at the default pace the total is 17 / 12 ≈ 1.42 s, the same as paying out
            // singles.
            int stackCount = totalDollars / 5;
            int singleCount = totalDollars % 5;

            for (int i = 0; i < stackCount; i++)
            {
                if (canSpawn)
                {
                    SpawnDollarStack();
                }

                yield return new WaitForSeconds(secondsPerDollar * 5f);
            }

            for (int i = 0; i < singleCount; i++)
            {
                if (canSpawn)
                {
                    SpawnSingleDollar();
                }

                yield return new WaitForSeconds(secondsPerDollar);
            }
        }
        else
        {
            for (int i = 0; i < totalDollars; i++)
            {
                if (canSpawn)
                {
                    SpawnSingleDollar();
                }

                yield return new WaitForSeconds(secondsPerDollar);
            }
        }

        if (dispenseLoopSource != null)
        {
            dispenseLoopSource.Stop();
        }

        if (jingleSource != null)
        {
            jingleSource.Stop();
        }

        // The visual coroutines are stopped while isPayingOut is still true, so their own cleanup
        // never runs; StopDispenseVisualCoroutines resets the flash sprite and rainbow color
        // instead.
        StopDispenseVisualCoroutines();
        SetDispenseVisuals(false);

        isPayingOut = false;
        payoutRoutine = null;
    }

    /// <summary>
    /// Plays the money drop sound at the spawn location with a random pitch variation.
    /// </summary>
    private void PlayMoneyDropSound()
    {
        // Random.Range with floats can return either end, so pitch falls in 0.85–1.15 by default.
        // One shared source means a quick next spawn restarts the clip with a new pitch.
        moneyDropSource.pitch = Random.Range(
            moneyDropPitchRange.x,
            moneyDropPitchRange.y
        );

        moneyDropSource.Play();
    }

    private void SetDispenseVisuals(bool isOn)
    {
        if (logoBackgroundObject != null)
        {
            logoBackgroundObject.SetActive(isOn);
        }

        if (foregroundFlashingSprite != null)
        {
            foregroundFlashingSprite.enabled = isOn;
        }

        if (backgroundRainbowSprite != null)
        {
            backgroundRainbowSprite.enabled = isOn;
        }
    }

    private void StartDispenseVisualCoroutines()
    {
        if (foregroundFlashingSprite != null)
        {
            flashRoutine = StartCoroutine(ForegroundFlashRoutine());
        }

        if (backgroundRainbowSprite != null)
        {
            rainbowRoutine = StartCoroutine(BackgroundRainbowRoutine());
        }
    }

    /// <summary>
    /// Resets the sprites as well as stopping the coroutines, because a stopped coroutine skips the
    /// lines after its loop.
    /// </summary>
    private void StopDispenseVisualCoroutines()
    {
        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
            flashRoutine = null;
        }

        if (rainbowRoutine != null)
        {
            StopCoroutine(rainbowRoutine);
            rainbowRoutine = null;
        }

        if (foregroundFlashingSprite != null)
        {
            foregroundFlashingSprite.enabled = false;
        }

        if (backgroundRainbowSprite != null)
        {
            backgroundRainbowSprite.color = Color.white;
        }
    }

    private IEnumerator ForegroundFlashRoutine()
    {
        // Starts true so the first toggle hides the sprite that SetDispenseVisuals just enabled;
        // with a 0.12 s interval the sprite is on and off 0.12 s each, a 0.24 s blink.
        bool state = true;

        while (isPayingOut)
        {
            state = !state;
            foregroundFlashingSprite.enabled = state;

            if (flashInterval > 0f)
            {
                yield return new WaitForSeconds(flashInterval);
            }
            else
            {
                yield return null;
            }
        }

        foregroundFlashingSprite.enabled = false;
    }

    private IEnumerator BackgroundRainbowRoutine()
    {
        float t = 0f;

        while (isPayingOut)
        {
            // Repeat wraps t into [0, 1) for the hue; at rainbowSpeed 1 the color runs through the
            // full hue circle once per second, at 0.5 once every two seconds.
            t += Time.deltaTime * rainbowSpeed;
            float hue = Mathf.Repeat(t, 1f);
            backgroundRainbowSprite.color = Color.HSVToRGB(hue, rainbowSaturation, rainbowValue);
            yield return null;
        }

        backgroundRainbowSprite.color = Color.white;
    }
}
