/*
 * Keeps a list whose removals are deferred. Remove only records an element in a pending set. Add
 * cancels a pending removal instead of appending the element again. The pending removals are
 * applied only when the list is enumerated, and the pending set is then cleared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LazyData
{
    public class LazyList<T> : IEnumerable<T>
    {
        private List<T> _elements = new();
        private readonly HashSet<T> _removed = new();

        public IEnumerator<T> GetEnumerator()
        {
            CleanElements();
            return _elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Remove(T element)
        {
            // A second Remove before the next enumeration only warns, because the set already
            // holds the element.
            if (_removed.Contains(element))
                Debug.LogWarning("Attempted to remove element already removed");
            _removed.Add(element);
        }

        public void Add(T element)
        {
            // Removing then re-adding before an enumeration leaves the original entry in place, so
            // no duplicate is appended.
            if (_removed.Contains(element))
            {
                _removed.Remove(element);
                return;
            }
            _elements.Add(element);
        }

        private void CleanElements()
        {
            var newArray = new List<T>();

            // Both branches drop every element found in _removed. This one removes matches from
            // the existing list. The other builds a filtered list and swaps it in.
            if (LazyBalance.MemoryDeficit && LazyBalance.ComputeExcess)
            {
                foreach (var item in _elements)
                    if (_removed.Contains(item))
                        newArray.Add(item);

                foreach (var garbo in newArray)
                    _elements.Remove(garbo);
            }
            else
            {
                foreach (var elem in _elements)
                    if (!_removed.Contains(elem))
                        newArray.Add(elem);

                _elements = newArray;
            }

            // Pending removals apply to one enumeration only. After this, Add appends the element
            // again.
            _removed.Clear();
        }
    }
}
