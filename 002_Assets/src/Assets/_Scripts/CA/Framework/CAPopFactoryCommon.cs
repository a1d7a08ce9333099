/*
 * Concrete popups built on CAPopFactory. Each has a private constructor that fills the popup and a
 * static New that returns the PopBasic and releases the factory. Invasion penalties and
 * undeletable mails are each summed into one total, shown as icons under an alert button. The
 * quest popup sorts a quest's requirements by whether the current haven meets them. It writes a
 * met section and an unmet section containing quest clears, altitude, cooldown and icons. The
 * unmet section can add a button that dispatches a go-to-tech or go-to-build event.
 */
using UnityEngine;

namespace CA.UI
{
    public class PopInvasionPenalty : CAPopFactory
    {
        System.Collections.Generic.List<CA.ServerData.CASD_InvasionPenalty> _data;

        /// <summary>
        /// A null list shows only the title, body text and alert button. Otherwise GetTotal merges
        /// all penalties into one record, and icons follow in the order nyang, food, resources, raw
        /// resources, TID counts, TID ids.
        /// </summary>
        private PopInvasionPenalty(System.Collections.Generic.List<CA.ServerData.CASD_InvasionPenalty> arr_mails)
        {
            _data = arr_mails;
            InitAsPopCommon(CAText.Get("TITLE_INVASION_PENALTY"), CAText.Get("INVASION_PENALTY"), 20);
            if (_data == null)
            {
                EndWithAlert(null);
                return;
            }

            var d = CA.ServerData.CASD_InvasionPenalty.GetTotal(arr_mails);

            int iPh = d.rowCount;
            if (d.Nyang > 0) AddIcon(CAItemType.nyang, d.Nyang);
            if (d.Food > 0) AddIcon(CAItemType.food, d.Food);
            AddIcon(d.rsc, false);
            AddIcon(d.rsc_raw, true);
            // Runs on the totals' TID ids and counts before either list is turned into icons.
            CATIDID.RefreshLosts(d.TidIds, d.TidCounts);
            AddIconsTIDCount(d.TidCounts);
            AddIconsTIDIds(d.TidIds);

            EndWithAlert(null);
        }

        /// <summary>
        /// Reads the popup before Dispose clears _pop, the same steps as GetPopupAndDispose.
        /// </summary>
        public static PopBasic New(System.Collections.Generic.List<CA.ServerData.CASD_InvasionPenalty> arr_mails)
        {
            var p = new PopInvasionPenalty(arr_mails);
            var r = p._pop;
            p.Dispose();
            return r;
        }

        public override void Dispose()
        {
            base.Dispose();
            _data = null;
        }
    }

    public class PopMailCannotDelete : CAPopFactory
    {
        System.Collections.Generic.List<CASvr_Mail> _data;

        /// <summary>
        /// Sums all mail attachments into one CASvr_Attach and shows it as icons. A null list gives
        /// a text-only alert.
        /// </summary>
        private PopMailCannotDelete(System.Collections.Generic.List<CASvr_Mail> arr_mails)
        {
            _data = arr_mails;
            InitAsPopCommon(CAText.Get("TITLE_MAIL_DELETE_FAILED"), CAText.Get("MAIL_DELETE_FAILED"), 20);
            if (_data != null)
            {
                var a = CASvr_Mail.GetTotalAttach(arr_mails);
                AddIconsAttach(a);
            }

            EndWithAlert(null);
        }

        public static PopBasic New(System.Collections.Generic.List<CASvr_Mail> arr_mails)
        {
            var p = new PopMailCannotDelete(arr_mails);
            return p.GetPopupAndDispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            _data = null;
        }
    }

    public class PopQuestCannotStart : CAPopFactory
    {
        /// <summary>
        /// Button ids set on the go-to buttons. OnClickButtonDispatch receives them, so listeners
        /// match on these strings.
        /// </summary>
        public const string EVENT_GOTO_TECH = "OnGoToTech";
        public const string EVENT_GOTO_BUILD = "OnGoToBuild";

        CA.ServerData.CASD_Quest _data;

