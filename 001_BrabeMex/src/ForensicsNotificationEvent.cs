/*
 * Describes one timed tablet notification set in the inspector: when it fires, its type, optional
 * case info and message, and the banner text built from the sender's name and a page label. For
 * network transfer only the one-byte Id is written and read back, so every other field arrives at
 * its default value.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

[Serializable]
public class ForensicsNotificationEvent {
    public float invokeAfterThisManySecondsElapsed;
    public NotificationType notificationType;

    [ShowIf("notificationType", NotificationType.CaseInfo)]
    public caseNotificationTypeStruct caseNotificationStruct;

    public string fullText { get; set; }
    public string nameOfNotificationSender;

    public bool containsMessage;
    [ShowIf("containsMessage")]
    public ForensicsTabletMessage tabletMessage;

    public int index { get; set; }

    public byte Id { get; set; }

    public static object Deserialize(byte[] data) {
        var result = new ForensicsNotificationEvent(){
            Id = data[0]};

        return result;
    }

    /// <summary>
    /// Packs the event into a single byte holding its Id.
    /// </summary>
    public static byte[] Serialize(object customType) {
        var c = (ForensicsNotificationEvent)customType;
        return new[] { c.Id };
    }
    
    public void InitializeNotificationText() {
        var notificationTypeString = "";
        if (notificationType == NotificationType.WitnessTestimony) {
            notificationTypeString = "Witnesses";
        } else if (notificationType == NotificationType.CaseInfo) {
            notificationTypeString = "Case Info";
        }
        // Types other than WitnessTestimony and CaseInfo get an empty page label.
        fullText = $"{nameOfNotificationSender} sent a new entry to your tablet - <color=#D51516>{notificationTypeString}</color> page.";
    }
}
