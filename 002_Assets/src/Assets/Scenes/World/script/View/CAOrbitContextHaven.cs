/*
 * Shows a popup for a haven picked on the orbit view. Set copies a CAHavenSimple into the labels,
 * the faction thumbnail and the Elo display, and stores the haven, its id, its owner id and its
 * shield flag for the button handlers. SetLocate then moves the popup over the chosen object on
 * screen. Start wires the close, mail, friend-invite and three war buttons to their handlers. The
 * mail and invite handlers act on the owner stored by Set and do nothing when that owner is the
 * logged-in user; an accepted invite is posted to the friend/Invite endpoint.
 */
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Net;

using UnityEngine;
using CaGameLib;
using CA.App;
using CA.UI.Haviour;
using CA.ServerData;
using Newtonsoft.Json.Linq;

namespace CA.UI.World
{
    public class CAOrbitContextHaven : CAUIWarCmd
    {
        public const string PREFAB = "Scenes/World/ui/CAOrbitContextHaven";

        public UILabel lb_tier;
        public UILabel lb_name_haven;    //하벤 명
        public UILabel lb_xyz;           //구 좌표
        public UITexture tx_img_agent;    //유저에이전트 팩션이미지
        public UILabel lb_name_user;     //유저 명
        public UILabel lb_score_research;      //유저 기술력
        public UILabel lb_score_hol;         //유저 성운력
        public UILabel lb_score_agent;      //유저 팩션력
        public CAButton btn_close;
        public UITexture tx_bg;
        public CAButton btn_send_mail, btn_send_friend_invite;
        public CAButton btn_war_scout, btn_war_pillage, btn_war_general;
        public CAEloDisplay dp_elo;

        /// \~korean Funtion
        /// \~english Funtion
        public override void Start()
        {
            base.Start();
            // Closing only disposes the popup; no server call is made.
            eventManager.AddEventListener(btn_close, EVENT_CLICK, delegate (GEvent evt)
            {
                Dispose();
            });
            eventManager.AddEventListener(btn_send_mail, EVENT_CLICK, OnClickSendMail);
            eventManager.AddEventListener(btn_send_friend_invite, EVENT_CLICK, OnClickSendFriendInvite);
            eventManager.AddEventListener(btn_war_scout, EVENT_CLICK, OnClickWarScout);
            eventManager.AddEventListener(btn_war_pillage, EVENT_CLICK, OnClickWarPillage);
            eventManager.AddEventListener(btn_war_general, EVENT_CLICK, OnClickWarGeneral);
        }

        /// <summary>
        /// Null is accepted: the ids drop to 0 and the shield flag to false, and the method returns
        /// before touching any widget, so the labels keep whatever they showed before.
        /// </summary>
        public void Set(CAHavenSimple hvs)
        {
            this.haven    = hvs;
            this.Id_Haven = hvs != null ? hvs.Id : 0;
            this.Id_User  = hvs != null ? hvs.UserId: 0;
            this.isShield = hvs != null ? hvs.Shield : false;
            if (hvs == null)
                return;

            GNGUI.SetText(lb_name_haven, hvs.Name);
            GNGUI.SetText(lb_name_user, hvs.UserName);
            GNGUI.SetText(lb_xyz, hvs.orbitXYZ);
            GNGUI.SetText(lb_tier, hvs.tier);
            GNGUI.SetText(lb_score_research, hvs.ResearchScore);
            GNGUI.SetText(lb_score_hol, hvs.HolScore);
            GNGUI.SetText(lb_score_agent, hvs.AgentScore);
            
            // The faction image is set only when the owner has a faction tid, the config lookup
            // finds it and it has a thumbnail path; otherwise tx_img_agent keeps its prefab
            // texture.
            if(!string.IsNullOrEmpty(hvs.UserAgentTid))
            {
                var ag = CACFG_Agent.Get(hvs.UserAgentTid);
                if(ag != null && !string.IsNullOrEmpty(ag.ImgPathThumb))
                {
                    CAPlay.rsc.SetTextureFullPath(tx_img_agent, ag.ImgPathThumb);
                }
            }

            // War is greyed out when war is switched off globally or the haven is the player's
            // own. Only the tween and alpha change here; what a click on these buttons then does
            // is decided by their handlers.
            bool _disableWar = false;
            if (!CAPlayConst.isEnableWar)
                _disableWar = true;
            else if(this.Id_User == CAPlay.user.Id)
                _disableWar = true;
            if(_disableWar)
            {
                btn_war_scout.DisableButtonTween();
                btn_war_pillage.DisableButtonTween();
                btn_war_general.DisableButtonTween();
                btn_war_scout.alpha   = 0.5f;
                btn_war_pillage.alpha = 0.5f;
                btn_war_general.alpha = 0.5f;
            }

            // Mailing yourself is blocked twice: the button mode is disabled here, and
            // OnClickSendMail checks the owner again.
            if(this.Id_User == CAPlay.user.Id)
            {
                btn_send_mail.DisableButtonTween();
                btn_send_mail.DisableButtonMode();
                btn_send_mail.alpha = 0.5f;
            }

            // A missing Elo record, or a missing display, switches the display off rather than
            // leaving old data visible.
            if(dp_elo != null && hvs.elo != null)
            {
                dp_elo.Init(hvs.elo);
            }else
            {
                GUnity.ActiveOff(dp_elo);
            }
        }

