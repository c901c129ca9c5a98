/*
 * Serializable pair of a message text and its sender's name.
 */
using System;

[Serializable]
public class ForensicsTabletMessage {
    public string message;
    public string nameOfSender;
}
