/*
 * Draws one row of the agent shop book from a stored preview. Set only keeps the preview, and
 * SetContents does the drawing. SetContents looks up the agent config by AgentTid and builds an
 * icon slot. It lays out the name labels one way for unique agents and another way for the rest.
 * It then writes the rate and any date or daily-hours lines into lb_time. If the preview or its
 * config is missing, it returns before drawing anything.
 */
using System;
using System.Linq;
using System.Text;
using Zenbenia.Unity;
using CA.ServerData;
using UnityEngine;

namespace CA.UI
{
    public class ViewAgentShopBookLine : GScrollItem
    {
        public const string PREFAB = "Scenes/Sim/View/ViewAgentShopBookLine";

        #region inspector
        // - 에이전트 아이콘
        public GameObject go_icon_place;

        // - 유니크이면 땡땡이 보이기
        public GameObject go_unique;

        // - 위치 정렬용
        public GameObject go_left;

        // - 티어
        public UILabel lb_tier;

        // - 이름
        public UILabel lb_name;

        // - 서브 네임
        public UILabel lb_name_sub;

        // - 상세 정보
        public UILabel lb_time;
        #endregion

        #region pub
        public ViewAgentShopBookLine()
            : base()
        {
        }
        public CASD_AgentShopPreview data { get; private set; }
        public override void SetContents()
        {
            if (data == null)
            {
                return;
            }

            CACFG_Agent ag_cfg = CACFG_Agent.Get(data.AgentTid);
            if (ag_cfg == null)
            {
                return;
            }

            // Each call creates another slot under go_icon_place, so calling SetContents twice
            // leaves two icons.
            CAItemSlot slot = CAItemSlot.New(go_icon_place.transform);
            slot.SetByConfig(ag_cfg, 1);
            slot.OnViewArea();

            GUnity.SetActive(go_unique, ag_cfg.IsUnique);
            GUnity.SetX(go_left, ag_cfg.IsUnique ? 38 : 0);
            GNGUI.SetText(lb_tier, ag_cfg.Tier);
            // A unique agent shows Name with SubName below it. Any other agent shows SubName in
            // lb_name and leaves lb_name_sub as it was.
            if (ag_cfg.IsUnique)
            {
                GNGUI.SetText(lb_name, ag_cfg.Name);
                GNGUI.SetText(lb_name_sub, ag_cfg.SubName);
            }
            else
            {
                GNGUI.SetText(lb_name, ag_cfg.SubName);
            }
            GUnity.SetY(lb_name, ag_cfg.IsUnique ? -45 : -37);

            StringBuilder sb = new StringBuilder();
            // The rate is formatted to two decimals and a trailing ".00%" is trimmed: 5 becomes
            // "5%", and 12.5 stays "12.50%".
            sb.Append(CAText.Get("TEXT_AGENT_SHOP_RATE", string.Format("{0:F2}%", data.Rate).Replace(".00%", "%")));
            // Both open and close datetimes must be present, but only the close datetime is
            // printed, converted to local time.
            if (data.OpenDateTime_has && data.CloseDateTime_has)
            {
                sb.Append("\n");
                sb.Append(CAText.Get("TEXT_AGENT_SHOP_OPEN_DATE", data.CloseDateTime.ToLocalTime().ToString(CAText.Get("DATE_FORMAT_MMDDHH"))));
            }
            if (data.DailyOpenTime_has && data.DailyCloseTime_has)
            {
                sb.Append("\n");
                DateTime open = data.DailyOpenTime.ToLocalTime();
                DateTime close = data.DailyCloseTime.ToLocalTime();
                // A time on the hour uses the hour-only format: 09:00 uses DATE_FORMAT_HH, and
                // 09:30 uses DATE_FORMAT_HHMM. The open and close times are each chosen on their
                // own.
                string s_open = open.Minute == 0 ? open.ToString(CAText.Get("DATE_FORMAT_HH")) : open.ToString(CAText.Get("DATE_FORMAT_HHMM"));
                string s_close = close.Minute == 0 ? close.ToString(CAText.Get("DATE_FORMAT_HH")) : close.ToString(CAText.Get("DATE_FORMAT_HHMM"));
                sb.Append(CAText.Get("TEXT_AGENT_SHOP_OPEN_TIME", s_open, s_close));
            }
            GNGUI.SetText(lb_time, sb.ToString());
        }
        #endregion

        /// <summary>
        /// Stores the preview without redrawing; the labels change only when SetContents runs.
        /// </summary>
        internal void Set(CASD_AgentShopPreview asp)
        {
            data = asp;
        }
    }
}
