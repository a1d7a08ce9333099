/*
 * A skill slot button that shows a skill icon, a frame tinted by skill type, and closed and locked
 * overlays. Awake starts the slot closed and unlocked with the icon hidden. SetSkill with an agent
 * skill sets the closed overlay, the level label and the lock from that skill, then passes its
 * config to the second overload. That overload loads the icon through a callback, falling back to
 * a blank skill icon, and colours the frame orange for manager skills, cyan for passive skills,
 * and white otherwise or when there is no skill.
 */
using Zenbenia.Unity;
using CA.App;
using UnityEngine;

namespace CA.UI {
    public class ViewAgentSkillSlot : CAButton {
        public const string PREFAB = "Scenes/Sim/View/ViewAgentSkillSlot";
        public const int WIDTH_HEIGHT = 128;

        public UITexture tx_frame, tx_lock, tx_close;
        public UILabel lb_lv_limit;
        public UITexture texture_icon;
        
        private bool _isClosed = true;
        private bool _isLock = true;

        public int slotNo { get; set; }

        public bool isClosed {
            get {
                return _isClosed;
            }
            set {
                _isClosed = value;
                GUnity.SetActive(tx_close, _isClosed);
            }
        }

        public bool isLock {
            get {
                return _isLock;
            }
            set {
                _isLock = value;
                GUnity.SetActive(lb_lv_limit, _isLock);
                GUnity.SetActive(tx_lock, _isLock);
            }
        }

        public CACFG_Skill skill_cfg { get; private set; }
        public CAUO_Agent_Skill skill { get; private set; }
        
        public override void Awake() {
            base.Awake();

            // These are assigned through the properties, not the fields, so the overlays start in
            // step: lock and level label hidden, closed overlay shown.
            isLock = false;
            isClosed = true;

            texture_icon.mainTexture = null;
            GUnity.SetActive(texture_icon, false);
        }

        public void SetSkill(CAUO_Agent_Skill agsk) {
            skill = agsk;
            isClosed = agsk == null;
            
            GNGUI.SetText(lb_lv_limit, agsk == null ? string.Empty : string.Format("Lv.{0}", agsk.lv));
            // The slot locks while the agent's level is below the skill's level. For example,
            // agent level 5 with skill lv 10 shows the lock and "Lv.10".
            isLock = agsk == null ? false : agsk.agent.Level < agsk.lv;
            
            // A null agent skill passes a null config, which hides the icon and resets the frame
            // to white.
            SetSkill(agsk == null ? null : agsk.sk);
        }

        public void SetSkill(CACFG_Skill sk) {
            skill_cfg = sk;
            if (sk != null) {
                CAPlay.rsc.SetTextureFullPath(texture_icon, sk.ImgPathThumb, (gtx) => {
                    // The icon is shown only once the load callback runs. When no texture is
                    // found, the blank skill icon is substituted so the slot never appears empty.
                    if (gtx.hasTexture) {
                        GUnity.ActiveOn(texture_icon);
                    }
                    else {
                        texture_icon.mainTexture = GUnity.LoadTexture("UICommon/Blank/Blank_icon_skill");
                        GUnity.ActiveOn(texture_icon);
                    }
                }, 0, 0, false);

                if (sk.sk_type == CASkillType.manager) {
                    GNGUI.SetColor(tx_frame, new Color32(255, 142, 0, 255));
                }
                else if (sk.sk_type == CASkillType.passive) {
                    GNGUI.SetColor(tx_frame, new Color32(28, 236, 255, 255));
                }
                else {
                    GNGUI.SetColor(tx_frame, new Color32(255, 255, 255, 255));
                }
            }
            else {
                // The icon texture is hidden here but not cleared.
                GUnity.SetActive(texture_icon, false);

                GNGUI.SetColor(tx_frame, new Color32(255, 255, 255, 255));
            }
        }
    }
}
