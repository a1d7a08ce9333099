/*
 * Builds the scrollable grid of item slots used wherever items are chosen. RefreshList clears the
 * grid and picks items by mode from the haven given by Id_Haven, from the user's own items, or
 * from both. It then drops excluded items and adds a slot per item through the AddLine overloads;
 * resources, cocoons and currency get slots by type and count. Clicks on slots become select or
 * click events carrying the item, cocoon or resource type. Listeners added in Awake rebuild the
 * list when item lists change, and rebuild cocoon lists when work changes. A shared equipment sort
 * order, which a linked select box can change, orders equipment lists.
 */
namespace CA.UI
{
    using Zenbenia;
    using Zenbenia.Unity;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// 아이템을 보여주는 모든 리스트..
    /// </summary>
    public class ViewListItem : CAUIViewList
    {
        /// <summary>
        /// 모드
        /// </summary>
        public enum LIST_MODE
        {
            /// <summary>
            /// 전체 아이템
            /// </summary>
            all,
            /// <summary>
            /// 모든 아이템 + 사용형 유저아이템
            /// </summary>
            all_with_user_use,
            /// <summary>
            /// 사용형 유저 아이템
            /// </summary>
            use,
            /// <summary>
            /// 캐논
            /// </summary>
            canon,
            /// <summary>
            /// 장비 아이템
            /// </summary>
            equip,
            /// <summary>
            /// 재료 아이템
            /// </summary>
            material,
            /// <summary>
            /// 에이전트에게 사용가능한 아이템
            /// </summary>
            use_agent,
            /// <summary>
            /// 장착가능한 장비 리스트 색 표기로 내림차등
            /// </summary>
            equip_to_agent,
            /// <summary>
            /// 유저 전용 아이템
            /// </summary>
            all_user,
            /// <summary>
            /// 코쿤
            /// </summary>
            cocoon,
            /// <summary>
            /// 함선 피로도 감소 아이템
            /// </summary>
            ship_fatigue,
            /// <summary>
            /// 던지기용 아이템 리스트
            /// </summary>
            item_throw,
            /// <summary>
            /// 글라디아
            /// </summary>
            gladia,
            /// <summary>
            /// 글라디아 셋팅 리스트
            /// </summary>
            gladia_set,
            /// <summary>
            /// Has no item case; RefreshList gives it only the haven's positive resources, Nyang
            /// and Food.
            /// </summary>
            send_friend,
        }

        /// <summary>
        /// SELECT events are sent for plain clicks and for the second click of a double-click
        /// selection; CLICK events are sent for the first click that selects a slot, see
        /// OnClickLine.
        /// </summary>
        public const string EVENT_SELECT_GLADIA = "OnSelectGladia";
        public const string EVENT_SELECT_ITEM = "OnSelectItem";
        public const string EVENT_SELECT_COCOON = "OnSelectCocoon";
        public const string EVENT_SELECT_POINT = "OnSelectPoint";
        public const string EVENT_CLICK_GLADIA = "OnClickGladia";
        public const string EVENT_CLICK_ITEM = "OnClickItem";
        public const string EVENT_CLICK_COCOON = "OnClickCocoon";
        public const string EVENT_CLICK_POINT = "OnClickPoint";

        /// <summary>
        /// 컨텍스트 사용일 때 바로 사용 할 것인가
        /// </summary>
        public bool isContextEquipDirect;

        /// <summary>
        /// 표시하지 않을 아이템 tid
        /// </summary>
        private List<string> _list_tid_exception;

        /// <summary>
        /// 표시 하지 않을 아이템들
        /// </summary>
        private List<CAUO_Item> _list_exception;

        /// <summary>
        /// 리스트에 표시할 아이템의 TID.. 특정할 아이템만 표시 하고 싶을 때
        /// </summary>
        private string _tid_only;

        /// <summary>
        /// 아이템 리스트에서 업그레이드(OP_Upgrade.agentTarget)으로 사용중인 경우
        /// </summary>
        public bool isExceptUpgrading;

        /// <summary>
        /// 장비 정렬 선택 박스
        /// </summary>
        private CASelectboxEquipSort _sort_equip;

        /// <summary>
        /// 장비 정렬 방식
        /// </summary>
        private static EquipSort _type_sort_equip = EquipSort.SCORE;

        /// <summary>
        /// 슬롯들.
        /// </summary>
        private List<CAItemSlot> item_slots = new List<CAItemSlot>();

        /// <summary>
        /// 소유자 에이전트를 출력할 것인가
        /// </summary>
        public bool isDisplayEquipOwnerAgent = true;

        /// <summary>
        /// 장비만 강제 출력
        /// </summary>
        private List<CAUO_Item_Equip> _list_equips_forced;

        /// <summary>
        /// Backs isViewButton; each new slot copies it in AddLine, so a change affects only slots
        /// added afterwards.
        /// </summary>
        private bool _isViewLineButton = true;

