/*
 * Draws random six-digit room codes and retries until the code matches no room's RoomCode in the
 * current room list.
 */
using Photon.Realtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BrabeMex.Startup;

namespace BrabeMex.Network
{
    public static class RoomCodeManager
    {
        /// <summary>
        /// The loop has no attempt limit; it ends only when a drawn code is free.
        /// </summary>
        public static int GenerateCode()
        {
            bool available = false;
            int finalCode = 0;
            while (!available)
            {
                finalCode = CreateCode();
                available = ValidateCode(finalCode.ToString());
            }

            return finalCode;
        }
        /// <summary>
        /// Offline codes carry the prefix "Singleplayer", for example "Singleplayer482913", and are
        /// checked against the same list.
        /// </summary>
        public static string GenerateOfflineCode()
        {
            bool available = false;
            string finalCode = "";
            while (!available)
            {
                finalCode = "Singleplayer" + CreateCode().ToString();
                available = ValidateCode(finalCode);
            }

            return finalCode;
        }
        /// <summary>
        /// A null or empty room list accepts every code; otherwise every listed room must have a
        /// RoomCode property for the lookup to work.
        /// </summary>
        public static bool ValidateCode(string generatedCode)
        {
            List<RoomInfo> passingList = OfficialRoomListHolder.Instance.GetAllAvailableRoomList;
            if (passingList == null || passingList.Count < 1)
            {
                return true;
            }

            return !passingList.Exists(t => t.CustomProperties["RoomCode"].ToString() == generatedCode);
        }
        private static int CreateCode()
        {
            // The upper bound is exclusive, so codes run from 100000 to 999998 and always have six
            // digits.
            return Random.Range(100000, 999999);
        }
    }
}
