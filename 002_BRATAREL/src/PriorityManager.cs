/*
 * Keeps a list of participants and a current leader, raising UnityEvents when a participant is
 * added or removed and whenever a leader is set. CalculatePriority asks the assigned logic for a
 * leader, or clears the leader when the list is empty, and stores the result through
 * SetPriorityLeader.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Manages priority data, keeps track of participants, and pushes events when the priority target changes
/// </summary>
/// <typeparam name="T">The type of participant</typeparam>
[System.Serializable]
public class PriorityManager<T> where T : class
{
    #region Data
    public List<T> participants = new List<T>();
    public T priorityLeader;
    public IPriorityLogic<T> priorityLogic;
    #endregion
    
    #region Events
    
    public UnityEvent<T> OnParticipantAdded = new UnityEvent<T>();
    public UnityEvent<T> OnParticipantRemoved = new UnityEvent<T>();
    public UnityEvent<T> OnPriorityTargetChanged = new UnityEvent<T>();
    
    #endregion

    
    #region Participant Management
    
    public virtual void AddParticipant(T participant)
    {
        // A duplicate is ignored and does not raise the added event.
        if (!participants.Contains(participant))
        {
            participants.Add(participant);
            OnParticipantAdded.Invoke(participant);
        }
    }
    
    public virtual void RemoveParticipant(T participant)
    {
        if (participants.Contains(participant))
        {
            participants.Remove(participant);
            OnParticipantRemoved.Invoke(participant);
        }
    }

    #endregion
    
    #region Priority Management
    
    public void SetPriorityLeader(T leader)
    {
        priorityLeader = leader;
        // The event fires on every call, even when the leader is unchanged or null.
        OnPriorityTargetChanged.Invoke(leader);
    }
    
    public void ClearParticipants()
    {
        // Clears without raising any removed events and leaves priorityLeader as it was.
        participants.Clear();
    }

    public T CalculatePriority()
    {
        // An empty list clears the leader and raises the changed event.
        if (participants.Count == 0)
        {
            SetPriorityLeader(null);
            return null;
        }
        
        // priorityLogic must be assigned; it is called without this list, so it picks the leader
        // from its own state.
        SetPriorityLeader(priorityLogic.CalculatePriority());
        
        return priorityLeader;
    }
    

    #endregion
    
    
}