        /// <summary>
        /// 아이템 우클릭시 보조 기능(퀵셀, 퀵콤바인 등) 사용할 것인가
        /// </summary>
        public bool isUseSubButtonContext = true;

        /// <summary>
        /// 생성자
        /// </summary>
        private ViewListItem()
        {

        }

        /// <summary>
        /// 모드
        /// </summary>
        public LIST_MODE mode { get; set; }
        /// <summary>
        /// 아이템 소유자
        /// </summary>
        public long Id_Haven { get; set; }
        /// <summary>
        /// 아이템 소유 에이전트
        /// </summary>
        public long Id_agent { get; set; }

        /// <summary>
        /// 라인 버튼 보기
        /// </summary>
        public bool isViewButton
        {
            get { return this._isViewLineButton; }
            set { this._isViewLineButton = value; }
        }

        /// <summary>
        /// 장비 리스트 정렬 방식
        /// </summary>
        public EquipSort type_sort_equip
        {
            get
            {
                // The order lives in a static field, so it is shared by every item list and kept
                // between lists.
                return _type_sort_equip;
            }
            set
            {
                // Setting it rebuilds only this list and keeps its scroll position; other lists
                // pick up the new order on their next refresh.
                ViewListItem._type_sort_equip = value;
                this.RefreshList(false);
            }
        }

        /// <summary>
        /// 소멸자
        /// </summary>
        /// <param name="evtm"></param>
        public override void Dispose(EventManager evtm = null)
        {
            //풀에 넣기
            CAItemSlot.GatherToPool(this);
            //라인 삭제
            if (this.item_slots != null)
            {
                // Slots go back to the pool just above, before item_slots is cleared; the slot and
                // exception lists are then set to null.
                this.item_slots.Clear();
            }
            this.item_slots = null;

            //표시 비대상 삭제
            if (this._list_tid_exception != null)
            {
                this._list_tid_exception.Clear();
            }
            this._list_tid_exception = null;

            //제외 아이템 삭제
            if (this._list_exception != null)
            {
                this._list_exception.Clear();
            }
            this._list_exception = null;
            // The base disposal runs last, after this class has released its own lists.
            base.Dispose(evtm);
        }

        #region 이벤트 핸들러
        /// <summary>
        /// 초기화
        /// </summary>
        public override void Awake()
        {
            // After base setup, three listeners on the user object keep the list current: user
            // item changes, haven item changes and work changes, each handled below.
            base.Awake();
            //아이템 추가 이벤트
            eventManager.AddEventListener(CAPlay.user, "OnUserItemChangeList", OnUserItemAdd);
            //아이템 추가 이벤트
            eventManager.AddEventListener(CAPlay.user, "OnItemChangeList", OnItemAdd);
            //작업 리스타트
            eventManager.AddEventListener(CAPlay.user, "OnOperateWorkChangeList", OnWorkChangeList);
        }
        #endregion


        #region 컴포넌트 함수
        /// <summary>
        /// 정렬용 콤보 박스를 연동 시킨다.
        /// </summary>
        /// <param name="sort_equip"></param>
        public void LinkEquipSort(CASelectboxEquipSort sort_equip)
        {
            // Null unlinks the box. Otherwise the box is set to the current shared order, and its
            // OnChange sets type_sort_equip, which refreshes this list.
            this._sort_equip = sort_equip;
            if (this._sort_equip != null)
            {
                this._sort_equip.type_selected = this.type_sort_equip;

                //선택시 리스트 새로고침
                eventManager.AddEventListener(sort_equip, "OnChange", (e) =>
                {
                    this.type_sort_equip = e.GetValue<EquipSort>();
                });
            }
        }

        /// <summary>
        /// TID 하나만 표시 하고 싶을 때
        /// </summary>
        /// <param name="s_Tid"></param>
        public void SetTidOnly(string s_Tid)
        {
            // Null or an empty string turns the filter off; otherwise only items with exactly this
            // Tid remain after the next refresh.
            this._tid_only = s_Tid;
        }

        /// <summary>
        /// 표시 하지 않도록 TID 등록
        /// </summary>
        /// <param name="s_Tid"></param>
        public void AddExceptionItem(string s_Tid)
        {
            // The list is created on first use; duplicates are allowed, since matching only tests
            // whether a Tid is present.
            if (this._list_tid_exception == null)
            {
                this._list_tid_exception = new List<string>();
            }
            this._list_tid_exception.Add(s_Tid);
        }

        /// <summary>
        /// 표시 하지 않도록 아이템 등록
        /// </summary>
        /// <param name="it"></param>
        public void AddExceptionItem(CAUO_Item it)
        {
            // Items are later matched by haven id, id and config type, not by reference, so
            // another object for the same item is also hidden.
            if (this._list_exception == null)
            {
                this._list_exception = new List<CAUO_Item>();
            }
            this._list_exception.Add(it);
        }