        /// <summary>
        /// Creates the popup directly with a null body, then adds the condition sections. No slot
        /// goes through AddIcon here, so End lays nothing out; it only finalizes after the OK
        /// button is added.
        /// </summary>
        private PopQuestCannotStart(CA.ServerData.CASD_Quest qd)
        {
            _data = qd;

            string s_title = CAText.Get("MSG_QUEST_CANNOT_START");
            _pop = PopBasic.CreatePopCommon(CAPlay.trans, s_title, null, 20);
            if (_data != null && CAPlay.view_haven != null)
            {
                CAHaven hv = CAPlay.view_haven;
                if (hv == null)
                    return;

                var arrSat = new System.Collections.Generic.List<CATIDCount>();
                var arrUnsat = new System.Collections.Generic.List<CATIDCount>();
                // Each requirement lands in exactly one list, depending on hv.CheckCondition. Both
                // lists then go to AddToConditionsPop, which removes quest entries from them.
                foreach (var tc in _data.require_tid_counts)
                {
                    if (hv.CheckCondition(tc))
                        arrSat.Add(tc);
                    else
                        arrUnsat.Add(tc);
                }

                AddToConditionsPop(true, arrSat);
                // Leaves a 20-unit gap between the met and unmet sections.
                _pop.contents_bottom -= 20;
                AddToConditionsPop(false, arrUnsat);
            }
            CAButton o_ok = _pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", CAText.Get("TEXT_CONFIRM"));
            _pop.eventManager.AddEventListener(o_ok, "OnClick", _pop.OnClickButtonOK);
            End();
        }

        public static PopBasic New(CA.ServerData.CASD_Quest data)
        {
            var p = new PopQuestCannotStart(data);
            return p.GetPopupAndDispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            _data = null;
        }

