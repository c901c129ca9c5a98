/*
 * Draws a scrolling EKG trace onto a 256×256 texture and returns props that fall below table
 * height to their starting pose. Start records each prop's pose, maps graph names to assets,
 * allocates the pixel buffer and texture, and uploads the blank image. TurnOn selects a curve by
 * name. Each FixedUpdate then shifts the buffer left one column, draws from the previous sample to
 * the new one at the right edge, and uploads the pixels. Only the master client checks the props;
 * it sends a telegram that each client handles by restoring the pose and freezing the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

// Computerized EKG
public class EkgMachine : MonoBehaviourPun, TelegramSystem.ILazyTelegram
{
    [SerializeField] private MeshRenderer graphRenderer;
    [SerializeField] private Color fillColor = Color.black;
    [SerializeField] private Color lineColor = Color.green;
    [SerializeField] private float frequency = 2f;
    [SerializeField] private EkgGraph[] ekgGraphs;
    [SerializeField] private Rigidbody[] objectsToSnapBack;

    private readonly Dictionary<string, BrabeMex.Data_Providers.GraphAsset> _ekgGraphs = new Dictionary<string, BrabeMex.Data_Providers.GraphAsset>();
    private readonly Dictionary<Rigidbody, (Vector3, Quaternion)> _initialPositions = new Dictionary<Rigidbody, (Vector3, Quaternion)>();
    private AnimationCurve _currentCurve;
    private Texture2D _drawTexture;
    private Color[] _drawTexturePixels;
    private int _previousPixLevel = 0;

    [Serializable]
    internal struct EkgGraph
    {
        [SerializeField] internal string name;
        [SerializeField] internal BrabeMex.Data_Providers.GraphAsset graphAsset;
    }

    /// <summary>
    /// Indexing throws KeyNotFoundException for a name not listed in ekgGraphs. Until this is first
    /// called, FixedUpdate draws nothing.
    /// </summary>
    public void TurnOn(string graph) => _currentCurve = _ekgGraphs[graph].curve;

    private void Start()
    {
        // Store initial positions and rotations for the objects to be snapped back.
        foreach (var rb in objectsToSnapBack)
            _initialPositions.Add(rb, (rb.transform.position, rb.transform.rotation));

        // The buffer holds one Color per pixel, stored row by row with 256 per row, so pixel (x,
        // y) is at index y * 256 + x. A duplicate graph name makes the Add below throw.
        _drawTexturePixels = Enumerable.Repeat(fillColor, 256 * 256).ToArray();
        foreach (var graph in ekgGraphs)
            _ekgGraphs.Add(graph.name, graph.graphAsset);
        _drawTexture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
        graphRenderer.material.mainTexture = _drawTexture;
        SavePixels();
    }

    private void Update()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        // Check each object, and send any underneath the table back to their original place.
        foreach (var rb in objectsToSnapBack)
            if (rb.transform.position.y < 0.2f)
                photonView.SendTelegram("reposition", RpcTarget.All, rb.gameObject.GetPhotonView().ViewID);
    }

    public void LazyRegister() =>
        TelegramSystem.Telegram.Register("reposition", photonView, new Action<int>(DoRepositionRPC));

    private void DoRepositionRPC(int vid)
    {
        // The body must be one of objectsToSnapBack, because its pose is looked up in
        // _initialPositions. Setting isKinematic keeps it in place until something clears the
        // flag.
        var rb = PhotonNetwork.GetPhotonView(vid).GetComponent<Rigidbody>();
        rb.transform.position = _initialPositions[rb].Item1;
        rb.transform.rotation = _initialPositions[rb].Item2;
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.isKinematic = true;
    }

    private void FixedUpdate()
    {
        if (_currentCurve == null)
            return;

        // t cycles from 0 to 1, frequency times per second. With frequency 2 and Time.time 1.3,
        // Repeat(2.6, 1) gives 0.6. A curve value of 0.5 maps to row (int)127.5 = 127.
        var t = Mathf.Repeat(Time.time * frequency, 1f);
        var pixLevel = (int)(_currentCurve.Evaluate(t) * 255f);
        ShiftTexture();
        // Connects the previous sample in column 254 to the new one in column 255, so a steep jump
        // draws as a vertical run instead of two isolated dots.
        DrawLine(254, _previousPixLevel, 255, pixLevel, lineColor);
        _previousPixLevel = pixLevel;
        SavePixels();
    }

    private void SavePixels()
    {
        // For ease of access, we store the pixels separately, before copying them out.
        _drawTexture.SetPixels(_drawTexturePixels);
        _drawTexture.Apply();
    }

    private void SetPixel(int x, int y, Color color) =>
        _drawTexturePixels[y * 256 + x] = color;

    private void ShiftTexture()
    {
        for (var i = 0; i < _drawTexturePixels.Length; i++)
        {
            // The first pixel of each row is skipped because it has no left neighbour. Moving each
            // pixel down one slot and filling its old slot leaves the rightmost column blank for
            // the next sample.
            if (i % 256 == 0)
                continue; // skip the left - most pixels

            _drawTexturePixels[i - 1] = _drawTexturePixels[i];
            _drawTexturePixels[i] = fillColor;
        }
    }

    private void DrawLine(int x0, int y0, int x1, int y1, Color color)
    {
        // This is Bresenham's line algorithm: err tracks the distance from the ideal line and
        // decides whether a step advances x, y or both. From (254, 100) to (255, 103) it plots
        // (254, 100), (254, 101), (255, 102) and (255, 103).
        var dx = Mathf.Abs(x1 - x0);

        var dy = Mathf.Abs(y1 - y0);
        var sx = x0 < x1 ? 1 : -1;
        var sy = y0 < y1 ? 1 : -1;
        var err = dx - dy;

        while (true)
        {
            SetPixel(x0, y0, color);

            if (x0 == x1 && y0 == y1) break;

            var e2 = 2 * err;
            if (e2 > -dy)
            {
                err -= dy;
                x0 += sx;
            }

            if (e2 >= dx) continue;
            err += dx;
            y0 += sy;
        }
    }
}