        /// <summary>
        /// 표시하지 않도록 설정된 내용 리셋
        /// </summary>
        public void ClearExceptionItem()
        {
            // Only clears the lists; the next RefreshList shows the items again. The single-Tid
            // filter is not reset here.
            if (this._list_tid_exception != null)
            {
                this._list_tid_exception.Clear();
            }
            if (this._list_exception != null)
            {
                this._list_exception.Clear();
            }
        }
        #endregion

        #region CAUIViewList

        /// <summary>
        /// 리스트 뷰 생성
        /// </summary>
        public override void CreateListView()
        {
            //이 리스트를 관리하는 GScrollView를 생성
            if (this.list_view == null)
            {
                // The scroll view is added once and reused; cells are 134 by 134.
                this.list_view = this.gameObject.AddComponent<GScrollView>();
                this.list_view.CellWidth  = 134;
                this.list_view.CellHeight = 134;
            }
        }

        /// <summary>
        /// 리스트 라인 비우기
        /// </summary>
        public override void ClearLines()
        {
            // When pooling is on, each slot is moved to the pool and taken out of the view first.
            // Walking from the end keeps the indices of unvisited lines valid while lines are
            // removed.
            if (CAItemSlot.IS_USE_POOL == true)
            {
                for (int i = this.list_view.lines.Count - 1; i >= 0; --i)
                {
                    var line = this.list_view.GetLineAt(i);
                    if (line != null && line is CAItemSlot)
                    {
                        CAItemSlot l = (CAItemSlot)line;
                        //풀에 넣기
                        CAItemSlot.AddToPool(l);
                        //리스트 라인에서 삭제 하기
                        this.list_view.RemoveLine(line, false, false);
                    }
                }
            }
            // item_slots is cleared after the base clear so it keeps mirroring the lines in the
            // view.
            base.ClearLines();
            if (this.item_slots != null)
            {
                this.item_slots.Clear();
            }
        }

        /// <summary>
        /// 라인 삭제
        /// </summary>
        /// <param name="cs"></param>
        public void RemoveLine(CAItemSlot cs)
        {
            // Removes the slot from both the view and item_slots so the two stay in step.
            if (this.list_view != null)
            {
                this.list_view.RemoveLine(cs, false, false);
            }
            if (this.item_slots != null)
            {
                this.item_slots.Remove(cs);
            }
        }

