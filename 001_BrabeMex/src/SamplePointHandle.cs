using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using Photon.Pun;

/// <summary>
/// Marker for a sample point: draws one particle, a coloured description label, and coordinates
/// relative to relativeTo.
/// </summary>
public class SamplePointHandle : MonoBehaviour
{
    public PlotEditMenu editMenu;
    public TextMeshPro positionText;
    public Collider sphereCollider;
    private Vector3 oldPosition;
    private float oldScale;

    public GameObject barPrefab;
    public GameObject descPrefab;
    public ParticleSystem particleSystem;
    public ParticleSystem.Particle particle;

    public GameObject bar;
    public GameObject sampleDesc;

    bool isBar;
    Color _color;
    string _desc;

    Transform relativeTo;

    void Start()
    {
        oldPosition = transform.position;
        // Reads the scale of the particle system's grandparent; Update later compares it with this
        // object's lossyScale.
        oldScale = particleSystem.transform.parent.transform.parent.localScale.x;
    }

    /// <summary>
    /// Primary function of instantiating a new Sample Point with given description and color
    /// </summary>
    /// <param name="desc"></param>
    /// <param name="color"></param>
    /// <param name="isBar"></param>
    public void SpawnSamplePoint(string desc, Color color, bool isBar, Transform relativeTo)
    {
        _desc = desc;
        _color = color;
        this.isBar = isBar;
        this.relativeTo = relativeTo;

        // The description is created before the colour is set because SetSamplePointColor tints
        // sampleDesc's text.
        CreateSampleDesc(desc);
        SetSamplePointColor(color);
    }

    /// <summary>
    /// Ignore collisions between sample point hub and Plot Edit Menu
    /// </summary>
    /// <param name="boxCollider"></param>
    public void IgnoreCollisions(Collider boxCollider)
    {
        Physics.IgnoreCollision(boxCollider, sphereCollider);
    }

    void Update()
    {
        // Update position text
        if (transform.position != oldPosition)
        {
            oldPosition = transform.position;
            SetPositionTextValue();
        }

        // Update particle position
        if (transform.lossyScale.x != oldScale)
        {
            oldScale = transform.lossyScale.x;
            UpdatePointPosition(Vector3.zero);
        }
    }

    /// <summary>
    /// Set visibility of position text
    /// </summary>
    /// <param name="visible"></param>
    public void SetTextVisible(bool visible)
    {
        positionText.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Only the owner of the plot's PhotonView should change it, so ownership is asked for when
    /// this client does not have it.
    /// </summary>
    public void GetOwnershipOfPlot()
    {
        PhotonView view = editMenu.plot.GetComponent<PhotonView>();
        if (view.IsMine == false) view.RequestOwnership();
    }

    public void SetPositionTextValue()
    {
        // Shown coordinates are in relativeTo's local space, not world space.
        Vector3 relativePos = relativeTo.InverseTransformPoint(transform.position);

        float x = (float)Math.Round(relativePos.x, 1);
        float y = (float)Math.Round(relativePos.y, 1);
        float z = (float)Math.Round(relativePos.z, 1);

        // SamplePoint.cs has no access to plot's limits, so manually set the text based on the shown position.
        if (z != 0)
        {
            positionText.text = string.Format("({0}, {1}, {2})", x, y, z);
        }
        else
        {
            positionText.text = string.Format("({0}, {1})", x, y);
        }
    }

    /// <summary>
    /// Set sample point color
    /// </summary>
    /// <param name="color"></param>
    public void SetSamplePointColor(Color color)
    {
        // Set class reference
        _color = color;

        // Set point color
        particle = new ParticleSystem.Particle()
        {
            startLifetime = Mathf.Infinity,
            startColor = (Color32)color,
            position = Vector3.zero,
            startSize = 0.2f * transform.lossyScale.x,
        };
        particleSystem.SetParticles(new ParticleSystem.Particle[] { particle }, 1);

        // Set text color
        var col = sampleDesc.GetComponentInChildren<TextMeshPro>().color;
        col = color;
        sampleDesc.GetComponentInChildren<TextMeshPro>().color = col;
    }

    /// <summary>
    /// Set sample point description
    /// </summary>
    /// <param name="desc"></param>
    public void SetSamplePointDescription(string desc)
    {
        _desc = desc;

        // Set desc text
        sampleDesc.GetComponentInChildren<TextMeshPro>().text = desc;
    }

    /// <summary>
    /// Create and instantiate Sample Point Description with given text
    /// </summary>
    /// <param name="desc"></param>
    public void CreateSampleDesc(string desc)
    {
        sampleDesc = Instantiate(descPrefab, transform);
        // Negative x mirrors the label horizontally.
        sampleDesc.transform.localScale = new Vector3(-.005f, .005f, .005f);
        var text = sampleDesc.GetComponentInChildren<TextMeshPro>();
        text.text = desc;
        text.color = _color;
    }

    public void UpdatePointPosition(Vector3 newPosition)
    {
        this.particle = new ParticleSystem.Particle()
        {
            startLifetime = Mathf.Infinity,
            startColor = (Color32)this._color,
            position = newPosition,
            startSize = 0.2f * transform.lossyScale.x,
        };
        particleSystem.SetParticles(new ParticleSystem.Particle[] { particle }, 1);
    }
}
