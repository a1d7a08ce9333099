/*
 * One scroll list row of the daily gift popup, showing a day label and up to four reward icons.
 * The popup calls Init to store the gift entry and its day offset. SetContents, which overrides
 * the scroll item hook, later reads those two fields to fill the row: it picks the day text,
 * toggles the today marker, trims the items and arranges the icons by count.
 */
using System.Collections.Generic;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI.Service
{
    public class PopDailyGiftLine : GScrollItem
    {
        /// <summary>
        /// Items beyond this count are disposed instead of shown.
        /// </summary>
        private const int MAX_DISPLAY = 4;
        private const float TERM_ICON_2 = 50f;
        /// <summary>
        /// Offset from the icon holder's centre, used for the 2-, 3- and 4-icon layouts.
        /// </summary>
        private const float TERM_ICON_3_4 = 50f;

        public UILabel lb_day;
        public GameObject go_icon_place;
        public UITexture tx_checker;
        public UITexture tx_bg;

        private CA.Service.CASvr_DailyGift.Set _data;
        /// <summary>
        /// 0 means today, 1 means tomorrow, and higher values use the numbered day text.
        /// </summary>
        private int _day_count;

        public void Init(CA.Service.CASvr_DailyGift.Set dgs, int i_cnt)
        {
            _data = dgs;
            _day_count = i_cnt;
        }

        public override void SetContents()
        {
            if (_day_count == 0)
            {
                GNGUI.SetText(lb_day, CAText.Get("TEXT_TODAY"));
            }
            else if (_day_count == 1)
            {
                GNGUI.SetText(lb_day, CAText.Get("TEXT_TOMORROW"));
            }
            else
            {
                GNGUI.SetText(lb_day, CAText.Get("TEXT_DAY_AFTER", _day_count));
            }

            // The checker marks only today's row.
            GUnity.SetActive(tx_checker, _day_count == 0);

            if (_data != null && _data.attach != null)
            {
                List<CAItemSlot> slots = CAItemSlot.GetFromAttach(_data.attach, null);
                // For 6 items, slots 4 and 5 are disposed and set to null, and RemoveAll then
                // drops them, leaving 4.
                for (int i = 0, count = slots.Count; i < count; i++)
                {
                    if (i >= MAX_DISPLAY)
                    {
                        slots[i].Dispose(null);
                        slots[i] = null;
                    }
                }
                slots.RemoveAll(slot => slot == null);

                // Layouts: 1 icon is centred, 2 are stacked vertically, 3 sit as two on top with
                // one below, and 4 form a 2 by 2 grid. An empty list places no icons.
                switch (slots.Count)
                {
                    case 1:
                        AddIcons(slots, 0.8f);
                        break;
                    case 2:
                        AddIcons(slots, 0.7f);
                        GUnity.SetY(slots[0], TERM_ICON_2);
                        GUnity.SetY(slots[1], -TERM_ICON_2);
                        break;
                    case 3:
                        AddIcons(slots, 0.7f);
                        GUnity.SetXY(slots[0], -TERM_ICON_3_4, TERM_ICON_3_4);
                        GUnity.SetXY(slots[1], TERM_ICON_3_4, TERM_ICON_3_4);
                        GUnity.SetY(slots[2], -TERM_ICON_3_4);
                        break;
                    case 4:
                        AddIcons(slots, 0.7f);
                        GUnity.SetXY(slots[0], -TERM_ICON_3_4, TERM_ICON_3_4);
                        GUnity.SetXY(slots[1], TERM_ICON_3_4, TERM_ICON_3_4);
                        GUnity.SetXY(slots[2], -TERM_ICON_3_4, -TERM_ICON_3_4);
                        GUnity.SetXY(slots[3], TERM_ICON_3_4, -TERM_ICON_3_4);
                        break;
                }
            }
        }

        /// <summary>
        /// Parents each slot under the icon holder, sets its scale and calls OnViewArea, skipping
        /// null entries.
        /// </summary>
        private void AddIcons(List<CAItemSlot> arr, float f_size)
        {
            if (arr == null)
            {
                return;
            }

            for (int i = 0, count = arr.Count; i < count; i++)
            {
                CAItemSlot slot = arr[i];
                if (slot == null)
                {
                    continue;
                }

                GUnity.AddChildTo(slot.gameObject, go_icon_place, true, true);
                GUnity.SetScales(slot, f_size);
                slot.OnViewArea();
            }
        }
    }
}