        /// <summary>
        /// 리스트 새로고침
        /// </summary>
        public void RefreshList(bool bRefreshPosition = true)
        {
            if (this.list_view == null)
            {
                return;
            }
            // The scroll position is read before the lines are cleared, so it can be restored when
            // bRefreshPosition is false.
            float current_position = this.list_view.current_position;
            this.ClearLines();

            // A forced equipment list set by RefreshByList replaces mode-based selection.
            // RefreshByList then resets the scroll position, because it calls OnRefreshList with
            // its defaults.
            if (this._list_equips_forced != null)
            {
                this.RefreshByList(this._list_equips_forced);
                return;
            }
            // Runs before the haven check, so the sort box follows the mode even when the list
            // ends up empty.
            GUnity.SetActive(this._sort_equip, (mode == LIST_MODE.equip || mode == LIST_MODE.equip_to_agent || mode == LIST_MODE.gladia || mode == LIST_MODE.gladia_set));
            // An Id_Haven of zero or less means no haven; every mode except all_user needs one, so
            // the list stays empty without it.
            CAHaven hv = (Id_Haven > 0) ? CAPlay.GetHaven(Id_Haven) : null;
            if (mode != LIST_MODE.all_user && hv == null)
            {
                return;
            }
            // Cocoon mode lists only cocoon stacks and skips all the item filters below.
            if (mode == LIST_MODE.cocoon)
            {
                this.AddLinesCocoon();
            }
            else
            {
                // The agent is looked up only when Id_agent is positive, and it is used by the
                // agent-based modes.
                CAUO_Agent ag = (Id_agent > 0) ? CAPlay.GetAgent(Id_agent, Id_Haven) : null;

                List<CAUO_Item> items_checked = null;
                // Items in items_uncheck are shown after the checked ones, disabled, and are not
                // passed through the exclusion filters.
                List<CAUO_Item> items_uncheck = new List<CAUO_Item>();

                // 모드에 따라서 보여줄 아이템을 출력
                switch (mode)
                {
                    case LIST_MODE.all_user:
                        // all_user reads only the user's own items and does not need a haven.
                        items_checked = CAPlay.user.items_user.ToList();
                        break;
                    case LIST_MODE.all:
                        items_checked = hv.items.ToList();
                        break;

                    case LIST_MODE.all_with_user_use:
                        // 사용형 아이템만.
                        List<CAUO_Item> items_user_avalible = CAPlay.user.items_user.FindAll((itu) =>
                        {
                            // A user item qualifies only if it has a config and it builds a
                            // wonder, needs no target, or restores ship fatigue. User items come
                            // before haven items in the result.
                            if (itu.config_item == null) return false;
                            // 도시를 짓는 타입은..
                            if (itu.config_item.BuildWhenUse != null && itu.config_item.BuildWhenUse.IsWonder) return true;
                            //NONE 타겟도 유저 대상 아이템이면..
                            if (itu.config_item.isUseNoneTarget) return true;
                            //함선 피로도 회복은 유저 대상으로.
                            if (itu.config_item.UseType == "shipFatigue") return true;
                            return false;
                        });
                        List<CAUO_Item> items_haven = hv.items.ToList();
                        items_checked = new List<CAUO_Item>();
                        if (items_user_avalible != null && items_user_avalible.Count > 0)
                        {
                            items_checked.AddRange(items_user_avalible);
                        }
                        if (items_haven != null && items_haven.Count > 0)
                        {
                            items_checked.AddRange(items_haven);
                        }
                        break;

                    case LIST_MODE.item_throw:
                        items_checked = hv.items.ToList();
                        break;
                    case LIST_MODE.canon:
                        // These modes take the haven's items of one config type; equip mode is
                        // then sorted by the shared order.
                        items_checked = hv.GetItems(CACFG.Type.item_canon);
                        break;
                    case LIST_MODE.equip:
                        items_checked = hv.GetItems(CACFG.Type.item_equip);
                        SortEquipList(items_checked);
                        break;

                    case LIST_MODE.material:
                        items_checked = hv.GetItems(CACFG.Type.item_material);
                        break;

                    case LIST_MODE.use:
                        items_checked = hv.GetItems(CACFG.Type.item_use);
                        break;

                    case LIST_MODE.ship_fatigue:
                        // Ship fatigue lists user items first, then haven items; use_agent lists
                        // haven items first, then user items.
                        items_checked = CAPlay.user.items_user.FindAll((it) => it.isUseShipFatigue);
                        items_checked.AddRange(hv.items.FindAll((it) => it.isUseShipFatigue));
                        break;

                    case LIST_MODE.use_agent:
                        items_checked = hv.items.FindAll((it) => it.CheckAgentUseable(ag));
                        items_checked.AddRange(CAPlay.user.items_user.FindAll((it) => it.CheckAgentUseable(ag)));
                        break;

                    case LIST_MODE.equip_to_agent:
                        items_checked = new List<CAUO_Item>();
                        // Equipment the agent can equip goes to the checked list and the rest to
                        // the disabled list. Each part is sorted separately, so enabled slots
                        // always come first.
                        List<CAUO_Item> items = hv.items.FindAll((it) => it.config_type == CACFG.Type.item_equip);
                        for (int i = 0, n = items.Count; i < n; ++i)
                        {
                            CAUO_Item it = items[i];
                            if (!(it is CAUO_Item_Equip))
                            {
                                continue;
                            }
                            if (it.CheckAgentEquipable(ag))
                            {
                                items_checked.Add(it);
                            }
                            else
                            {
                                items_uncheck.Add(it);
                            }
                        }
                        SortEquipList(items_checked);
                        SortEquipList(items_uncheck);
                        break;

                    case LIST_MODE.gladia:
                        items_checked = new List<CAUO_Item>();
                        // Every gladia of the haven is listed, unsorted and without an agent
                        // check.
                        foreach (CAUO_Gladia gladia in hv.gladias)
                        {
                            items_checked.Add(gladia);
                        }
                        break;
                    case LIST_MODE.gladia_set:
                        items_checked = new List<CAUO_Item>();
                        // Works like equip_to_agent but over the haven's gladias, split by whether
                        // the agent can equip them.
                        for (int i = 0, n = hv.gladias.Count; i < n; ++i)
                        {
                            CAUO_Item it = hv.gladias[i];
                            if (!(it is CAUO_Gladia))
                            {
                                continue;
                            }
                            if (it.CheckAgentEquipable(ag))
                            {
                                items_checked.Add(it);
                            }
                            else
                            {
                                items_uncheck.Add(it);
                            }
                        }
                        SortEquipList(items_checked);
                        SortEquipList(items_uncheck);
                        break;
                }

                // 표시 대상이 아닌 아이템 리스트에서 제거 함.
                if (items_checked != null && this._list_tid_exception != null)
                {
                    // Filters run in this order on the checked list only: registered Tids,
                    // registered items, the single-Tid filter, then items under upgrade or release
                    // work in the haven.
                    items_checked.RemoveAll((it) => this._list_tid_exception.IndexOf(it.Tid) >= 0);
                }
                // 표시 대상이 아닌 아이템 리스트에서 제거 함.
                if (items_checked != null && this._list_exception != null)
                {
                    // Example: an exception with Id_Haven 5, Id 12 and the same config type
                    // removes item 5/12 even when it is a different object.
                    items_checked.RemoveAll((it) => this._list_exception.Find((ite) => ite.Id_Haven == it.Id_Haven && ite.Id == it.Id && ite.config_type == it.config_type) != null);
                }

                // 설정된 특정 아이템만 표시 할 것
                if (items_checked != null && !string.IsNullOrEmpty(this._tid_only))
                {
                    items_checked.RemoveAll((it) => it.Tid != this._tid_only);
                }

                // 리스트에서 업그레이드 중인 아이템을 제외?
                if (items_checked != null && this.isExceptUpgrading)
                {
                    items_checked.RemoveAll((it) => hv.GetWorkUpgradeOrRelease(it) != null);
                }

                if (items_checked != null && items_checked.Count > 0)
                {
                    foreach (var it in items_checked)
                    {
                        this.AddLine(it);
                    }
                }

                if (items_uncheck != null && items_uncheck.Count > 0)
                {
                    foreach (var it in items_uncheck)
                    {
                        CAItemSlot line = this.AddLine(it);
                        // Disabled lines come from items_uncheck, which only equip_to_agent and
                        // gladia_set fill.
                        line.SetDisabled(true);
                    }
                }

                // Throwable lists add cocoon stacks and then raw resources with positive amounts,
                // after the items.
                if (mode == LIST_MODE.item_throw)
                {
                    this.AddLinesCocoon();
                }

                if (mode == LIST_MODE.item_throw)
                {
                    if (hv.rsc_Raw.A > 0)
                    {
                        this.AddLine(CAItemType.rscA_raw, hv.rsc_Raw.A);
                    }
                    if (hv.rsc_Raw.B > 0)
                    {
                        this.AddLine(CAItemType.rscB_raw, hv.rsc_Raw.B);
                    }
                    if (hv.rsc_Raw.C > 0)
                    {
                        this.AddLine(CAItemType.rscC_raw, hv.rsc_Raw.C);
                    }
                    if (hv.rsc_Raw.D > 0)
                    {
                        this.AddLine(CAItemType.rscD_raw, hv.rsc_Raw.D);
                    }
                }

                if (mode == LIST_MODE.send_friend)
                {
                    // Amounts of zero or less get no line; if all resources and currency are zero,
                    // a send_friend list shows only the empty label.
                    if (hv.rsc.A > 0)
                    {
                        this.AddLine(CAItemType.rscA, hv.rsc.A);
                    }
                    if (hv.rsc.B > 0)
                    {
                        this.AddLine(CAItemType.rscB, hv.rsc.B);
                    }
                    if (hv.rsc.C > 0)
                    {
                        this.AddLine(CAItemType.rscC, hv.rsc.C);
                    }
                    if (hv.rsc.D > 0)
                    {
                        this.AddLine(CAItemType.rscD, hv.rsc.D);
                    }
                    // Nyang and Food follow the four resources, each only when positive.
                    if (hv.Nyang > 0)
                    {
                        this.AddLine(CAItemType.nyang, hv.Nyang);
                    }
                    if (hv.Food > 0)
                    {
                        this.AddLine(CAItemType.food, hv.Food);
                    }
                }
            }
            // Reached whenever the list was built by mode; it restores the saved position unless
            // bRefreshPosition asked for a reset.
            this.OnRefreshList(bRefreshPosition, current_position);
        }

