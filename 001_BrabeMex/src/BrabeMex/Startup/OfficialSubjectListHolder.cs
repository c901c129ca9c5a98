using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using VXRLParsedInfo = SELSABEXParsedInfo;

namespace BrabeMex.Startup
{
    /// <summary>
    /// Holds the subject categories fetched from the server in static state, with sorted caches for
    /// dropdowns and an item-to-category lookup.
    /// </summary>
    public class OfficialSubjectListHolder : MonoBehaviour
    {
        // Singleton
        public static OfficialSubjectListHolder Instance;

        /// <summary>
        /// Maps category ID to (display name, item ID to item name). The whole map is replaced on
        /// each successful fetch.
        /// </summary>
        public static Dictionary<string, (string, Dictionary<string, string>)> Categories { get; private set; } = new();
        public static string[] AllItemIds { get; private set; } = Array.Empty<string>();

        private static string[] _cachedCategoryIds = Array.Empty<string>();
        private static string[] _cachedCategoryNames = Array.Empty<string>();
        private static Dictionary<string, (string[] Ids, string[] Names)> _cachedItemsByCategory = new();
        /// <summary>
        /// When the same item ID appears in several categories, the last category in sorted ID
        /// order wins.
        /// </summary>
        private static Dictionary<string, string> _itemIdToCategoryId = new(); // Maps item ID -> category ID

        [Serializable]
        public class SubjectCategoryData
        {
            public string name;
            public Dictionary<string, string> items;
        }

