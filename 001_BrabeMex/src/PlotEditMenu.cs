/*
 * Connects a plot's edit panel to the plot. It renames the plot and edits axis labels, places and
 * removes points, resizes, saves and destroys the plot, and copies it into a data cube. Name and
 * label edits made in the panel are applied locally and then sent to other clients as Telegram
 * messages; received messages make the same local change without resending it. The name and label
 * setters write to the plot only when the value differs, and they update the input fields without
 * firing their change events, so a change does not loop back through the UI handlers. Point
 * removal and data cube loading run only on the master client.
 */
using System;
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using Utilities.Plotting;
using VXRLInputField = SELSABEXInputField;

[RequireComponent(typeof(PhotonView))]
public class PlotEditMenu : MonoBehaviourPunCallbacks, ILazyTelegram
{
    public AbstractPlot plot;
    public Spawnable cube;
    public SamplePointHandle samplePoint;
    /// <summary>
    /// Description given to the sample point and to every point added from it.
    /// </summary>
    private string desc;

    /// <summary>
    /// Local position of the sample handle as recorded in Start, restored after each point is
    /// added.
    /// </summary>
    private Vector3 startingSamplePointPosition;

    public VXRLInputField plotNameInputField;
    public VXRLInputField xLabelInput;
    public VXRLInputField yLabelInput;
    public VXRLInputField zLabelInput;

    private Color _color = Color.red;
    private string _plotName;

