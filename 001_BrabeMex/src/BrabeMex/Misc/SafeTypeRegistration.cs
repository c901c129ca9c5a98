/*
 * Registers a custom type with Photon under the lowest byte code that the registration accepts,
 * sharing one static counter across all calls.
 */
using ExitGames.Client.Photon;
using System;
using UnityEngine;

namespace BrabeMex.Misc
{
    public static class SafeTypeRegistration
    {
        static byte _id;

        public static void Register(Type type, SerializeMethod serializer, DeserializeMethod deserializer)
        {
            if (_id < byte.MaxValue)
            {
                // RegisterType returns false when it refuses a code, and the next code is then
                // tried. After a success the counter stays put, so the next call tries the same
                // code first. Codes 0 through 254 are available, and reaching 255 throws.
                while (!PhotonPeer.RegisterType(type, _id, serializer, deserializer))
                {
                    _id++;
                    if (_id >= byte.MaxValue)
                        throw new InvalidOperationException("Custom types are full!");
                }
                return;
            }

            throw new InvalidOperationException("Custom types are full!");
        }
    }
}
