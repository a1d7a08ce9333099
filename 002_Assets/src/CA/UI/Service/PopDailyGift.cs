/*
 * Builds the daily gift popup from the user's daily gift list, where entry 0 is today's gift and
 * each later entry is one day further on. When bGet is true, today's items are laid out in a
 * centred row with a staggered scale-up animation, and the scroll list starts from entry 1.
 * Otherwise every entry goes into the scroll list. New returns null instead of a popup when there
 * is no user, no gift data or no entries, so callers must check the result.
 */
using System.Collections.Generic;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using UnityEngine;

namespace CA.UI.Service
{
    public class PopDailyGift : GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/Pop/PopDailyGift";
        /// <summary>
        /// Final scale that today's icons grow to, starting from 0.1.
        /// </summary>
        private const float SCALE_ICON_TODAY = 0.7f;
        /// <summary>
        /// Horizontal spacing between the centres of today's icons.
        /// </summary>
        private const float TERM_ICON_TODAY = 105f;

        public GameObject go_today;
        public GameObject go_line_org;
        public GScrollView list_view;
        public CAButton btn_close;
        public CAButton btn_close_2;
        public GameObject go_recv;
        public UITexture tx_bg;

        public static PopDailyGift New(bool bGet)
        {
            if (CAPlay.user == null || CAPlay.user.daily_gift == null || CAPlay.user.daily_gift.list.Count <= 0)
            {
                return null;
            }

            PopDailyGift popup = GMonoBehaviour.New<PopDailyGift>(PREFAB, CAPlay.trans, null);
            popup.Init(CAPlay.user.daily_gift, bGet);
            return popup;
        }

        public override void Start()
        {
            base.Start();
            eventManager.AddEventListener(btn_close, EVENT_CLICK, new GEvent.EventFunction(ev => { Dispose(null); }));
            eventManager.AddEventListener(btn_close_2, EVENT_CLICK, new GEvent.EventFunction(ev => { Dispose(null); }));
        }

        private void Init(CA.Service.CASvr_DailyGift daily_gift, bool bGet)
        {
            if (tx_bg != null)
            {
                // The background is taller when the today row is shown.
                tx_bg.height = bGet ? 410 : 315;
            }

            GUnity.SetActive(go_today, bGet);
            GUnity.SetActive(go_recv, bGet);

            // Today's reward is shown separately, centred and animated.
            if (bGet && daily_gift.list.Count > 0)
            {
                CA.Service.CASvr_DailyGift.Set today = daily_gift.list[0];
                List<CAItemSlot> slots = CAItemSlot.GetFromAttach(today.attach, null);
                float term = TERM_ICON_TODAY;
                float totalWidth = slots.Count * term;
                // Centres the row. For 3 slots, the total width is 315 and startX is -157.5, so
                // the slot centres land at -105, 0 and 105.
                float startX = totalWidth / -2f;

                for (int i = 0, count = slots.Count; i < count; i++)
                {
                    CAItemSlot slot = slots[i];
                    if (slot == null)
                    {
                        continue;
                    }

                    GUnity.AddChildTo(slot.gameObject, go_today, true, true);
                    GUnity.SetX(slot, startX + i * term + term / 2f);
                    slot.OnViewArea();
                    slot.SetScales(0.1f);
                    // Each icon's delay is i * 5, so the icons pop in one after another from left
                    // to right.
                    GMotion.New(slot, 10, false).SetMotionScales(SCALE_ICON_TODAY, 0f).SetDelay(i * 5);
                }
            }

            // Days are counted from entry 0 even when that entry is kept out of the list. In bGet
            // mode, the first list line therefore gets day count 1 and reads as tomorrow.
            int dayCount = 0;
            for (int i = 0, count = daily_gift.list.Count; i < count; i++)
            {
                if (!(bGet && i == 0))
                {
                    CA.Service.CASvr_DailyGift.Set gift = daily_gift.list[i];
                    // Each line is a clone of the template row.
                    GameObject lineObject = Object.Instantiate<GameObject>(go_line_org);
                    PopDailyGiftLine line = lineObject.GetComponent<PopDailyGiftLine>();
                    if (line == null)
                    {
                        continue;
                    }

                    line.Init(gift, dayCount);
                    list_view.AddLine(line, false);
                }
                dayCount++;
            }

            // The template row is hidden after cloning so that only the clones show.
            GUnity.ActiveOff(go_line_org);
        }
    }
}
