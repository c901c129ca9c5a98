using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loops a logo build-up forever: letters, then box, then every connection's socket and wire in
/// random order, then a circuit image that fades out before the whole cycle starts again.
/// </summary>
public class CircuitAnimation : MonoBehaviour
{
    public float lerpDuration = 0.5f;
    public float overlapDuration = 0.25f;
    public float holdDuration = 0.5f;
    public float circuitFadeDuration = 1.0f;

    public Image letters;
    public Image box;
    public Image circuit;

    public List<Connection> connections;

    private List<int> connectionOrder;

    /// <summary>
    /// connectionOrder holds the indices 0 to connections.Count-1 and is only reordered afterwards,
    /// so connections must not change length at runtime.
    /// </summary>
    private void Start()
    {
        // Initialize connection order with default indices
        connectionOrder = new List<int>();
        for (int i = 0; i < connections.Count; i++)
        {
            connectionOrder.Add(i);
        }
        
        StartCoroutine(AnimateCircuit());
    }

    private IEnumerator AnimateCircuit()
    {
        while (true)
        {
            ResetOpacity();
            // Waits one frame so the zero alpha is applied before the fades read it as their
            // starting value.
            yield return null;

            // Animate letters and box in
            yield return StartCoroutine(AnimateOpacity(letters, lerpDuration));
            yield return StartCoroutine(AnimateOpacity(box, lerpDuration));

            // Shuffle the connection order before animation
            ShuffleConnectionOrder();

            // Animate connections in shuffled order
            for (int i = 0; i < connectionOrder.Count; i++)
            {
                int index = connectionOrder[i];
                // The socket and wire fades are started without being awaited, so they overlap;
                // each connection takes lerpDuration in total, e.g. 0.25 plus 0.25 seconds with
                // the defaults.
                StartCoroutine(AnimateOpacity(connections[index].socket, lerpDuration));
                yield return new WaitForSeconds(overlapDuration);
                StartCoroutine(AnimateOpacity(connections[index].wire, lerpDuration));
                // If overlapDuration is larger than lerpDuration this wait is negative and the
                // next connection starts at once.
                yield return new WaitForSeconds(lerpDuration - overlapDuration);
            }

            yield return new WaitForSeconds(lerpDuration);

            // Hide all elements with quick fades
            HideAllElements();

            // Reset circuit image alpha for fading
            Color circuitColor = circuit.color;
            circuitColor.a = 1f;
            circuit.color = circuitColor;

            // Hold the final state before fading out circuit
            yield return new WaitForSeconds(holdDuration);
            
            yield return StartCoroutine(AnimateOpacity(circuit, circuitFadeDuration, 0));

            // Final hold before restarting the animation
            ResetOpacity();
            yield return new WaitForSeconds(holdDuration);
        }
    }

    // Shuffle the order of connections
    private void ShuffleConnectionOrder()
{
    for (int i = connectionOrder.Count - 1; i > 0; i--)
    {
        int swapIndex = Random.Range(0, i + 1);
        int temp = connectionOrder[i];
        connectionOrder[i] = connectionOrder[swapIndex];
        connectionOrder[swapIndex] = temp;
    }
}


    private void ResetOpacity()
    {
        // Reset letters and box alpha
        Color letterColor = letters.color;
        letterColor.a = 0f;
        letters.color = letterColor;

        Color boxColor = box.color;
        boxColor.a = 0f;
        box.color = boxColor;

        // Reset connection sockets and wires alpha
        foreach (Connection connection in connections)
        {
            Color socketColor = connection.socket.color;
            socketColor.a = 0f;
            connection.socket.color = socketColor;

            Color wireColor = connection.wire.color;
            wireColor.a = 0f;
            connection.wire.color = wireColor;
        }

        // Hide circuit and reset its fill
        Color circuitColor = circuit.color;
        circuitColor.a = 0f;
        circuit.color = circuitColor;
        
        circuit.fillAmount = 1;
    }

    private void HideAllElements()
    {
        letters.color = new Color(letters.color.r, letters.color.g, letters.color.b, 0);
        box.color = new Color(box.color.r, box.color.g, box.color.b, 0);
        foreach (Connection connection in connections)
        {
            connection.socket.color = new Color(connection.socket.color.r, connection.socket.color.g, connection.socket.color.b, 0);
            connection.wire.color = new Color(connection.wire.color.r, connection.wire.color.g, connection.wire.color.b, 0);
        }
    }
    
    // Optimized AnimateOpacity with cubic easing
    private IEnumerator AnimateOpacity(Image image, float duration, float targetAlpha = 1f)
    {
        float time = 0f;
        Color startColor = image.color;
        float initialAlpha = startColor.a;
        Color endColor = startColor;
        endColor.a = targetAlpha; // Use the passed target alpha value for fade-in or fade-out

        while (time < duration)
        {
            // t can pass 1 on the last frame; the smoothstep curve then dips under 1, and the
            // assignment after the loop sets the exact target.
            time += Time.deltaTime;
            float t = time / duration;
            t = t * t * (3f - 2f * t); // Cubic interpolation for smooth acceleration and deceleration
            startColor.a = Mathf.Lerp(initialAlpha, targetAlpha, t);
            image.color = startColor;
            yield return null; // Wait for the next frame to keep performant rendering
        }

        image.color = endColor; // Ensure final state is exact
    }
    
    /// <summary>
    /// Takes fillAmount from 1 down to 0 over the duration; AnimateCircuit never starts it.
    /// </summary>
    private IEnumerator LerpCircuitFill(Image image, float duration)
    {
        float time = 0f;

        // Lerp from 1 to 0 with the specified duration
        while (time < duration)
        {
            time += Time.deltaTime;
            float normalizedTime = Mathf.Lerp(1f, 0f, time / duration); // Lerp fillAmount over time
            image.fillAmount = normalizedTime;
            yield return null; // Wait for the next frame
        }

        // Ensure final fillAmount is exactly 0
        image.fillAmount = 0f;
    }

    [System.Serializable]
    public class Connection
    {
        public Image socket;
        public Image wire;
    }
}
