using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// Custom attribute to mark JObjectSerializable fields for enhanced editing
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class JObjectEditorAttribute : PropertyAttribute
{
    /// <summary>
    /// Whether to show the JSON text area editor
    /// </summary>
    public bool ShowJsonEditor { get; set; } = true;
    
    /// <summary>
    /// Whether to show the tree view editor
    /// </summary>
    public bool ShowTreeView { get; set; } = true;
    
    /// <summary>
    /// Minimum height for the editor area
    /// </summary>
    public int MinHeight { get; set; } = 100;
    
    /// <summary>
    /// Maximum height for the editor area
    /// </summary>
    public int MaxHeight { get; set; } = 400;
    
    /// <summary>
    /// Constructor
    /// </summary>
    public JObjectEditorAttribute()
    {
    }
    
    /// <summary>
    /// Constructor with configuration options
    /// </summary>
    /// <param name="showJsonEditor">Whether to show the JSON text area editor</param>
    /// <param name="showTreeView">Whether to show the tree view editor</param>
    public JObjectEditorAttribute(bool showJsonEditor = true, bool showTreeView = true)
    {
        // Only the two display flags are set here; MinHeight and MaxHeight keep 100 and 400 unless
        // set as named arguments.
        ShowJsonEditor = showJsonEditor;
        ShowTreeView = showTreeView;
    }
}
