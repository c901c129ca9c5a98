/*
 * Defines the records of a triage simulation. A base event holds the victim, an event type, a time
 * stamp and the acting player. Constructors set only the victim, player, type and each subclass's
 * own fields, so the time stamp must be assigned by whoever creates the event. CallaTixManager
 * reads that stamp as seconds when it logs events. Each concrete subclass fixes its type value in
 * its constructor, and the manager's log formatter casts on that value.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace BrabeMex.MassCasualty
{
    public abstract class SimulationEvent
    {
        public Victim victim;
        /// <summary>
        /// Only some of these values have a subclass in this file. The rest can still be stored in
        /// type.
        /// </summary>
        public enum Type
        {
            Talk,
            Assess,
            Treat,
            Send,
            Tag,
            Exit,
            Arrive,
            AddDiagnosis,
            RemoveDiagnosis,
            ObtainVitals,
            HideVitals,
            EnterObservationMode,
            ExitObservationMode,
            EnterDiagnosisMode,
            ExitDiagnosisMode,
            Global
        }
        public Type type;
        /// <summary>
        /// Seconds. It is formatted into minutes and seconds when the event is logged.
        /// </summary>
        public float timeStamp;
        public Player player;
        /// <summary>
        /// The base constructor leaves type at its default, Talk, so subclasses must overwrite it.
        /// </summary>
        public SimulationEvent(Victim _victim)
        {
            this.victim = _victim;
        }
    }

    /// <summary>
    /// Adds the acting player. Subclasses below set type after this constructor has run.
    /// </summary>
    public class InteractionEvent : SimulationEvent
    {
        public InteractionEvent(Player _player, Victim _victim) : base(_victim)
        {
            player = _player;
        }
    }

    public class DialogEvent : InteractionEvent
    {
        /// <summary>
        /// call is the dialog key the player used and response is the victim's reply, and both are
        /// shown in the Talk log line.
        /// </summary>
        public string call;
        public string response;
        
        public DialogEvent(Player _player, Victim _victim, string _call, string _response) : base(_player, _victim)
        {
            call = _call;
            response = _response;
            type = Type.Talk;
        }
    }
    
    public class AssessmentEvent : InteractionEvent
    {
        public AssessmentEvent(Player _player, Victim _victim) : base(_player, _victim)
        {
            type = Type.Assess;
        }
    }
    
    public class TreatmentEvent : InteractionEvent
    {
        public TreatmentEvent(Player _player, Victim _victim) : base(_player, _victim)
        {
            type = Type.Treat;
        }
    }

    public class TagEvent : InteractionEvent
    {
        public TriageTag tag;
        public TagEvent(Player _player, Victim _victim, TriageTag _tag) : base(_player, _victim)
        {
            tag = _tag;
            type = Type.Tag;
        }
    }
    /// <summary>
    /// location is where the victim was sent, while ArriveEvent records where a victim actually
    /// arrived.
    /// </summary>
    public class SendEvent : InteractionEvent
    {
        public Location location;
        public SendEvent(Player _player, Victim _victim, Location _location) : base(_player, _victim)
        {
            type = Type.Send;
            location = _location;
        }

    }
    
    public class ArriveEvent : InteractionEvent
    {
        public Location location;
        public ArriveEvent(Player _player, Victim _victim, Location _location) : base(_player, _victim)
        {
            type = Type.Arrive;
            location = _location;
        }
    }
}
