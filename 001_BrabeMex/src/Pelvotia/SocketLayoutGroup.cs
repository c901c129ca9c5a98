/*
 * Editor helper that collects socket components from the parent hierarchy and stacks the active
 * ones vertically, centred on this object. The NaughtyAttributes Button attribute exposes the
 * three methods as inspector buttons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Pelvotia
{
    public class SocketLayoutGroup : MonoBehaviour
    {
        public List<AbstractBubbleSocket> sockets;
        public float spacing = 0.3f;

        [Button]
        void GrabAllSenders()
        {
            // Searches the parent and all its children, so sockets on sibling objects are
            // included. Only results that derive from AbstractBubbleSocket are kept.
            var foundSockets = transform.parent.GetComponentsInChildren<ISender>();
            sockets?.Clear();
            foreach (var foundSocket in foundSockets)
            {
                if (foundSocket is AbstractBubbleSocket socket)
                {
                    sockets.Add(socket);
                }
            }
        }

        [Button]
        void GrabAllReceivers()
        {
            var foundSockets = transform.parent.GetComponentsInChildren<IReceiver>();
            sockets?.Clear();
            foreach (var foundSocket in foundSockets)
            {
                if (foundSocket is AbstractBubbleSocket socket)
                {
                    sockets?.Add(socket);
                }
            }
        }

        [Button]
        public void UpdateGroup()
        {
            // Inactive sockets are skipped so they leave no gap in the column.
            var sockets = this.sockets.Where(s => s.gameObject.activeSelf).ToArray();

            if (sockets.Length == 0) return;

            // Centres the column. With 3 sockets and spacing 0.3, the offset is 0.3, so the local
            // y values are 0.3, 0 and -0.3.
            var offset = spacing * (sockets.Length - 1) / 2;

            for (var i = 0; i < sockets.Length; i++)
            {
                var socket = sockets[i];
                var position = new Vector3(0, offset - i * spacing, 0);
                // TransformPoint turns the local offset into a world position, so the column
                // follows this object's rotation and scale.
                socket.transform.position = transform.TransformPoint(position);
            }
        }
    }
}
