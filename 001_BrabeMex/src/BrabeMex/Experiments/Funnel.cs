/*
 * Resets the crafting station on the same object whenever a removal event reaches this funnel;
 * attach events do nothing.
 */
using Autohand;
using UnityEngine;
using BrabeMex.Crafting;

namespace BrabeMex.Experiments
{
    public class Funnel : MonoBehaviour, IPlacePointEvents
    {
        private CraftingStation _station;

        private void Start()
        {
            if (!_station)
            {
                _station = GetComponent<CraftingStation>();
            }
        }

        public void AttachedToPlacePoint(Grabbable placedObj, PlacePoint placePoint) {}
        public void RemovedFromPlacePoint(Grabbable removedObj, PlacePoint placePoint) {
            
            // Looked up again here in case the event arrives before Start; with no station, the
            // removal is ignored.
            if (!_station)
            {
                _station = GetComponent<CraftingStation>();
            }

            if (!_station)
            {
                return;
            }
            
            _station.Reset();
        }
    }
}
