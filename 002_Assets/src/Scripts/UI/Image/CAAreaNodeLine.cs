/*
 * Draws a line segment between two area nodes. It is placed at the start node, its width is the
 * distance to the end node, and it is rotated toward the end node. It is opaque white when both
 * nodes are On, otherwise grey and half-transparent.
 */
namespace CA.UI.Image
{
    using UnityEngine;
    using Zenbenia.Unity;

    public class CAAreaNodeLine : GMonoBehaviour
    {
        public const string PREFAB = "UICommon/Component/CAAreaNodeLine";

        public UITexture tx_line;

        public int No_Start { get; private set; }

        public int No_End { get; private set; }

        public void Init(CAAreaNode s1, CAAreaNode s2)
        {
            this.SetXY(s1.x, s1.y);
            No_Start = s1.No;
            No_End = s2.No;
            // Both nodes share the map root as parent, so their local positions give the on-map
            // distance; nodes at (0,0) and (30,40) give width 50.
            tx_line.width = (int)Vector2.Distance(s1.gameObject.transform.localPosition, s2.gameObject.transform.localPosition);
            this.SetRotation((float)this.GetAngle(s1.gameObject.transform.localPosition, s2.gameObject.transform.localPosition));
            this.color = (s1.node.On && s2.node.On)? new Color(1.0f, 1.0f, 1.0f, 1.0f) : new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }

        private double GetAngle(Vector2 p1, Vector2 p2)
        {
            // Atan2 converted to degrees, in the range -180 to 180; from (0,0) to (0,10) gives 90.
            return System.Math.Atan2(p2.y - p1.y, p2.x - p1.x) * (180 / System.Math.PI);
        }
    }
}
