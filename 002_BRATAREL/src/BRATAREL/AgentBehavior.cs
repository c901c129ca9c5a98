/*
 * CustomBehaviour specialized to target an Agent, used as the base for per-agent behavior
 * components.
 */
using NaughtyAttributes;
using UnityEngine;

namespace BRATAREL
{
    public class AgentBehavior : CustomBehaviour<Agent>
    {

    }
}