        /// <summary>
        /// 리스트를 정렬 한다.
        /// </summary>
        private void SortEquipList(List<CAUO_Item_Equip> arr)
        {
            arr.Sort((s1, s2) =>
            {
                return CompareEquip(s1, s2);
            });
        }

        /// <summary>
        /// 리스트를 정렬 한다.
        /// </summary>
        private void SortEquipList(List<CAUO_Item> arr)
        {
            arr.Sort((s1, s2) =>
            {
                // A failed cast makes the pair compare as equal instead of throwing out of Sort.
                try
                {
                    CAUO_Item_Equipable s1_eq = (CAUO_Item_Equipable)s1;
                    CAUO_Item_Equipable s2_eq = (CAUO_Item_Equipable)s2;
                    return CompareEquip(s1_eq, s2_eq);
                }
                catch
                {
                }
                return 0;
            });
        }

        /// <summary>
        /// 두 장비 비교
        /// </summary>
        /// <param name="s1_eq"></param>
        /// <param name="s2_eq"></param>
        /// <returns></returns>
        private int CompareEquip(CAUO_Item_Equipable s1_eq, CAUO_Item_Equipable s2_eq)
        {
            // Every order is descending because the comparison is negated; ties, and the SCORE
            // order, fall back to Score, also descending. Example: DPS 10 against 20 gives
            // 10.CompareTo(20), which is negative; times -1 it is positive, so the item with 20
            // comes first.
            int iset = 0;
            switch (type_sort_equip)
            {
                case EquipSort.SCORE:
                    //SCORE는 ID로 비교하지 않는다.
                    iset = 0;
                    break;
                case EquipSort.ID:
                    iset = s1_eq.Id.CompareTo(s2_eq.Id) * -1;
                    break;
                case EquipSort.DPS:
                    iset = s1_eq.stat_total.Dps.CompareTo(s2_eq.stat_total.Dps) * -1;
                    break;
                case EquipSort.HP:
                    iset = s1_eq.stat_total.Hp.CompareTo(s2_eq.stat_total.Hp) * -1;
                    break;
                case EquipSort.TECH:
                    iset = s1_eq.stat_total.Tech.CompareTo(s2_eq.stat_total.Tech) * -1;
                    break;
                case EquipSort.DEF:
                    iset = s1_eq.stat_total.Def.CompareTo(s2_eq.stat_total.Def) * -1;
                    break;
            }
            if (iset == 0)
            {
                iset = s1_eq.stat_total.Score.CompareTo(s2_eq.stat_total.Score) * -1;
            }
            return iset;
        }

