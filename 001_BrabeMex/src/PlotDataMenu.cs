/*
 * Builds a menu of buttons, each handing one plot to the player's hand spawner together with the
 * cube spawnable. Enabling the menu subscribes to the CSV parser's compiled event and starts a
 * compile. When that event fires, OnCompiled lists four fixed blank plots and every valid parsed
 * plot, split into 2D and 3D sections. It then reuses existing buttons by index, destroys any left
 * over and resizes the panel to fit its children. A name-keyed cache holds the plot that each
 * button spawns.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Voice.Unity.Demos;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.Plotting;

public class PlotDataMenu : MonoBehaviourPun
{
    [SerializeField] private GameObject buttonPrefab;
    [SerializeField] private GameObject titlePrefab;
    [SerializeField] private Spawnable cube;
    [SerializeField] private GameObject cubePrefab;
    [SerializeField] private PlayerHandSpawner spawner;

    [SerializeField] private Transform blankPlotsSection;
    [SerializeField] private Transform plots2dSection;
    [SerializeField] private Transform plots3dSection;

    private List<Button> buttons = new List<Button>();
    /// <summary>
    /// Keyed by plot name and rebuilt on every compile; names must be unique across blank and
    /// parsed plots, since Dictionary.Add throws on a repeated key.
    /// </summary>
    private readonly Dictionary<string, PlotData> _cache = new Dictionary<string, PlotData>();

    private void Awake()
    {
        // Registers the cube prefab with the network prefab pool under a "Plotting/" path.
        PhotonNetwork.PrefabPool.RegisterPrefab("Plotting/" + cubePrefab.name, cubePrefab);
    }

    private void OnEnable()
    {
        CsvParser.OnPlotDataCompiled += OnCompiled;
        ManualCompile();
    }

    private void OnDisable()
    {
        // Unsubscribing here keeps a disabled menu from rebuilding its buttons.
        CsvParser.OnPlotDataCompiled -= OnCompiled;
    }

    [NaughtyAttributes.Button]
    public void ManualCompile()
    {
        StartCoroutine(CsvParser.Instance.CompilePlotData());
    }

    private void OnCompiled()
    {
        _cache.Clear();
        // Counts buttons across all three sections, so its final value marks where surplus buttons
        // begin.
        var buttonNumber = 0;
        
        var blankPlots = new List<PlotData>();
        CreateBlankPlots(blankPlots);

        var plots2d = new List<PlotData>();
        var plots3d = new List<PlotData>();
        
        foreach (var plotData in CsvParser.Instance.Plots)
        {
            if (!plotData.IsValid)
            {
                continue;
            }

            // Parsed plots are sorted by their Z limit, not by HasZAxis: a positive LimZ puts a
            // plot in the 3D section.
            if (plotData.LimZ > 0)
            {
                plots3d.Add(plotData);
            }
            else
            {
                plots2d.Add(plotData);
            }
        }
        
        foreach (var plotData in blankPlots)
        {
            SetupButton(plotData, buttonNumber, blankPlotsSection);
            buttonNumber++;
        }
        
        foreach (var plotData in plots2d)
        {
            SetupButton(plotData, buttonNumber, plots2dSection);
            buttonNumber++;
        }

        foreach (var plotData in plots3d)
        {
            SetupButton(plotData, buttonNumber, plots3dSection);
            buttonNumber++;
        }

        // Walks backward so RemoveAt does not shift indices still to be visited; with 6 buttons
        // and 4 used, indices 5 and 4 are destroyed.
        for (var i = buttons.Count - 1; i >= buttonNumber; i--)
        {
            Destroy(buttons[i].gameObject);
            buttons.RemoveAt(i);
        }

        var layoutGroup = GetComponent<VerticalLayoutGroup>();
        // Forces the layout to update now, so the child rect heights read below are current.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
        
        var height = 0f;
        for (var i = 0; i < transform.childCount; i++)
        {
            height += transform.GetChild(i).GetComponent<RectTransform>().rect.height;
        }
        // Height is the sum of child heights, plus spacing between them, plus top padding counted
        // twice: three children 100 tall with spacing 10 and top padding 5 give 300 + 20 + 10 =
        // 330.
        height += layoutGroup.spacing * (transform.childCount - 1);
        height += 2 * layoutGroup.padding.top;
        ((RectTransform)transform).SetHeight(height);
    }

    /// <summary>
    /// Four empty plots, 2D and 3D, each with and without negative range, all limited to 10 per
    /// axis with scale and mark spacing 1; the 2D ones have LimZ 0 and no Z label.
    /// </summary>
    private void CreateBlankPlots(List<PlotData> blankPlots)
    {
        blankPlots.Add(new PlotData
        {
            IsValid = true,
            HasZAxis = false,
            HasNegative = false,
            Name = "Blank 2D Positive",
            LimX = 10,
            LimY = 10,
            LimZ = 0,
            XScale = 1,
            YScale = 1,
            ZScale = 1,
            XMarks = 1,
            YMarks = 1,
            ZMarks = 1,
            XLabel = "X",
            YLabel = "Y",
            Points = Array.Empty<PlotData.DataPoint>()
        });
        
        blankPlots.Add(new PlotData
        {
            IsValid = true,
            HasZAxis = true,
            HasNegative = false,
            Name = "Blank 3D Positive",
            LimX = 10,
            LimY = 10,
            LimZ = 10,
            XScale = 1,
            YScale = 1,
            ZScale = 1,
            XMarks = 1,
            YMarks = 1,
            ZMarks = 1,
            XLabel = "X",
            YLabel = "Y",
            ZLabel = "Z",
            Points = Array.Empty<PlotData.DataPoint>()
        });
        
        blankPlots.Add(new PlotData
        {
            IsValid = true,
            HasZAxis = false,
            HasNegative = true,
            Name = "Blank 2D Negative",
            LimX = 10,
            LimY = 10,
            LimZ = 0,
            XScale = 1,
            YScale = 1,
            ZScale = 1,
            XMarks = 1,
            YMarks = 1,
            ZMarks = 1,
            XLabel = "X",
            YLabel = "Y",
            Points = Array.Empty<PlotData.DataPoint>()
        });
        
        blankPlots.Add(new PlotData
        {
            IsValid = true,
            HasZAxis = true,
            HasNegative = true,
            Name = "Blank 3D Negative",
            LimX = 10,
            LimY = 10,
            LimZ = 10,
            XScale = 1,
            YScale = 1,
            ZScale = 1,
            XMarks = 1,
            YMarks = 1,
            ZMarks = 1,
            XLabel = "X",
            YLabel = "Y",
            ZLabel = "Z",
            Points = Array.Empty<PlotData.DataPoint>()
        });
    }

    /// <summary>
    /// The index i picks the button to reuse, and when it is past the end a new one is created in
    /// grid; a reused button has its old listeners removed, so one click spawns only the current
    /// plot.
    /// </summary>
    private void SetupButton(PlotData plotData, int i, Transform grid)
    {
        if (!plotData.IsValid) return;
        
        _cache.Add(plotData.Name, plotData);
        
        var isNewComponent = i > buttons.Count - 1;
        var button = isNewComponent ? Instantiate(buttonPrefab, grid).GetComponent<Button>() : buttons[i];
        
        button.GetComponentInChildren<TextMeshProUGUI>().text = plotData.Name;
        if (isNewComponent)
        {
            buttons.Add(button);
        }
        else
        {
            buttons[i].onClick.RemoveAllListeners();
        }

        // The listener captures only the name and looks the plot up in the cache when clicked.
        button.onClick.AddListener(() => SpawnCube(plotData.Name));
    }

    private void SetupTitle(string title)
    {
        var titleObject = Instantiate(titlePrefab, transform);
        titleObject.GetComponentInChildren<TextMeshProUGUI>().text = title;
    }
    
    private void SpawnCube(string key)
    {
        SpawnCube(_cache[key]);
    }
    
    private void SpawnCube(PlotData data)
    {
        // Passes the plot as the spawn argument under the plot-loading permission.
        spawner.SetSpawnable(cube, Permissions.LOAD_PLOT_DATA, new object[] { data });
    }
}
