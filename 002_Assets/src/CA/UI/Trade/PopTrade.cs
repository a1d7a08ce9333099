/*
 * Runs a trading popup in which the player buys products from a trader sent by the server, and
 * sells haven resources, items and gladias to that trader. Awake wires the tab toggles, the sell
 * category selector and listeners on user and network events. Init records the haven id and
 * requests the trade list. OnRecvWebData parses the trader into _trader and the products into
 * _products, then rebuilds the buy list. The sell list is rebuilt from haven and user data when
 * the sell tab opens, the category changes, or storage or items change. Buy and sell commands
 * check values locally, open a count or confirm popup, then send a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Json;
using Zenbenia.Util;

using static CaGameLib.CONSTANT;

using CA.ServerData;
using CA.Graphic;
using CA.UI.Shop;

namespace CA.UI.Trade
{
public class PopTrade : GMonoBehaviour
{
	public const string PREFAB = "Scenes/Sim/Pop/PopTrade";

	/// <summary>
	/// Values match tab indices: Awake gives tabs[i] the TAB whose value is i, and the tab setter
	/// turns on the toggle whose button_id_enum equals the current tab.
	/// </summary>
	public enum TAB{ buy = 0, sell = 1 }
	
	/// <summary>
	/// Bounds every loop over tabs, so the tabs array must hold at least this many assigned toggles
	/// or Awake and the tab setter throw.
	/// </summary>
	const int MAX_TAB = 2;


	
	public CAButton	btn_close;
	public UILabel	lb_name_trader;
	
	public UnityEngine.GameObject	tx_arrow_buy;
	public UnityEngine.GameObject	tx_arrow_sell;
	public UITexture			tx_chr;
	public UITexture			tx_chr_face;
	public UILabel	lb_dialog;
	
	public UILabel	lb_nyang_trader;	// 너의 화폐

	public UITexture tx_player;

	public UILabel	lb_nyang_player;	// 수송팀 너의 화폐
	public UILabel	lb_sphere_player;	// 수송팀 너의 구체
	public CAButton btn_sphere_add;  // 구체 충전소 이동 버튼
	public UnityEngine.GameObject go_ui; // SimMain 상단 스테이터스바
	
	public CAButtonToggle[]	tabs = new CAButtonToggle[MAX_TAB];

	public UnityEngine.GameObject group_buy;
	public GScrollView		list_view_buy;
	public UILabel			lb_no_list_buy;
	public CAButton			btn_refresh;

	public UnityEngine.GameObject	group_sell;
	public GScrollView		list_view_sell;
	public UILabel			lb_no_list_sell;
	public UnityEngine.GameObject	pn_sell_ui;

	public UILabel	lb_remain_time;

	public UITexture	tx_bg;

	
	/// <summary>
	/// Backing value for the tab property; only the setter changes it, together with the visible
	/// groups.
	/// </summary>
	TAB					_tab;
	/// <summary>
	/// Created in Awake after the first tab assignment, so code that reads it checks for null.
	/// </summary>
	CASelectboxItemCategory	_select_item_category;

	/// <summary>
	/// Null until a reply carrying SHOP_TRADE_INFO is parsed; RefreshListSell, Update,
	/// RefreshTrader and OnCmdSell treat null as trader data not yet loaded.
	/// </summary>
	CASD_Trader			_trader;
	/// <summary>
	/// Buy-side products. OnRecvTradeProductFull replaces the whole list; OnRecvTradeProductList
	/// patches entries by ProductTid.
	/// </summary>
	List<CASD_TradeProduct>			_products = new List<CASD_TradeProduct>();
	private CALabelNumber		_lbnum_nyang_trader;
	private CALabelNumber		_lbnum_nyang_player;
	private CALabelNumber		_lbnum_sphere_player;

	
	/// <summary>
	/// Setting the tab shows the matching arrow and group, syncs each toggle's isOn, and closes the
	/// category dropdown. It does not rebuild any list; OnClickTab handles that for the sell tab.
	/// </summary>
	public TAB tab
	{
		set
		{
			_tab = value;

			GUnity.SetActive(tx_arrow_buy, (_tab == TAB.buy));
			
			GUnity.SetActive(tx_arrow_sell, (_tab == TAB.sell));
			
			GUnity.SetActive(group_buy, (_tab == TAB.buy));

			GUnity.SetActive(group_sell,(_tab == TAB.sell));

			for(int i=0 ; i<MAX_TAB ; i++)
			{
				CAButtonToggle sel = tabs[i];
				sel.isOn = (_tab.Equals(sel.button_id_enum));
			}

			if(_select_item_category!=null)
			{
				_select_item_category.isViewList = false;
			}
		}

		get
		{
			return _tab;
		}
	}

	/// <summary>
	/// Sell filter from the category selector; none while the selector does not exist yet, which
	/// RefreshListSell treats as showing everything.
	/// </summary>
	CAItemType mode_sell
	{
		get
		{
			return (_select_item_category==null)? CAItemType.none : _select_item_category.type_selected;
		}
	}

	/// <summary>
	/// Assigned only by Init; every haven lookup and every event filter in this class compares
	/// against it.
	/// </summary>
	public long Id_Haven
	{
		private set; get;
	}

	
	/// <summary>
	/// Clearing both list views makes RefreshListBuy, RefreshListSell and OnSelectBuy/OnSelectSell
	/// return early if an event arrives after disposal. Music returns to the haven track for the
	/// current view's tier.
	/// </summary>
	public override void Dispose ( EventManager evtm = null )
	{
		base.Dispose(evtm);

		list_view_buy = null;
		list_view_sell = null;

		CAPlay.snd.BGMPlay(CAPlayConst.GetMusHaven(CAPlay.view_haven.tier));
	}

	/// <summary>
	/// Builds the static parts of the popup; Init must follow to bind a haven and start loading
	/// trader data.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		CAPlay.rsc.SetTexture( tx_bg, "Etc/bg_tradepost_blured.jpg" );
		
		// Character images stay hidden until RefreshTrader or ChangeTraderScript reports a loaded
		// texture.
		GUnity.ActiveOff(tx_chr);
		
		GUnity.ActiveOff(tx_chr_face);



		for(int i=0 ; i<MAX_TAB ; i++)
		{
			CAButtonToggle btn = tabs[i];
			// Index 0 maps to buy and 1 to sell, matching the TAB values the setter compares
			// against.
			switch(i) 
			{
				case 0: btn.button_id_enum = TAB.buy; break;
				case 1: btn.button_id_enum = TAB.sell; break;
			}
			
			eventManager.AddEventListener(btn, EVENT_CLICK, OnClickTab);
		}
		
		// Runs before _select_item_category exists, which is why the setter null-checks it.
		tab = TAB.buy;

		// The selector is parented under the sell panel and placed at fixed local coordinates; its
		// OnChange rebuilds the sell list.
		_select_item_category = GMonoBehaviour.New<CASelectboxItemCategory>("UICommon/Component/CASelectboxItemCategory", pn_sell_ui.transform);
		_select_item_category.SetXY(272,-245);
		eventManager.AddEventListener(_select_item_category, "OnChange", OnChangeItemCategory);
		eventManager.AddEventListener(btn_refresh, EVENT_CLICK, OnClickRefreshTrader);


		eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
		eventManager.AddEventListener(btn_sphere_add, EVENT_CLICK, (evt) => {
			PopGameShop.New(PopGameShop.TAB.SPHERE);
		});


		// Sphere, storage and item changes keep the labels and the sell list current while the
		// popup is open.
		eventManager.AddEventListener(CAPlay.user, "OnUserChange", OnChangeUser);
		eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateStorage", OnChangeHavenStorage);
		eventManager.AddEventListener(CAPlay.user, "OnItemChangeList", OnItemChangeList);
		
		// Every web response passes through OnRecvWebData, which picks out trade requests by
		// request_code.
		eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);
		// 화폐 label
		_lbnum_nyang_trader = CALabelNumber.New(lb_nyang_trader, 0, 0);
		_lbnum_nyang_trader.format = CALabelNumber.FORMAT_TYPE.comma;

		_lbnum_nyang_player = CALabelNumber.New(lb_nyang_player, 0, 0);
		_lbnum_nyang_player.format = CALabelNumber.FORMAT_TYPE.comma;

		_lbnum_sphere_player = CALabelNumber.New(lb_sphere_player, 0, 0);
		_lbnum_sphere_player.format = CALabelNumber.FORMAT_TYPE.comma;
	}

	/// <summary>
	/// The list request goes out first. Labels then take the current sphere and haven nyang at
	/// once. If the haven is not found, the thumbnail, trade music and talk checker are skipped.
	/// </summary>
	public void Init( long l_Id_Haven )
	{
		Id_Haven = l_Id_Haven;
	
		CAPlay.net.Req_Shop_Trade_List();

		OnChangeUser(null);

		OnChangeHavenStorage(null);

		CAHaven hv = CAPlay.GetHaven(Id_Haven);
		if(hv==null) return;

		CAThumbHOI ho = CAThumbHOI.New(tx_player.transform);
		// Scales a 128-unit thumbnail to 70 units, a factor of 0.546875.
		ho.SetScales( 70 / 128f );
		ho.SetHOI(hv.Id, hv.HOI);
		ho.DisableButtonMode();
		ho.OnViewArea();
		
		CAPlay.snd.BGMPlay(CAPlayConst.GetMusTrade());

		CAUISimTalkChecker.New(CA.ServerData.CASD_Script.MENU.trade);
	}

	/// <summary>
	/// Updates only the sphere label; nyang belongs to the haven and is handled by
	/// OnChangeHavenStorage.
	/// </summary>
	void OnChangeUser(GEvent evt = null)
	{
		if(_lbnum_sphere_player!=null)
		{
			_lbnum_sphere_player.number.value = CAPlay.user.Sphere;
		}
	}
	
	/// <summary>
	/// With an event, the haven comes from the event and is ignored unless its Id matches Id_Haven.
	/// Without one, as when Init calls it, the haven is looked up directly.
	/// </summary>
	void OnChangeHavenStorage(GEvent evt=null)
	{
		CAHaven hv = (evt!=null)? evt.GetValue<CAHaven>() : CAPlay.GetHaven( Id_Haven );
		if(hv==null || hv.Id!=Id_Haven) return;

		if(_lbnum_nyang_player!=null)
		{
			_lbnum_nyang_player.number.value = hv.Nyang;
		}

		// 팔기 탭에 있는 selectors 리셋
		RefreshListSell(false);
	}

	/// <summary>
	/// Item changes for other havens are ignored; the sell list is rebuilt while keeping its scroll
	/// position.
	/// </summary>
	void OnItemChangeList(GEvent evt)
	{
		CAHaven hv = evt.GetValue<CAHaven>();
		if(hv==null || hv.Id!=Id_Haven) return;

		RefreshListSell(false);
	}
	

	/// <summary>
	/// Updates buy lines in place, matched by ProductTid: products judged sold out lose their line,
	/// new ones get one, and existing ones receive the new product data. With bClear the view is
	/// emptied first and scrolled back to the start; otherwise the earlier scroll position is
	/// restored.
	/// </summary>
	void RefreshListBuy(bool bClear)
	{
		if(list_view_buy==null)
		{
			return;
		}

		// Read before lines change so it can be restored when bClear is false.
		float pos_old = list_view_buy.current_position;

		if(bClear)
		{
			list_view_buy.ClearLines(eventManager);
		}

		CAHaven haven = CAPlay.GetHaven(Id_Haven);

		// Taken after the optional clear, so with bClear every product creates a new line.
		var lines = list_view_buy.GetLines<SelectorTradeLineBuy>();
		for(int i=0, i_n=_products.Count ; i<i_n ; ++i)
		{
			CASD_TradeProduct pd = _products[i];

			bool is_sold_out = false;
			CACFG_Row cfg = null;
			// Non-item products (currency types) have no config and skip the build checks; an item
			// whose config is missing gets no line.
			if(pd.isTypeItem)
			{
				cfg = CACFG.GetConfig(pd.ItemTid);
				if(cfg==null) continue;
			}

			// 건설재료일경우 다른곳에서 이미 건설중일 경우 buy line에서 감춘다
			if((cfg!=null && cfg is CACFG_Item))
			{
				CACFG_Item citem = (CACFG_Item) cfg;
				if(citem.BuildWhenUse!=null)
				{
					if(citem.BuildWhenUse.Tgroup==BUILD_TGROUP.BUILDER || citem.BuildWhenUse.Tgroup==BUILD_TGROUP.HOSPITAL)
					{
						if(CAPlay.user.HasItem(citem.Tid))
						{
							is_sold_out = true;
						}
					}

					if(!is_sold_out && haven.CheckBuildMaxCount(citem.BuildWhenUse))
					{
						is_sold_out = true;
					}
				}
			}


			var line = lines.Find( l=>l.product.ProductTid==pd.ProductTid );
			if(is_sold_out)
			{
				if(line!=null)
				{
					list_view_buy.RemoveLine(line, false);
				}
			}
			else
			{
				// line 생성
				if(line==null)
				{
					// Listeners are attached only when a line is created, so reused lines are not
					// subscribed twice.
					line = GMonoBehaviour.New<SelectorTradeLineBuy>("Scenes/Sim/Selector/SelectorTradeLineBuy" );

					list_view_buy.AddLine(line, false);
					eventManager.AddEventListener(line, "OnSelect", OnSelectBuy);
					eventManager.AddEventListener(line, "OnCommand", OnCmdBuy);
				}

				line.SetProduct(pd);
			} // !is_sold_out
		} // foeach product

		if(bClear)
		{
			list_view_buy.ResetPosition(false);
		}
		else
		{
			list_view_buy.current_position = pos_old;
		}

		// The empty-list label shows only when no line is left, including when every product is
		// hidden as sold out.
		GUnity.SetActive(lb_no_list_buy, list_view_buy.CountLine<=0);
	}


	/// <summary>
	/// Creates a line only in the caller's local list; nothing reaches the view until
	/// AddLineToSell. With bInsertFirst the line goes to the front: inserting food, then rscA, both
	/// first, gives [rscA, food].
	/// </summary>
	SelectorTradeLineSell CreateLineSell(List<SelectorTradeLineSell> arr_line, bool bInsertFirst=false)
	{
		SelectorTradeLineSell line = GMonoBehaviour.New<SelectorTradeLineSell>("Scenes/Sim/Selector/SelectorTradeLineSell" );

		if(bInsertFirst)
		{
			arr_line.Insert(0, line);
		}
		else
		{
			arr_line.Add(line);
		}

		return line;
	}

	/// <summary>
	/// Rebuilds the sell view from scratch each call. It gathers candidates, builds lines in a
	/// local list, then adds them to the view in three passes: equipment the trader buys, other
	/// sellable lines the trader buys, then all remaining lines. bRefreshPosition chooses between
	/// scrolling to the start and keeping the earlier position.
	/// </summary>
	void RefreshListSell(bool bRefreshPosition=true)
	{
		if(list_view_sell==null)
		{
			return;
		}

		float pos_old = list_view_sell.current_position;


		// Cleared before the haven and trader checks, so a missing haven or trader leaves an empty
		// list.
		list_view_sell.ClearLines(eventManager);

		CAHaven haven = CAPlay.GetHaven(Id_Haven);
		if(haven==null) 
		{
			return;
		}

		if(_trader==null) // NOTE: _trader가 없으면 아직 정보가 오지 않은것으로 본다
		{
			return;
		}



		// 보유 item list
		List<CAUO_Item> itemlist = new List<CAUO_Item>();

		// 전체 list
		if(mode_sell==CAItemType.none || mode_sell==CAItemType.item_material)
		{
			foreach(CAUO_Item itt in CAPlay.user.items_user)
			{
				if(itt.config_item==null) continue;
				if(itt.config_item.isUserButSellable==false) continue;

				itemlist.Add(itt);
			}
		}

		switch(mode_sell)
		{
		// The unfiltered view takes every haven item plus every gladia; gladias are added as
		// CAUO_Item entries.
		case CAItemType.none: 
			itemlist.AddRange( haven.items.ToList() );
			foreach(CAUO_Gladia gl in haven.gladias)
			{
				itemlist.Add(gl);
			}
			break;
		
		// 글라디아만 표시
		case CAItemType.gladia:
			{
				foreach(CAUO_Gladia gl in haven.gladias)
				{
					itemlist.Add(gl);
				}
			} break;

		case CAItemType.item_canon:
			itemlist.AddRange( haven.GetItems(CACFG.Type.item_canon) );
			break;
		
		case CAItemType.item_equip:
			itemlist.AddRange( haven.GetItems(CACFG.Type.item_equip) );
			break;
		
		case CAItemType.item_material:
			itemlist.AddRange( haven.GetItems(CACFG.Type.item_material) );
			break;
		
		case CAItemType.item_use:
			itemlist.AddRange( haven.GetItems(CACFG.Type.item_use) );
			break;
		}



		List<SelectorTradeLineSell> lines = new List<SelectorTradeLineSell>();

		// 재화 point 항목 추가
		if(mode_sell==CAItemType.none)
		{
			if(haven.Food>0)
			{
				CreateLineSell(lines, _trader.isBuyFood).SetUserPoint(CAItemType.food, _trader.isBuyFood);
			}
			if(haven.rsc_A>0)
			{
				CreateLineSell(lines, _trader.isBuyRscA).SetUserPoint(CAItemType.rscA, _trader.isBuyRscA);
			}
			if(haven.rsc_B>0)
			{
				CreateLineSell(lines, _trader.isBuyRscB).SetUserPoint(CAItemType.rscB, _trader.isBuyRscB);
			}
			if(haven.rsc_C>0)
			{
				CreateLineSell(lines, _trader.isBuyRscC).SetUserPoint(CAItemType.rscC, _trader.isBuyRscC);
			}
			if(haven.rsc_D>0)
			{
				CreateLineSell(lines, _trader.isBuyRscD).SetUserPoint(CAItemType.rscD, _trader.isBuyRscD);
			}
		}


		// 갯수 세야 하는 아이템은 리스트에 역시 하나만 추가시킨다
		List<string> itemlist_count_done = new List<string>();

		// item 항목 추가
		foreach(CAUO_Item itt in itemlist)
		{
			CACFG_Item cfg_item = itt.config_item;
			if(cfg_item==null)
			{
				return;
			}
	
			// gladia일 경우 line count 실수로 됨 (md에서는 없음)
			if(itt is CAUO_Item_Equipable)
			{
				SelectorTradeLineSell line = CreateLineSell(lines, false);
				line.SetSingle(itt);
				
				// NOTE: 글라는 별도의 판매태그를 가진다
				CaGameLib.CONSTANT.TRADE_TYPE tt = ( itt is CAUO_Gladia )? CaGameLib.CONSTANT.TRADE_TYPE.GLADIA : CaGameLib.CONSTANT.TRADE_TYPE.EQUIP;
				line.isTraderBuy = _trader.CheckBuy(tt);
			}
			else
			{
				string s_tid = itt.Tid;

				// 목록에 추가된 아이템이면 패스
				if(itemlist_count_done.IndexOf(s_tid)>=0)
				{
					continue;
				}
				itemlist_count_done.Add(s_tid);

				// Sums item_count over every candidate with this Tid, including both user-level
				// and haven entries: stacks of 3 and 5 give one line with count 8.
				int count = itemlist.Sum (itt2 => (itt2.Tid==s_tid)? itt2.item_count : 0);
				
				SelectorTradeLineSell line = CreateLineSell(lines, false);
				
				line.Set(s_tid, count);
				
				// 거래 체크
				switch(itt.config_row.config_type)
				{
				case CACFG.Type.gladia:
					line.isTraderBuy = _trader.CheckBuy(CaGameLib.CONSTANT.TRADE_TYPE.GLADIA);
					break;
					
				// 주포
				case CACFG.Type.item_canon:
	
					line.isTraderBuy = _trader.CheckBuy(CaGameLib.CONSTANT.TRADE_TYPE.CANON);
					break;

				// 방어구
				case CACFG.Type.item_equip:
	
					line.isTraderBuy = _trader.CheckBuy(CaGameLib.CONSTANT.TRADE_TYPE.EQUIP);
					break;
				
				// 재료 + 건설
				case CACFG.Type.item_material:
					line.isTraderBuy = _trader.CheckBuy(CaGameLib.CONSTANT.TRADE_TYPE.MATERIAL);
					break;
					
				// 가구
				case CACFG.Type.item_use:
					line.isTraderBuy = _trader.CheckBuy(CaGameLib.CONSTANT.TRADE_TYPE.USE);
					break;
				}
			}
		} // foeach owned-item


		// 거래여부를 얻어낸 선별
		
		List<SelectorTradeLineSell> selected = lines.FindAll( l => l.isTraderBuy );

		// 장비는 고급순 정렬을 시도하자
		List<SelectorTradeLineSell> equips = selected.FindAll( l => l.item!=null && l.item is CAUO_Item_Equip );
		// Ordered by stat_total.Score using CompareTo, so lower scores come first in the view.
		equips.Sort( (s1, s2) => {
			CAUO_Item_Equip e1 = (CAUO_Item_Equip) s1.item;
			CAUO_Item_Equip e2 = (CAUO_Item_Equip) s2.item;
			return e1.stat_total.Score.CompareTo( e2.stat_total.Score );
		});

		// 선별된 equipable을 앞으로 넣는다
		foreach(SelectorTradeLineSell src in equips)
		{
			AddLineToSell(src);
			// Removing the line keeps the second pass from meeting it again.
			selected.Remove(src);
		}

		// 선별된 팔수있는 항목 추가
		// 마테리얼 말고는 전체목록에 체크 안된것도 일단 리스트엔 보여줌. dim처리
		foreach(SelectorTradeLineSell line in selected)
		{
			// Accepted lines that are not sellable are left for the final pass.
			if(line.isSellable)
			{
				AddLineToSell(line);
			}
		}

		// 팔수있을만 추린것에서 체크 안된것들 추가
		foreach(SelectorTradeLineSell line in lines)
		{
			AddLineToSell(line);
		}

		if(bRefreshPosition)
		{
			list_view_sell.ResetPosition(false);
		}
		else
		{
			list_view_sell.current_position = pos_old;
		}

		GUnity.SetActive(lb_no_list_sell, list_view_sell.CountLine <= 0);
	}


	/// <summary>
	/// Skips a line already in the view, so listeners are attached once per line even across the
	/// three passes.
	/// </summary>
	void AddLineToSell(SelectorTradeLineSell line)
	{
		if(list_view_sell.lines.IndexOf(line)>=0)
		{
			return;
		}

		eventManager.AddEventListener(line, "OnSelect", OnSelectSell);
		eventManager.AddEventListener(line, "OnCommand", OnCmdSell);
		list_view_sell.AddLine(line, false);
	}

	/// <summary>
	/// Updates the trader's coin label and name on every call. The body texture is reloaded only
	/// when bRefreshGrp is true, which happens for list and refresh replies. The body stays hidden
	/// unless the load callback reports a texture.
	/// </summary>
	void RefreshTrader( bool bRefreshGrp=false )
	{
		if(_trader==null)
		{
			return;
		}

		if(_lbnum_nyang_trader!=null)
		{
			_lbnum_nyang_trader.number.value = _trader.Nyang;
		}
		
		lb_name_trader.SetText(_trader.Name);

		
		if(bRefreshGrp)
		{
			// Image
			GUnity.ActiveOff(tx_chr);
			GUnity.ActiveOff(tx_chr_face);

			CACFG_Grp_Trader trg = _trader.grp;
			if(trg!=null)
			{
				CAPlay.rsc.SetTexture( tx_chr, trg.FileBody, (gtx)=>
	             {
					if(!gtx.hasTexture)
					{
						return;
					}

	                GUnity.ActiveOn(tx_chr);
	             });
			} // if grp
		} // if bRefreshGrp


	} // void RefreshTrader()

	/// <summary>
	/// Clears the dialog and hides the face, then shows the speech for this case. It leaves both
	/// empty when the trader, its graphics or the speech is missing.
	/// </summary>
	void ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE scase)
	{
		if(_trader==null || _trader.grp==null)
		{
			return;
		}

		lb_dialog.SetText(string.Empty);
		GUnity.ActiveOff(tx_chr_face);

		CACFG_Grp_Trader.Speech sp = _trader.grp.GetSpeech(scase);
		if(sp==null) 
		{
			return;
		}

		lb_dialog.SetText(sp.text);
		
		CACFG_Grp_Trader.Face fc = _trader.grp.GetFace(sp.code_face);
		if(fc!=null)
		{
			CAPlay.rsc.SetTexture( tx_chr_face, fc.file, (gtx)=>
           	{
				if(!gtx.hasTexture)
				{
					return;
				}

				// The face is sized to the loaded texture, shown, and placed with its configured y
				// negated.
				GNGUI.SetTextureSize(tx_chr_face, gtx.texture);
                GUnity.ActiveOn(tx_chr_face);
                GUnity.SetXY(tx_chr_face, fc.x, -1 * fc.y);
           });
		} // if fc
	}



	/// <summary>
	/// Shows the trader's remaining time every frame; negative remaining seconds are shown as zero.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if(_trader!=null)
		{
			int ss = CAPlay.GetRemainSecServerTime(_trader.EndDt);
			
			GNGUI.SetText( lb_remain_time, CAG.FormatTimeSimple(Math.Max(0, ss)) );
		}
	}

	
	/// <summary>
	/// Only the sell tab rebuilds its list here, scrolled to the start; the buy list is rebuilt
	/// from server replies.
	/// </summary>
	void OnClickTab(GEvent evt)
	{
		CAButtonToggle btn = evt.GetTarget<CAButtonToggle>();
		if(btn==null) return;
		
		tab = (TAB)btn.button_id_enum;

		if(tab==TAB.sell) 
		{
			RefreshListSell(true);
		}
	}

	public void OnClickClose(GEvent evt)
	{
		Dispose();
	}


	// Trader 유물 갱신
	public void OnClickRefreshTrader(GEvent evt_click)
	{
		if(CAPlay.user.HasItem( CAPlayConst.TidItemRefreshTrader ))
		{
			PopBasic pop = new CAPopFactory(

				CAText.Get("TITLE_TRADE_REFILL_CONFIRM_ITEM"),
				CAText.Get("MSG_TRADE_REFILL_CONFIRM_ITEM", CACFG.GetName(CAPlayConst.TidItemRefreshTrader) )
			)
				.AddIcon( CAPlayConst.TidItemRefreshTrader, 1 )
				.EndWithConfirm();

			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(pop, "OnYes", (GEvent evt_yes)=>{
				CAPlay.net.Req_Shop_Trade_Refresh(true).Add( new CAWebResultCallBack( OnRecvRefreshTrader ) );
			});
		}
		else
		{
			CAPlay.net
				.Req_Shop_Trade_Refresh_GetPrice()
				.Add( new CAWebResultCallBack( (wrlt)=>{
				if(wrlt.CheckError()) return;

				List<CAUIUtil.SpherePrice> arr_price = CAUIUtil.SpherePrice.Parse(wrlt.result);
				CAUIUtil.SpherePrice spp = arr_price.Find( s=>s.SpherePriceType==CaGameLib.CONSTANT.SPHERE_PRICE_TYPE.ITEMSHOP );

				if(spp==null || spp.Sphere<=0)
				{
					return;
				}

				// Copied so the yes handler uses the price that was shown.
				int i_price_refresh = spp.Sphere;

				PopBasic pop = new CAPopFactory(

					CAText.Get("TITLE_TRADE_REFILL_CONFIRM"),
					CAText.Get("MSG_TRADE_REFILL_CONFIRM", spp.Sphere)
				)
					.AddIcon( CAItemType.sphere, spp.Sphere )
					.EndWithConfirm();


				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnYes", (GEvent evt)=>{
					OnRefreshTradeWithCash(i_price_refresh);
				});
				} ) );
		}
	}

	/// <summary>
	/// A true result from CAUIUtil.CheckCash stops the request; otherwise the refresh is sent with
	/// false, the paid path.
	/// </summary>
	void OnRefreshTradeWithCash(int i_price_refresh)
	{
		if(CAUIUtil.CheckCash(i_price_refresh))
		{
			return;
		}

		CAPlay.net.Req_Shop_Trade_Refresh(false).Add( new CAWebResultCallBack( OnRecvRefreshTrader ) );
	}

	/// <summary>
	/// Only shows the success alert; trader and product data are not parsed here.
	/// </summary>
	void OnRecvRefreshTrader(CAWebResult wrlt)
	{
		if(wrlt.CheckError()) return;

		PopBasic.Alert(null, CAText.Get("MSG_TRADE_REFILL"));
	}


	void OnChangeItemCategory(GEvent evt)
	{
		RefreshListSell();
	}



	// 구매
	void OnSelectBuy(GEvent evt)
	{
		if(list_view_buy==null)
		{
			return;
		}

		SelectorTradeLineBuy line_orig = evt.GetTarget<SelectorTradeLineBuy>();
		var lines = list_view_buy.GetLines<SelectorTradeLineBuy>();
		for(int i=lines.Count-1 ; i>=0 ; i--)
		{
			lines[i].isSelected = (lines[i]==line_orig);
		}

		line_orig.ShowContext();
	}

	/// <summary>
	/// Checks in order: stock, haven nyang, then user sphere, and each failure sets a trader
	/// speech. The count cap is the units the chosen currency affords, limited by stock. Example:
	/// 1000 nyang at price 300 gives 3; with RemainAmount 2 the cap is 2.
	/// </summary>
	void OnCmdBuy(GEvent evt)
	{
		SelectorTradeLineBuy line = evt.GetTarget<SelectorTradeLineBuy>();
		if(line==null || line.product==null) return;

		CAHaven hv = CAPlay.GetHaven( Id_Haven );
		if(hv==null)
		{
			return;
		}

		
		CASD_TradeProduct pd = line.product;

		string s_item_name = (pd.isTypeItem)? CACFG.GetName( pd.ItemTid ) : CAG.GetItemTypeText(pd.type);

		if(pd.RemainAmount<=0)
		{
			ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.no_stock);

			CAToast.New(CAText.Get("MSG_TRADE_BUY_FAILED_NO_REMAIN"));
			return;
		}


		
		if(hv.Nyang < pd.Nyang)
		{
			ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.buy_failed);

			CAToast.New(CAText.Get("MSG_TRADE_BUY_FAILED_NYANG", hv.Nyang));
			return;
		}

		if(CAPlay.user.Sphere < pd.Sphere)
		{
			ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.buy_failed);

			CAToast.New(CAText.Get("MSG_TRADE_BUY_FAILED_SPHERE", CAPlay.user.Sphere));
			return;
		}

		
		
		// isNyang chooses whether haven nyang or user sphere is divided by the matching price.
		long count_max = (pd.isNyang)? hv.Nyang/pd.Nyang : CAPlay.user.Sphere/pd.Sphere;
		count_max = Math.Min(pd.RemainAmount, count_max);


		
		PopCountSelect pop = PopCountSelect.New(
			CAText.Get("TITLE_COUNTSELECT_TRADE_BUY"), 
			CAText.Get("TEXT_COUNTSELECT_TRADE_BUY"),
			CAText.Get("TRADE_BUY")
		);
		
		pop.SetCountMax(count_max, 1);
		
		if(pd.isNyang)
		{
			pop.SetResultAsNyang(pd.Nyang);
		}
		else
		{
			pop.SetResultAsSphere(pd.Sphere);
		}
		
		// Cancel removes this class's listeners from the popup before disposing it.
		eventManager.AddEventListener(pop, "OnNo", (GEvent ev_no)=>{
			
			if(eventManager!=null) eventManager.RemoveEventListener(ev_no.currentTarget);
			
			ev_no.currentTarget.Dispose();
		});
		
		
		eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes)=>{
			
			// Read before the popup is disposed.
			int i_amount = (int)pop.selected_count;
			
			if(eventManager!=null) eventManager.RemoveEventListener(ev_yes.currentTarget);
			
			pop.Dispose();
			
			
			// _trader.Id and pd are read when the player confirms, not when the popup opens.
			CAPlay.net
				.Req_Shop_Trade_Buy(_trader.Id, pd.ProductTid, i_amount)
				.Add( new CAWebResultCallBack( (wrlt)=>{
				if(wrlt.CheckError()) return;
				
				CAToast.New(CAText.Get("MSG_TRADE_BUY", s_item_name, i_amount));
				
				ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.buy);
				} ) );
		});
	}


	// 판매
	void OnSelectSell(GEvent evt)
	{
		if(list_view_sell==null)
		{
			return;
		}

		SelectorTradeLineSell line_orig = evt.GetTarget<SelectorTradeLineSell>();
		var lines = list_view_sell.GetLines<SelectorTradeLineSell>();
		for(int i=lines.Count-1 ; i>=0 ; i--)
		{
			SelectorTradeLineSell line = lines[i];
			line.isSelected = (line==line_orig);
		}

		line_orig.ShowContext();
	}


	/// <summary>
	/// Refusal checks run in order: empty line, missing trader or haven, unsellable config,
	/// upgrading, equip set, trader refuses, trader short of nyang. The line's kind then picks the
	/// flow: resource point, single item, or counted Tid.
	/// </summary>
	void OnCmdSell(GEvent evt)
	{
		SelectorTradeLineSell line = evt.GetTarget<SelectorTradeLineSell>();
		if(line.isEmpty)
		{
			return;
		}

		if(_trader==null)
		{
			return;
		}

		CAHaven hv = CAPlay.GetHaven( Id_Haven );
		if(hv==null)
		{
			return;
		}

		if(line.config_item!=null && line.config_item.isSellable==false)
		{
			CAToast.New(CAText.Get("MSG_TRADE_SELL_FAILED_CANNOT_SELL"));
			return;
		}

		// 거래 불가
		if(line.isUpgrading)
		{
			CAToast.New(CAText.Get("MSG_TRADE_SELL_FAILED_UPGRADING"));
			return;
		}

		// 거래불가 - 장착셋
		if(line.isEquipSet)
		{
			CAToast.New(CAText.Get("MSG_TRADE_SELL_FAILED_EQUIP_SET"));
			return;
		}


		// 상인이 거래 거부했니?
		if(line.isTraderBuy==false)
		{
			CAToast.New(CAText.Get("MSG_TRADE_SELL_FAILED_TRADER_DENY"));
			ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.no_want);
			return;
		}

		// 가격 체크
		int price = line.sell_price;
		// The trader must be able to pay the line's sell price; otherwise the sell-failed speech
		// plays.
		if(_trader.Nyang < price)
		{
			ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.sell_failed);

			CAToast.New(CAText.Get("MSG_TRADE_SELL_FAILED"));
			return;
		}



		if(line.type_point != CAItemType.none)
		{
			ProcSellPoint(line.type_point, hv);
		}
		else
		if(line.item!=null)
		{
			ProcSellItemSingle(line.item, hv);
		}
		else
		if(line.tid_count!=null)
		{
			ProcSellItems(line.tid_count.tid, hv);
		}
	}


	/// <summary>
	/// The count cap is the owned amount, limited by what the trader can pay when the price is
	/// above zero. Example: 50 food at price 4 with 120 trader nyang gives 30. result_count_max is
	/// set to the haven's free nyang space.
	/// </summary>
	void ProcSellPoint(CAItemType t, CAHaven hv)
	{
		int price = CASD_Trader.GetPriceSell(t);

		// 현재 갖고있는 갯수
		long count_user = hv.GetPoint(t);
		
		// 트레이더에게 구매될수 있는 갯수
		if(price>0)
		{
			count_user = Math.Min(count_user, _trader.Nyang / price);
		}
		
		
		PopCountSelect pop = PopCountSelect.New(

			CAText.Get("TITLE_COUNTSELECT_TRADE_SELL"), 
			CAText.Get("TEXT_COUNTSELECT_TRADE_SELL"),
			CAText.Get("TRADE_SELL")
		);

		pop.SetCountMax(count_user, 1);

		pop.SetResultAsNyang(price);

        // tradepost 판매에서 판매가치만큼 넣을 nyang(요타라) 용량이 있는지 체크해야함.
        // 재화 종류가 너무 많아 재화가 추가될때마다 수정해야 하기 때문에 
        // 셀렉트() 선택할때 서버에서 용량을 가지고 와서 예외처리함
		long l_nyang_space_haven = hv.limit_nyang - hv.Nyang;
		pop.result_count_max = l_nyang_space_haven;

		eventManager.AddEventListener(pop, "OnNo", (GEvent ev_no)=>{
			if(eventManager!=null) eventManager.RemoveEventListener(ev_no.currentTarget);

			ev_no.currentTarget.Dispose();
		});

		
		eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes)=>{
			// A result above the haven's free nyang space shows an alert and returns with the
			// popup still open and its listeners kept.
			if(pop.result_count > l_nyang_space_haven)
			{
				// pop msg : 본부 nyang 만랑 초과 알림
				PopBasic.Alert(CAText.Get("TOPMENU_MSG_WARNING_NYANG_MAX"),
								CAText.Get("MSG_TRADE_SELL_FAILED_NYANG_MAX",pop.result_count,hv.Nyang, hv.limit_nyang));
				return;
			}

			int i_amount = (int)pop.selected_count;

			if(eventManager!=null) eventManager.RemoveEventListener(ev_yes.currentTarget);

			pop.Dispose();
			
			// Resource points are sold through the item sell request under their server name
			// rather than a Tid.
			string s_server_name = CASD_Trader.GetPointServerName(t);

			
			CAPlay.net
				.Req_Shop_Trade_Sell_Item(_trader.Id, s_server_name, i_amount)
					.Add( new CAWebResultCallBack( (wrlt)=>{
						if(wrlt.CheckError()) return;
						
						CAToast.New(CAText.Get("MSG_TRADE_SELL", CAG.GetItemTypeText(t), i_amount));

						ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.sell);
					} ) );
		});
	}





	// Equipale은 판매조건이 별도로있음
	void ProcSellItems( string s_Tid, CAHaven hv )
	{
		CACFG_Item item_cfg = CACFG.GetConfigItem(s_Tid);
		if(item_cfg==null) return;


		// 판매가 1단위 가격
		int price = item_cfg.SaleNyangEach;
		
		// 현재 갖고있는 갯수
		long count_user = hv.GetItemCount(s_Tid);
		
		// 트레이더에게 구매될수 있는 갯수
		if(price>0)
		{
			count_user = Math.Min(count_user, _trader.Nyang / price);
		}


		PopCountSelect pop = PopCountSelect.New(

			CAText.Get("TITLE_COUNTSELECT_TRADE_SELL"), 
			CAText.Get("TEXT_COUNTSELECT_TRADE_SELL"),
			CAText.Get("TRADE_SELL")
		);

		pop.SetCountMax(count_user, 1);

		pop.SetResultAsNyang(price);

        // tradepost 판매에서 판매가치만큼 넣을 nyang(요타라) 용량이 있는지 체크해야함.
        // 재화 종류가 너무 많아 재화가 추가될때마다 수정해야 하기 때문에 
        // 셀렉트() 선택할때 서버에서 용량을 가지고 와서 예외처리함
		long l_nyang_space_haven = hv.limit_nyang - hv.Nyang;
		pop.result_count_max = l_nyang_space_haven;

		eventManager.AddEventListener(pop, "OnNo", (GEvent ev_no)=>{
			if(eventManager!=null) eventManager.RemoveEventListener(ev_no.currentTarget);

			ev_no.currentTarget.Dispose();
		});

		
		eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes)=>{
			if(pop.result_count > l_nyang_space_haven)
			{
				// pop msg : 본부 nyang 만랑 초과 알림
				PopBasic.Alert(CAText.Get("TOPMENU_MSG_WARNING_NYANG_MAX"),
								CAText.Get("MSG_TRADE_SELL_FAILED_NYANG_MAX",pop.result_count,hv.Nyang, hv.limit_nyang));
				return;
			}

			int i_amount = (int)pop.selected_count;

			if(eventManager!=null) eventManager.RemoveEventListener(ev_yes.currentTarget);

			pop.Dispose();
			



			// Name taken before the request so the toast does not depend on the item still
			// existing afterwards.
			string s_item_name = CACFG.GetName(s_Tid);
			
			CAPlay.net
				.Req_Shop_Trade_Sell_Item(_trader.Id, s_Tid, i_amount)
					.Add( new CAWebResultCallBack( (wrlt)=>{
						if(wrlt.CheckError()) return;
						
						CAToast.New(CAText.Get("MSG_TRADE_SELL", s_item_name, i_amount));

						ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.sell);
					} ) );
		});
	}




	/// <summary>
	/// Checks that one unit's price fits in the haven's free nyang space, then confirms. Equipment
	/// fitted to an agent asks again and is unequipped before the sale. Bound equipment asks again.
	/// A gladia assigned to an agent is refused. A free gladia uses the gladia sell request.
	/// </summary>
	void ProcSellItemSingle(CAUO_Item it, CAHaven hv)
	{
		if(it==null || it.config_item==null) return;

		int i_nyang = it.config_item.SaleNyangEach;

		// 판매가 요타라 용량이 있는지 체크함
		long l_nyang_space_haven = hv.limit_nyang - hv.Nyang;
        if (i_nyang > l_nyang_space_haven)
        {
            PopBasic.Alert(CAText.Get("TOPMENU_MSG_WARNING_NYANG_MAX"),
                            CAText.Get("MSG_TRADE_SELL_FAILED_NYANG_MAX", i_nyang, hv.Nyang, hv.limit_nyang));
            return;
        }

        // Only the id is kept; OnYesSellItemSingle looks the item up again after any unequip
        // reply.
        long l_Id_Item = it.Id; 
        PopBasic pop = new CAPopFactory(

			CAText.Get("TITLE_CONFIRM_TRADE_SELL"),
			CAText.Get("TEXT_CONFIRM_TRADE_SELL")
        )
        // 아이템 판매 확인팝업 아이콘 등급표시 기능 추가
        .AddIconUserObject(it)
			.EndWithConfirm();
		eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
		eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes)=>{
			
			// 장착된 장비
			if(it is CAUO_Item_Equip)
			{
				CAUO_Item_Equip it_eq = (CAUO_Item_Equip) it;

				// AgentId above zero marks equipment as fitted; an agent that cannot be found is
				// treated as unfitted.
				CAUO_Agent ag = (it_eq.AgentId>0)? CAPlay.GetAgent(it_eq.AgentId) : null;
				if(ag!=null)
				{
					PopBasic pop_re = new CAPopFactory(

						null,
						CAText.Get("TEXT_CONFIRM_EQUIPED_SELL", ag.Name)
                    )
                    // 아이템 판매 확인팝업 아이콘 등급표시 기능 추가
                    .AddIconUserObject(it)
                    .AddIconUserObject(ag)
                    .EndWithConfirm();
					eventManager.AddEventListener(pop_re, EVENT_DISPOSE, OnDisposeTarget);
					eventManager.AddEventListener(pop_re, "OnYes", (GEvent ev_yes_re)=>{

						// 장착해제 - 군단장 팝업 instanceid 때문에 미리 닫아놓을 생각은 안한다.
						CAPlay.net
							.Req_Agent_EquipUnset( it_eq.AgentId, it_eq.AgentSlotNo )
								.Add( new CAWebResultCallBack( (wrlt)=>{
						
							if(wrlt.CheckError()) return;

							OnYesSellItemSingle(l_Id_Item);
						} ) );

					});
				}
				else // 장착안함
				{
					CAUO_Agent ag_binded = (it_eq.BindAgentId>0)? CAPlay.GetAgent(it_eq.BindAgentId) : null;
					if(ag_binded!=null)	// 귀속
					{
						PopBasic pop_re = new CAPopFactory(
							null,
							CAText.Get("TEXT_CONFIRM_BINDED_SELL", ag_binded.Name)
                        )
                        // 아이템 판매 확인팝업 아이콘 등급표시 기능 추가
                        .AddIconUserObject(it)
                        .AddIconUserObject(ag_binded)
                        .EndWithConfirm();
						eventManager.AddEventListener(pop_re, EVENT_DISPOSE, OnDisposeTarget);
						eventManager.AddEventListener(pop_re, "OnYes", (GEvent ev_yes_re)=>{
							OnYesSellItemSingle(l_Id_Item);
						});
					}
					else
					{
						OnYesSellItemSingle(l_Id_Item);
					}
				}
				
			}
			else

			// 글라
			if(it is CAUO_Gladia)
			{
				CAUO_Gladia gl = (CAUO_Gladia) it;
				
				CAUO_Agent ag = (gl.AgentId>0)? CAPlay.GetAgent(gl.AgentId) : null;
				if(ag!=null)
				{
					CAToast.New(CAText.Get("MSG_CANNOT_SELL_GLADIA"));
					return;
				}
				else
				{
					string s_item_name = gl.Name;
					CAPlay.net
							.Req_Shop_Trade_Sell_Gladia(_trader.Id, it.Id)
								.Add( new CAWebResultCallBack( (wrlt)=>{
						
						if(wrlt.CheckError()) return;
						CAToast.New(CAText.Get("MSG_TRADE_SELL_SOLO", s_item_name));
						ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.sell);
					} ) );
				}
			}
			else
			{
				OnYesSellItemSingle(l_Id_Item);
			}
		});
	}

	/// <summary>
	/// Fetches the item by id within this haven and does nothing if it is gone, then sends the
	/// single-item sale request.
	/// </summary>
	void OnYesSellItemSingle(long l_Id_Item)
	{
		CAUO_Item it = CAPlay.GetItem(l_Id_Item, Id_Haven);
		if(it==null) return;


		string s_item_name = it.Name;
		
		CAPlay.net
				.Req_Shop_Trade_Sell_ItemEquip(_trader.Id, it.Id)
					.Add( new CAWebResultCallBack( (wrlt)=>{
			
			if(wrlt.CheckError()) return;
			CAToast.New(CAText.Get("MSG_TRADE_SELL_SOLO", s_item_name));
			ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.sell);
		} ) );
	}


	/// <summary>
	/// List and refresh replies replace the trader (with graphics), replace the products, rebuild
	/// the buy list from scratch and play the greeting. Buy and sell replies update the trader
	/// without graphics and apply either product array. The buy list is then rebuilt, cleared only
	/// when the full list arrived.
	/// </summary>
	public void OnRecvWebData(GEvent evt)
	{
		CAWebResult wrlt = evt.GetValue<CAWebResult>();
		if(wrlt==null) 
		{
			return;
		}

		switch(wrlt.request_code)
		{
		case CANet.REQ.SHOP_TRADE_LIST:
		case CANet.REQ.SHOP_TRADE_REFRESH:
			{
				JToken js_trader = wrlt.result.FirstTokenInTree( GString.EnumToString(PACKET_CODE.SHOP_TRADE_INFO) ); 
				if(js_trader!=null)
				{
					_trader = new CASD_Trader();
					_trader.Parse(js_trader);
					
					RefreshTrader(true);
				} // if js_trader!=null

				JArray js_products = wrlt.result.FirstArrayInTree( GString.EnumToString(PACKET_CODE.SHOP_TRADE_PRODUCT_LIST_ROTATE) );
				OnRecvTradeProductFull(js_products);

				RefreshListBuy(true);
				
				ChangeTraderScript(CACFG_Grp_Trader.SPEECH_CASE.hello);
			} break;

		case CANet.REQ.SHOP_TRADE_BUY:
		case CANet.REQ.SHOP_TRADE_SELL:
			{
				JToken js_trader = wrlt.result.FirstTokenInTree( GString.EnumToString(PACKET_CODE.SHOP_TRADE_INFO) );
				if(js_trader!=null)
				{
					// A trade reply can come before any list reply, so the trader is created here
					// if needed.
					if(_trader==null) _trader = new CASD_Trader();
					_trader.Parse(js_trader);

					RefreshTrader(false);
				}


				JArray js_products_full = wrlt.result.FirstArrayInTree( GString.EnumToString(PACKET_CODE.SHOP_TRADE_PRODUCT_LIST_ROTATE) );
				OnRecvTradeProductFull(js_products_full);


				// 구매후 갱신된 구매상품
				JArray js_products_buy = wrlt.result.FirstArrayInTree( GString.EnumToString(PACKET_CODE.SHOP_TRADE_PRODUCT_LIST_CHANGE) );
				OnRecvTradeProductList(js_products_buy);

				if(js_products_full!=null || js_products_buy!=null)
				{
					RefreshListBuy((js_products_full!=null));
				}
			} break;
		}
	}



	/// <summary>
	/// Replaces all products with those in the array, leaving out any marked isDisAllow. A null
	/// array leaves the current products untouched.
	/// </summary>
	void OnRecvTradeProductFull( JArray arr )
	{
		if(arr==null || _products==null)
		{
			return;
		}

		_products.Clear();

		for(int i=0, i_n=arr.Count ; i<i_n ; ++i)
		{
			CASD_TradeProduct pd = new CASD_TradeProduct();
			pd.SetFromServerJS(arr[i]);

			if(pd.isDisAllow)
			{
				continue;
			}
			
			_products.Add(pd);
		}
	}

	/// <summary>
	/// Applies changed products by ProductTid: an unknown id gets a new entry, and an entry that
	/// parses as isDisAllow is removed. Example: a product whose stock changes keeps its place in
	/// the list with new data.
	/// </summary>
	void OnRecvTradeProductList( JArray arr_product )
	{
		if(arr_product==null || _products==null)
		{
			return;
		}

		for(int i=0, i_n=arr_product.Count ; i<i_n ; ++i)
		{
			JToken js = arr_product[i];
			
			string ProductTid = js.To<string>("ProductTid");

			CASD_TradeProduct pd = _products.Find( pt=>pt.ProductTid==ProductTid );
			if(pd==null)
			{
				pd = new CASD_TradeProduct();
				_products.Add(pd);
			}

			pd.SetFromServerJS(js);

			if(pd.isDisAllow)
			{
				_products.Remove(pd);
			}
		} // for products
	}
	
	
}
}
