/*
 * Fills detail labels from a ChrState: name, tier, level, attack and defence on two lines, and
 * seven element resistances. SetChr needs all seven labels assigned and at least seven resistance
 * entries.
 */
using UnityEngine;

namespace CA.Act
{
    public class CsDetailView : MonoBehaviour
    {
        public UILabel name;
        public UILabel level;
        public UILabel tier;
        public UILabel atkDef;
        public UILabel[] sevenElement = new UILabel[7];

        void Start()
        {
        }

        void Update()
        {
        }

        public void SetChr(ChrState cs)
        {
            this.name.text = cs.name;
            this.tier.text = cs.tier.ToString();
            this.level.text = cs.level.ToString();
            this.atkDef.text = string.Format("{0}\n{1}", cs.dps, cs.def);
            for(int i = 0;i < 7;i++)
            {
                this.sevenElement[i].text = cs.elementResistance[i].ToString();
            }
        }
    }
}
