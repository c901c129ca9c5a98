/*
 * Keeps one instance holding a FilteredLogger, whose filter is the set of LogType flags chosen in
 * the inspector. Callers reach it through the static Logger, which is null when no instance
 * exists.
 */
using System;
using UnityEngine;

public class VXRLDebugLogger : MonoBehaviour
{
    private static VXRLDebugLogger instance;

    /// <summary>
    /// Each value is its own bit so flags combine, for example RELOAD | MODULE_INFO = 1 | 32 = 33.
    /// </summary>
    [Flags]
    public enum LogType
    {
        RELOAD = 1 << 0,
        NEXUS_LISTENERS = 1 << 1,
        REMOTE_SETTINGS = 1 << 2,
        AVATAR_CUSTOMIZATION = 1 << 3,
        PLATFORM_DETECTION = 1 << 4,
        MODULE_INFO = 1 << 5,
        SPAWNABLE_INFO = 1 << 6,
        TELEGRAMS = 1 << 7,
        ADDITIONAL_DEBUG_INFO = 1 << 8,
    }

    [SerializeField] private LogType logFilter;

    private FilteredLogger<LogType> _logger;

    private void Awake()
    {
        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        _logger = new FilteredLogger<LogType>("VXRL Debug", this);
        _logger?.SetFilter(logFilter);
    }

    private void OnValidate()
    {
        _logger?.SetFilter(logFilter);
    }

    public static FilteredLogger<LogType> Logger => instance ? instance._logger : null;
}
