using System;
using UnityEngine;
using UnityEngine.UI;

namespace Utilities.Menu
{
    public static class GridLayoutGroupExtensions
    {
        /// <summary>
        /// Gets the number of rows and columns in this <see cref="GridLayoutGroup"/>.
        /// </summary>
        /// <param name="glg">This <see cref="GridLayoutGroup"/></param>
        /// <returns>Returns the number of columns and rows as its x and y components.</returns>
        public static Vector2Int GetRowsAndColumns(this GridLayoutGroup glg)
        {
            if (glg.transform.childCount == 0)
            {
                // An empty grid gives (0, 0).
                return Vector2Int.zero;
            }

            var rows = 1;
            var columns = 1;

            var basePosition = glg.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
            var rowNext = false;

            for (var i = 1; i < glg.transform.childCount; i++)
            {
                var pos = glg.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition;

                // Any child at the first child's x starts a new row. Columns are counted only
                // along the first row. For example, seven children laid out in three columns give
                // (3, 3).
                if (Math.Abs(basePosition.x - pos.x) < Mathf.Epsilon)
                {
                    rows++;
                    rowNext = true;
                }
                else if (!rowNext)
                {
                    columns++;
                }
            }

            return new Vector2Int(columns, rows);
        }
    }
}
