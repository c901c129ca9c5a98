/*
 * Defines the reportable verbs as a ushort enum and maps each one to an IVerb through ToObject.
 * Members are numbered by position, from Earned = 0 to Glanced = 73, so the enum has 74 members.
 * The InspectorName attributes only change the label Unity's inspector shows; ToObject spells the
 * same labels separately in the objects it creates. Statement.CreateAction calls ToObject when
 * given a Verb. A member added here without a matching case therefore fails at run time with
 * ArgumentOutOfRangeException, not at compile time.
 */
using System;
using UnityEngine;

namespace GarbeNix.Reporting.Statements
{
    /// <summary>
    /// Values are positional: inserting, removing or reordering a member renumbers every later
    /// member, which changes the meaning of any stored integer value of this enum. For example,
    /// inserting a member after Earned would make Mastered 2 and Glanced 74.
    /// </summary>
    public enum Verb : ushort
    {
        // Session Verbs
        Earned,
        /// <summary>
        /// Session verbs run from 0 to 15: Earned is 0, Mastered 1, and so on through Terminated at
        /// 15.
        /// </summary>
        Mastered,
        Abandoned,
        Attended,
        Began,
        Completed,
        Experienced,
        Initialized,
        Left,
        Paused,
        Performed,
        Progressed,
        Resolved,
        Resumed,
        Suspended,
        /// <summary>
        /// Terminated is 15 and ends the session block; Collaborated follows as 16.
        /// </summary>
        Terminated,

        // Dialogue Verbs
        Collaborated,
        /// <summary>
        /// Collaborated is 16 and Gave 17; dialogue verbs run to Took at 22.
        /// </summary>
        Gave,
        Gestured,
        Responded,
        Said,
        Talked,
        Took,

        // Navigation Verbs
        Ascended,
        /// <summary>
        /// Ascended is 23 and Descended 24; navigation runs to Visited at 31.
        /// </summary>
        Descended,
        Entered,
        Exited,
        Fell,

        /// <summary>
        /// The inspector shows Navigated to, and ToObject uses the same text, so keep the two in
        /// step when renaming.
        /// </summary>
        [InspectorName("Navigated to")]
        NavigatedTo,
        Teleported,

        /// <summary>
        /// As with NavigatedTo, the inspector label Transported to matches the name ToObject
        /// returns.
        /// </summary>
        [InspectorName("Transported to")]
        TransportedTo,
        Visited,

        // Interaction Verbs
        Adjusted,
        /// <summary>
        /// Adjusted is 32. Interaction is the largest group and runs to Wore at 57; the blank lines
        /// inside it carry no meaning.
        /// </summary>
        Closed,
        Discovered,
        Dropped,
        Focused,
        Found,
        Grabbed,

        /// <summary>
        /// Identified is 39; numbering continues past the blank line with no gap.
        /// </summary>
        Identified,
        Infringed,
        Inspected,
        Interacted,
        Launched,
        Marked,
        Moved,
        Opened,

        /// <summary>
        /// PickedUp is 47; its inspector label matches the Picked up name in ToObject.
        /// </summary>
        [InspectorName("Picked up")]
        PickedUp,
        Placed,
        Pressed,
        Pulled,
        Pushed,
        Released,
        Started,
        Stopped,
        Touched,
        Used,
        /// <summary>
        /// Wore is 57, the last interaction verb.
        /// </summary>
        Wore,

        // Inquiry Verbs
        Accepted,
        /// <summary>
        /// Accepted is 58; inquiry runs to Selected at 62.
        /// </summary>
        Answered,
        Preferred,
        Rejected,
        Selected,

        // Media Interaction Verbs 
        Listened,
        /// <summary>
        /// Listened is 63; media runs to Watched at 65.
        /// </summary>
        Read,
        Watched,

        // Associations Verbs 
        Added,
        /// <summary>
        /// Added is 66; associations run to Removed at 71.
        /// </summary>
        Anchored,
        Attached,
        Collided,
        Inserted,
        Removed,

        // Perceptual Verbs
        Gazed,
        /// <summary>
        /// Gazed is 72 and Glanced 73, the highest value and far inside the ushort range.
        /// </summary>
        Glanced
    }


