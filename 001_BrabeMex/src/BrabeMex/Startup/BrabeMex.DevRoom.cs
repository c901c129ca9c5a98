/*
 * Holds a serializable value type that bundles dev-room flags, custom inclusion tags and the scene
 * info to join.
 */
using System;
using UnityEngine.Scripting;
using VXRLParsedInfo = SELSABEXParsedInfo;

namespace BrabeMex.Startup
{
    [Serializable]
    public struct DevRoom
    {
        public bool CreatorDevRoom;
        public bool CheckedIfCreatorDevRoom;
        public bool ReloadHappened;
        public StringEnum<VXRLParsedInfo.SpawnableInclusionTag>[] CustomInclusionTags;
        public NetworkJoinScene DevRoomInfo;
    }
}
