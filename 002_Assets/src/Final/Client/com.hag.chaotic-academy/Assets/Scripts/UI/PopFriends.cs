/*
 * Shows a friends popup with four tabs plus a search, and each tab is backed by one server
 * request. Selecting a tab, or searching, checks that tab button, empties the shared scroll list,
 * shows the loading indicator and sends a request. The reply callback hides the indicator, builds
 * one line prefab per returned entry, subscribes to that line's events, and shows the empty-list
 * label when no line was added. Line events open a confirmation popup, and pressing Yes sends a
 * follow-up request whose reply reloads the affected tab. The raids tab is requested first, from
 * Awake.
 */
using Zenbenia.Unity;
using Zenbenia.Util;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using CA.UI.World;
using CA.ServerData;
using CaGameLib;
//--------------------------------------------------------------------------------
namespace CA.UI
{
    /// <summary>
    /// Instances come from New, which loads PREFAB under CAPlay.trans. ClearTabs and the tab
    /// handlers use every inspector field without a null check, so all of them must be assigned in
    /// the prefab.
    /// </summary>
    public class PopFriends : GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/Pop/PopFriends";

        public CAButton btn_close;
        public GScrollView list_view;
        public UILabel lb_no_list;
        public GameObject go_loading;
        public CAButtonWithCount btn_raids;
        public CAButtonWithCount btn_friends;
        public CAButtonWithCount btn_friend_invited;
        public CAButtonWithCount btn_friend_invite;
        public CAButtonWithCount btn_invite_do;

