/*
 * Popup that holds one SelectorShipAct for a haven, over a blurred background. New instantiates
 * the prefab under CAPlay.trans and calls Init. Init creates the selector on the first call,
 * reuses it afterwards, and brings it forward and animates it in. The close button steps back
 * through the selector's windows and disposes the popup once the selector is the window returned.
 */
using UnityEngine;
using CaGameLib;
using Zenbenia.Unity;

namespace CA.UI
{
    /// <summary>
    /// 선단 정보
    /// 구석 구석 컨텐츠 접속 관리자
    /// </summary>
    public class PopShipActList : Zenbenia.Unity.GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/Pop/PopShipActList";

        public UILabel lb_title;
        public CAButton btn_close;

        // 배경
        public UITexture tx_bg;

        SelectorShipAct _sel_shipact = null;

        public long Id_Haven { get; set; }
        

        /// <summary>
        /// Always instantiates under CAPlay.trans and calls Init with the given id and mode.
        /// </summary>
        public static PopShipActList New(long l_Id_Haven, SelectorShipAct.MODE md, Transform parent = null, bool bAutoInit = true)
        {
            var pop = Zenbenia.Unity.GMonoBehaviour.New<PopShipActList>(PREFAB, CAPlay.trans);
            pop.Init(l_Id_Haven, md);
            return pop;
        }


        public override void Awake()
        {
            base.Awake();

            CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_fleet_quest_blured.jpg", null, 0, 0);
        }

        /// <summary>
        /// Later calls keep the first selector and only update its haven id. The mode is applied
        /// only when the selector is created.
        /// </summary>
        public void Init(long l_Id_Haven, SelectorShipAct.MODE md)
        {
            Id_Haven = l_Id_Haven;

            // 이곳은 딱 하나를 계속 쓰도록 고쳐 본다.
            if (_sel_shipact == null)
                _sel_shipact = SelectorShipAct.New(Id_Haven, md);
            _sel_shipact.Id_Haven = l_Id_Haven;
            _sel_shipact.BringForward(true);
            _sel_shipact.StartAppear(true);

            // 이벤트 등록.
            eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
        }

        /// <summary>
        /// Compares the window that OnBackbutton returns with the selector. If they differ, the
        /// selector is animated in again and the title reset to the quest title; if they are the
        /// same, the popup is disposed.
        /// </summary>
        public void OnClickClose(Zenbenia.Unity.GEvent evt = null)
        {
            if (_sel_shipact != null)
            {
                var parentWindow = _sel_shipact.OnBackbutton();

                if (parentWindow != _sel_shipact)
                {
                    if(_sel_shipact != null)
                        _sel_shipact.StartAppear();
                    Zenbenia.Unity.GNGUI.SetText(lb_title, CAText.Get("POP_TITLE_QUEST"));
                }
                else
                {
                    Dispose();
                }
            }
            else
            {
                Dispose();
            }
        }
    }
}
