/*
 * Builds, fills and draws a slot for an item, resource or point value, and can show a context menu
 * or tooltip when it is clicked. New hands out either a slot taken from a static pool (only while
 * IS_USE_POOL is true) or an instance of the lazily loaded prefab, and resets it with Init. The
 * Set… methods store config, type and count, while drawing waits for OnViewArea; if the slot was
 * already drawn, SetByConfig and SetByType clear _hasView and redraw at once. CheckUserStatus
 * compares the stored count with what a haven or the user holds. It can grey the slot through
 * SetDisabled, which builds a grayscale overlay from the icon once the thumbnail has loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using CA.Util;

namespace CA.UI
{
	/// <summary>
	/// 아이템 슬롯을 표시하는 객체이다.
	/// </summary>
	public class CAItemSlot : GMonoBehaviour,IGScrollItem
	{
		//-------------------------------------
		//클래스 변수 및 함수
		//-------------------------------------
		private const string PREFAB="UICommon/Component/CAItemSlot";
		//원본 오브젝트
		static GameObject __object_original=null;
		//사이즈
		public const int WIDTH_HEIGHT=134;
		//컨텍스트 확장 이벤트 이름
		public const string EVENT_SHOW_CONTEXT_CUSTOM="OnShowContext";
		
		//----------------------------------
		//POOL 활용 처리
		//----------------------------------
		
		//POOL에 담을 수 있는지 여부
		public static bool IS_USE_POOL=false;
		//POOL을 보관해둘 트랜스폼
		private static Transform __trans_pool=null;
		//POOL
		private static GPoolCAItemSlot __pool=new GPoolCAItemSlot();
		/// <summary>
		/// Pool specialization: it refuses null or destroyed slots, resets slots as they are taken
		/// out, parks returned slots under one shared tray object, and disposes slots when the pool
		/// is cleared.
		/// </summary>
		private class GPoolCAItemSlot:GPoolBehaviour<CAItemSlot>
		{
			public override bool Add (CAItemSlot o)
			{
				// A destroyed slot cannot be reused, so it is rejected with false instead of being
				// stored.
				if(o==null || o.isDestroyed) return false;
				return base.Add (o);
			}
			protected override void OnGet (CAItemSlot o)
			{
				base.OnGet (o);
				// Reset so that a reused slot carries no config, count or selection from its
				// previous use.
				o.Init();
			}
			protected override void OnAdd (CAItemSlot o)
			{
				base.OnAdd (o);
				//__trans_pool 트랜스폼 보관물이 필요하다.
				if(__trans_pool==null)
				{
					// The tray is created on the first return and then shared by every pooled
					// slot; it is attached under CAPlay.trans so pooled objects always have a
					// parent.
					GameObject object_tray=new GameObject();
					object_tray.AddChildTo(CAPlay.trans.gameObject,true,true);
					object_tray.name="GPool_CAItemSlot";
					__trans_pool=object_tray.transform;
				}
				// Reparent the returned slot under the tray so it leaves the UI hierarchy it was
				// shown in.
				o.AddChildTo(__trans_pool,false);
			}
			protected override void OnClear (CAItemSlot t)
			{
				base.OnClear (t);
				// Clearing the pool ends the slot's life, and Dispose drops all of its references.
				t.Dispose();
			}
		}
		
		/// <summary>
		/// Forget the cached prefab so the next New loads it again from Resources.
		/// </summary>
		public static void DisposeClass()
		{
			__object_original=null;
		}
		
		public static void AddToPool(CAItemSlot cis)
		{
			// Returning a slot does nothing while pooling is off, and the caller keeps ownership
			// in that case.
			if(!IS_USE_POOL) return;
			if(cis==null) return;
			__pool.Add(cis);
		}
		
		/// <summary>
		/// Collects the component itself if it is a slot, or otherwise every slot found beneath it,
		/// into the pool.
		/// </summary>
		public static void GatherToPool(Component c)
		{
			if(!IS_USE_POOL) return;
			if(c is CAItemSlot) AddToPool((CAItemSlot)c);
			else
			{
				CAItemSlot[] atc=c.GetComponentsInChildren<CAItemSlot>();
				if(atc!=null)
				{
					// Walk the found slots from last to first; each Add reparents a slot under the
					// pool tray.
					for(int i=atc.Length-1;i>=0;--i)
						AddToPool(atc[i]);
				}
			}
		}
		
		/// <summary>
		/// With pooling off nothing has been pooled, so there is nothing to clear.
		/// </summary>
		public static void ClearPool()
		{
			if(!IS_USE_POOL) return;
			__pool.ClearPool();
		}
		
		/// <summary>
		/// 인스턴스를 만든다.
		/// </summary>
		/// <param name="parent_transform">Parent transform.</param>
		/// <param name="name">Name.</param>
		public static CAItemSlot New(Transform parent_transform=null,string name=null)
		{
			// The prefab is loaded once and cached in the static field, and DisposeClass resets
			// that cache.
			if(__object_original==null)
				__object_original=Resources.Load(PREFAB) as GameObject;
			CAItemSlot cis=null;
			// Take a pooled slot only when pooling is on and the pool has one; otherwise
			// instantiate a fresh copy of the prefab under the given parent.
			if(IS_USE_POOL && __pool.has)
			{
				cis=__pool.Get();
				// A pooled slot stays under the pool tray when no parent is given.
				if(parent_transform!=null)
					cis.AddChildTo(parent_transform,true);
			}
			else
				cis=Instantiate<CAItemSlot>(__object_original,parent_transform,name);
			// Every slot handed out is reset here, whether it was reused or newly made.
			cis.Init();
			return cis;
		}
		
		/// <summary>
		/// 지원 오브젝트에서 아이템 목록을 만든다.
		/// </summary>
		/// <returns>The from attach.</returns>
		/// <param name="at">At.</param>
		/// <param name="rlt">Rlt.</param>
		public static List<CAItemSlot> GetFromAttach(CASvr_Attach at,List<CAItemSlot> rlt=null)
		{
			// The method appends to the caller's list when one is given, so several sources can be
			// merged into one result; a null attachment returns the list unchanged.
			if(rlt==null) rlt=new List<CAItemSlot>();
			
			if(at==null)
			{
				return rlt;
			}
			
			// Each currency or point value becomes one slot only when it is positive, so zero or
			// negative amounts add nothing. For example, Sphere 5 with Food 0 adds just a sphere
			// slot with count 5.
			if(at.Sphere>0)
				rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.sphere,at.Sphere));
			if(at.FamePoint>0)
				rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.point_fame,at.FamePoint));
			if(at.TimePoint>0)
				rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.point_time,at.TimePoint));
			if(at.RaidTicket>0)
				rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.point_challenge,at.RaidTicket));
			if(at.Nyang>0)
				rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.nyang,at.Nyang));
			if(at.Food>0)
				rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.food,at.Food));
			
			//자원
			GetFromRscSet(at.rsc,false,rlt);
			// The raw set maps to the *_raw item types, so resources always come after the
			// currencies and before the tid/count items in the list.
			GetFromRscSet(at.rsc_raw,true,rlt);
			//아이템
			GetFromTIDCount(at.TidCounts,rlt);
			return rlt;
		}
		
		/// <summary>
		/// 복합 문자열로부터 정보를 얻어옵니다.
		/// </summary>
		/// <returns>The from tid count.</returns>
		/// <param name="arr">Arr.</param>
		/// <param name="rlt">Rlt.</param>
		public static List<CAItemSlot> GetFromTIDCount(List<CATIDCount> arr,List<CAItemSlot> rlt=null)
		{
			if(rlt==null) rlt=new List<CAItemSlot>();
			if(arr==null)
			{
				return rlt;
			}
			// One slot is added per entry, with no filtering on count and no merging of duplicate
			// tids. A null entry still adds a slot, which keeps the Init defaults because
			// SetByTidCount ignores null.
			for(int i=0,imax=arr.Count;i<imax;++i)
			{
				CATIDCount tc=arr[i];
				rlt.Add(CAItemSlot.New(null,null).SetByTidCount(tc));
			}
			return rlt;
		}
		
		/// <summary>
		/// 자원셋에서 정보를 가져옵니다.
		/// </summary>
		/// <returns>The from resource set.</returns>
		/// <param name="rsc">Rsc.</param>
		/// <param name="rlt">Rlt.</param>
		public static List<CAItemSlot> GetFromRscSet(CAResourceSet rsc,bool bRaw,List<CAItemSlot> rlt=null)
		{
			if(rlt==null) rlt=new List<CAItemSlot>();
			if(rsc==null)
			{
				return rlt;
			}
			// bRaw only chooses between the rscA..rscD and rscA_raw..rscD_raw types, and the
			// positivity checks are the same in both branches. For A=100, B=0, C=20 and D=0, two
			// slots are appended: A, then C.
			if(!bRaw)
			{
				if(rsc.A>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscA,rsc.A));
				if(rsc.B>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscB,rsc.B));
				if(rsc.C>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscC,rsc.C));
				if(rsc.D>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscD,rsc.D));
			}
			else
			{
				if(rsc.A>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscA_raw,rsc.A));
				if(rsc.B>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscB_raw,rsc.B));
				if(rsc.C>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscC_raw,rsc.C));
				if(rsc.D>0)
					rlt.Add(CAItemSlot.New(null,null).SetByType(CAItemType.rscD_raw,rsc.D));
			}
			return rlt;
		}
		
		//-------------------------------------
		//프로퍼티
		//-------------------------------------
		//이벤트가 처리되지 않는다.
		public bool isDisabled{get;private set;}
		
		//사용자 객체. UO_Item이라든가 ..
		public CAUO user_object{get;private set;}
		
		//사용자 객체를 아이템으로 캐스팅하여 얻어온다. 아이템 타입이 아니면 NULL을 돌려준다.
		public CAUO_Item item{get{return this.user_object as CAUO_Item;}}
		
		//환경정보
		public CACFG_Row config{get;private set;}
		
		//TID값
		public string Tid
		{
			get
			{
				// Without a config the slot has no tid, so tid-based checks and lookups receive
				// null.
				return config!=null?config.Tid:null;
			}
		}
		
		//타입
		public CAItemType type{get;private set;}
		
		//갯수
		public long count{get; private set;}
		
		//티어
		public int tier{get;private set;}
		
		//표시할 텍스트
		public string count_text{get;private set;}
		
		//선택 여부
		private bool _isSelected=false;
		public bool isSelected
		{
			get{return this._isSelected;}
			set
			{
				// Selecting creates the highlight from prefab_selected once and keeps it, and
				// deselecting destroys it, so repeated true assignments do not stack overlays.
				this._isSelected=value;
				if(this._isSelected)
				{
					if(this._go_selected==null)
					{
						this._go_selected=Instantiate<GameObject>(this.prefab_selected);
						this._go_selected.AddChildTo(this.gameObject,true,true);
						// The highlight's button follows isViewButton as it is when the highlight
						// is created; later changes to isViewButton do not reach an existing
						// highlight.
						CAThumbSelected[] atcs=this._go_selected.GetComponents<CAThumbSelected>();
						if(atcs!=null && atcs.Length>0)
						{
							atcs[0].tx_button.SetActive(this.isViewButton);
						}
					}
				}
				else
				{
					if(this._go_selected!=null)
					{
						GUnity.DestroyGameObject(this._go_selected);
						this._go_selected=null;
					}
				}
			}
		}
		
		//표시할 개수의 활성화 여부
		public bool isViewCount
		{
			get{return _isViewCount;}
			// Toggles the count label at once, and OnViewArea also reads this flag when it decides
			// whether the label is visible.
			set
			{
				this._isViewCount=value;
				if(this.lb_count.GetActive()!=value)
					this.lb_count.SetActive(value);
			}
		}
		private bool _isViewCount=true;
		
		//컨텍스크 메뉴를 연다.
		[HideInInspector]
		public bool isUseContext=true;
		
		//서브버튼을 사용할 수 있는가
		public bool isViewButton=true;
		
		//장비 다이렉트가 가능한가
		[HideInInspector]
		public bool isContextEquipDirect=true;
		//서브버튼을 누르는 기능 여부
		public bool isUseSubButtonContext=true;
		
		//개수를 항상 표시할지 여부
		[HideInInspector]
		public bool isViewCountAlways=false;
		
		//UI가 활성화 된 수준의 아이템 리스트 출력 여부이다. active false로 만든다.
		public bool isEnableUI=true;
		
		//컨텍스트 확장 이벤트 함수
		public GEvent.EventFunction OnShowContext{get; private set;}
		
		//컨텍스트 확장 정보 링크
		public object object_context_link{get; private set;}
		
		/// <summary>
		/// Drops every inspector and runtime reference after the base dispose, so the slot must not
		/// be drawn or reset afterwards; OnButtonClick checks isDisposed for this reason.
		/// </summary>
		public override void Dispose (EventManager evtm = null)
		{
			base.Dispose (evtm);
			this.btn=null;
			this.group_tier=null;
			this.lb_tier=null;
			this.lb_count=null;
			this.item_cat=null;
			this.img_cover=null;
			this.img_bg=null;
			this.tx_icon=null;
			this.tx_button=null;
			this.tx_agent=null;
			this.go_alert=null;
			this._tx_icon_gray=null;
			this.user_object=null;
			this.config=null;
			this._go_selected=null;
		}
		
		//-------------------------------------
		//인스펙터상 설정 변수
		//-------------------------------------
		public CAButton btn;
		public GameObject group_tier;
		public UILabel lb_tier;
		public UILabel lb_count;
		public CAItemCategory item_cat;
		public UITexture img_cover;
		public UITexture img_bg;
		public UITexture tx_icon;
		public UITexture tx_button;
		public UITexture tx_agent;
		public GameObject go_alert;
		public GameObject prefab_selected;
		
		/// <summary>
		/// Highlight overlay that exists while the slot is selected and is null otherwise.
		/// </summary>
		private GameObject _go_selected;
		/// <summary>
		/// Grayscale copy of the icon shown while the slot is disabled; CreateTexGray creates it on
		/// demand.
		/// </summary>
		private UITexture _tx_icon_gray;
		
		//이미지 주소. 프로퍼티를 만족 할 경우 이 값을 사용하도록 한다.
		public string imgPath;
		
		//보여줌 처리가 되었는지 여부
		private bool _hasView;
		
		/// <summary>
		/// Private, so slots are obtained through New, either as a prefab instance or as a pooled
		/// slot.
		/// </summary>
		private CAItemSlot()
		{
		}
		
		//-------------------------------------
		//클래스 함수
		//-------------------------------------
		public override void Awake ()
		{
			// The base setup runs first because the click listener registered next uses the base
			// class's eventManager.
			base.Awake ();
			//버튼 클릭 이벤트를 처리하는 함수 결속
			eventManager.AddEventListener(this.btn,CAItemSlot.EVENT_CLICK,OnButtonClick);
		}
		
		//-------------------------------------
		//함수
		//-------------------------------------
		//초기화한다.
		public void Init()
		{
			// Init must run before a slot is reused. It clears _hasView so the next OnViewArea
			// draws again, and it restores every option flag to its default.
			this._hasView=false;
			
			//SAFA-347 gray 텍스쳐의 deep copy본이발생
			if(_tx_icon_gray!=null)
			{
				// The grey overlay is a separate child object with its own texture, so it is
				// destroyed rather than kept; a new one is made the next time the slot is
				// disabled.
				if(_tx_icon_gray.gameObject!=null)
					Destroy(_tx_icon_gray.gameObject);
				else
					Destroy(_tx_icon_gray);
			}
			this._tx_icon_gray=null;
			this.isDisabled=false;
			this.user_object=null;
			this.config=null;
			this.type=CAItemType.none;
			this.count=0;
			this.tier=0;
			this.count_text=null;
			this.imgPath=null;
			// Goes through the setter, so any highlight left from a previous use is destroyed.
			this.isSelected=false;
			this.isViewButton=true;
			this.isUseSubButtonContext=true;
			this.isEnableUI=true;
			this.isViewCount=true;
			this.isUseContext=true;
			this.isViewCountAlways=false;
			this.object_context_link=null;
			this.OnShowContext=null;
			//자식 오브젝트들의 표시 상태를 초기화한다.
			this.tx_agent.ActiveOff();
			this.go_alert.ActiveOff();
			this.img_bg.ActiveOn();
			// The icon texture is cleared so that a reused slot does not show its old thumbnail
			// before the new one loads.
			this.tx_icon.mainTexture=null;
		}
		
		/// <summary>
		/// CAUserObject로 설정
		/// </summary>
		/// <param name="co">Co.</param>
		public CAItemSlot SetByUserObject(CAUO co)
		{
			// A null object leaves the slot unchanged. Item objects are set from their tid and
			// held count, and any other object from its config row with count 0.
			if(co==null) return this;
			this.user_object=co;
			if(co is CAUO_Item)
			{
				CAUO_Item item=(CAUO_Item)co;
				return SetByTid(item.Tid,item.item_count);
			}
			return SetByConfig(co.config_row,0);
		}
		
		/// <summary>
		/// TID/COUNT로 설정
		/// </summary>
		/// <param name="tc">Tc.</param>
		public CAItemSlot SetByTidCount(CATIDCount tc)
		{
			if(tc==null) return this;
			return SetByTid(tc.tid,tc.count);
		}
		
		/// <summary>
		/// TID/COUNT로 설정한다.
		/// </summary>
		/// <param name="i_count">COUNT</param>
		public CAItemSlot SetByTid(string sTid,long i_count)
		{
			// The config row looked up for the tid may be null; in that case type and tier keep
			// their previous values.
			CACFG_Row obj_config=CACFG.GetConfig(sTid);
			return this.SetByConfig(obj_config,i_count);
		}
		
		/// <summary>
		/// CFG_Row를 통하여 정보화한다.
		/// </summary>
		/// <param name="obj_config">Object config.</param>
		/// <param name="i_count">Count.</param>
		public CAItemSlot SetByConfig(CACFG_Row obj_config,long i_count=1)
		{
			this.config=obj_config;
			this.count=i_count;
			
			// type and tier are only updated when a config exists; with a null config they keep
			// the values from Init or from an earlier call.
			if(this.config!=null)
			{
				this.type=CACFG.GetItemTypeFromCFG(this.config.config_type);
				// Only object configs carry a tier, and every other config gets 0, which hides the
				// tier group in OnViewArea.
				this.tier=config is CACFG_Object?((CACFG_Object)this.config).Tier:0;
			}
			
			// If the slot was already drawn, it is redrawn now; otherwise drawing waits for the
			// next OnViewArea call.
			if(this._hasView)
			{
				this._hasView=false;
				this.OnViewArea();
			}
			return this;
		}
		
		//잉여 자원 그래픽화 가능 타입으로 설정한다.
		public CAItemSlot SetByType(CAItemType type,long i_count)
		{
			// Used for currencies and resources that have no config row; config and tier are left
			// as they are.
			this.type=type;
			this.count=i_count;
			
			if(this._hasView)
			{
				this._hasView=false;
				this.OnViewArea();
			}
			return this;
		}
		
		/// <summary>
		/// 슬롯의 상태를 사용자 전력을 참고하여 설정한다.시설의 경우는 시설의 ID 값을 참고한다.
		/// </summary>
		/// <param name="l_Id_Haven">L identifier haven.</param>
		/// <param name="bChangeGrphic">Change grphic.</param>
		/// <return>사용자가 해당 아이템을 충분히 보유하고 있으면 true, 부족하면 false를 돌려준다.</return>
		public bool CheckUserStatus(long l_Id_Haven,bool bChangeGrphic=true,bool bExceptUpgrading=false)
		{
			// Resolves the haven by id and delegates to the overload below; an unknown id gives a
			// null haven and therefore false.
			CAHaven obj_haven=CAPlay.GetHaven(l_Id_Haven);
			return CheckUserStatus(obj_haven,bChangeGrphic,bExceptUpgrading);
		}
		public bool CheckUserStatus(CAHaven hv,bool bChangeGrphic=true,bool bExceptUpgrading=false)
		{
			// Without a haven the result is false and the graphics are left untouched.
			if(hv==null) return false;
			// Types not listed in the switch, such as none or fatigue, count as satisfied.
			bool bRlt=true;
			switch(this.type)
			{
			case CAItemType.rscA:bRlt=hv.rsc_A>=this.count;break;
			case CAItemType.rscB:bRlt=hv.rsc_B>=this.count;break;
			case CAItemType.rscC:bRlt=hv.rsc_C>=this.count;break;
			case CAItemType.rscD:bRlt=hv.rsc_D>=this.count;break;
			case CAItemType.rscA_raw:bRlt=hv.rsc_Raw.A>=this.count;break;
			case CAItemType.rscB_raw:bRlt=hv.rsc_Raw.B>=this.count;break;
			case CAItemType.rscC_raw:bRlt=hv.rsc_Raw.C>=this.count;break;
			case CAItemType.rscD_raw:bRlt=hv.rsc_Raw.D>=this.count;break;
			case CAItemType.nyang:bRlt=hv.Nyang>=this.count;break;
			// sphere and the fame, time and challenge points are read from the user, not from the
			// haven.
			case CAItemType.sphere:bRlt=CAPlay.user.Sphere>=this.count;break;
			case CAItemType.food:bRlt=hv.Food>=this.count;break;
			case CAItemType.point_fame:bRlt=CAPlay.user.FamePoint>=this.count;break;
			case CAItemType.point_time:bRlt=CAPlay.user.TimePoint>=this.count;break;
			case CAItemType.point_challenge:bRlt=CAPlay.user.ChanllengePoint>=this.count;break;
			case CAItemType.cocoon:bRlt=hv.GetCocoonCount(this.Tid)>=this.count;break;
			case CAItemType.gladia:bRlt=hv.GetGladiaCount(this.Tid)>=this.count;break;
			case CAItemType.item_canon:bRlt=hv.GetItemCount(this.Tid,false)>=this.count;break;
			// Only equipment passes bExceptUpgrading on to the haven's count; the other item types
			// always pass false.
			case CAItemType.item_equip:bRlt=hv.GetItemCount(this.Tid,bExceptUpgrading)>=this.count;break;
			case CAItemType.item_material:bRlt=hv.GetItemCount(this.Tid,false)>=this.count;break;
			case CAItemType.item_use:bRlt=hv.GetItemCount(this.Tid,false)>=this.count;break;
			case CAItemType.agent:bRlt=hv.GetAgentCount(this.Tid)>=this.count;break;
			case CAItemType.agent_group:bRlt=hv.GetAgentGroupCount(this.Tid)>=this.count;break;
			case CAItemType.building:bRlt=hv.GetBuildCountLvOver(this.Tid)>=this.count;break;
			// research ignores count and only checks whether the user already has the research.
			case CAItemType.research:bRlt=CAPlay.user.HasResearch(this.Tid);break;
			case CAItemType.ship:bRlt=hv.GetShipCount(this.Tid)>=this.count;break;
			case CAItemType.quest_clear:bRlt=CAPlay.GetQuestClearCount(this.Tid)>=this.count;break;
			}

			// Example: an rscA slot with count 500 and a haven rsc_A of 300 gives false, so the
			// slot is shown disabled with a red count and a grey icon.
			if(bChangeGrphic)
				this.SetDisabled(!bRlt);
			return bRlt;
		}
		
		//이벤트를 받지 못하게 사용할 것인가의 여부를 정한다.
		public void SetDisabled(bool b)
		{
			// isDisabled is set before CreateTexGray runs, because that method only builds the
			// overlay while the flag is true.
			this.isDisabled=b;
			if(b)
			{
				this.go_alert.ActiveOn();
				this.lb_count.SetColor(new Color32(255,0,0,255));
				this.CreateTexGray();
			}
			else
			{
				this.go_alert.ActiveOff();
				this.lb_count.SetColor(new Color32(255,255,255,255));
			}
			this._tx_icon_gray.SetActive(b);
		}
		
		//배경색을 타입별로 설정한다.
		public void SetBackground()
		{
			// When isEnableUI is false, the background is hidden instead of tinted.
			if(this.isEnableUI)
			{
				Color32 co;
				switch(this.type)
				{
				case CAItemType.rscA:
				case CAItemType.rscB:
				case CAItemType.rscC:
				case CAItemType.rscD:
				case CAItemType.rscA_raw:
				case CAItemType.rscB_raw:
				case CAItemType.rscC_raw:
				case CAItemType.rscD_raw:co=new Color32(249,82,217,255);break;
				case CAItemType.nyang:co=new Color32(249,201,44,255);break;
				case CAItemType.sphere:co=new Color32(92,79,251,255);break;
				case CAItemType.food:co=new Color32(210,125,71,255);break;
				case CAItemType.cocoon:co=new Color32(94,241,115,255);break;
				case CAItemType.gladia:
					co=new Color32(52,146,190,255);
					// Gladia, item, agent, building, research and ship types also turn on the
					// cover image, but OnViewArea sets the cover again afterwards from whether a
					// config exists.
					this.img_cover.SetActive(true);
					break;
				case CAItemType.item_canon:
				case CAItemType.item_equip:
				case CAItemType.item_material:
				case CAItemType.item_use:
					co=new Color32(146,146,146,255);
					this.img_cover.SetActive(true);
					break;
				case CAItemType.agent:
				case CAItemType.agent_group:
				case CAItemType.building:
				case CAItemType.research:
				case CAItemType.ship:
					co=new Color32(255,255,255,255);
					this.img_cover.SetActive(true);
					break;
				default:co=new Color32(255,255,255,255);break;
				}
				this.img_bg.SetColor(co);
			}
			else
			{
				this.img_bg.SetActive(false);
			}
		}
		
		//보여줌 모드가 되었다가 벗어날때 처리할 작업을 수행한다.
		public void OnViewAreaOut()
		{
		}
		
		//보여줄 준비를 하여야한다.
		public void OnViewArea()
		{
			// Drawing runs at most once per drawn state; Init, SetByConfig or SetByType clears
			// _hasView to allow another draw.
			if(this._hasView) return;
			this._hasView=true;
			
			if(!this.GetActive())
			{
				this.ActiveOn();
			}
			
			this.SetBackground();
			
			// The category icon appears only for item configs and only while the UI is enabled.
			CACFG_Item cfg_item=this.config is CACFG_Item?(this.config as CACFG_Item):null;
			if(this.item_cat!=null)
			{
				this.item_cat.SetActive(cfg_item!=null && this.isEnableUI);
				if(cfg_item!=null && this.isEnableUI) this.item_cat.SetIcon(cfg_item);
			}
			
			bool bHasConfig=config!=null;
			this.img_cover.SetActive(bHasConfig && this.isEnableUI);
			// Icons are first sized 128×128; only the config-less fallback to the common type icon
			// shrinks the icon to 102×102.
			this.tx_icon.SetTextureSize(128,128);
			// Precedence: an explicit imgPath comes first, then the config thumbnail (quest_clear
			// uses the common icon for its type), then the common icon for the type.
			if(!string.IsNullOrEmpty(this.imgPath))
			{
				SetThumb(this.imgPath);
			}
			else if(bHasConfig)
			{
				if(this.type==CAItemType.quest_clear)
					this.SetThumb(CACommonIcon.GetTexture(this.type));
				else
					this.SetThumb(this.config.ImgPathThumb);
			}
			else
			{
				this.tx_icon.SetTextureSize(102,102);
				this.SetThumb(CACommonIcon.GetTexture(this.type));
			}
			
			// Example: tier 3 with the UI enabled shows the tier group with the text 3, while tier
			// 0 hides it.
			this.group_tier.SetActive(this.tier>0 && this.isEnableUI);
			if(this.tier>0)
			{
				this.lb_tier.SetText(this.tier);
			}
			//건물의 경우 Lv을 표시한다.
			if(this.config!=null && this.config is CACFG_Building)
			{
				// Buildings show their level in the count label instead of a count.
				this.lb_count.SetActive(true && this.isEnableUI);
				this.lb_count.SetText("Lv."+((CACFG_Building)this.config).Lv);
			}
			else
			{
				bool bActive=true;
				if(!this.isViewCountAlways)
				{
					// Unless isViewCountAlways is set, materials show any positive count and other
					// types only counts above 1. For a count of 1, a material shows 1 but
					// equipment shows nothing.
					bActive=this.type==CAItemType.item_material?count>0:count>1;
				}
				this.lb_count.SetActive(bActive && this.isEnableUI && this.isViewCount);
				if(bActive && this.isEnableUI) this.lb_count.SetText(CAG.FormatNum(this.count));
			}
			//지정된 카운트 글자가 있으면 대신 표시한다.
			if(!string.IsNullOrEmpty(count_text))
			{
				// A custom text set through SetCountText replaces the count or level and ignores
				// isViewCount.
				this.lb_count.SetActive(true && this.isEnableUI);
				this.lb_count.SetText(count_text);
			}
		}
		
		//카운트 글자 대신 표시할 글자를 지정
		public void SetCountText(string s)
		{
			// The text is only stored here; it appears on the next OnViewArea, and Init clears it.
			count_text=s;
		}
		
		//회색텍스쳐를 생성한다.
		private void CreateTexGray()
		{
			// Does nothing unless the slot is disabled, so a thumbnail that loads later on an
			// enabled slot creates no overlay.
			if(!this.isDisabled) return;
			if(this._tx_icon_gray==null && this.tx_icon!=null)
			{
				// The overlay is a child drawn one depth above the icon, with the same size and a
				// 0.65 grey tint.
				GameObject obj=new GameObject("tx_icon_gray");
				obj.AddChildTo(this.gameObject,true,true);
				this._tx_icon_gray=obj.AddComponent<UITexture>();
				this._tx_icon_gray.depth=this.tx_icon.depth+1;
				this._tx_icon_gray.color=new Color(0.65f,0.65f,0.65f);
				this._tx_icon_gray.SetTextureSize(this.tx_icon.width,this.tx_icon.height);
			}
			// The grayscale texture is made once, when the icon holds a Texture2D and the overlay
			// has none yet. If the thumbnail has not loaded, OnSetThumb tries again after loading.
			if(this._tx_icon_gray!=null && this._tx_icon_gray.mainTexture==null && this.tx_icon.mainTexture!=null && this.tx_icon.mainTexture is Texture2D)
			{
				this._tx_icon_gray.mainTexture=GTextureFilter.Grayscale((Texture2D)this.tx_icon.mainTexture);
			}
		}
		
		//경로로 썸네일을 설정한다.
		public void SetThumb(string s_path_full)
		{
			// Loads asynchronously. On success the callback builds the grey overlay; otherwise it
			// falls back to the blank icon, whose SetThumb also calls OnSetThumb.
			var a=CAPlay.rsc.SetTextureFullPath(this.tx_icon,s_path_full,(gtx)=>
			{
				if(gtx.hasTexture)
				{
					OnSetThumb();
				}
				else
				{
					//이미지가 없을 때 빈 아이콘을 지정한다.
					this.SetThumb(GUnity.LoadTexture("UICommon/Blank/Blank_icon"));
				}
			});
			// The loaded texture is marked as readable; CreateTexGray builds its grayscale copy
			// from this texture.
			if(a!=null)
				a.isNonReadable=false;
		}
		public void SetThumb(Texture tx)
		{
			this.tx_icon.SetTexture(tx);
			OnSetThumb();
		}
		
		/// <summary>
		/// 이미지(썸네일)이 설정될 때의 이벤트
		/// </summary>
		private void OnSetThumb()
		{
			this.CreateTexGray();
		}
		
		/// <summary>
		/// 소유하고 있는 어갠트 이미지
		/// </summary>
		/// <param name="ag">Ag.</param>
		public void SetOwnerAgent(CAUO_Agent ag)
		{
			// A null agent hides the badge; otherwise the badge is shown only once its thumbnail
			// has loaded.
			if(ag==null)
				this.tx_agent.ActiveOff();
			else
			{
				var a=CAPlay.rsc.SetTextureFullPath(this.tx_agent,ag.ImgPathThumb,(gtx)=>
				{
					if(gtx.hasTexture)
						this.tx_agent.ActiveOn();
				});
			}
		}
		
		/// <summary>
		/// 위치를 조정한다.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public void SetPos(float x,float y)
		{
			this.SetXY(x,y);
		}
		
		/// <summary>
		/// 버튼이 있는 경우의 버튼 모드를 끈다.
		/// </summary>
		public void DisableButtonMode()
		{
			if(this.btn) this.btn.DisableButtonMode();
		}
		/// <summary>
		/// 버튼이 있는 경우의 버튼 트윈을 끈다.
		/// </summary>
		public void DisableButtonTween()
		{
			if(this.btn) this.btn.DisableButtonTween();
		}
		
		//--------------------
		//컨텍스트 표시
		//--------------------
		/// <summary>
		/// 버튼을 누른 경우
		/// </summary>
		/// <param name="evt">Evt.</param>
		public void OnButtonClick(GEvent evt)
		{
			//--------
			//SAFA-354 슬롯에서도 이 이벤트를 보낼 필요가 있음. 웨이브 클리어에 필요.
			//--------
			this.dispatchEvent(new GEvent(EVENT_CLICK));
			// The click event is sent first, and a listener may dispose the slot; in that case no
			// context is shown.
			if(this.isDisposed) return;
			
			if(this.isUseContext)
				ShowContext();
		}
		
		//이벤트 함수와 보낼 정보를 셋팅
		public void SetContextCustom(GEvent.EventFunction func,object obj)
		{
			// A non-null function replaces the default context in ShowContext, and obj is passed
			// along as the event's data.
			this.OnShowContext=func;
			this.object_context_link=obj;
		}
		
		/// <summary>
		/// 컨텍스트를 보여주는 함수. ItemSlot 을 상속한 슬롯은 이 함수를 오버라이드하여 사용할 수 있다.
		/// </summary>
		public CAContext ShowContext()
		{
			//확장 메뉴를 이벤트를 지원하는 경우
			if(this.OnShowContext!=null)
			{
				// With a custom handler, the event carries the link object and its currentTarget
				// is this slot; null is returned because no context is built.
				var evt=new GEvent<object>(CAItemSlot.EVENT_SHOW_CONTEXT_CUSTOM,this.object_context_link);
				evt.currentTarget=this;
				this.OnShowContext(evt);
				return null;
			}
			return CreateContext();
		}
		
		/// <summary>
		/// 기본 컨텍스트 생성을 해주는 함수
		/// </summary>
		/// <param name="offsetX"></param>
		/// <param name="offsetY"></param>
		/// <param name="bRemoveLast"></param>
		/// <returns></returns>
		public CAContext CreateContext(float offsetX=0,float offsetY=0,bool bRemoveLast=true)
		{
			// Plain currencies and resources get a basic resource context. Sphere, challenge
			// points, agent groups and fatigue only get a tooltip and return null.
			string s_tooltip;
			switch(this.type)
			{
			case CAItemType.nyang:
			case CAItemType.food:
			case CAItemType.point_fame:
			case CAItemType.point_time:
			case CAItemType.rscA:
			case CAItemType.rscB:
			case CAItemType.rscC:
			case CAItemType.rscD:
			case CAItemType.rscA_raw:
			case CAItemType.rscB_raw:
			case CAItemType.rscC_raw:
			case CAItemType.rscD_raw:
				return CAContext.New(this,offsetX,offsetY,bRemoveLast).SetBasicResouce(this.type);
			case CAItemType.sphere:
				s_tooltip=CAG.GetItemTypeText(this.type,this.config);
				// The sphere tooltip also shows how many spheres the user currently holds.
				if(!string.IsNullOrEmpty(s_tooltip)) CAContextToolTip.New(this.transform,string.Format("{0} ({1})",s_tooltip,CAText.Get("TOOLTIP_HOLDING_SPHERE",CAPlay.user.Sphere)),0f,48f,true);
				return null;
			case CAItemType.point_challenge:
			case CAItemType.agent_group:
			case CAItemType.fatigue:
				s_tooltip=CAG.GetItemTypeText(this.type,this.config);
				if(!string.IsNullOrEmpty(s_tooltip)) CAContextToolTip.New(this.transform,s_tooltip,0f,48f,true);
				return null;
			// A known quest shows a clear tooltip, with its group sub-text when present; an
			// unknown tid breaks out and returns null without showing anything.
			case CAItemType.quest_clear:
				CACFG_Quest cfgQ=CACFG_Quest.Get(this.Tid);
				if(cfgQ!=null)
				{
					if(!string.IsNullOrEmpty(cfgQ.GroupSubText)) CAContextToolTip.New(this.transform,CAText.Get("QUEST_CLEAR_WITH_SUB",cfgQ.Name,CACFG_Quest.GetQuestGroupText(cfgQ.Group),cfgQ.GroupSubText),0f,48f,true);
					else CAContextToolTip.New(this.transform,CAText.Get("QUEST_CLEAR",cfgQ.Name,CACFG_Quest.GetQuestGroupText(cfgQ.Group)),0f,48f,true);
					return null;
				}
				break;
			case CAItemType.agent:
			case CAItemType.building:
			case CAItemType.cocoon:
			case CAItemType.gladia:
			case CAItemType.item_canon:
			case CAItemType.item_equip:
			case CAItemType.item_material:
			case CAItemType.item_use:
			case CAItemType.research:
			case CAItemType.ship:
				// A held user object gives the fullest context. Otherwise the config row is used,
				// with its own setup for equipment, and with neither only a tooltip is shown.
				if(this.user_object!=null)
				{
					var context=CAContext.New(this,offsetX,offsetY,bRemoveLast);
					context.isUseSubButton=this.isUseSubButtonContext;
					context.isUseEquipDirect=this.isContextEquipDirect;
					context.SetUserObject(this.user_object);
					return context;
				}
				else if(this.config!=null)
				{
					var context=CAContext.New(this,offsetX,offsetY,bRemoveLast);
					context.isUseSubButton=this.isUseSubButtonContext;
					if(this.config is CACFG_Item_Equip)
						context.SetConfigEquip((CACFG_Item_Equip)this.config);
					else
					{
						string s=CAG.GetItemTypeText(this.type,this.config);
						context.SetConfig(this.config,s);
					}
					return context;
				}
				else
				{
					s_tooltip=CAG.GetItemTypeText(this.type,this.config);
					if(!string.IsNullOrEmpty(s_tooltip)) CAContextToolTip.New(this.transform,s_tooltip,0f,48f,true);
				}
				break;
			// Untyped slots only get a context when their config is a create config.
			case CAItemType.none:
				if(this.config!=null && this.config is CACFG_Create)
				{
					var context=CAContext.New(this,offsetX,offsetY,bRemoveLast);
					context.isUseSubButton=this.isUseSubButtonContext;
					context.SetConfig(this.config,null);
					return context;
				}
				break;
			}
			return null;
		}
	}
}