        public static PopFriends New()
        {
            return New<PopFriends>(PREFAB, CAPlay.trans);
        }
        //--------------------------------------------------------------------------------
        public override void Awake()
        {
            base.Awake();
            lb_no_list.ActiveOff();
            // 최초 에니매이션 필요 없다.
            eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
            eventManager.AddEventListener(btn_raids, EVENT_CLICK, OnClickTabRaids);
            eventManager.AddEventListener(btn_friends, EVENT_CLICK, OnClickTabFriendList);
            eventManager.AddEventListener(btn_friend_invited, EVENT_CLICK, OnClickTabFriendInvited);
            eventManager.AddEventListener(btn_friend_invite, EVENT_CLICK, OnClickTabFriendInvite);
            eventManager.AddEventListener(btn_invite_do, EVENT_CLICK, OnClickInviteDo);
            // Badge counts follow the user's OnUserFriendInfoChange event, so they refresh
            // whenever that event fires while the popup exists.
            eventManager.AddEventListener(CAPlay.user, "OnUserFriendInfoChange", OnChangeFriendInfo);
            // Opening on the raids tab sends the first request as soon as the popup is created.
            OnClickTabRaids();
        }
        //--------------------------------------------------------------------------------
        void OnChangeFriendInfo(GEvent evt = null)
        {
            // Returns when there is no user object, and skips any badge whose button is missing.
            // Received invites show an orange count and friend raids a green one.
            if(CAPlay.user == null)
                    return;
            if (btn_friend_invited != null)
            {
                btn_friend_invited.SetCount(CAPlay.user.count_friend_invited, CAIndicatorNewCount.Color.orange);
            }            
            if (btn_raids != null)
            { 
                btn_raids.SetCount(CAPlay.user.count_friend_raid, CAIndicatorNewCount.Color.green);
            }            
        }
        //--------------------------------------------------------------------------------
        public void OnClickClose(GEvent evt)
        {
            Dispose();
        }
        //--------------------------------------------------------------------------------
        void ClearTabs(CAButton btn)
        {
            // Checks exactly the button passed in and unchecks the rest. SearchFriend passes
            // btn_friend_invite, so search results appear under the invite tab. Clearing the list
            // here keeps lines from the previous tab out of the next reply.
            btn_raids.isChecked = btn_raids == btn;
            btn_friends.isChecked = btn_friends == btn;
            btn_friend_invited.isChecked = btn_friend_invited == btn;
            btn_friend_invite.isChecked = btn_friend_invite == btn;
            btn_invite_do.isChecked = btn_invite_do == btn;
            list_view.ClearLines(eventManager);
        }
        void OnClickTabRaids(GEvent evt = null)
        {
            ClearTabs(btn_raids);
            // The empty-list text is set now but stays hidden until the reply has been counted, so
            // it does not show during loading.
            GNGUI.SetText(lb_no_list, CAText.Get("NO_LIST_FRIENDS_RAIDS"));
            lb_no_list.ActiveOff();
            go_loading.ActiveOn();
            JObject req = CANet.NewClientReq();
            // The loading indicator is hidden before the result is checked, so it also goes away
            // on a null or failed reply. In those cases the empty label stays hidden.
            CAPlay.net.Request("friend/RaidList", req).Add((wrlt) => {
                go_loading.ActiveOff();
                OnRecvRaids(wrlt);
            });
        }
        void OnRecvRaids(CAWebResult wrlt)
        {
            if (wrlt == null)
                return;
            if (wrlt.CheckError())
                return;
            // Raids are read from the first array in the reply tree tagged FRIEND_RAID_FULL. If
            // there is no such array, no lines are added and the empty label shows.
            JArray packets = wrlt.result.FirstArrayInTree(CONSTANT.PACKET_CODE.FRIEND_RAID_FULL.EnumToString());
            if(packets != null)
            {
                for(int i=0, j=packets.Count; i<j; i++)
                {
                    JToken packet = packets[i];
                    CASD_Raid data = new CASD_Raid();
                    data.Parse(packet);
                    FriendLineRaid line = New<FriendLineRaid>("Scenes/Sim/Pop/sub/FriendLineRaid");
                    line.Set(data);
                    list_view.AddLine(line);
                    // Clicking a raid line opens its detail view through OnClickRaid.
                    eventManager.AddEventListener(line, EVENT_CLICK, OnClickRaid);
                }
            }
            // A CountLine of zero means nothing was added, which turns the empty label on.
            lb_no_list.SetActive(list_view.CountLine <= 0);
        }
        void OnClickRaid(GEvent evt)
        {
            FriendLineRaid line = evt.GetTarget<FriendLineRaid>();
            if (line == null || line.data == null)
                return;
            // The detail view is parented to this popup's transform rather than to CAPlay.trans.
            ViewRaidDetail view = New<ViewRaidDetail>("Scenes/World/ui/ViewRaidDetail", transform);
            view.Set(line.data);
        }
        //--------------------------------------------------------------------------------
        void OnClickTabFriendList(GEvent evt = null)
        {
            ClearTabs(btn_friends);
            GNGUI.SetText(lb_no_list, CAText.Get("NO_LIST_FRIENDS_LIST"));
            lb_no_list.ActiveOff();
            go_loading.ActiveOn();
            JObject req = CANet.NewClientReq();
            // The content of the friend/list reply is not read. OnRecvFriendList builds the list
            // from CAPlay.user.friends instead.
            CAPlay.net.Request("friend/list", req).Add((wrlt) => {
                go_loading.ActiveOff();
                OnRecvFriendList(wrlt);
            });
        }
        void OnRecvFriendList(CAWebResult wrlt)
        {
            if (wrlt == null)
                return;
            if (wrlt.CheckError())
                return;
            // The list is cleared again because ProcDeleteFriend sends its reply here without
            // going through ClearTabs. Without this clear, the refresh after a delete would append
            // the friends below the old lines.
            if (list_view != null)
                list_view.ClearLines(eventManager);
            // Lines come from CAPlay.user.friends, not from the reply packet, so the list shows
            // whatever that collection holds when the reply arrives.
            for (int i = 0, j = CAPlay.user.friends.Count; i < j; i++)
            {
                var data = CAPlay.user.friends[i];
                FriendLineFriend line = New<FriendLineFriend>("Scenes/Sim/Pop/sub/FriendLineFriend");
                line.Set(data);
                list_view.AddLine(line);
                // Each friend line raises two custom events: OnMessage starts a mail to that
                // friend, and OnDelete asks for confirmation before deleting.
                eventManager.AddEventListener(line, "OnMessage", OnClickFriendMessage);
                eventManager.AddEventListener(line, "OnDelete", OnClickFriendDelete);
            }
            lb_no_list.SetActive(list_view.CountLine <= 0);
        }
        //--------------------------------------------------------------------------------
        void OnClickFriendMessage(GEvent evt)
        {
            FriendLineFriend line = evt.GetTarget<FriendLineFriend>();
            if (line == null || line.data == null)
                return;
            // The friend's Id and Name are handed to CAUIUtil.ProcSendMail.
            long friend_id = line.data.Id;
            string friend_name = line.data.Name;
            CAUIUtil.ProcSendMail(friend_id, friend_name);
        }
        void OnClickFriendDelete(GEvent evt)
        {
            FriendLineFriend line = evt.GetTarget<FriendLineFriend>();
            if (line == null || line.data == null)
                return;
            PopBasic pop = PopBasic.Confirm(null, CAText.Get("CONFIRM_FRIEND_DELETE", line.data.Name));
            // The closure captures line, so line.data is read when Yes is pressed, not when the
            // confirmation opens.
            pop.addEventListener("OnYes", (GEvent ev_yes) => {
                ProcDeleteFriend(line.data);
            });
        }
        void ProcDeleteFriend(CAUserSimple data)
        {
            JObject req = CANet.NewClientReq();
            req.Add("userId", data.Id);
            // The delete reply reuses OnRecvFriendList, which clears and rebuilds the friends list
            // in place and leaves the tab buttons unchanged.
            CAPlay.net.Request("friend/Delete", req).Add((wrlt) => {
                OnRecvFriendList(wrlt);
            });
        }
        //--------------------------------------------------------------------------------
        void OnClickTabFriendInvited(GEvent evt = null)
        {
            ClearTabs(btn_friend_invited);
            GNGUI.SetText(lb_no_list, CAText.Get("NO_LIST_FRIENDS_INVITED"));
            go_loading.ActiveOn();
            JObject req = CANet.NewClientReq();
            // Received invites are requested from friend/InvitedList, and each line gets accept
            // and reject handlers.
            CAPlay.net.Request("friend/InvitedList", req).Add((wrlt) => {
                go_loading.ActiveOff();
                OnRecvFriendInvited(wrlt);
            });
        }
        void OnRecvFriendInvited(CAWebResult wrlt)
        {
            if (wrlt == null)
                return;
            if (wrlt.CheckError())
                return;
            JArray packets = wrlt.result.FirstArrayInTree(CONSTANT.PACKET_CODE.FRIEND_INVITED_FULL.EnumToString());
            if (packets != null)
            {
                for (int i = 0, j = packets.Count; i < j; i++)
                {
                    JToken packet = packets[i];
                    // CAUserSimple.CreateSimple builds the user summary from each packet; its Id
                    // and Name are used later by the accept and reject handlers.
                    CAUserSimple data = CAUserSimple.CreateSimple(packet);
                    FriendLineInvited line = New<FriendLineInvited>("Scenes/Sim/Pop/sub/FriendLineInvited");
                    line.Set(data);
                    list_view.AddLine(line);
                    eventManager.AddEventListener(line, "OnAccept", OnAcceptInvite);
                    eventManager.AddEventListener(line, "OnReject", OnRejectInvite);
                }
            }
            lb_no_list.SetActive(list_view.CountLine <= 0);
        }
        void OnAcceptInvite(GEvent evt)
        {
            FriendLineInvited line = evt.GetTarget<FriendLineInvited>();
            if (line == null || line.data == null)
                return;
            // The name is copied before the confirmation, so the toast after the reply uses the
            // same name shown in the prompt.
            string s_name = line.data.Name;
            PopBasic pop = PopBasic.Confirm(null, CAText.Get("CONFIRM_FRIEND_ACCEPT", s_name));
            pop.addEventListener("OnYes", (GEvent ev_yes) => {
                JObject req = CANet.NewClientReq();
                req.Add("userId", line.data.Id);
                // An accept value of 1 accepts the invite; OnRejectInvite sends the same request
                // with 0.
                req.Add("accept", 1);
                CAPlay.net.Request("friend/InvitedDecide", req).Add((wrlt) => {
                    // On error nothing else happens. On success a toast names the user and the
                    // invited tab is reloaded, which resets the tab buttons and the list.
                    if (wrlt.CheckError())
                        return;
                    CAToast.New(CAText.Get("MSG_FRIEND_ACCEPT", s_name));
                    OnClickTabFriendInvited();
                });
            });
        }
        void OnRejectInvite(GEvent evt)
        {
            FriendLineInvited line = evt.GetTarget<FriendLineInvited>();
            if (line == null || line.data == null)
                return;
            string s_name = line.data.Name;
            PopBasic pop = PopBasic.Confirm(null, CAText.Get("CONFIRM_FRIEND_REJECT", line.data.Name));
            pop.addEventListener("OnYes", (GEvent ev_yes) => {
                JObject req = CANet.NewClientReq();
                req.Add("userId", line.data.Id);
                req.Add("accept", 0);
                CAPlay.net.Request("friend/InvitedDecide", req).Add((wrlt) => {
                    if (wrlt.CheckError())
                        return;
                    // Same flow as accepting, with the reject toast.
                    CAToast.New(CAText.Get("MSG_FRIEND_REJECT", s_name));
                    OnClickTabFriendInvited();
                });
            });
        }
        //--------------------------------------------------------------------------------
        void OnClickTabFriendInvite(GEvent evt = null)
        {
            ClearTabs(btn_friend_invite);
            GNGUI.SetText(lb_no_list, CAText.Get("NO_LIST_FRIENDS_INVITE"));
            go_loading.ActiveOn();
            JObject req = CANet.NewClientReq();
            // Outgoing invites come from friend/InviteList, and the only action each line offers
            // is cancelling.
            CAPlay.net.Request("friend/InviteList", req).Add((wrlt) => {
                go_loading.ActiveOff();
                OnRecvFriendInvite(wrlt);
            });
        }
        void OnRecvFriendInvite(CAWebResult wrlt)
        {
            if (wrlt == null)
                return;
            if (wrlt.CheckError())
                return;
            JArray packets = wrlt.result.FirstArrayInTree(CONSTANT.PACKET_CODE.FRIEND_INVITE_FULL.EnumToString());
            if (packets != null)
            {
                for (int i = 0, j = packets.Count; i < j; i++)
                {
                    JToken packet = packets[i];
                    CAUserSimple data = CAUserSimple.CreateSimple(packet);
                    FriendLineInvite line = New<FriendLineInvite>("Scenes/Sim/Pop/sub/FriendLineInvite");
                    line.Set(data);
                    list_view.AddLine(line);
                    eventManager.AddEventListener(line, "OnCancel", OnCancelInvite);
                }
            }
            lb_no_list.SetActive(list_view.CountLine <= 0);
        }
        void OnCancelInvite(GEvent evt)
        {
            FriendLineInvite line = evt.GetTarget<FriendLineInvite>();
            if (line == null || line.data == null)
                return;
            PopBasic pop = PopBasic.Confirm(null, CAText.Get("CONFIRM_FRIEND_CANCEL_INVITE", line.data.Name));
            pop.addEventListener("OnYes", (GEvent ev_yes) => {
                ProcCancelInvite(line.data);
            });
        }
        void ProcCancelInvite(CAUserSimple data)
        {
            JObject req = CANet.NewClientReq();
            req.Add("userId", data.Id);
            CAPlay.net.Request("friend/InviteCancel", req).Add((wrlt) => {
                // The invite tab reloads after a cancel whatever CheckError reports.
                wrlt.CheckError();
                OnClickTabFriendInvite();
            });
        }
        //--------------------------------------------------------------------------------
        void OnClickInviteDo(GEvent evt = null)
        {
            // The keyword is asked for in a text-input popup whose prompt includes the user's own
            // Id.
            PopTextInput pop = PopTextInput.New();
            pop.SetTexts(string.Empty, CAText.Get("MSG_FIND_FRIEND", CAPlay.user.Id), string.Empty);
            pop.SetButtonTexts(CAText.Get("TXT_SEARCH"), CAText.Get("TEXT_CANCEL"));
            pop.addEventListener("OnOk", (GEvent e) => {
                PopTextInput p = e.GetTarget<PopTextInput>();
                string s = p.text_input;

                // The input is trimmed. An empty or whitespace-only keyword returns early and
                // leaves the input popup open; only a usable keyword closes it and starts the
                // search.
                if (s != null)
                    s = s.Trim();

                if (string.IsNullOrEmpty(s))
                    return;
                e.currentTarget.Dispose();
                SearchFriend(s);
            });
        }
        //--------------------------------------------------------------------------------
        void SearchFriend(string s_keyword)
        {
            // Search results share the list with the invite tab, so that is the button shown as
            // checked.
            ClearTabs(btn_friend_invite);
            GNGUI.SetText(lb_no_list, CAText.Get("NO_LIST_FRIENDS_SEARCH"));
            go_loading.ActiveOn();
            JObject req = CANet.NewClientReq();
            req.Add("keyword", s_keyword);
            CAPlay.net.Request("friend/Search", req).Add((wrlt) => {
                go_loading.ActiveOff();
                OnRecvFriendSearch(wrlt);
            });
        }
        void OnRecvFriendSearch(CAWebResult wrlt)
        {
            if (wrlt == null)
                return;
            if (wrlt.CheckError())
                return;
            // Results are the FRIEND_SEARCH_FULL array, and each line offers an OnInvite event.
            JArray packets = wrlt.result.FirstArrayInTree(CONSTANT.PACKET_CODE.FRIEND_SEARCH_FULL.EnumToString());
            if (packets != null)
            {
                for (int i = 0, j = packets.Count; i < j; i++)
                {
                    JToken packet = packets[i];
                    CAUserSimple data = CAUserSimple.CreateSimple(packet);
                    FriendLineSearch line = New<FriendLineSearch>("Scenes/Sim/Pop/sub/FriendLineSearch");
                    line.Set(data);
                    list_view.AddLine(line);
                    eventManager.AddEventListener(line, "OnInvite", OnClickFriendInvite);
                }
            }
            lb_no_list.SetActive(list_view.CountLine <= 0);
        }
        void OnClickFriendInvite(GEvent evt)
        {
            FriendLineSearch line = evt.GetTarget<FriendLineSearch>();
            if (line == null || line.data == null)
                return;
            // A result with the user's own Id shows a toast instead of an invite confirmation.
            if(line.data.Id == CAPlay.user.Id)
            {
                CAToast.New(CAText.Get("FRIEND_CANNOT_INVITE_SELF"));
                return;
            }
            PopBasic pop = PopBasic.Confirm(null, CAText.Get("CONFIRM_FRIEND_INVITE", line.data.Name));
            pop.addEventListener("OnYes", (GEvent ev_yes) => { ProcInvite(line.data); });
        }
        void ProcInvite(CAUserSimple data)
        {
            JObject req = CANet.NewClientReq();
            req.Add("userId", data.Id);
            // The toast appears only on success, but the invite tab reloads in both cases,
            // replacing the search results with the outgoing invite list.
            CAPlay.net.Request("friend/Invite", req).Add((wrlt) => {
                if (!wrlt.CheckError())
                    CAToast.New(CAText.Get("MSG_SEND_INVITE"));
                OnClickTabFriendInvite();
            });
        }
        //--------------------------------------------------------------------------------
    }
}
