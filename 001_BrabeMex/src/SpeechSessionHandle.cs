using System;

/// <summary>
/// Identifies one streaming speech session and the request that started it.
/// </summary>
public class SpeechSessionHandle
{
    /// <summary>
    /// The session id is fixed at construction, so one handle always names one session.
    /// </summary>
    public Guid SessionId { get; }
    public SpeechRequest Request { get; }

    public SpeechSessionHandle(Guid sessionId, SpeechRequest request)
    {
        SessionId = sessionId;
        Request = request;
    }
}