        #region private functions

        /// <summary>
        /// 코쿤 리스트들 추가
        /// </summary>
        private void AddLinesCocoon()
        {
            // Needs the list's haven; without one no cocoon lines are added.
            CAHaven hv = (Id_Haven > 0) ? CAPlay.GetHaven(Id_Haven) : null;
            if (hv == null) return;

            List<string> arr_tids = new List<string>();

            for (int i = 0, n = hv.cocoons.Count; i < n; i++)
            {
                CAUO_Cocoon cc = hv.cocoons[i];
                // The available count is this Tid's cocoons in the haven minus the haven's cocoon
                // work count, which is the same for every Tid. Example: 3 cocoons of one Tid and 1
                // work give a line with count 2; a count of 0 or less adds no line.
                int count = hv.GetCocoonCount(cc.Tid) - hv.GetWorkCountCocoonWithID();
                // A Tid that already has a line is skipped, so each Tid appears once however many
                // cocoons share it.
                if (arr_tids.IndexOf(cc.Tid) >= 0)
                {
                    continue;
                }
                if (count > 0)
                {
                    arr_tids.Add(cc.Tid);
                    this.AddLine(cc.Tid, count);
                }
            }
        }
        /// <summary>
        /// 특정 아이템 리스트로 new 함.
        /// </summary>
        /// <param name="arr"></param>
        public void RefreshByList(List<CAUO_Item> arr)
        {
            // Appends to the current lines without clearing them and does not set a forced list;
            // it then resets the scroll position.
            foreach (var it in arr)
            {
                this.AddLine(it);
            }

            this.OnRefreshList();
        }

        /// <summary>
        /// 특정 아이템 리스트로 new 함.
        /// </summary>
        /// <param name="arr"></param>
        public void RefreshByList(List<CAUO_Item_Equip> arr)
        {
            if (arr != null)
            {
                // The list is sorted in place by the shared order and kept as the forced list, so
                // later RefreshList calls rebuild from it. Passing null ends forced mode, and then
                // only OnRefreshList runs.
                this.SortEquipList(arr);
            }
            this._list_equips_forced = arr;

            if (arr != null)
            {
                foreach (var it in arr)
                {
                    this.AddLine(it);
                }
            }

            this.OnRefreshList();
        }

        /// <summary>
        /// 갱신 확인
        /// </summary>
        public void OnRefreshList(bool bRefreshPosition = true, float f_current_position_saved = 0)
        {
            // Scroll handling and the view refresh run only when there are lines; the empty label
            // follows the line count either way.
            if (this.list_view.CountLine > 0)
            {
                if (bRefreshPosition)
                {
                    this.list_view.ResetPosition(false);
                }
                else
                {
                    // Restores the position read before the lines were cleared.
                    this.list_view.current_position = f_current_position_saved;
                }
                this.list_view.Refresh();
            }
            // 아이템 없음 표시
            GUnity.SetActive(this.lb_no_list, this.list_view.CountLine <= 0);
        }

        /// <summary>
        /// 스크롤 리셋
        /// </summary>
        /// <param name="bIsListToScreenOut">리스트 크기가 뷰보다 작을 경우 맨 아래로..</param>
        public void ResetPosition(bool bIsListToScreenOut)
        {
            if (this.list_view != null)
            {
                // Forwards to the scroll view and does nothing when it has not been created.
                this.list_view.ResetPosition(bIsListToScreenOut);
            }
        }
        #endregion


