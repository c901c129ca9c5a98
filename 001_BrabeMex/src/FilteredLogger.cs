using System;
using UnityEngine;

public sealed class FilteredLogger<TFilter> where TFilter : Enum
{
    /// <summary>
    /// Starts at the enum's zero value, so until SetFilter is called only zero-valued filter types
    /// pass.
    /// </summary>
    private TFilter _filter;
    private readonly UnityEngine.Object _owner;
    private readonly string _context;

    public FilteredLogger(string context, UnityEngine.Object owner)
    {
        _owner = owner;
        _context = context;
    }

    /// <summary>
    /// Logging tool for devs to be able to selectively turn on and off console logs in Unity.
    /// </summary>
    /// <param name="log"> Debug text to be logged</param>
    /// <param name="filterType"> Which type of log is this? </param>
    /// <param name="unityType"> Is this an error or warning or just the regular log?</param>
    /// <param name="e"> Exception to be logged instead of the text, if any</param>
    [HideInCallstack]
    public void Log(string log, TFilter filterType, LogType unityType = LogType.Log, Exception e = null)
    {
        // Every bit of filterType must be set in the filter, e.g. filter 0b011 passes 0b010 but
        // not 0b100.
        if (!_filter.HasFlag(filterType)) return;

        if (e == null)
            Debug.unityLogger.Log(unityType, $"[{_context} - {filterType}] {log}", _owner);
        else
            ((ILogHandler)Debug.unityLogger).LogException(e, _owner);
    }

    public void NexusLog(string log, TFilter filterType, LogType unityType = LogType.Log, Exception e = null, bool newLine = false, bool skipNexus = false)
    {
        // Runs before the filter check in Log, whatever the filter is.
        if (!skipNexus) DebugLogAdditionalInfo.AddAdditionalInfo(log, $"{_context} - {filterType}", newLine);

        Log(log, filterType, unityType, e);
    }

    public void SetFilter(TFilter filter)
    {
        _filter = filter;
    }
}
