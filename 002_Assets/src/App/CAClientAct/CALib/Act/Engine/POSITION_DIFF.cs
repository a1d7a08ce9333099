/*
 * Wraps a character or a wall effect together with its x position, so that a list of them can be
 * ordered along the x axis with POSITION_DIFF_SORT.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace CA.Act {
    public class POSITION_DIFF
    {
        public float diff;
        public ChrState chr;
        public float localX;
        public bool on_back;
        public bool isWall;
        public POSITION_DIFF(ChrState cs)
        {
            chr = cs;
            // A null character gives a localX of 0.
            localX = (cs != null)? cs.x : 0;
        }
        /// <summary>
        /// A wall entry has no character: chr stays null and isWall marks the entry.
        /// </summary>
        public POSITION_DIFF(CsSpineEffect cs)
        {
            chr = null;
            localX = (cs != null) ? cs.x : 0;
            isWall = true;
        }
    }
    public class POSITION_DIFF_SORT : System.Collections.Generic.IComparer<POSITION_DIFF>
    {
        /// <summary>
        /// Orders by localX, largest first: with x at 5 and y at 3 the result is -1, so 5 sorts
        /// ahead of 3.
        /// </summary>
        public int Compare(POSITION_DIFF x, POSITION_DIFF y)
        {
            if (x.localX > y.localX)
            {
                return -1;
            }
            if (x.localX < y.localX)
            {
                return 1;
            }
            return 0;
        }
    }
}
