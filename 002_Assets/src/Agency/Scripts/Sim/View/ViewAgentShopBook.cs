/*
 * Fills a scroll list with one line per agent shop preview. Init takes the list and adds the
 * entries that carry an open or close date first, then the rest, keeping their relative order
 * within each group. Start wires both the close and back buttons to Dispose, so either one removes
 * the whole view.
 */
using System.Collections.Generic;
using System.Linq;
using Zenbenia.Unity;
using CA.ServerData;
using UnityEngine;

namespace CA.UI
{
    public class ViewAgentShopBook : GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/View/ViewAgentShopBook";

        #region inspector
        public CAButton btn_close;

        // - 에이전트 목록
        public GScrollView list_dp; // contents

        // - 돌아가기
        public CAButton btn_back;
        #endregion

        #region pub
        public ViewAgentShopBook()
            : base()
        {
        }
        #endregion

        public override void Start()
        {
            base.Start();

            eventManager.AddEventListener(btn_close, EVENT_CLICK, (e) => { Dispose(); });
            eventManager.AddEventListener(btn_back, EVENT_CLICK, (e) => { Dispose(); });

            if (btn_back != null)
            {
                btn_back.EnableButtonMode(100, 100);
            }
        }

        public void Init(List<CASD_AgentShopPreview> arr)
        {
            // A null list returns at once and leaves the scroll view empty.
            if (arr == null)
            {
                return;
            }

            // Copying first means the Remove calls below change only this local list and not the
            // caller's.
            arr = arr.ToList();
            List<CASD_AgentShopPreview> arr_special = arr.FindAll(asp => { return asp.OpenDateTime_has || asp.CloseDateTime_has; });
            // For example, [A, B(open date), C, D(close date)] produces lines B, D, A, C.
            foreach (CASD_AgentShopPreview asp in arr_special)
            {
                arr.Remove(asp);
                AddLine(asp);
            }

            foreach (CASD_AgentShopPreview asp in arr)
            {
                AddLine(asp);
            }
        }

        #region private

        // - data
        private void AddLine(CASD_AgentShopPreview asp)
        {
            // Set only stores the preview on the new line; the line's SetContents reads it later
            // to fill the labels.
            ViewAgentShopBookLine item = New<ViewAgentShopBookLine>(ViewAgentShopBookLine.PREFAB);
            item.Set(asp);

            list_dp.AddLine(item);
        }

        #endregion
    }
}