        /// <summary>
        /// 라인 추가..
        /// </summary>
        /// <returns></returns>
        public CAItemSlot AddLine()
        {
            // Every other AddLine overload starts here: the slot is added to the view, scaled, and
            // given the list's flags as they are at the moment of adding.
            CAItemSlot line = CAItemSlot.New();
            this.list_view.AddLine(line, false);
            line.SetScales(this.lineScale);
            //라인 버튼 뷰 설정
            line.isUseSubButtonContext = this.isUseSubButtonContext;
            line.isViewButton = this.isViewButton;
            line.isContextEquipDirect = this.isContextEquipDirect;
            //더블 클릭 아이템 선택일 경우엔 컨텍스트 미사용
            if (this.isSelectWithDoubleClick)
            {
                // In double-click selection the first click already opens the context in
                // OnClickLine, so the slot's own context is turned off.
                line.isUseContext = false;
            }
            // The slot is tracked in item_slots for selection changes and registered for clicks,
            // which OnClickLine turns into list events.
            this.item_slots.Add(line);
            eventManager.AddEventListener(line, EVENT_CLICK, OnClickLine);
            return line;
        }

        /// <summary>
        /// 라인 추가.. (아이돈 개수)
        /// </summary>
        /// <param name="sTid"></param>
        /// <param name="i_count"></param>
        /// <returns></returns>
        public CAItemSlot AddLine(string sTid, long i_count)
        {
            // Used for cocoon stacks, which are shown by Tid and a computed count.
            CAItemSlot it = this.AddLine();
            it.SetByTid(sTid, i_count);
            return it;
        }

        /// <summary>
        /// 라인 추가.. (TID, count)
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        public CAItemSlot AddLine(CATIDCount tc)
        {
            CAItemSlot it = this.AddLine();
            it.SetByTidCount(tc);
            return it;
        }

        /// <summary>
        /// 라인 추가... 유저 아이템으로..
        /// </summary>
        /// <param name="cti"></param>
        /// <returns></returns>
        public CAItemSlot AddLine(CATIDID cti)
        {
            CAItemSlot it = this.AddLine();
            // The slot shows whatever CAPlay.user.GetObject returns for cti.
            it.SetByUserObject(CAPlay.user.GetObject(cti));
            return it;
        }

        /// <summary>
        /// 라인 추가 (재료 미개수로);
        /// </summary>
        /// <param name="type"></param>
        /// <param name="i_count"></param>
        /// <returns></returns>
        public CAItemSlot AddLine(CAItemType type, long i_count)
        {
            // Used for resources and currency, whose slots are built from a type and an amount
            // rather than an object.
            CAItemSlot it = this.AddLine();
            it.SetByType(type, i_count);
            return it;
        }