        /// <summary>
        /// Projects the target's world position to the screen through the camera found for it, then
        /// back into the UI camera's world space, so the popup sits over the target. If no camera
        /// is found, the position stays as it was, but the popup is still brought to the front and
        /// kept inside the screen using the background texture's size.
        /// </summary>
        public void SetLocate(GameObject target)
        {
            Camera cam = GetFirstCamera(target.transform);
            if (cam != null)
            {
                var _sp = cam.WorldToScreenPoint(target.transform.position);
                _sp = cameraG.ScreenToWorldPoint(_sp);
                this.transform.position = _sp;
            }
            GNGUI.BringForward(this, true);
            CorrectPosIntoScreen(this, tx_bg.width, tx_bg.height);
        }

        /// \~korean OnClick 메일 보내기 버튼
        /// \~english OnClick Send Mail Button
        /// <param name="evt"></param>
        protected void OnClickSendMail(GEvent evt)
        {
            if (haven == null)
                return;
            // The owner id and name come from the haven stored by Set.
            long l_Id_User = Id_User;
            string s_user_name = haven.UserName;
            if(l_Id_User == CAPlay.user.Id)
                return;
            CAUIUtil.ProcSendMail(l_Id_User, s_user_name);
        }

        /// \~korean OnClick 친구초대 보내기
        /// \~english OnClick Send Friend Invite
        /// <param name="evt"></param>
        protected void OnClickSendFriendInvite(GEvent evt)
        {
            if (haven == null)
                return;
            // The id and name are copied into locals before the dialog opens, so the Yes callback
            // invites the user shown at click time even if Set is called again in the meantime.
            long l_Id_User = Id_User;
            string s_user_name = haven.UserName;
            if (l_Id_User == CAPlay.user.Id)
                return;
            var pop = PopBasic.Confirm(null, CAText.Get("CONFIRM_FRIEND_INVITE", s_user_name));
            pop.addEventListener("OnYes", delegate(GEvent ev_yes) 
            {
                ProcInvite(l_Id_User, s_user_name);
            });
        }

        void ProcInvite(long l_Id_User, string s_user_name) 
        {
            var cajo_body = CANet.NewClientReq();
            cajo_body.Add("userId", l_Id_User);
            // The body carries only the target user id. On success a localized toast confirms the
            // invite; on an error the callback returns with no feedback from this class.
            CAPlay.net.Request("friend/Invite", cajo_body, CANet.REQ.NONE, true, true).Add(delegate (CAWebResult wrlt) 
            {
                if (wrlt.CheckError())
                    return;
                CAToast.New(CAText.Get("MSG_SEND_INVITE"), 240);
            });
        }
    }
}
