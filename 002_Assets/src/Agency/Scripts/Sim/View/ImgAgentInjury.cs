/*
 * Shows at most one injury marker per call by switching child GameObjects on. Awake hides all
 * eight markers, and Set records the given INJURY value in injury and turns on only the marker
 * that matches it. Set must run after Awake, because Awake hides every marker, including one that
 * Set already turned on.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
    public class ImgAgentInjury : CAButton
    {
        public const string PREFAB = "Scenes/Sim/View/ImgAgentInjury";
        public const int TERM_Y = -70;

        #region inspector
        public GameObject go_eye_s;
        public GameObject go_eye_b;

        public GameObject go_arm_s;
        public GameObject go_arm_b;

        public GameObject go_body_s;
        public GameObject go_body_b;

        public GameObject go_leg_s;
        public GameObject go_leg_b;
        #endregion

        #region pub
        public ImgAgentInjury()
            : base()
        {
        }
        /// <summary>
        /// Holds the value last passed to Set; nothing else in the class assigns it.
        /// </summary>
        public CAUO_Agent.INJURY injury { get; private set; }
        public override void Awake()
        {
            base.Awake();

            GUnity.ActiveOff(go_eye_s);
            GUnity.ActiveOff(go_eye_b);
            GUnity.ActiveOff(go_arm_s);
            GUnity.ActiveOff(go_arm_b);
            GUnity.ActiveOff(go_body_s);
            GUnity.ActiveOff(go_body_b);
            GUnity.ActiveOff(go_leg_s);
            GUnity.ActiveOff(go_leg_b);
        }

        /// <summary>
        /// Set only ever turns markers on. After Set(eye_s) and then Set(leg_b), both markers show
        /// while injury holds leg_b. A value outside the eight cases still updates injury but
        /// changes no marker.
        /// </summary>
        public void Set(CAUO_Agent.INJURY inj)
        {
            injury = inj;
            // Each case pairs an enum member with the field of the same name, so a new injury kind
            // needs a new inspector field, an Awake hide line and a case here.
            switch (inj)
            {
                case CAUO_Agent.INJURY.eye_s:
                    GUnity.ActiveOn(go_eye_s);
                    break;
                case CAUO_Agent.INJURY.eye_b:
                    GUnity.ActiveOn(go_eye_b);
                    break;
                case CAUO_Agent.INJURY.arm_s:
                    GUnity.ActiveOn(go_arm_s);
                    break;
                case CAUO_Agent.INJURY.arm_b:
                    GUnity.ActiveOn(go_arm_b);
                    break;
                case CAUO_Agent.INJURY.body_s:
                    GUnity.ActiveOn(go_body_s);
                    break;
                case CAUO_Agent.INJURY.body_b:
                    GUnity.ActiveOn(go_body_b);
                    break;
                case CAUO_Agent.INJURY.leg_s:
                    GUnity.ActiveOn(go_leg_s);
                    break;
                case CAUO_Agent.INJURY.leg_b:
                    GUnity.ActiveOn(go_leg_b);
                    break;
            }
        }
        #endregion
    }
}
