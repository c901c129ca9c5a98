/*
 * Holds the agent's scripting state: conversation, moving, sequence or inactive. SetState ignores
 * a request for the state already held, then runs an exit switch on the old state and an entry
 * switch on the new one. Every case in both switches is empty, so a change only stores the new
 * value.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace BRATAREL
{
    public class AgentScripting : AgentBehavior
    {
        public enum State
        {
            Conversation,
            Moving,
            Sequence,
            Inactive
        }

        public State currentState;
        public void SetState(State state)
        {
            if (currentState == state) return;
            // Exit handling for the state being left runs before currentState changes, and entry
            // handling runs after.
            switch (currentState)
            {
                case State.Conversation:
                    break;
                case State.Moving:
                    break;                 
                case State.Sequence:
                    break;
            }
            currentState = state;
            switch (currentState)
            {
                case State.Conversation:
                    break;
                case State.Moving:
                    break;
                case State.Sequence:
                    break;
            }
        }

    } 
}