    /// <summary>
    /// Turns the enum into the IVerb objects used when building statements.
    /// </summary>
    public static class VerbExtensions
    {
        /// <summary>
        /// Each call creates a new PorticoVerb, so two calls for the same member return separate
        /// instances with equal text.
        /// </summary>
        public static IVerb ToObject(this Verb verb)
        {
            // The cases follow the enum's order and grouping, so a new member is easiest to check
            // when its case sits at the same position.
            switch (verb)
            {
                // Session
                case Verb.Earned:
                    // Most verbs pair their display name with a URI made from the vendor base
                    // path, verbs/ and the lower-case name. For example, Earned gets the name
                    // Earned and a URI ending in verbs/earned.
                    return new PorticoVerb("Earned", "https://xapi.vendor.example/verbs/earned");
                case Verb.Mastered:
                    return new PorticoVerb("Mastered", "https://xapi.vendor.example/verbs/mastered");
                case Verb.Abandoned:
                    // Abandoned takes its URI from outside the vendor base path.
                    return new PorticoVerb("Abandoned", "https://w3id.org/xapi/adl/verbs/abandoned");
                case Verb.Attended:
                    return new PorticoVerb("Attended", "https://xapi.vendor.example/verbs/attended");
                case Verb.Began:
                    return new PorticoVerb("Began", "https://xapi.vendor.example/verbs/began");
                case Verb.Completed:
                    return new PorticoVerb("Completed", "https://xapi.vendor.example/verbs/completed");
                case Verb.Experienced:
                    return new PorticoVerb("Experienced", "https://xapi.vendor.example/verbs/experienced");
                case Verb.Initialized:
                    // Initialized, like Terminated and Launched, uses an http rather than https
                    // URI outside the vendor base path.
                    return new PorticoVerb("Initialized", "http://adlnet.gov/expapi/verbs/initialized");
                case Verb.Left:
                    return new PorticoVerb("Left", "https://xapi.vendor.example/verbs/left");
                case Verb.Paused:
                    return new PorticoVerb("Paused", "https://xapi.vendor.example/verbs/paused");
                case Verb.Performed:
                    return new PorticoVerb("Performed", "https://xapi.vendor.example/verbs/performed");
                case Verb.Progressed:
                    return new PorticoVerb("Progressed", "https://xapi.vendor.example/verbs/progressed");
                case Verb.Resolved:
                    return new PorticoVerb("Resolved", "https://xapi.vendor.example/verbs/resolved");
                case Verb.Resumed:
                    return new PorticoVerb("Resumed", "https://xapi.vendor.example/verbs/resumed");
                case Verb.Suspended:
                    return new PorticoVerb("Suspended", "https://xapi.vendor.example/verbs/suspended");
                case Verb.Terminated:
                    // Terminated ends the session group; like Initialized, its URI uses http and
                    // the expapi path.
                    return new PorticoVerb("Terminated", "http://adlnet.gov/expapi/verbs/terminated");
                // Dialogue
                case Verb.Collaborated:
                    // Dialogue, navigation and the other groups below follow the vendor pattern
                    // except where noted.
                    return new PorticoVerb("Collaborated", "https://xapi.vendor.example/verbs/collaborated");
                case Verb.Gave:
                    return new PorticoVerb("Gave", "https://xapi.vendor.example/verbs/gave");
                case Verb.Gestured:
                    return new PorticoVerb("Gestured", "https://xapi.vendor.example/verbs/gestured");
                case Verb.Responded:
                    return new PorticoVerb("Responded", "https://xapi.vendor.example/verbs/responded");
                case Verb.Said:
                    return new PorticoVerb("Said", "https://xapi.vendor.example/verbs/said");
                case Verb.Talked:
                    return new PorticoVerb("Talked", "https://xapi.vendor.example/verbs/talked");
                case Verb.Took:
                    return new PorticoVerb("Took", "https://xapi.vendor.example/verbs/took");
                // Navigation
                case Verb.Ascended:
                    return new PorticoVerb("Ascended", "https://xapi.vendor.example/verbs/ascended");
                case Verb.Descended:
                    return new PorticoVerb("Descended", "https://xapi.vendor.example/verbs/descended");
                case Verb.Entered:
                    return new PorticoVerb("Entered", "https://xapi.vendor.example/verbs/entered");
                case Verb.Exited:
                    return new PorticoVerb("Exited", "https://xapi.vendor.example/verbs/exited");
                case Verb.Fell:
                    return new PorticoVerb("Fell", "https://xapi.vendor.example/verbs/fell");
                case Verb.NavigatedTo:
                    // Two-word verbs use a space in the display name and a hyphen in the URI, e.g.
                    // Navigated to and navigated-to.
                    return new PorticoVerb("Navigated to", "https://xapi.vendor.example/verbs/navigated-to");
                case Verb.Teleported:
                    return new PorticoVerb("Teleported", "https://xapi.vendor.example/verbs/teleported");
                case Verb.TransportedTo:
                    // Transported to follows the same rule and becomes transported-to.
                    return new PorticoVerb("Transported to", "https://xapi.vendor.example/verbs/transported-to");
                case Verb.Visited:
                    return new PorticoVerb("Visited", "https://xapi.vendor.example/verbs/visited");
                // Interaction
                case Verb.Adjusted:
                    return new PorticoVerb("Adjusted", "https://xapi.vendor.example/verbs/adjusted");
                case Verb.Closed:
                    return new PorticoVerb("Closed", "https://xapi.vendor.example/verbs/closed");
                case Verb.Discovered:
                    return new PorticoVerb("Discovered", "https://xapi.vendor.example/verbs/discovered");
                case Verb.Dropped:
                    return new PorticoVerb("Dropped", "https://xapi.vendor.example/verbs/dropped");
                case Verb.Focused:
                    return new PorticoVerb("Focused", "https://xapi.vendor.example/verbs/focused");
                case Verb.Found:
                    return new PorticoVerb("Found", "https://xapi.vendor.example/verbs/found");
                case Verb.Grabbed:
                    return new PorticoVerb("Grabbed", "https://xapi.vendor.example/verbs/grabbed");

                case Verb.Identified:
                    return new PorticoVerb("Identified", "https://xapi.vendor.example/verbs/identified");
                case Verb.Infringed:
                    return new PorticoVerb("Infringed", "https://xapi.vendor.example/verbs/infringed");
                case Verb.Inspected:
                    return new PorticoVerb("Inspected", "https://xapi.vendor.example/verbs/inspected");
                case Verb.Interacted:
                    return new PorticoVerb("Interacted", "https://xapi.vendor.example/verbs/interacted");
                case Verb.Launched:
                    // Launched is the third verb whose URI sits outside the vendor base path.
                    return new PorticoVerb("Launched", "http://adlnet.gov/expapi/verbs/launched");
                case Verb.Marked:
                    return new PorticoVerb("Marked", "https://xapi.vendor.example/verbs/marked");
                case Verb.Moved:
                    return new PorticoVerb("Moved", "https://xapi.vendor.example/verbs/moved");
                case Verb.Opened:
                    return new PorticoVerb("Opened", "https://xapi.vendor.example/verbs/opened");

                case Verb.PickedUp:
                    // Picked up follows the same space-to-hyphen rule as the navigation verbs.
                    return new PorticoVerb("Picked up", "https://xapi.vendor.example/verbs/picked-up");
                case Verb.Placed:
                    return new PorticoVerb("Placed", "https://xapi.vendor.example/verbs/placed");
                case Verb.Pressed:
                    return new PorticoVerb("Pressed", "https://xapi.vendor.example/verbs/pressed");
                case Verb.Pulled:
                    return new PorticoVerb("Pulled", "https://xapi.vendor.example/verbs/pulled");
                case Verb.Pushed:
                    return new PorticoVerb("Pushed", "https://xapi.vendor.example/verbs/pushed");
                case Verb.Released:
                    return new PorticoVerb("Released", "https://xapi.vendor.example/verbs/released");
                case Verb.Started:
                    return new PorticoVerb("Started", "https://xapi.vendor.example/verbs/started");
                case Verb.Stopped:
                    return new PorticoVerb("Stopped", "https://xapi.vendor.example/verbs/stopped");
                case Verb.Touched:
                    return new PorticoVerb("Touched", "https://xapi.vendor.example/verbs/touched");
                case Verb.Used:
                    return new PorticoVerb("Used", "https://xapi.vendor.example/verbs/used");
                case Verb.Wore:
                    return new PorticoVerb("Wore", "https://xapi.vendor.example/verbs/wore");
                // Inquiry
                case Verb.Accepted:
                    // Inquiry verbs all follow the vendor pattern.
                    return new PorticoVerb("Accepted", "https://xapi.vendor.example/verbs/accepted");
                case Verb.Answered:
                    return new PorticoVerb("Answered", "https://xapi.vendor.example/verbs/answered");
                case Verb.Preferred:
                    return new PorticoVerb("Preferred", "https://xapi.vendor.example/verbs/preferred");
                case Verb.Rejected:
                    return new PorticoVerb("Rejected", "https://xapi.vendor.example/verbs/rejected");
                case Verb.Selected:
                    return new PorticoVerb("Selected", "https://xapi.vendor.example/verbs/selected");
                // Media Interaction
                case Verb.Listened:
                    // Media and association verbs all follow the vendor pattern.
                    return new PorticoVerb("Listened", "https://xapi.vendor.example/verbs/listened");
                case Verb.Read:
                    return new PorticoVerb("Read", "https://xapi.vendor.example/verbs/read");
                case Verb.Watched:
                    return new PorticoVerb("Watched", "https://xapi.vendor.example/verbs/watched");
                // Associations
                case Verb.Added:
                    return new PorticoVerb("Added", "https://xapi.vendor.example/verbs/added");
                case Verb.Anchored:
                    return new PorticoVerb("Anchored", "https://xapi.vendor.example/verbs/anchored");
                case Verb.Attached:
                    return new PorticoVerb("Attached", "https://xapi.vendor.example/verbs/attached");
                case Verb.Collided:
                    return new PorticoVerb("Collided", "https://xapi.vendor.example/verbs/collided");
                case Verb.Inserted:
                    return new PorticoVerb("Inserted", "https://xapi.vendor.example/verbs/inserted");
                case Verb.Removed:
                    return new PorticoVerb("Removed", "https://xapi.vendor.example/verbs/removed");
                // Perceptual
                case Verb.Gazed:
                    // Gazed and Glanced end the list; a verb added after Glanced needs its case
                    // here, before default.
                    return new PorticoVerb("Gazed", "https://xapi.vendor.example/verbs/gazed");
                case Verb.Glanced:
                    return new PorticoVerb("Glanced", "https://xapi.vendor.example/verbs/glanced");

                // Reached for any value without a case, such as (Verb)74 or a member added without
                // one; the exception carries the bad value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(verb), verb, null);
            }
        }
    }
}
