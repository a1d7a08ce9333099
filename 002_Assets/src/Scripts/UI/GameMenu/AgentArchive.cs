/*
 * Shows an agent gallery for one tier. Load requests the user's gallery records from the server.
 * Refresh then lists every gallery-eligible agent config of the selected tier, with owned ones
 * first at full opacity and unowned ones dimmed, and writes an owned/total ratio into lb_per. An
 * agent counts as owned if a gallery record holds it, or holds anything reachable from it through
 * BeforeTid links in the create-agent configs. The tier selector is created on the first Load, and
 * its change event re-runs Refresh only once data has arrived.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using CaGameLib;
using CA.Service;
namespace CA.UI.GameMenu
{
public class AgentArchive : GMonoBehaviour
{
    //----------------------------------------------------------------------------------------------------------------------------Inspector
    //----------------------------------------------Start
    public UIPanel pn_ui;
    public GScrollView list_view;
    public UILabel lb_per;
    
    //----------------------------------------------------------------------------------------------------------------------------Privates
    //----------------------------------------------Start
    private CASelectorTier _selector_tier;
    /// <summary>
    /// Gallery records from the last successful response. While this is null, OnChangeTier and
    /// Refresh draw nothing.
    /// </summary>
    private List<CASvr_Gallery> _data;

    //----------------------------------------------------------------------------------------------------------------------------Handlers
    //----------------------------------------------Start
    public override void Awake()
    {
        base.Awake();
    }
    
    private void OnChangeTier(GEvent e = null)
    {
        if (_data == null) return;
        // Skips the rebuild when the selector reports the same tier as last time.
        if (_selector_tier.isSameToLast) return;
        Refresh(_selector_tier.tier);
    }
    
    /// <summary>
    /// 데이터 요청하고 목록 생성해서 보여준다
    /// </summary>
    public void Load()
    {
        if (_selector_tier == null)
        {
            // The selector and its listener are created only once; later Load calls reuse them
            // instead of adding duplicates.
            _selector_tier = GMonoBehaviour.New<CASelectorTier>("UICommon/Component/CASelectorTier", pn_ui.transform);
            _selector_tier.SetXY(450, 260);
            _selector_tier.isCreateToTop = false;
            eventManager.AddEventListener(_selector_tier, "OnChagenTier", OnChangeTier);
        }

        CAPlay.net.Req_User_Gallery().Add(wrlt => 
        {
            if (wrlt.CheckError()) return;
            // If the array is missing, the previous _data and list stay as they were and the panel
            // is not activated.
            JArray jarr = GJSConvert.FirstArrayInTree(wrlt.result, CONSTANT.PACKET_CODE.GALLERY_FULL.ToString());
            if (jarr != null)
            {
                _data = CASvr_Gallery.Parse(jarr);
                // Selects the user's own tier before the first list is built.
                _selector_tier.SetSelectedTier(CAPlay.user.tier);
                Refresh(_selector_tier.tier);
                GUnity.ActiveOn(this);
            }
        });
    }

    /// <summary>
    /// Walks back through creation configs: it adds s_tid_ag, finds the config whose ResultTid
    /// equals it, and recurses on that config's BeforeTid. For example, with configs A-&gt;B and
    /// B-&gt;C, a record for C adds C, B and A. The IndexOf check stops at any tid already listed,
    /// so shared ancestors are visited once and loops end.
    /// </summary>
    private void AddToFindAgents(List<CACFG_Create_Agent> arr_ccag, List<string> arr_ag_tids, string s_tid_ag)
    {
        if(arr_ag_tids.IndexOf(s_tid_ag)<0)
        {
            arr_ag_tids.Add(s_tid_ag);
            CACFG_Create_Agent ccag_search = arr_ccag.Find(ccagt => ccagt.ResultTid == s_tid_ag);
            if( ccag_search != null && !string.IsNullOrEmpty(ccag_search.BeforeTid))
            {
                AddToFindAgents(arr_ccag, arr_ag_tids, ccag_search.BeforeTid);
            }

        }

    }
    //----------------------------------------------Start
    /// <summary>
    /// 목록에 표시될 AGENT를 추가한다
    /// </summary>
    private void Refresh(int tier)
    {
        if (_data == null)
            return;


        list_view.ClearLines();
        //AGENT TIER GET
        List<CACFG_Agent> arr_ag = CACFG_Agent.table.GetList().FindAll(ag => ag.Tier == tier);

        //갤러리 등록불가용
        arr_ag.RemoveAll(ag => ag.DisableGallery);
        int i_gallery_open_agent_all = 0;
        int i_gallery_open_user_have = 0;
        List<string> arr_have_ag_all_tids = new List<string>();


        List<CACFG_Create_Agent> cag_list = CACFG_Create_Agent.GetList();

        // Collects the owned tids from all gallery records, including the earlier forms each agent
        // was created from.
        foreach (CA.Service.CASvr_Gallery g in this._data)
        {
            AddToFindAgents(cag_list, arr_have_ag_all_tids, g.AgentTid); 
        }

        List<CACFG_Agent> agent_have = new List<CACFG_Agent>();
        List<CACFG_Agent> agent_not_have = new List<CACFG_Agent>();

        // Both groups keep the config table's order.
        foreach (var item in arr_ag)
        {

            if (arr_have_ag_all_tids.IndexOf(item.Tid) >= 0)
            {
                agent_have.Add(item);
            }
            else
                agent_not_have.Add(item);
        }

        //보유
        foreach (var item in agent_have)
        {
            // For owned lines both counters rise. Unowned lines raise only the total, through
            // AddLine.
            AddLine(ref i_gallery_open_agent_all,item);
            i_gallery_open_user_have++;
        }

        
        foreach (CACFG_Agent ag in agent_not_have)
        {          
            CAItemSlot slot = AddLine(ref i_gallery_open_agent_all, ag);
            slot.alpha = 0.5f;
        }

        if (i_gallery_open_agent_all > 0)
        {
            // For example, 3 owned of 8 gives 0.375, shown as 37.50%. A whole value such as 50.00%
            // is shortened to 50% by the Replace.
            double per = ((double)i_gallery_open_user_have / (double)i_gallery_open_agent_all);
            GNGUI.SetText(lb_per, string.Format("[55CCFF]{0}[-]/{1}\n[AAAAAA]{2:F2}%[-]",
                i_gallery_open_user_have, i_gallery_open_agent_all, per * 100).Replace(".00%","%"));
        }
        else
        {
            // With no eligible agents there is nothing to divide by, so a plain 0/0 is shown.
            GNGUI.SetText(lb_per, "0/0");
        }
    }

    /// <summary>
    /// Raises the caller's counter through ref, so the total equals the number of lines added.
    /// </summary>
    CAItemSlot AddLine(ref int i_cnt_line, CACFG_Agent ag)
    {
        ++i_cnt_line;
        CAItemSlot slot = CAItemSlot.New();
        slot.DisableButtonTween();
        
        slot.SetByConfig(ag, 1);
        list_view.AddLine(slot, false);
        return slot;
    }
}
}
