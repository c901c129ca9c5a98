/*
 * A networked stopwatch node. The start, pause and reset inputs act only for the ownership holder,
 * who broadcasts the new state to all peers, and every peer applies it in the message handlers.
 * Between messages each peer advances _time by its own frame time, so peers line up again only at
 * those events. A late joiner receives the owner's current state directly. The outputs answer
 * queries with the elapsed time, its integer part and the running flag.
 */
using Pelvotia;
using TMPro;
using UnityEngine;

public class TimerNode : AbstractNode
{
    public FlowInputSocket start;
    public FlowInputSocket pause;
    public FlowInputSocket reset;

    public FlowOutputSocket onStartPause;
    public FlowOutputSocket onReset;

    public LogicOutputSocket isTiming;
    public NumberOutputSocket currentTime;
    public NumberOutputSocket currentTimeInteger;

    public TMP_Text text;

    private double _time;
    private bool _isTiming;

    protected override void Start()
    {
        base.Start();

        start.onFlow.AddListener(OnStart);
        pause.onFlow.AddListener(OnPause);
        reset.onFlow.AddListener(OnReset);

        currentTime.onAsked.AddListener(() => currentTime.SetSocketValue(_time));
        // The cast truncates toward zero, so 3.9 seconds yields 3.
        currentTimeInteger.onAsked.AddListener(() => currentTimeInteger.SetSocketValue((int)_time));

        isTiming.onAsked.AddListener(() => isTiming.SetSocketValue(_isTiming));  
    }

    public override void RegisterMessages()
    {
        base.RegisterMessages();

        Peer.RegisterMessage("start", new System.Action<double>(StartMessage));
        Peer.RegisterMessage("pause", new System.Action<double>(PauseMessage));
        Peer.RegisterMessage("late_join", new System.Action<bool, double>(LateJoinMessage));
        Peer.RegisterMessage("reset", new System.Action<bool>(ResetMessage));
    }

    public void OnStart()
    {
        // Sends the owner's own elapsed time, so every peer continues from the owner's value
        // rather than its own.
        if (Bubble.HasOwnership())
            Peer.Send(BubbleTarget.ALL, "start", _time);
    }

    public void OnPause()
    {
        if (Bubble.HasOwnership())
            Peer.Send(BubbleTarget.ALL, "pause", _time);
    }

    public void OnReset()
    {
        // Reset passes along the running flag, so a running timer restarts from zero and keeps
        // counting, while a paused one stays paused at zero.
        if (Bubble.HasOwnership())
            Peer.Send(BubbleTarget.ALL, "reset", _isTiming);
    }

    protected override void HandleLateJoin(int newPlayer)
    {
        base.HandleLateJoin(newPlayer);

        if (Bubble.HasOwnership())
            Peer.Send(newPlayer, "late_join", _isTiming, _time);
    }

    private void StartMessage(double time)
    {
        _time = time;
        _isTiming = true;
        onStartPause.Flow();
    }
    
    private void PauseMessage(double time)
    {
        _time = time;
        _isTiming = false;
        onStartPause.Flow();
    }

    private void ResetMessage(bool isTiming)
    {
        _time = 0;
        _isTiming = isTiming;
        onReset.Flow();
    }

    /// <summary>
    /// Unlike the other handlers this fires no flow, so a joining peer does not replay start or
    /// reset outputs.
    /// </summary>
    private void LateJoinMessage(bool isTiming, double time)
    {
        _time = time;
        _isTiming = isTiming;
    }

    void Update()
    {
        if (_isTiming)
            _time += Time.deltaTime;
    }

    private void LateUpdate()
    {
        // Shows three decimals, so 12.3456 seconds displays as 12.346.
        if (text)
            text.text = $"Timer<size=50%><br><br>{_time:F3}</size>";
    }
}
