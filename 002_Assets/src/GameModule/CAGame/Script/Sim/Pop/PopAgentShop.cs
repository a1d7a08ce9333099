/*
 * Runs the agent shop popup. It asks the server for the shop list of the selected tier and merges
 * the reply into lists sorted by tier. Each agent that can be bought is placed on a draggable
 * stage as a line button, with a character spine and a shadow under it. Init must follow Awake: it
 * sets the haven, picks the tier and makes the first requests. Replies come back through
 * OnRecvWebData, and the buy events from the detail view, the fame purchase and the fame shop
 * popup all lead back into the same list parsing and ShowDetail path.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.SpineUtil;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CaGameLib;
using CA.ServerData;

namespace CA.UI
{
	public class PopAgentShop : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopAgentShop"; //!< prefab 패스

		public CAButton btn_back; //!< 뒤로가기
		public GameObject go_no_agent; //!< 고양이가 하나도 없습니다
		public GameObject go_stage; //!< 스테이지

		public UITexture tx_bg; //!< 뒤의 밤하늘

		public UITexture tx_chr_shadow; //!< 캐릭 발아래 그림자 텍스쳐. 이걸 복제해서 캐릭에 넣자

		public UILabel lb_fame; //!< 명성
		public UILabel lb_fame_max; //!< 명성최대치
		public CAButton btn_buy_fame; //!< 명성구매버튼

        public CAButton btn_buy_agent_direct; //!< 바로구매 버튼
		public CAButton btn_book; //!< 예약현황

        public UILabel lb_remain_time; //!< 갱신남은시간
        public CAUISimMoney ui_money; //!< UI 보유재화

		const float BG_TEXTURE_W = 2048; //!< 배경의 텍스쳐 폭
		const float BG_TEXTURE_H = 576; //!< 배경의 텍스쳐 높이
		/// <summary>
		/// Horizontal step between stage columns in AddAgent.
		/// </summary>
		const int TERM_LIST = 150; //!< 리스트간격
		/// <summary>
		/// AddAgent uses Y_EVEN when the column index ceil(count/2) is odd and Y_ODD when it is
		/// even, so neighbouring columns alternate between the two heights.
		/// </summary>
		const float Y_EVEN = -105F; //!< 짝수라인 Y값
		const float Y_ODD = -145F; //!< 홀수라인 Y값

        /// <summary>
        /// Falls back to tier 1 while the selector does not exist yet, that is, before Awake.
        /// </summary>
        public int selected_tier { get { return _selector_tier != null ? _selector_tier.tier : 1; } } //!< 현재 선택된 티어
        public long Id_Haven { get; private set; } //!< 담당 하벤

		private CASelectorTier _selector_tier; //!< 티어선택

		/// <summary>
		/// Entries are merged by Id in ParseAgentShopList. The list is cleared only before a
		/// SHOP_AGENT_LIST reply and after a fame purchase, so a buy reply updates entries in place
		/// and keeps entries it does not mention.
		/// </summary>
		private List<CASD_AgentShop> _datas = new List<CASD_AgentShop>(); //!< 리스트 데이터
		/// <summary>
		/// Never cleared, only merged by Id. It is parsed on every list reply and handed to the
		/// fame shop popup.
		/// </summary>
		private List<CASD_AgentShop> _datas_fame = new List<CASD_AgentShop>(); //!< 명성샵 리스트 데이터

		private List<CASD_AgentShopPreview> _datas_preview = new List<CASD_AgentShopPreview>(); //!< 예약현황 리스트 데이터

		private List<PopAgentShopLine> _lines = new List<PopAgentShopLine>(); //!< 라인들
		private System.Random _rand = new System.Random(); //!< 캐릭터 동작용 랜덤

		/// <summary>
		/// Set in Awake from the background width and the stage scale. Update clamps the stage to
		/// these bounds.
		/// </summary>
		private float _max_x, _min_x; //!< 좌우 드래그 좌표한계
		private float _min_y = -54F, _max_y = 54F; //!< 상하 드래그 좌표한계

        /// <summary>
        /// Makes LoadData request the preview only once and pass false as the second list argument
        /// only the first time.
        /// </summary>
        private bool _isFirstRequest = true; //!< 첫 요청인가?

        /// <summary>
        /// Holds a fallback until a list reply supplies the server's next refresh time.
        /// </summary>
        private DateTime _time_next_refresh; //!< 리스트 갱신

		/// <summary>
		/// Switches back to the haven music that Start replaced, then unloads unused assets and
		/// forces a collection, since this popup loads many spine and texture assets.
		/// </summary>
		public override void Dispose (EventManager evtm = null)
		{
			base.Dispose (evtm);

			if(CAPlay.snd != null && CAPlay.view_haven != null)
			{
				CAPlay.snd.BGMPlay(CAPlayConst.GetMusHaven(CAPlay.view_haven.tier));
			}

			Resources.UnloadUnusedAssets ();
			GC.Collect ();
		}

		/// <summary>
		/// Builds two copies of the tx_bg texture side by side at x = -1024 and +1024, then
		/// destroys the source UITexture so it is not drawn a third time.
		/// </summary>
		public override void Awake ()
		{
			base.Awake ();

			btn_book.ActiveOff ();
			go_no_agent.ActiveOff ();

			go_stage.SetScales (1.2F);

			// background build
			Texture2D tx = (tx_bg.mainTexture as Texture2D);

            GTextureObject bg1 = GTextureObject.New(tx, "bg1", 1);
            bg1.gameObject.AddChildTo(go_stage, true, true);
			bg1.SetX (BG_TEXTURE_W / 2 * -1); bg1.SetZ (10F);

            GTextureObject bg2 = GTextureObject.New(tx, "bg2", 1);
            bg2.gameObject.AddChildTo(go_stage, true, true);
			bg2.SetX (BG_TEXTURE_W / 2); bg2.SetZ (10F);

			Destroy (tx_bg.gameObject); tx_bg = null;

			// With the stage scaled by 1.2, the bounds come out as 2048*1.2-512 = 1945.6 and
			// -1945.6, and the Y offset as (691.2-576)/2-3 = 54.6.
			float scale = go_stage.scaleX ();
			_max_x = BG_TEXTURE_W * scale - 512;
			_min_x = BG_TEXTURE_W * scale * -1 + 512;
			go_stage.SetY ((BG_TEXTURE_H * scale - BG_TEXTURE_H) / 2 - 3);

            areaGDrag = new GMonoBehaviour.GScreenArea (BG_TEXTURE_W / 2, BG_TEXTURE_H, -512, 288);

			_selector_tier = GMonoBehaviour.New<CASelectorTier> ("UICommon/Component/CASelectorTier", transform, null); // 티어선택
			_selector_tier.SetXY (450, 260);
            _selector_tier.isCreateToTop = false;
			// Bound by event string, so it must match the name the selector dispatches.
			eventManager.AddEventListener (_selector_tier, "OnChagenTier", OnChangeTier);

            eventManager.AddEventListener(btn_back, EVENT_CLICK, OnClickClose);
            eventManager.AddEventListener(btn_buy_fame, EVENT_CLICK, OnClickBuyFame);
            eventManager.AddEventListener(btn_book, EVENT_CLICK, OnClickBook);
			eventManager.AddEventListener (btn_buy_agent_direct, EVENT_CLICK, OnClickBuyAgentDirect);

			// Every web reply reaches this listener; OnRecvWebData filters them by request code.
			eventManager.AddEventListener (CAPlay.net, "OnWebResponse", OnRecvWebData);

			DateTime server_tim = CAPlay.server_time;//처음 상점초기화시간 리스트에서 갱신으로 써서 가장 최근날짜에저장
			// Next local midnight after the server time, e.g. 14:30 on the 3rd gives 00:00 on the
			// 4th.
			_time_next_refresh = new DateTime (server_tim.Year, server_tim.Month, server_tim.Day, 0, 0, 0).AddDays(1); //다음날 00시에 초기화.

			AddToDragQueue (this);
		}

		public override void Start()
		{
			base.Start();
			// Dispose restores the haven music.
			CAPlay.snd.BGMPlay(CAPlayConst.GetMusPub());
            CAUISimTalkChecker.New(CASD_Script.MENU.agent_shop);
		}

		public void OnRecvWebData (GEvent evt)
		{
			CAWebResult wrlt = evt.GetValue<CAWebResult> ();
			// A reply without a CAWebResult is ignored.
			if (wrlt == null)
				return;

			switch (wrlt.request_code) {
			case CANet.REQ.SHOP_AGENT_LIST:
            case CANet.REQ.SHOP_AGENT_BUY_AGENT:
                // A buy reply carries the same list fields, so it shares OnRecvList, but only a
                // full list reply starts from an empty list.
                if(wrlt.request_code == CANet.REQ.SHOP_AGENT_LIST)
				    _datas.Clear();
				OnRecvList (wrlt);
				break;
			case CANet.REQ.SHOP_AGENT_PREVIEW:
				OnRecvPreview (wrlt);
				break;
			}
		}
         
		private void OnRecvList (CAWebResult wrlt)
		{
			 JToken jt = GJSConvert.FirstTokenInTree (wrlt.result, Zenbenia.Util.GString.EnumToString (CONSTANT.PACKET_CODE.AGENT_SHOP_NEXT_REFRESH_DT)); 
			 // The next refresh time is overwritten only when the reply contains it; otherwise the
			 // previous value stays.
			 if (jt != null) 
			 {
				 _time_next_refresh = CAPlay.ParseServerTime(GJSConvert.ToString (jt)); 
			 }
            
            // 일반상점용
            JToken ja = GJSConvert.FirstTokenInTree(wrlt.result, Zenbenia.Util.GString.EnumToString(CONSTANT.PACKET_CODE.AGENT_PRODUCT_LIST)); 
            // 땜빵 - 명성상점용
            if (ja == null)
                ja = GJSConvert.FirstTokenInTree(wrlt.result, Zenbenia.Util.GString.EnumToString(CONSTANT.PACKET_CODE.AGENT_FAMEPOINT_PRODUCT_LIST));

            // The lines are rebuilt only when a product array was found; otherwise the current
            // stage is left as it is.
            if (ParseAgentShopList(_datas, ja, false))
            {
                RefreshList(_datas);
            }

			// 명성용 리스트는 사이즈에 상관없이 갱신
			JToken jae = GJSConvert.FirstTokenInTree (wrlt.result, Zenbenia.Util.GString.EnumToString (CONSTANT.PACKET_CODE.LIST_DEPOSIT));
			// Parsed without redrawing; it is shown only when OnClickBuyAgentDirect opens the fame
			// shop.
			ParseAgentShopList(_datas_fame, jae, true);
		}

		private void OnRecvPreview (CAWebResult wrlt)
		{
			JArray jaPreview = GJSConvert.FirstArrayInTree (wrlt.result, Zenbenia.Util.GString.EnumToString (CONSTANT.PACKET_CODE.AGENT_PRODUCT_PREVIEW_FULL));
			// Without a preview array, the old preview list and the hidden book button stay as
			// they were.
			if (jaPreview != null) {
				_datas_preview.Clear ();
				for (int i = 0, imax = jaPreview.Count; i < imax; i++) {
					JToken jt = jaPreview [i];
					CASD_AgentShopPreview prev = new CASD_AgentShopPreview (jt);
					_datas_preview.Add (prev);
				}
				// Highest tier first, matching the shop list order.
				_datas_preview.Sort ((s1, s2) => {
					return s1.Tier.CompareTo (s2.Tier) * -1;
				});
				// 아직 열리지 않은것과 close된것은 없는것으로 처리
				_datas_preview.RemoveAll (asp => asp.OpenDateTime_has && asp.OpenDateTime > CAPlay.server_time);
				_datas_preview.RemoveAll (asp => asp.CloseDateTime_has && asp.CloseDateTime < CAPlay.server_time);
                
                // The book button, hidden in Awake, appears only after a preview array arrives.
                // Its label shows the count left after filtering by open and close times.
                btn_book.ActiveOn();
                if (btn_book != null)
                {
                    btn_book.SetButtonText(CAText.Get("TEXT_AGENT_SHOP_BOOK_COUNT", _datas_preview.Count));
                }
			}
		}

		/// <summary>
		/// Returns false and leaves the list untouched when the list is null or the token is not an
		/// array. Items with Id &lt;= 0 are skipped, a known Id is re-parsed in place and an
		/// unknown one is appended. Example: the list holds Id 5 (tier 2) and the array is [Id 5,
		/// Id 0, Id 7 tier 3]; Id 5 is updated, Id 0 is dropped, Id 7 is added, and the order
		/// becomes 7, 5.
		/// </summary>
		private static bool ParseAgentShopList (List<CASD_AgentShop> list, JToken jt_arr, bool bIsFameShop)
		{
			if (list == null)
				return false;

			if (jt_arr == null || jt_arr.Type != JTokenType.Array)
				return false;

			JArray ja = (JArray)jt_arr;
			for (int i = 0, imax = ja.Count; i < imax; i++) {
				long l_Id = GJSConvert.ToInt64 (ja [i], "Id");
				if (l_Id <= 0)
					continue;

				CASD_AgentShop sda = list.Find (d => d.Id == l_Id);
				if (sda == null) {
					sda = new CASD_AgentShop ();
					list.Add (sda);
				}

				sda.Parse (ja [i]);
				// Decides later whether OnBuyAgent uses the direct-buy request.
				sda.isFameShop = bIsFameShop;
			}

			// 티어 높은것이 위쪽으로 가게 한다
			list.Sort ((s1, s2) => {
				return s1.Tier.CompareTo (s2.Tier) * -1;
			});
			return true;
		}

        /// <summary>
        /// Needs Awake to have run, because it uses _selector_tier. The final LoadData is the first
        /// request, so the preview is fetched here too.
        /// </summary>
        public void Init(long l_Id_haven, int iTier)
        {
			this.Id_Haven = l_Id_haven;
            _selector_tier.SetSelectedTier(iTier);
            eventManager.AddEventListener(CAPlay.user, "OnUserChange", OnChangeUser);
            ui_money.Init();

            OnChangeUser();
            LoadData();
        }

        /// <summary>
        /// "n0" adds group separators and no decimals, e.g. 12345 becomes "12,345" in an English
        /// culture.
        /// </summary>
        private void OnChangeUser (GEvent evt = null)
        {
            GNGUI.SetText(lb_fame, CAPlay.user.FamePoint.ToString("n0"));
            GNGUI.SetText(lb_fame_max, "/" + CACFG_Fame.GetMax(CAPlay.user.tier).ToString("n0"));
        }

		/// <summary>
		/// Skips reloading when the tier did not actually change or the haven Id is no longer
		/// known.
		/// </summary>
		private void OnChangeTier (GEvent e = null)
		{
			if (_selector_tier.isSameToLast)
				return;
			
			CAHaven ha = CAPlay.GetHaven (Id_Haven);
			if (ha == null)
				return;
			LoadData ();
		}

		/// <summary>
		/// The second argument is false only on the first call.
		/// </summary>
		private void LoadData ()
		{
			CAPlay.net.Req_Agent_ShopList (selected_tier, !_isFirstRequest);

			if (_isFirstRequest)
				CAPlay.net.Req_Agent_Shop_Preview ();

			_isFirstRequest = false;
		}

		/// <summary>
		/// Walks backwards and disposes each line, which also disposes its spine and shadow, before
		/// emptying the list.
		/// </summary>
		private void ClearLines ()
		{
			if (_lines != null) {
				for (int i = _lines.Count - 1; i >= 0; i--) {
					if (_lines [i] == null)
						continue;
					_lines [i].Dispose (eventManager);
				}
				_lines.Clear ();
			}
		}

		/// <summary>
		/// Entries with no CACFG_Agent config, or with HasUnique set, are not shown; AddAgent also
		/// drops disabled or unused ones.
		/// </summary>
		private void RefreshList (List<CASD_AgentShop> datas)
		{
			ClearLines ();

			if (datas != null) {
				for (int i = 0, imax = datas.Count; i < imax; i++) {
					CASD_AgentShop ag = datas [i];
                    CACFG_Agent cfag = CACFG_Agent.Get(ag.AgentTid);
                    if (cfag == null)
						continue;
					if (ag.HasUnique)
						continue;
					AddAgent (ag);
				}
			}

			// The "no agent" marker and a toast with the time until refresh appear only when no
			// line was added.
			bool b = _lines.Count <= 0;
			go_no_agent.ActiveOff ();
			go_no_agent.SetActive (b);

			if (b) CAToast.New(CAText.Get("NO_LIST_AGENT_SHOP", CAG.FormatTime(_time_next_refresh - CAPlay.server_time)), 240);
		}

		// 화면을 탄성스크롤
		public override void OnGDrag (Vector2 delta)
		{
			base.OnGDrag (delta);

			ProcDrag (delta.x, delta.y);
		}

		/// <summary>
		/// Moves the stage without bounds; Update clamps it back on the same frame.
		/// </summary>
		private void ProcDrag (float fx, float fy)
		{
			go_stage.SetX (go_stage.x() + fx);
			go_stage.SetY (go_stage.y() + fy);
		}

		/// <summary>
		/// Clamps the stage to the bounds from Awake and refreshes the countdown label every frame.
		/// </summary>
		public override void Update ()
		{
			base.Update ();

			if (go_stage != null) {
				if (go_stage.x () < _min_x) {
					go_stage.SetX (_min_x);
				}
				if (go_stage.x () > _max_x) {
					go_stage.SetX (_max_x);
				}
				if (go_stage.y () < _min_y) {
					go_stage.SetY (_min_y);
				}
				if (go_stage.y () > _max_y) {
					go_stage.SetY (_max_y);
				}
			}

            int sec = CAPlay.GetRemainSecServerTime(_time_next_refresh);
            GNGUI.SetText(lb_remain_time, CAG.FormatTimeSimple(sec));
		}

		/// <summary>
		/// Makes a new shadow from the tx_chr_shadow texture on each call, at half scale, parented
		/// to the stage.
		/// </summary>
		private GTextureObject GetChrShadow ()
		{
            Texture2D tx = (Texture2D)tx_chr_shadow.mainTexture;
            GTextureObject shadow = GTextureObject.New(tx, "shadow", 1);
            shadow.gameObject.AddChildTo(go_stage, true, true);
			shadow.SetScales (0.5F);
			return shadow;
		}

		/// <summary>
		/// Columns fan out from x = 0, odd counts going left and even counts going right. Counts 0,
		/// 1, 2, 3, 4 give x = 0, -150, +150, -300, +300 and y = -145, -105, -105, -145, -145.
		/// </summary>
		private void AddAgent (CASD_AgentShop ag)
		{
			if (ag == null || _lines == null)
				return;
			if (!ag.Enabled || !ag.isUse)
				return;

			float x = _lines.Count % 2 == 0 ? (int)Math.Ceiling (_lines.Count / 2D) * TERM_LIST : (int)Math.Ceiling (_lines.Count / 2D) * TERM_LIST * -1F;
			float y = (int)Math.Ceiling (_lines.Count / 2D) % 2 == 0 ? Y_ODD : Y_EVEN;

			// Starts as an empty spine; PopAgentShopLine loads its data in a coroutine.
			GSpine sp = GSpine.New ((GSpineDataSet)null, (string)null);
			sp.name = "ag" + _lines.Count;
			sp.gameObject.AddChildTo(go_stage, true, true);
			// Faces left or right at random.
			sp.SetScale (_rand.Next (2) == 0 ? 1 : -1, 1);
			sp.SetXY (x, y);
			// Ties depth to vertical position.
			sp.SetZ (sp.y);

			// 그림자는 복제해서 만들어두고, 등장동작때 페이드 인시킨다
			GTextureObject shadow = GetChrShadow ();
			// Hidden until the line's spine has loaded and fades it in.
			shadow.alpha = 0;

			PopAgentShopLine part = GMonoBehaviour.New<PopAgentShopLine> (PopAgentShopLine.PREFAB, go_stage.transform, null);
			// Every button sits at the same y, below the characters.
			part.SetXY (x, -185);

			part.Init (ag, sp, shadow);
			_lines.Add (part);

			eventManager.AddEventListener (part, EVENT_CLICK, OnClickLine);
		}

		private void OnClickLine (GEvent evt)
		{
			PopAgentShopLine part = evt.GetTarget<PopAgentShopLine> ();
			if (part == null || part.data == null)
				return;
			ShowDetail (part.data);
		}

		/// <summary>
		/// All four buy events go to OnBuyAgent, which tells them apart by evt.type.
		/// </summary>
		private void ShowDetail (CASD_AgentShop data)
		{
			ViewAgentShopDetail cp = GMonoBehaviour.New<ViewAgentShopDetail> ("Scenes/Sim/View/ViewAgentShopDetail", CAPlay.trans, null);
			cp.Init (data);
			GNGUI.BringForward(cp, true);
			eventManager.AddEventListener (cp, EVENT_DISPOSE, OnDisposeTarget);

			eventManager.AddEventListener (cp, "OnBuyNyang", OnBuyAgent);
			eventManager.AddEventListener (cp, "OnBuySphere", OnBuyAgent);
			eventManager.AddEventListener (cp, "OnBuyFame", OnBuyAgent);
			eventManager.AddEventListener (cp, "OnBuyItem", OnBuyAgent);
		}

		/// <summary>
		/// HasUnique entries are refused with an alert. Fame-shop entries use the direct-buy
		/// request whatever event was raised; other entries pay with the currency named by the
		/// event, NYANG by default. The detail view is disposed before the reply arrives, and a
		/// positive purchased agent Id that is found locally opens PopAgentNew.
		/// </summary>
		private void OnBuyAgent (GEvent evt)
		{
			ViewAgentShopDetail cp = evt.GetTarget<ViewAgentShopDetail> ();
			if (cp == null || cp.data == null)
				return;

			CASD_AgentShop data = cp.data;
			if (data.HasUnique) { // 특별한 캐릭터들은 막아놓자
				PopBasic.Alert(CAText.Get("TITLE_AGENT_SHOP_CANNOT_BUY_UNIQUE"), CAText.Get("MSG_AGENT_SHOP_CANNOT_BUY_UNIQUE"), null, null);
				return; 
			}
			List<CAWebResultCallBack> wcbs = null;
            if (cp.data.isFameShop)
            {
                wcbs = CAPlay.net.Req_Agent_Shop_BuyAgentDirect(cp.data.Id);
            }
            else
            {
                CONSTANT.REWARD_TYPE reward_type = CONSTANT.REWARD_TYPE.NYANG;
                switch (evt.type)
                {
                case "OnBuyNyang":
                    reward_type = CONSTANT.REWARD_TYPE.NYANG;
                    break;
                case "OnBuySphere":
                    reward_type = CONSTANT.REWARD_TYPE.SPHERE;
                    break;
                case "OnBuyFame":
                    reward_type = CONSTANT.REWARD_TYPE.FAMEPOINT;
                    break;
                case "OnBuyItem":
                    reward_type = CONSTANT.REWARD_TYPE.ITEM;
                    break;
                }

                wcbs = CAPlay.net.Req_Agent_Shop_BuyAgent(cp.data.Id, reward_type);
            }
			cp.Dispose ();

			if (wcbs != null) {
				wcbs.Add (wrlt => {
					if (wrlt.CheckError (true, false)) return;

                    JToken jt = GJSConvert.FirstTokenInTree(wrlt.result, Zenbenia.Util.GString.EnumToString(CONSTANT.PACKET_CODE.PURCHASED_AGENT_ID));
					long l_Id_agent_new = GJSConvert.ToInt64 (jt);
					if (l_Id_agent_new > 0) {
						CAUO_Agent agent_new = CAPlay.GetAgent (l_Id_agent_new);
						if (agent_new != null) {
							PopAgentNew.NewAsAgentNew (agent_new);
						}
					}
				});
			}
		}

		/// <summary>
		/// If the user owns the refresh item, the fame purchase uses it (BuyFame(true)). Otherwise
		/// it costs 100 spheres, checked locally before sending.
		/// </summary>
		private void OnClickBuyFame (GEvent evt)
		{
            PopBasic pop = null;
			if (CAPlay.user.HasItem (CAPlayConst.TidItemRefreshAgentShop)) {
				pop = new CAPopFactory (CAText.Get ("TITLE_FAME_BUY_ITEM"),
					CAText.Get ("MSG_FAME_BUY_ITEM", CACFG.GetName (CAPlayConst.TidItemRefreshAgentShop)),
					34, null).//명성 포인트를 사용해 아이템 {0}를 구입하시겠습니까?
						AddIcon (CAPlayConst.TidItemRefreshAgentShop, 1).EndWithConfirm (null, null);
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnYes", evt_yes =>
				{
					CAPlay.net.Req_Agent_Shop_BuyFame (true).Add (OnRecvBuyFame);
				});
			} else {
				pop = PopSinglePrice.NewForSphere (CAText.Get ("TITLE_FAME_BUY"), CAText.Get ("MSG_FAME_BUY", CACFG_Fame.GetBuyReward (CAPlay.user.tier)), 100L, false);
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnYes", evt_yes =>
				{
					if(CAPlay.user.Sphere < 100L)
					{
						PopBasic.Alert (string.Empty, CAText.Get ("MSG_TRADE_BUY_FAILED_SPHERE", CAPlay.user.Sphere), null, null);
					}
					else
					{
						CAPlay.net.Req_Agent_Shop_BuyFame (false).Add (OnRecvBuyFame);
					}
				});
			}
		}

		/// <summary>
		/// The reply is parsed as a shop list after resetting the tier to the user's tier and
		/// clearing the old entries.
		/// </summary>
		private void OnRecvBuyFame (CAWebResult wrlt)
		{
			if (wrlt.CheckError (true, false)) return;

			_selector_tier.SetSelectedTier (CAPlay.user.tier);
			_datas.Clear ();

			OnRecvList (wrlt);
		}
        

		// 리스트 - 명성
		private void OnClickBuyAgentDirect (GEvent evt)
		{
			if (_datas_fame == null)
				return;

			// 얘도 켜진 UI가 있으면 다른것보다 앞으로 보낸다
			gameObject.NormalizePanelDepths ();

			CAScreenBlock cbs = CAScreenBlock.New (CAPlay.trans, true);

			eventManager.AddEventListener (cbs, "OnJobStart", evt_screen => {
				PopAgentFameShop cp = GMonoBehaviour.New<PopAgentFameShop> ("Scenes/Sim/Pop/PopAgentFameShop", CAPlay.trans, null);
				cbs.SetTarget (cp);
				GNGUI.BringForward(cp, true);

				cp.Init(_datas_fame);

				eventManager.AddEventListener (cp, EVENT_DISPOSE, evt_dispose => {
					OnDisposeTarget(evt_dispose);
					this.SetY(0);
				});

				eventManager.AddEventListener (cp, "EVENT_BUY", OnBuyAgentDirect);
			});

			eventManager.AddEventListener (cbs, "OnAppearEnd", evt_screen => {
				this.SetY(-5000);
			});
		}

		private void OnBuyAgentDirect (GEvent evt)
		{
			CASD_AgentShop data = evt.GetValue<CASD_AgentShop> ();
			if(data == null)
                return;

            ShowDetail(data);
		}

		/// <summary>
		/// Opens the reservation view with the filtered preview list.
		/// </summary>
		private void OnClickBook (GEvent evt)
		{
			if (_datas_preview == null)
				return;
            
            ViewAgentShopBook cp = GMonoBehaviour.New<ViewAgentShopBook>("Scenes/Sim/View/ViewAgentShopBook", CAPlay.trans, null);
            cp.Init(_datas_preview);

			GNGUI.BringForward(cp, true);
		}
         
        private void OnClickClose(GEvent evt)
        {
            Dispose();
        }
    }
}