        /// <summary>
        /// Writes one section in this order: a coloured header, altitude and cooldown lines, one
        /// line per quest-clear requirement, tech and building lines in the unmet section only, and
        /// finally a single row of icons for every remaining entry.
        /// </summary>
        void AddToConditionsPop(bool bOk, System.Collections.Generic.List<CATIDCount> arr_tc)
        {
            if (_data == null)
                return;
            CAHaven hv = CAPlay.view_haven;
            if (hv == null)
                return;

            var l = AddTextToPop(bOk ? CAText.Get("CONDITION_OK") : CAText.Get("CONDITION_NO"));
            l.color = bOk ? new Color32(0x62, 0xde, 0xff, 255) : new Color32(0xff, 0x69, 0x69, 255);

            if (bOk)
            {
                // An altitude bound of 0 or less means no bound. The met section prints the bound
                // text only when the haven's altitude is inside the bounds; the unmet section
                // prints the same text only when it is outside. For min 100, max 300 and altitude
                // 350, the range line appears only under the unmet header.
                if (_data.require_altitude_min > 0 && _data.require_altitude_max > 0)
                {
                    if (hv.Altitude >= _data.require_altitude_min && hv.Altitude <= _data.require_altitude_max)
                        AddTextToPop(CAText.Get("ALTITUDE_RANGE", new object[] {
                            CAG.AltitudeText(_data.require_altitude_min),
                            CAG.AltitudeText(_data.require_altitude_max) }));
                }
                else if (_data.require_altitude_min > 0)
                {
                    if (hv.Altitude >= _data.require_altitude_min)
                        AddTextToPop(CAText.Get("ALTITUDE_MIN", new object[] { CAG.AltitudeText(_data.require_altitude_min) }));
                }
                else if (_data.require_altitude_max > 0)
                {
                    if (hv.Altitude <= _data.require_altitude_max)
                        AddTextToPop(CAText.Get("ALTITUDE_MAX", new object[] { CAG.AltitudeText(_data.require_altitude_max) }));
                }
            }
            else
            {
                if (_data.require_altitude_min > 0 && _data.require_altitude_max > 0)
                {
                    if (hv.Altitude < _data.require_altitude_min || hv.Altitude > _data.require_altitude_max)
                        AddTextToPop(CAText.Get("ALTITUDE_RANGE", new object[] {
                            CAG.AltitudeText(_data.require_altitude_min),
                            CAG.AltitudeText(_data.require_altitude_max) }));
                }
                else if (_data.require_altitude_min > 0)
                {
                    if (hv.Altitude < _data.require_altitude_min)
                        AddTextToPop(CAText.Get("ALTITUDE_MIN", new object[] { CAG.AltitudeText(_data.require_altitude_min) }));
                }
                else if (_data.require_altitude_max > 0)
                {
                    if (hv.Altitude > _data.require_altitude_max)
                        AddTextToPop(CAText.Get("ALTITUDE_MAX", new object[] { CAG.AltitudeText(_data.require_altitude_max) }));
                }

                // While server_time is before the next playable time, shows the remaining seconds
                // formatted by CAG.FormatTime.
                if (CAPlay.server_time < _data.require_NextPlayableDt)
                {
                    int remain = CAPlay.GetRemainSecServerTime(_data.require_NextPlayableDt);
                    AddTextToPop(CAText.Get("TEXT_TIME_REMAIN_QUEST_START", CAG.FormatTime(remain, "99FF00")));
                }
            };

            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet. Every entry with a quest config becomes a text line and is removed from the
            // caller's list. A count above 1 shows COUNT_CLEAR with the count; otherwise
            // TEXT_CLEAR is shown.
            for (int i = arr_tc.Count - 1; i >= 0; i--)
            {
                CATIDCount tc = arr_tc[i];
                CACFG_Quest q = CACFG_Quest.Get(tc.tid);
                if (q == null)
                    continue;
                if (tc.count > 1)
                    AddTextToPop(CAText.Get("TEXT_QUEST") + " '[9999FF]" + q.Name + "[-]' - " + CAText.Get("COUNT_CLEAR", tc.count.ToString()));
                else
                    AddTextToPop(CAText.Get("TEXT_QUEST") + " '[9999FF]" + q.Name + "[-]' " + CAText.Get("TEXT_CLEAR"));
                arr_tc.RemoveAt(i);
            }

            if (!bOk)
            {
                bool bReqTech = false;
                bool bReqBuild = false;
                // Entries matched as research or as buildings stay in the list, so they also
                // appear as icons below.
                for (int i = 0; i < arr_tc.Count; i++)
                {
                    CACFG_Research record = CACFG_Research.Get(arr_tc[i].tid);
                    if (record == null)
                        continue;
                    AddTextToPop(CAText.Get("CONDITION_NEED_TECH", record.Name));
                    bReqTech = true;
                }
                for (int i = 0; i < arr_tc.Count; i++)
                {
                    CACFG_Building record = CACFG_Building.Get(arr_tc[i].tid);
                    if (record == null)
                        continue;
                    AddTextToPop(CAText.Get("CONDITION_NEED_BUILD", record.Name));
                    bReqBuild = true;
                }

                if (bReqTech)
                {
                    CAButton o_goto_tech = _pop.AddButton("UICommon/Button/btn_mid_blue_151x63", CAText.Get("GOTO_TECH"));
                    o_goto_tech.button_id = EVENT_GOTO_TECH;
                    _pop.eventManager.AddEventListener(o_goto_tech, "OnClick", _pop.OnClickButtonDispatch);
                }
                // At most one go-to button is added: the building button appears only when no tech
                // is missing.
                if (bReqBuild && bReqTech == false)
                {
                    CAButton o_goto_build = _pop.AddButton("UICommon/Button/btn_mid_blue_151x63", CAText.Get("GOTO_BUILD"));
                    o_goto_build.button_id = EVENT_GOTO_BUILD;
                    _pop.eventManager.AddEventListener(o_goto_build, "OnClick", _pop.OnClickButtonDispatch);
                }
            }
            // Places the icons in one row with no ten-cell cap, centred on the remaining count and
            // shifted 10 to the right. Four entries give x = -144 and slots at -144, -67, 10 and
            // 87. This method does not lower contents_bottom.
            float SIZE = 77f;
            float x = SIZE * arr_tc.Count / -2f + 10f;
            float y = _pop.contents_bottom;
            for (int i = 0; i < arr_tc.Count; i++)
            {
                var s = CAItemSlot.New(_pop.transform);
                s.SetByTidCount(arr_tc[i]).OnViewArea();
                _pop.AddContents(s.transform, x + i * SIZE, y, SIZE, SIZE, UIWidget.Pivot.Center);
                s.SetScales(0.5f);
            }
        }
    }
}
