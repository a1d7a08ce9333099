/*
 * Builds the scrolling list of jobs for one haven. RefreshList gathers actings, haven works and
 * transports according to mode, then filters them by mode and by completion. It sorts completed
 * jobs first and adds one SelectorJobLine per job. Awake subscribes to three user change events,
 * and each handler redraws without moving the scroll only when the current mode shows that kind of
 * job. Init sets the haven, mode and filter that RefreshList reads, and CreateListView must have
 * made list_view, or RefreshList returns at once.
 */
using CaGameLib;
using Zenbenia;
using Zenbenia.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace CA.UI
{
    /// <summary>
    /// 일의 리스트
    /// </summary>
    public class ViewListJob : CAUIViewList
    {
        /// <summary>
        /// Modes fall into acting, transport and work groups, and every switch below tests these
        /// groups. A new value needs a case in RefreshList's gathering switch, or it gathers
        /// nothing for that mode.
        /// </summary>
        public enum LIST_MODE
        {
            all,
            acting_all,
            acting_dispatch,//파견
            acting_hunt,//사냥
            transport,//보급
            work_all,
            work_build,//건축
            work_forge,//제작
            work_workshop,//공방
            work_shipyard,//조선
            work_hospital,//의료원
            medical,//격리실
        }

        /// <summary>
        /// 리스트가 표시할 게임 모드
        /// </summary>
        public LIST_MODE mode;
        /// <summary>
        /// 완료된 것만 표시 여부
        /// </summary>
        public bool isOnlyComplete;

        /// <summary>
        /// 거점 아이디
        /// </summary>
        public long Id_Haven { get; set; }
        /// <summary>
        /// Holds every line added by AddLine since the last ClearLines.
        /// </summary>
        List<SelectorJobLine> _lines = new List<SelectorJobLine>();

        public ViewListJob() { }

        public override void Awake()
        {
            base.Awake();
            // The three listeners are registered on CAPlay.user, so updates are pushed to the list
            // and it does not poll.
            eventManager.AddEventListener(CAPlay.user, "OnOperateActingChangeList", OnActingChangeList);
            eventManager.AddEventListener(CAPlay.user, "OnOperateTransportChangeList", OnTransportChangeList);
            eventManager.AddEventListener(CAPlay.user, "OnOperateWorkChangeList", OnWorkChangeList);
        }

        /// <summary>
        /// 보급 정보가 변경되면 리스트에 반영
        /// </summary>
        /// <param name="evt"></param>
        void OnTransportChangeList(GEvent evt)
        {
            // Work and medical lists hold no transports, so only the other modes redraw: all, the
            // acting modes and transport. Passing false keeps the current scroll.
            switch (mode)
            {
                case LIST_MODE.work_all:
                case LIST_MODE.work_build:
                case LIST_MODE.work_forge:
                case LIST_MODE.work_workshop:
                case LIST_MODE.work_shipyard:
                case LIST_MODE.work_hospital:
                case LIST_MODE.medical:
                    break;
                default:
                    RefreshList(false);
                    break;
            }
        }
        /// <summary>
        /// 행동수치가 변경되면 리스트에 반영
        /// </summary>
        /// <param name="evt"></param>
        void OnActingChangeList(GEvent evt)
        {
            // Same split as the transport handler, so an acting change also redraws the transport
            // list and a transport change redraws the acting lists.
            switch (mode)
            {
                case LIST_MODE.work_all:
                case LIST_MODE.work_build:
                case LIST_MODE.work_forge:
                case LIST_MODE.work_workshop:
                case LIST_MODE.work_shipyard:
                case LIST_MODE.work_hospital:
                case LIST_MODE.medical:
                    break;
                default:
                    RefreshList(false);
                    break;
            }
        }
        /// <summary>
        /// 작업시설 정보가 변경되면 리스트에 반영
        /// </summary>
        /// <param name="evt"></param>
        void OnWorkChangeList(GEvent evt)
        {
            CAHaven haven = evt.GetValue<CAHaven>();
            // Only work changes are checked against this list's haven; the acting and transport
            // handlers redraw for any haven.
            if (haven == null || haven.Id != Id_Haven) return;
            switch (mode)
            {
                case LIST_MODE.acting_all:
                case LIST_MODE.acting_dispatch:
                case LIST_MODE.acting_hunt:
                case LIST_MODE.transport:
                    break;
                default:
                    RefreshList(false);
                    break;
            }
        }

        /// <summary>
        /// 리스트 초기화
        /// </summary>
        /// <param name="l_id_haven">거점 아이디</param>
        /// <param name="md">리스트 타입</param>
        /// <param name="bIsOnlyComplete">완료된 것만 표시</param>
        public void Init(long l_id_haven, LIST_MODE md, bool bIsOnlyComplete)
        {
            Id_Haven = l_id_haven;
            mode = md;
            isOnlyComplete = bIsOnlyComplete;
        }


        /// <summary>
        /// 리스트 뷰 생성
        /// </summary>
        public override void CreateListView()
        {
            if (list_view == null)
            {
                list_view = gameObject.AddComponent<GScrollView>();
                // Cell size is set only when this method creates the view; a view that already
                // exists keeps its own size.
                list_view.CellWidth = 80;
                list_view.CellHeight = 80;
            }
        }


        /// <summary>
        /// 리스트 비우기. 이벤트 리스너 있을 때 주의해서 사용해야 함.
        /// </summary>
        public override void ClearLines()
        {
            base.ClearLines();
            // Clears the line references; the line objects themselves are removed by
            // base.ClearLines.
            if (_lines != null)
                _lines.Clear();
        }


        /// <summary>
        /// 리스트 갱신
        /// </summary>
        /// <param name="bRefreshPosition">리스트 스크롤 위치를 위로 초기화할지 여부</param>
        public void RefreshList(bool bRefreshPosition = true)
        {
            if (list_view == null)
                return;

            // The scroll position is read before ClearLines so that it can be restored after the
            // new lines are added.
            float f_scroll_now = list_view.current_position;
            ClearLines();

            //일 정보 구하기
            CAHaven haven = CAPlay.GetHaven(Id_Haven);
            // With an unknown haven the method returns after clearing, so the list is left empty.
            if (haven == null) return;
            List<CAOperate> arr_operate = new List<CAOperate>();
            switch(mode)
            {
                case LIST_MODE.all:
                    {
                        List<CAOP_Acting> opActings = CAPlay.user.GetActings(Id_Haven);
                        for (int i = 0, iMax = opActings.Count; i < iMax; i++)
                            arr_operate.Add(opActings[i]);
                        for (int i = 0, iMax = haven.op_works.Count; i < iMax; i++)
                            arr_operate.Add(haven.op_works[i]);
                        // Transports come from the user's whole transport list, while actings and
                        // works are limited to Id_Haven.
                        List<CAOP_Transport> opTransports = CAPlay.user.operate_transport;
                        for (int i = 0, iMax = opTransports.Count;i<iMax;i++)
                            arr_operate.Add(opTransports[i]);
                    }
                    break;
                case LIST_MODE.transport:
                    {
                        List<CAOP_Transport> opTransports = CAPlay.user.operate_transport;
                        for (int i = 0, iMax = opTransports.Count; i < iMax; i++)
                            arr_operate.Add(opTransports[i]);
                    }
                    break;
                case LIST_MODE.acting_all:
                case LIST_MODE.acting_dispatch:
                case LIST_MODE.acting_hunt:
                    {
                        List<CAOP_Acting> opActings = CAPlay.user.GetActings(Id_Haven);
                        for (int i = 0, iMax = opActings.Count; i < iMax; i++)
                            arr_operate.Add(opActings[i]);
                    }
                    break;
                case LIST_MODE.work_all:
                case LIST_MODE.work_build:
                case LIST_MODE.work_forge:
                case LIST_MODE.work_workshop:
                case LIST_MODE.work_shipyard:
                case LIST_MODE.work_hospital:
                case LIST_MODE.medical:
                    for (int i = 0, iMax = haven.op_works.Count; i < iMax; i++)
                        arr_operate.Add(haven.op_works[i]);
                    break;
            }

            // 필터
            switch (mode)
            {
                case LIST_MODE.all: break;
                case LIST_MODE.acting_all: break;
                // Each mode's RemoveAll drops only objects of the type it tests and keeps other
                // types. In these modes only that type was gathered, so the result holds only the
                // chosen kind.
                case LIST_MODE.acting_dispatch: arr_operate.RemoveAll((op) => { return (op is CAOP_Acting) && (((CAOP_Acting)op).ActType != CONSTANT.ACT_TYPE.DISPATCH); }); break;
                case LIST_MODE.acting_hunt: arr_operate.RemoveAll((op) => { return (op is CAOP_Acting) && (((CAOP_Acting)op).ActType != CONSTANT.ACT_TYPE.HUNTING); }); break;

                case LIST_MODE.work_all: break;
                case LIST_MODE.work_build: arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (((CAOP_Work)op).WorkerType != CONSTANT.WORKER_TYPE.BUILDER); }); break;
                case LIST_MODE.work_forge: arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (((CAOP_Work)op).WorkerType != CONSTANT.WORKER_TYPE.FORGE); }); break;
                case LIST_MODE.work_workshop: arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (((CAOP_Work)op).WorkerType != CONSTANT.WORKER_TYPE.WORKSHOP); }); break;
                case LIST_MODE.work_shipyard: arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (((CAOP_Work)op).WorkerType != CONSTANT.WORKER_TYPE.DOCKYARD); }); break;
                case LIST_MODE.work_hospital: arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (((CAOP_Work)op).WorkerType != CONSTANT.WORKER_TYPE.HOSPITAL); }); break;
                // Medical keeps only works flagged isAgentMedical.
                case LIST_MODE.medical: arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (!((CAOP_Work)op).isAgentMedical); }); break;
            }
            // Every other mode, including all, work_all and work_hospital, drops medically flagged
            // works, so those works appear only in the medical list.
            if (mode != LIST_MODE.medical)
                arr_operate.RemoveAll((op) => { return (op is CAOP_Work) && (((CAOP_Work)op).isAgentMedical); });

            if (isOnlyComplete)
                arr_operate.RemoveAll((op) => { return op.isComplete == false; });

            // The comparer only separates completed from incomplete jobs. For example, flags
            // [false, true, false] put the completed job first. List.Sort is not stable, so the
            // order inside each group may differ from the gathered order.
            arr_operate.Sort((s1, s2) =>
            {
                if (s1.isComplete != s2.isComplete)
                    return s1.isComplete ? -1 : 1;

                return 0;
            });


            // The prefab is loaded once per refresh and handed to each AddLine call.
            GameObject obj_line_original = Resources.Load("Scenes/Sim/Selector/SelectorJobLine") as GameObject;
            for (int i = 0, iMax = arr_operate.Count; i < iMax; i++)
                AddLine(obj_line_original, arr_operate[i]);

            #region 스크롤 위치

            if (bRefreshPosition)
                list_view.ResetPosition(false);
            else
                list_view.current_position = f_scroll_now;

            #endregion

            // The empty-list label shows when the view ends up with no lines.
            GUnity.SetActive(lb_no_list, list_view.CountLine <= 0);
        }
        /// <summary>
        /// 리스트 뷰에 줄 추가
        /// </summary>
        /// <param name="obj_line_original"></param>
        /// <param name="job"></param>
        void AddLine(GameObject obj_line_original, CAOperate job)
        {
            // Each line is created under the list view's transform, registered with the view,
            // scaled to this list's lineScale, given its job, and then tracked in _lines.
            SelectorJobLine line = Instantiate<SelectorJobLine>(obj_line_original, list_view.transform);
            list_view.AddLine(line);
            line.SetScales(this.lineScale);
            line.SetJob(job);
            _lines.Add(line);
        }
    }
}
