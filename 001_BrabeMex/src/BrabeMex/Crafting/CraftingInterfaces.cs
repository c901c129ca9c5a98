/*
 * Receiver contracts for crafting: activation by a game object, keyed data from an interaction,
 * reset, and string-array replication data, plus a forward or down test mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Crafting
{
    public interface IActivationReceiver
    {
        void Activate(GameObject activator);
    }

    public interface ICraftingDataReceiver
    {
        void AcceptData(GameObject interaction, Dictionary<string, object> data);
    }

    public interface ICraftingResetReceiver
    {
        void Reset();
    }

    public interface IReplicatedDataReceiver
    {
        void AcceptReplicationData(string[] data);
    }

    public enum TestMode
    {
        FORWARD,
        DOWN
    }
}
