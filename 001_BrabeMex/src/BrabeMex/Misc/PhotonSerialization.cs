/*
 * Thin static wrappers around Photon's Protocol.Serialize and Protocol.Deserialize for turning an
 * object into a byte array and back.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.Misc
{
    public static class PhotonSerialization
    {
        public static byte[] PhotonSerialize(object obj)
        {
            return Protocol.Serialize(obj);
        }

        public static object PhotonDeserialize(byte[] array)
        {
            return Protocol.Deserialize(array);
        }
    }
}
