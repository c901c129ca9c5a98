/*
 * Base with empty Clear, SetSavePoint and ResetToSavePoint hooks, which each kind of save point
 * overrides.
 */
using UnityEngine;

namespace ObjectReset
{
    public class BaseSavePoint
    {
        public virtual void Clear()
        {

        }

        public virtual void SetSavePoint()
        {

        }

        public virtual void ResetToSavePoint()
        {

        }
    }
}