    /// <summary>
    /// Setting it also recolors the sample handle; new points take this color.
    /// </summary>
    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            samplePoint.SetSamplePointColor(_color);
        }
    }

    public string XLabel
    {
        // The getter reads straight from the plot, so the value reflects the plot even when the
        // input field differs.
        get => plot.GetAxisLabel("X");
        set
        {
            if (XLabel != value)
            {
                plot.ChangeAxisLabel("X", value);
            }

            if (xLabelInput.text != value)
            {
                xLabelInput.SetTextWithoutNotify(value);
            }
        }
    }
    
    public string YLabel
    {
        get => plot.GetAxisLabel("Y");
        set
        {
            if (YLabel != value)
            {
                plot.ChangeAxisLabel("Y", value);
            }

            if (yLabelInput.text != value)
            {
                yLabelInput.SetTextWithoutNotify(value);
            }
        }
    }
    public string ZLabel
    {
        get => plot.GetAxisLabel("Z");
        set
        {
            if (ZLabel != value)
            {
                plot.ChangeAxisLabel("Z", value);
            }

            if (zLabelInput.text != value)
            {
                zLabelInput.SetTextWithoutNotify(value);
            }
        }
    }

    public string PlotName
    {
        // Unlike the labels, the name keeps its own copy in _plotName instead of reading it back
        // from the plot.
        get => _plotName;
        set
        {
            _plotName = value;
            if (plot.GetPlotName() != _plotName)
            {
                plot.ChangePlotName(_plotName);
            }

            if (plotNameInputField.text != _plotName)
            {
                plotNameInputField.SetTextWithoutNotify(_plotName);
            }
        }
    }

    /// <summary>
    /// Registers, on this photon view, the two handlers that other clients' SendTelegram calls
    /// reach by message name.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("ChangePlotName", photonView, new Action<string>(ChangePlotName));
        Telegram.Register("ChangeAxisLabel", photonView, new Action<string, string>(ChangeAxisLabel));
    }

    /// <summary>
    /// Applies the name locally first, then sends it only to others, so this client does not
    /// receive its own change.
    /// </summary>
    public void OnPlotnameChanged(string name)
    {
        ChangePlotName(name);
        photonView.SendTelegram("ChangePlotName", RpcTarget.Others, name);
    }

    public void OnXLabelChanged(string label)
    {
        ChangeAxisLabelLocal("X", label);
    }
    
    public void OnYLabelChanged(string label)
    {
        ChangeAxisLabelLocal("Y", label);
    }

    public void OnZLabelChanged(string label)
    {
        ChangeAxisLabelLocal("Z", label);
    }

    private void ChangeAxisLabelLocal(string axis, string label)
    {
        ChangeAxisLabel(axis, label);
        photonView.SendTelegram("ChangeAxisLabel", RpcTarget.Others, axis, label);
    }
    
    private void ChangePlotName(string name)
    {
        PlotName = name;
    }

    /// <summary>
    /// Any axis other than X, Y or Z is ignored.
    /// </summary>
    private void ChangeAxisLabel(string axis, string label)
    {
        if (axis == "X")
        {
            XLabel = label;
        }
        else if (axis == "Y")
        {
            YLabel = label;
        }
        else if (axis == "Z")
        {
            ZLabel = label;
        }
    }
    
    private void Start()
    {
        samplePoint.IgnoreCollisions(plot.GetBoxCollider());
        // The sample point is spawned before its position is recorded, so the reset target is
        // where it was spawned.
        samplePoint.SpawnSamplePoint(desc, _color, plot is BarPlot, plot.transform);
        startingSamplePointPosition = samplePoint.transform.localPosition;
    }

    public void LoadAxisLabels()
    {
        XLabel = plot.GetAxisLabel("X");
        YLabel = plot.GetAxisLabel("Y");
        ZLabel = plot.GetAxisLabel("Z");
    }
    
    /// <summary>
    /// Increments a trailing number in the plot name, or appends " -- 1" when there is none: "Plot
    /// -- 3" becomes "Plot -- 4", "New Plot" becomes "New Plot -- 1", and an empty name starts from
    /// "New Plot". A trailing digit run too large for int makes int.Parse throw.
    /// </summary>
    public void GenerateNewSuffix()
    {
        var plotName = plot.GetPlotName();
        if (string.IsNullOrEmpty(plotName))
        {
            plotName = "New Plot";
        }
        
        var idx = plotName.Length - 1;
        while (idx >= 0 && char.IsDigit(plotName[idx]))
        {
            idx--;
        }

        var suffix = plotName.Substring(idx + 1);
        if (string.IsNullOrEmpty(suffix))
        {
            plotName += " -- 1";
        }
        else
        {
            var parsed = int.Parse(suffix) + 1;
            plotName = plotName.Substring(0, idx + 1) + parsed;
        }

        PlotName = plotName;
    }

    public void SetDesc(string desc)
    {
        this.desc = desc;
        samplePoint.SetSamplePointDescription(desc);
    }
    
    /// <summary>
    /// Transfers ownership to the local player if this client does not own the plot, converts the
    /// handle's world position into plot-local coordinates, flattens z when LimZ is 0, adds the
    /// point and puts the handle back.
    /// </summary>
    public void AddPointOnRelease()
    {
        if (!plot.photonView.IsMine)
        {
            plot.photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
        }
        
        var position = plot.transform.InverseTransformPoint(samplePoint.transform.position);

        if (plot.GetPlotData().LimZ == 0)
        {
            position.z = 0;
        }
        
        plot.AddPointLocal(position, 
            _color, 
            desc);
        samplePoint.transform.localPosition = startingSamplePointPosition;
    }

    /// <summary>
    /// Master client only; colliders without a PointHandle or belonging to another plot are
    /// ignored, and the point is hidden and released from any hand before the plot removes it.
    /// </summary>
    public void RemovePoint(Collider point)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        var newPointHandle = point.GetComponent<PointHandle>();

        if (!newPointHandle)
        {
            return;
        }

        if (newPointHandle.plot != plot)
        {
            return;
        }

        point.gameObject.SetActive(false);
        point.GetComponent<Grabbable>().ForceHandsRelease();
        
        var dp = point.GetComponent<PointHandle>().point;
        plot.RemovePointLocal(dp);
    }

    public void ExpandPlot()
    {
        plot.ModifyPlotLimitLocal(true);
    }
    
    public void ContractPlot()
    {
        plot.ModifyPlotLimitLocal(false);
    }
    
    public void SavePlot()
    {
        plot.SavePlot();
    }

    public void DestroyPlot()
    {
        plot.DestroyPlot();
    }

    public void SpawnCube()
    {
        // DeepCopy gives the cube its own points array, so later edits to this plot do not change
        // the data handed to the spawner.
        var data = plot.GetPlotData().DeepCopy();
        FindFirstObjectByType<PlayerHandSpawner>().SetSpawnable(cube, Permissions.LOAD_PLOT_DATA, new object[] { data });
    }

    public void ArrangeBars()
    {
        if (plot is BarPlot b)
        {
            b.ArrangeBars();
        }
    }
    
    /// <summary>
    /// Master client only; acts when the entering collider's rigidbody carries a DataCube, then
    /// requests the plot's ownership and starts the plot's ChangePlotData coroutine with that
    /// collider.
    /// </summary>
    public void OnDataCubeEnter(Collider other)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        var dataCube = other.attachedRigidbody.GetComponent<DataCube>();

        if (!dataCube)
        {
            return;
        }
        
        plot.photonView.RequestOwnership();
        StartCoroutine(plot.ChangePlotData(other));
    }

    public void ToggleDisplayPointPosition()
    {
        plot.ToggleDisplayPointPosition();
    }
}