        /// <summary>
        /// 라인으로 속성 추가
        /// </summary>
        /// <param name="it"></param>
        /// <returns></returns>
        public new CAItemSlot AddLine(CAUO it)
        {
            // Builds the slot through AddLine() so it gets the list's flags and click handling,
            // then fills it from the object.
            CAItemSlot line = AddLine();
            line.SetByUserObject(it);
            //장착 장비일 경우 caption 보이기..
            if (this.isDisplayEquipOwnerAgent)
            {
                if (it is CAUO_Item_Equipable)
                {
                    // The owner caption uses the item's own haven, not Id_Haven, and looks up the
                    // agent in it by the item's AgentId.
                    CAHaven hv = CAPlay.GetHaven((it as CAUO_Item_Equipable).Id_Haven);
                    if (hv != null)
                    {
                        line.SetOwnerAgent(hv.GetAgent((it as CAUO_Item_Equipable).AgentId));
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// 라인들 추가... 자원 세트 개수로.
        /// </summary>
        /// <param name="rsc"></param>
        /// <param name="bRaw"></param>
        /// <returns></returns>
        public List<CAItemSlot> AddLines(CAResourceSet rsc, bool bRaw)
        {
            // Only positive amounts add slots, in A, B, C, D order, and bRaw picks the raw types.
            // Example: A 5, B 0, C 2, D 0 adds two slots. A null set returns an empty list.
            List<CAItemSlot> arr_added = new List<CAItemSlot>();
            if (rsc == null)
            {
                return arr_added;
            }
            if (rsc.A > 0)
            {
                arr_added.Add(this.AddLine(bRaw ? CAItemType.rscA_raw : CAItemType.rscA, rsc.A));
            }
            if (rsc.B > 0)
            {
                arr_added.Add(this.AddLine(bRaw ? CAItemType.rscB_raw : CAItemType.rscB, rsc.B));
            }
            if (rsc.C > 0)
            {
                arr_added.Add(this.AddLine(bRaw ? CAItemType.rscC_raw : CAItemType.rscC, rsc.C));
            }
            if (rsc.D > 0)
            {
                arr_added.Add(this.AddLine(bRaw ? CAItemType.rscD_raw : CAItemType.rscD, rsc.D));
            }
            return arr_added;
        }

        /// <summary>
        /// 라인 모두 선택 해제
        /// </summary>
        public void ClearSelected()
        {
            // There is nothing to clear after Dispose has set item_slots to null.
            if (this.item_slots == null)
            {
                return;
            }
            foreach (var slot in this.item_slots)
            {
                // Only tracked slots are cleared; slots removed through RemoveLine are no longer
                // in item_slots.
                slot.isSelected = false;
            }
        }


        /// <summary>
        /// 아이템 클릭시
        /// </summary>
        private void OnClickLine(GEvent e)
        {
            // Clicks from anything that is not a slot are ignored.
            CAItemSlot slot = e.GetTarget<CAItemSlot>();
            if (slot == null)
            {
                return;
            }

            //더블 클릭 선택일 경우
            bool isClick = false;

            // In double-click selection, the first click on an unselected slot selects it alone,
            // opens its context and sends a CLICK event. Clicking it again, or any click without
            // double-click selection, sends a SELECT event.
            if (this.isSelectWithDoubleClick && slot.isSelected == false)
            {
                if (this.item_slots != null)
                {
                    foreach (CAItemSlot cs in this.item_slots)
                    {
                        cs.isSelected = (cs == slot);
                    }
                }
                slot.ShowContext();
                isClick = true;
            }

            //모든 이벤트는 새로 dispatch 하도록..
            switch (slot.type)
            {
                case CAItemType.cocoon:
                    //특정 코쿤 데이터..
                    CAHaven hv = (Id_Haven > 0) ? CAPlay.GetHaven(Id_Haven) : null;
                    if (hv == null)
                    {
                        return;
                    }
                    CAUO_Cocoon cocoon = hv.GetCocoonFirst(slot.Tid, true);
                    if (cocoon == null)
                    {
                        return;
                    }
                    this.dispatchEvent<CAUO_Cocoon>(isClick ? EVENT_CLICK_COCOON : EVENT_SELECT_COCOON, cocoon);
                    break;
                case CAItemType.gladia:
                    // Slots without an item send nothing; gladia slots send an event only when the
                    // item is a CAUO_Gladia.
                    if (slot.item == null)
                    {
                        return;
                    }
                    if (slot.item is CAUO_Gladia)
                    {
                        this.dispatchEvent<CAUO_Gladia>(isClick ? EVENT_CLICK_GLADIA : EVENT_SELECT_GLADIA, (CAUO_Gladia)slot.item);
                    }
                    break;
                case CAItemType.item_canon:
                case CAItemType.item_equip:
                case CAItemType.item_material:
                case CAItemType.item_use:
                    if (slot.item == null)
                    {
                        return;
                    }
                    this.dispatchEvent<CAUO_Item>(isClick ? EVENT_CLICK_ITEM : EVENT_SELECT_ITEM, slot.item);
                    break;
                case CAItemType.rscA:
                case CAItemType.rscB:
                case CAItemType.rscC:
                case CAItemType.rscD:
                case CAItemType.rscA_raw:
                case CAItemType.rscB_raw:
                case CAItemType.rscC_raw:
                case CAItemType.rscD_raw:
                case CAItemType.nyang:
                case CAItemType.food:
                    // Resource and currency slots send their type rather than an object.
                    this.dispatchEvent<CAItemType>(isClick ? EVENT_CLICK_POINT : EVENT_SELECT_POINT, slot.type);
                    break;
            }
        }

        /// <summary>
        /// 아이템 리스트 변경시 갱신
        /// </summary>
        /// <param name="evt"></param>
        private void OnItemAdd(GEvent evt)
        {
            CAHaven hv = evt.GetValue<CAHaven>();
            // Events from other havens are ignored when this list has a haven; with Id_Haven at
            // zero or less, every haven change refreshes it. The scroll position is kept.
            if (hv == null || (this.Id_Haven > 0 && hv.Id != this.Id_Haven))
            {
                return;
            }
            this.RefreshList(false);
        }

        /// <summary>
        /// 유저 아이템 리스트 변경시 갱신
        /// </summary>
        /// <param name="evt"></param>
        private void OnUserItemAdd(GEvent evt)
        {
            // User item changes refresh the list whatever its mode and haven.
            this.RefreshList(false);
        }

        /// <summary>
        /// 코쿤 변경
        /// </summary>
        /// <param name="evt"></param>
        private void OnWorkChangeList(GEvent evt)
        {
            // Work changes matter only to cocoon lists, since their counts subtract cocoon work.
            if (mode != LIST_MODE.cocoon)
            {
                return;
            }
            CAHaven hv = evt.GetValue<CAHaven>();
            if (hv == null || (this.Id_Haven > 0 && hv.Id != this.Id_Haven))
            {
                return;
            }
            this.RefreshList(false);
        }
        #endregion
    }

}
