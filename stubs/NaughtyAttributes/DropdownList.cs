// Stands in for NaughtyAttributes.DropdownList<T>: the named values a [Dropdown] field offers.
using System.Collections;
using System.Collections.Generic;

namespace NaughtyAttributes
{
    /// <summary>
    /// Unlike NaughtyAttributes' own list, this implements no IDropdownList interface.
    /// </summary>
    public class DropdownList<T> : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();

        public void Add(string displayName, T value) { _values.Add(new KeyValuePair<string, object>(displayName, value)); }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return _values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