        /// <summary>
        /// Awake is called when the script instance is being loaded, and ensures that a singleton instance
        /// of the classes are initialized. If an existing instance is already present,
        /// the new instance is destroyed to maintain a single instance across the application.
        /// </summary>
        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Fetches subject categories and items from the external API.
        /// </summary>
        public static async Task FetchSubjectsAsync()
        {
            // Fall back to the internal Nexus URL if none is set
            string effectiveNexusUrl = NorveVikLinks.NexusApiUrl;
            // If neither URL is set, TrimEnd below throws on null. The catch then swallows it,
            // leaving the categories empty.
            if (string.IsNullOrEmpty(effectiveNexusUrl))
                effectiveNexusUrl = NorveVikLinks.NexusApiUrlInternal;

            // Any path to subjects
            string subjectsUrl = effectiveNexusUrl.TrimEnd('/') + "/subjects";

            // Any failure, whether network, parse or URL, is swallowed here. Categories and caches
            // keep their previous values.
            try
            {
                using UnityWebRequest request = UnityWebRequest.Get(subjectsUrl);
                var asyncOp = request.SendWebRequest();

                // Polls once per frame so the request does not block Unity's main thread.
                while (!asyncOp.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                // On a failed request the previous data is kept as is.
                if (request.result != UnityWebRequest.Result.Success)
                    return;

                Dictionary<string, SubjectCategoryData> categoriesOnly =
                    JsonConvert.DeserializeObject<Dictionary<string, SubjectCategoryData>>(
                        request.downloadHandler.text);

                // Build name mappings from server
                Dictionary<string, (string, Dictionary<string, string>)> parsed = new();
                // A JSON "null" body deserialises to null and is treated as zero categories.
                foreach (var category in categoriesOnly ?? new Dictionary<string, SubjectCategoryData>())
                {
                    string categoryId = category.Key;
                    SubjectCategoryData data = category.Value;

                    // Capture category items (id -> display name)
                    Dictionary<string, string> itemMap = data?.items != null
                        ? new Dictionary<string, string>(data.items)
                        : new Dictionary<string, string>();

                    // If a category has no name, its ID is used as the display name.
                    parsed[categoryId] = (data?.name ?? categoryId, itemMap);
                }

                // Categories is published before the caches are rebuilt. Both run on the same
                // thread with no await between them.
                Categories = parsed;

                // Rebuild cached dropdown options
                RebuildLookupCaches();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds cached dropdown options and item-to-category lookup.
        /// Called after fetching subjects from the server.
        /// </summary>
        static void RebuildLookupCaches()
        {
            // Build item-to-category lookup and collect all item IDs
            List<string> allItems = new();
            // Item ID to category ID. Later categories overwrite earlier ones for a shared item
            // ID.
            Dictionary<string, string> itemLookup = new();
            // For each category, two parallel arrays: index j of Ids matches index j of Names.
            Dictionary<string, (string[], string[])> byCategory = new();

            // Build category dropdown options (sorted by ID)
            string[] sortedCategoryIds = Categories.Keys.OrderBy(x => x).ToArray();
            // Kept parallel to sortedCategoryIds. Both arrays are sorted by ID, not by display
            // name.
            string[] categoryNames = new string[sortedCategoryIds.Length];
            for (int i = 0; i < sortedCategoryIds.Length; i++)
            {
                string categoryId = sortedCategoryIds[i];
                (string categoryName, Dictionary<string, string> itemMap) = Categories[categoryId];
                categoryNames[i] = categoryName;

                // Build item options (sorted by ID)
                string[] sortedItemIds = itemMap.Keys.OrderBy(x => x).ToArray();
                string[] itemNames = new string[sortedItemIds.Length];
                for (int j = 0; j < sortedItemIds.Length; j++)
                {
                    string itemId = sortedItemIds[j];
                    itemNames[j] = itemMap[itemId];

                    // Add to lookup and all items list
                    itemLookup[itemId] = categoryId;
                    // The same ID can appear more than once in AllItemIds if it occurs in several
                    // categories.
                    allItems.Add(itemId);
                }

                byCategory[categoryId] = (sortedItemIds, itemNames);
            }

            AllItemIds = allItems.ToArray();
            _cachedCategoryIds = sortedCategoryIds;
            _cachedCategoryNames = categoryNames;
            _cachedItemsByCategory = byCategory;
            _itemIdToCategoryId = itemLookup;
        }

        /// <summary>
        /// Gets the category ID for a given item ID.
        /// </summary>
        public static string GetCategoryForItem(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
                return null;
            // Returns null for unknown IDs as well as for null or empty input.
            return _itemIdToCategoryId.TryGetValue(itemId, out string categoryId) ? categoryId : null;
        }

        /// <summary>
        /// Gets cached dropdown options for all categories (sorted by ID).
        /// </summary>
        public static (string[] Ids, string[] Names) GetCategoryOptions()
        {
            // Returns fresh empty arrays rather than the cached ones when nothing has loaded yet.
            if (_cachedCategoryIds.Length == 0)
                return (Array.Empty<string>(), Array.Empty<string>());
            return (_cachedCategoryIds, _cachedCategoryNames);
        }

        /// <summary>
        /// Gets cached dropdown options for items in a specific category (sorted by ID).
        /// </summary>
        public static (string[] Ids, string[] Names) GetItemOptionsForCategory(string categoryId)
        {
            // A null categoryId throws from TryGetValue. An unknown one gets empty arrays.
            return _cachedItemsByCategory.TryGetValue(categoryId, out (string[] Ids, string[] Names) options)
                ? options
                : (Array.Empty<string>(), Array.Empty<string>());
        }

        /// <summary>
        /// Resolves the given subject IDs into their subject categories and items.
        /// </summary>
        /// <returns>The matching categories and items as (id, name) lists</returns>
        public static (List<(string categoryId, string categoryName)> categories, List<(string
            itemId, string itemName)> items) GetSubjectList(Flaggable<CommaSeparatedArray<StringEnum<VXRLParsedInfo.SubjectID>>> subjectIDs, Flaggable<CommaSeparatedArray<StringEnum<VXRLParsedInfo.OtherSubject>>> otherSubjects)
        {
            // The sets remove repeated pairs, such as one category reached through several items.
            // Output order follows insertion but is not guaranteed.
            HashSet<(string categoryId, string categoryName)> categories = new();
            HashSet<(string itemId, string itemName)> items = new();

            // otherSubjects is used only when "other" appears among subjectIDs.
            bool otherWasIncluded = false;
            
            if (subjectIDs.flag)
            {
                foreach (var subject in subjectIDs.value)
                {
                    // Both the "other" marker and the item ID comparisons below are exact matches,
                    // except that "other" ignores case.
                    string subjectValue = subject.Value;

                    // Skip invalid values
                    if(string.IsNullOrEmpty(subjectValue))
                        continue;

                    // Handle special "other" marker case
                    if(String.Equals(subjectValue, "other", StringComparison.OrdinalIgnoreCase))
                    {
                        otherWasIncluded = true;
                        continue;
                    }
                    
                    // Regular external subject IDs (e.g., "235", "902")
                    string foundCategory = GetCategoryForItem(subjectValue);
                    // Unknown IDs, including any used before the first fetch, are dropped
                    // silently.
                    if (foundCategory != null && Categories.TryGetValue(foundCategory, out var categoryData))
                    {
                        // Add the category
                        (string categoryName, Dictionary<string, string> itemMap) = categoryData;
                            
                        // A category is added only with a non-empty name, but its item can still
                        // be added.
                        if(!string.IsNullOrEmpty(categoryName))
                            categories.Add((foundCategory, categoryName));
                        
                        // Add the item
                        if(itemMap.TryGetValue(subjectValue, out string itemName) && !string.IsNullOrEmpty(itemName))
                            items.Add((subjectValue, itemName));
                    }
                }
            }

            // Handle the subject id "other" case by looking through the other subjects
            if (otherWasIncluded && otherSubjects.flag)
            {
                // Several markers can be listed. Each is checked on its own and the results are
                // combined.
                foreach (var otherSubject in otherSubjects.value)
                {
                    string otherSubjectValue = otherSubject.Value;
                    
                    // Skip invalid values
                    if(string.IsNullOrEmpty(otherSubjectValue))
                        continue;

                    // Handle special "all" marker for other subjects (means all items)
                    if (String.Equals(otherSubjectValue, "all", StringComparison.OrdinalIgnoreCase))
                    {
                        // Goes through categories in ID order so the output order is stable across
                        // calls.
                        foreach (var kvp in Categories.OrderBy(x => x.Key))
                        {
                            string categoryName = kvp.Value.Item1;
                            string categoryId = kvp.Key;
                            
                            // "other_category" is left out of the categories, but its items are
                            // still added below.
                            if(!string.IsNullOrEmpty(categoryName) && !string.IsNullOrEmpty(categoryId))
                            {
                                // Skips "other" category since it doesn't have a real name anyway
                                if (categoryId == "other_category") 
                                    continue;
                                    
                                categories.Add((categoryId, categoryName));
                            }

                            foreach (var itemKvp in kvp.Value.Item2.OrderBy(x => x.Key))
                            {
                                string itemName = itemKvp.Value;
                                if(!string.IsNullOrEmpty(itemName))
                                    items.Add((itemKvp.Key, itemName));
                            }
                        }
                    }

                    // Custom Special Categories
                    if (String.Equals(otherSubjectValue, "gt", StringComparison.OrdinalIgnoreCase))
                    {
                        // The marker string itself, as written, becomes both the category ID and
                        // the item ID.
                        string gt = "Global Traveler™";
                        categories.Add((otherSubjectValue, gt));
                        items.Add((otherSubjectValue, gt));
                    }
                    if (String.Equals(otherSubjectValue, "devroom", StringComparison.OrdinalIgnoreCase))
                    {
                        string devRoom = "Internal DevRoom";
                        categories.Add((otherSubjectValue, devRoom));
                        items.Add((otherSubjectValue, devRoom));
                    }
                    if (String.Equals(otherSubjectValue, "installed", StringComparison.OrdinalIgnoreCase))
                    {
                        string installed = "Installed Modules";
                        categories.Add((otherSubjectValue, installed));
                        items.Add((otherSubjectValue, installed));
                    }
                    if (String.Equals(otherSubjectValue, "downloaded", StringComparison.OrdinalIgnoreCase))
                    {
                        string downloaded = "Downloaded Modules";
                        categories.Add((otherSubjectValue, downloaded));
                        items.Add((otherSubjectValue, downloaded));
                    }
                }
            } 
            
            // Results are copied into lists, so callers can change them without touching this
            // holder's state.
            return (categories.ToList(), items.ToList());
        }
    }
}
