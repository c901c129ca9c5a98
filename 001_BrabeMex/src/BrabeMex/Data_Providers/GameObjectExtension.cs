/*
 * Looks up a tagged GameObject's data providers by key, building the lookup once per object and
 * caching it by instance ID.
 */
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.Data_Providers
{
    public static class GameObjectExtension
    {
        private static readonly Dictionary<int, Dictionary<string, IDataProvider>> DataCache = new();

        public static Dictionary<string, IDataProvider> GetData(this GameObject gameObject)
        {
            var instanceID = gameObject.GetInstanceID();
            // Untagged objects get null rather than an empty dictionary.
            if (!gameObject.IsTaggedAs(Misc.Tags.SpecialTags.PROVIDER))
            {
                return null;
            }
            // Providers added or removed after the first call are not reflected, because the
            // cached dictionary is returned from then on. A duplicate key throws from Add.
            if (!DataCache.ContainsKey(instanceID))
            {
                var dataProviders = gameObject.GetComponents<IDataProvider>();

                DataCache[instanceID] = new Dictionary<string, IDataProvider>();

                foreach (var dataProvider in dataProviders)
                {
                    DataCache[instanceID].Add(dataProvider.GetKey(), dataProvider);
                }
            }
            return DataCache[instanceID];
        }
    }
}
