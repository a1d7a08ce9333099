/*
 * Builds a PopBasic popup step by step. InitAsPopCommon creates the popup, the AddIcon methods
 * append item slots for rewards, costs and resources, and EndWithAlert or EndWithConfirm adds
 * buttons and then calls End to lay out the slots and finalize. Adding a slot only parents it to
 * the popup. End positions every slot in _list_slots in one pass, so all icons must be added
 * before End runs. Each builder method returns this so calls can be chained. Dispose and
 * GetPopupAndDispose drop the factory's references without destroying the popup, so the caller
 * keeps the returned PopBasic.
 */
using CA.ServerData;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
    public class CAPopFactory
    {
        /// <summary>
        /// Row cap used by the layout: a row holds at most this many slots, then the next slot
        /// starts a new row below.
        /// </summary>
        protected const int MAX_CELL_IN_ROW = 10;

        protected PopBasic _pop;
        /// <summary>
        /// Holds every slot created through the parameterless AddIcon, in insertion order. It stays
        /// null until the first one is added, and End treats null as having no icons. Slots created
        /// directly on the popup elsewhere are not in this list, so End does not position them.
        /// </summary>
        protected System.Collections.Generic.List<CAItemSlot> _list_slots;

        public CAPopFactory()
        {
        }

        /// <summary>
        /// Same as the default constructor followed by InitAsPopCommon with these arguments.
        /// </summary>
        public CAPopFactory(string s_title, string s_text, int i_title_bar_size = 34, Transform parent_transform = null)
        {
            InitAsPopCommon(s_title, s_text, i_title_bar_size, parent_transform);
        }

        public PopBasic popup
        {
            get { return _pop; }
        }

        public System.Collections.Generic.List<CAItemSlot> item_slots
        {
            get { return _list_slots; }
        }

        /// <summary>
        /// Only clears the two references; the popup and its slot objects stay alive.
        /// </summary>
        public virtual void Dispose()
        {
            _list_slots = null;
            _pop = null;
        }

        public CAPopFactory InitAsPopCommon(string s_title, string s_text, int i_title_bar_size = 34, Transform parent_transform = null)
        {
            // When no parent is given, the popup is placed under CAPlay.trans.
            if (parent_transform == null)
                parent_transform = CAPlay.trans;
            _pop = PopBasic.CreatePopCommon(parent_transform, s_title, s_text, i_title_bar_size);
            return this;
        }

        /// <summary>
        /// Adds one icon per positive currency or point amount, then the processed and raw resource
        /// sets, then TID counts and TID ids. A null total adds nothing. The order of these calls
        /// fixes the icon order in the finished layout.
        /// </summary>
        public CAPopFactory AddIconsAttach(CASvr_Attach at_total)
        {
            if (at_total == null)
                return this;
            if (at_total.Sphere > 0)
                AddIcon(CAItemType.sphere, at_total.Sphere);
            if (at_total.FamePoint > 0)
                AddIcon(CAItemType.point_fame, at_total.FamePoint);
            if (at_total.TimePoint > 0)
                AddIcon(CAItemType.point_time, at_total.TimePoint);
            if (at_total.RaidTicket > 0)
                AddIcon(CAItemType.point_challenge, (long)at_total.RaidTicket);
            if (at_total.Nyang > 0)
                AddIcon(CAItemType.nyang, at_total.Nyang);
            if (at_total.Food > 0)
                AddIcon(CAItemType.food, at_total.Food);
            AddIcon(at_total.rsc, false);
            AddIcon(at_total.rsc_raw, true);
            AddIconsTIDCount(at_total.TidCounts);
            AddIconsTIDIds(at_total.TidIds);
            return this;
        }

        /// <summary>
        /// Every other icon method goes through this one. It dereferences _pop, so InitAsPopCommon
        /// must run first. The slot gets no position here; End places it later.
        /// </summary>
        public CAItemSlot AddIcon()
        {
            var s = CAItemSlot.New(_pop.transform);
            if (_list_slots == null)
                _list_slots = new System.Collections.Generic.List<CAItemSlot>();
            _list_slots.Add(s);
            return s;
        }

        protected CAItemSlot AddIcon(int i_cnt_row, ref float f_y, ref int idx)
        {
            var s = CAItemSlot.New(_pop.transform);
            return AddIcon(s, i_cnt_row, ref f_y, ref idx);
        }

        /// <summary>
        /// Places one slot in a grid of 77-unit cells. The starting x is centred on min(10,
        /// i_cnt_row) cells and shifted 10 to the right. For 3 slots, x = 77*3/-2+10 = -105.5,
        /// giving slots at -105.5, -28.5 and 48.5. For 12 slots, x starts at -375; the last two go
        /// one row lower at -375 and -298, since later rows reuse the first row's left edge.
        /// </summary>
        protected CAItemSlot AddIcon(CAItemSlot s, int i_cnt_row, ref float f_y, ref int idx)
        {
            float SIZE = 77f;
            float x = SIZE * Mathf.Min(MAX_CELL_IN_ROW, i_cnt_row) / -2f + 10f;
            _pop.AddContents(s.transform, x + idx * SIZE, f_y, SIZE, SIZE, UIWidget.Pivot.Center);
            s.SetScales(0.5f);
            idx++;
            // Filling a row lowers both f_y and contents_bottom by 82, and this also happens for
            // the last row when no slot follows.
            if (idx >= MAX_CELL_IN_ROW)
            {
                idx = 0;
                f_y -= (SIZE + 5);
                _pop.contents_bottom -= (SIZE + 5f);
            }
            return s;
        }
        public CAPopFactory AddIcon(CAItemType t, long cnt)
        {
            AddIcon().SetByType(t, cnt).OnViewArea();
            return this;
        }

        /// <summary>
        /// Adds up to four icons, one for each positive A to D amount. bRaw selects the _raw item
        /// types for the same fields. A null set adds nothing.
        /// </summary>
        public CAPopFactory AddIcon(CAResourceSet rsc, bool bRaw)
        {
            if (rsc == null)
                return this;

            if (!bRaw)
            {
                if (rsc.A > 0) AddIcon().SetByType(CAItemType.rscA, rsc.A).OnViewArea();
                if (rsc.B > 0) AddIcon().SetByType(CAItemType.rscB, rsc.B).OnViewArea();
                if (rsc.C > 0) AddIcon().SetByType(CAItemType.rscC, rsc.C).OnViewArea();
                if (rsc.D > 0) AddIcon().SetByType(CAItemType.rscD, rsc.D).OnViewArea();
            }
            else
            {
                if (rsc.A > 0) AddIcon().SetByType(CAItemType.rscA_raw, rsc.A).OnViewArea();
                if (rsc.B > 0) AddIcon().SetByType(CAItemType.rscB_raw, rsc.B).OnViewArea();
                if (rsc.C > 0) AddIcon().SetByType(CAItemType.rscC_raw, rsc.C).OnViewArea();
                if (rsc.D > 0) AddIcon().SetByType(CAItemType.rscD_raw, rsc.D).OnViewArea();
            }
            return this;
        }

        public CAPopFactory AddIcon(string tid)
        {
            return AddIcon(tid, 1);
        }
        public CAPopFactory AddIcon(string tid, int i_cnt)
        {
            AddIcon().SetByTid(tid, i_cnt).OnViewArea();
            return this;
        }

        public CAPopFactory AddIconTIDCount(CATIDCount tc)
        {
            if (tc == null)
                return this;
            AddIcon().SetByTidCount(tc).OnViewArea();
            return this;
        }
        /// <summary>
        /// Resolves the id list to user objects through CAPlay.GetObject, then adds one icon for
        /// each non-null result.
        /// </summary>
        public CAPopFactory AddIconsTIDIds(System.Collections.Generic.List<CATIDID> arr)
        {
            if (arr == null)
                return this;
            var a = CAPlay.GetObject(arr);
            foreach (var uo in a)
            {
                if (uo == null) continue;
                AddIconUserObject(uo);
            }

            return this;
        }

        public CAPopFactory AddIconsTIDCount(System.Collections.Generic.List<CATIDCount> arr)
        {
            if (arr == null)
                return this;
            for (int i = 0, imax = arr.Count; i < imax; i++)
                AddIconTIDCount(arr[i]);

            return this;
        }

        public CAPopFactory AddIconsTIDCount(CATIDCount[] arr)
        {
            if (arr == null)
                return this;
            for (int i = 0, imax = arr.Length; i < imax; i++)
                AddIconTIDCount(arr[i]);

            return this;
        }

        /// <summary>
        /// Follows the same pattern as AddIconsAttach for a reward record, but without the raid
        /// ticket or TID ids. rd must be non-null.
        /// </summary>
        public CAPopFactory AddIconsReward(CA.ServerData.CASD_RewardBase rd)
        {
            if (rd.Sphere > 0) AddIcon(CAItemType.sphere, rd.Sphere);
            if (rd.Nyang > 0) AddIcon(CAItemType.nyang, rd.Nyang);
            if (rd.Food > 0) AddIcon(CAItemType.food, rd.Food);
            if (rd.FamePoint > 0) AddIcon(CAItemType.point_fame, rd.FamePoint);
            if (rd.TimePoint > 0) AddIcon(CAItemType.point_time, rd.TimePoint);

            AddIcon(rd.rsc, false);
            AddIcon(rd.rsc_raw, true);
            AddIconsTIDCount(rd.TidCounts);
            return this;
        }

        public CAPopFactory AddIconUserObject(CAUO uo)
        {
            if (uo == null)
                return this;
            AddIcon().SetByUserObject(uo).OnViewArea();
            return this;
        }
        /// <summary>
        /// Passes the haven to each slot's CheckUserStatus with fixed flags. Does nothing before
        /// the first icon has been added.
        /// </summary>
        public void CheckUserStatus(CAHaven hv)
        {
            if (item_slots == null) return;
            for (int i = 0, imax = item_slots.Count; i < imax ; i++)
            {
                item_slots[i].CheckUserStatus(hv, true, false);
            }
        }

        /// <summary>
        /// Creates a label from the text_normal prefab with the given font size and line spacing,
        /// appends it as popup text, and returns it so the caller can restyle it.
        /// </summary>
        protected UILabel AddTextToPop(string s_text, int iFontSize = 18, int i_spacingY = 12)
        {
            var l = _pop.CreateText(s_text, "UICommon/Label/text_normal", iFontSize);
            l.spacingY = i_spacingY;
            _pop.AddText(l);
            return l;
        }
        /// <summary>
        /// Adds a single OK button wired to OnClickButtonOK, captioned with localized TEXT_CONFIRM
        /// by default, then lays out and finalizes through End.
        /// </summary>
        public PopBasic EndWithAlert(string s_button_text = null)
        {
            if (s_button_text == null)
                s_button_text = CAText.Get("TEXT_CONFIRM");

            CAButton o = _pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", s_button_text);
            _pop.eventManager.AddEventListener(o, "OnClick", _pop.OnClickButtonOK);
            End();

            return _pop;
        }

        /// <summary>
        /// Adds the cancel button first and the OK button second, wired to OnClickButtonNo and
        /// OnClickButtonYes. Default captions are TEXT_NO and TEXT_YES.
        /// </summary>
        public PopBasic EndWithConfirm(string s_button_text_ok = null, string s_button_text_cancel = null)
        {
            if (s_button_text_ok == null)
                s_button_text_ok = CAText.Get("TEXT_YES");

            if (s_button_text_cancel == null)
                s_button_text_cancel = CAText.Get("TEXT_NO");

            CAButton o_no = _pop.AddButton("UICommon/Button/btn_mid_blue_151x63", s_button_text_cancel);
            _pop.eventManager.AddEventListener(o_no, "OnClick", _pop.OnClickButtonNo);

            o_no = _pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", s_button_text_ok);
            _pop.eventManager.AddEventListener(o_no, "OnClick", _pop.OnClickButtonYes);

            End();

            return _pop;
        }
        /// <summary>
        /// Lays out all collected slots starting at the current contents_bottom, passing the total
        /// slot count as the row size so the first row is centred on up to ten cells. Then it
        /// finalizes the popup and marks it to dispose itself.
        /// </summary>
        protected void End()
        {
            // Despite its name, this holds the vertical position; AddIcon moves it down one row at
            // a time.
            float f_x = _pop.contents_bottom;

            if (_list_slots != null)
            {
                int idx = 0;
		        for (int i = 0, imax = _list_slots.Count; i < imax ; i++)
		        {
			        AddIcon(_list_slots[i], imax, ref f_x, ref idx);
		        }
            }

            _pop.FinalizePop(true);
            // Widens the background to at least 16:9 of its height, capped at 1024, and leaves the
            // height unchanged. A height of 450 gives max(width, 800); a height of 630 would need
            // 1120 and is clamped to 1024.
            _pop.SetBackgroundSize(Mathf.Min(1024, Mathf.Max(_pop.background.width, (int)(_pop.background.height / 9d * 16d))), _pop.background.height);
            _pop.isAutoDispose = true;
        }

        // get PopBasic and detrch from Me. (DO NOT DISPOSE PopBasic inside this method.)
        public PopBasic GetPopupAndDispose()
        {
            var p = _pop;
            Dispose();
            return p;
        }

        /// <summary>
        /// Adds cost icons: base requirements only when bAddBaseRequire is true, then materials,
        /// currencies, and resource sets whose sum is positive. A null req adds nothing. Unlike the
        /// builders above, this returns nothing and cannot be chained.
        /// </summary>
        public void AddIconsServerRequire(CASD_Require req, bool bAddBaseRequire)
        {
            if (req == null)
                return;
            if (bAddBaseRequire)
                AddIconsTIDCount(req.Requires);
            if (req.Materials != null && req.Materials.Count > 0)
                AddIconsTIDCount(req.Materials);
            if (req.Sphere > 0)
                AddIcon(CAItemType.sphere, req.Sphere);
            if (req.Nyang > 0)
                AddIcon(CAItemType.nyang, req.Nyang);
            if (req.Food > 0)
                AddIcon(CAItemType.food, req.Food);
            if (req.rsc != null && req.rsc.sum > 0)
                AddIcon(req.rsc, false);
            if (req.rsc_raw != null && req.rsc_raw.sum > 0)
                AddIcon(req.rsc_raw, true);
        }
    }
}
