/*
 * Serializable wrapper holding a single case info notification type.
 */
using System;

[Serializable]
public struct caseNotificationTypeStruct
{
    public CaseInfoNotificationType caseInfoNotificationType;
}
