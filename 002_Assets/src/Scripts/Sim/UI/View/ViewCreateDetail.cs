/*
 * A left-side detail panel for either a create recipe or a research entry. SetCreate or
 * SetResearch first clears the form, then fills the name, tier, description, thumbnail and
 * duration. Costs go into list_view_use, prerequisites into list_view_require and results into
 * list_view_result. _tids_require drops duplicate prerequisite tids. SetListVisible then hides
 * empty sections and resizes the description. Awake hides both buttons; callers reveal them
 * through the isView properties. Close disposes the window and command dispatches OnCommand.
 */
using System.Text;
using System.Collections.Generic;
using Zenbenia;
using UnityEngine;
using CA.UI;
using CA.ServerData;
using CA.App;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.UI
{
	/// <summary>
	/// CA_Create Lft Contents Panel.
	/// </summary>
	public class ViewCreateDetail : CAUIWindow
	{
		public const string PREFAB = "Scenes/Sim/View/ViewCreateDetail";

		public const string EVENT_COMMAND = "OnCommand";

		public bool isViewCloseButton
		{ 
			set
			{
				this.btn_close.SetActive (value);
			}
		}		
		public bool isViewCommandButton
		{
			set
			{
				this.btn_command.SetActive (value);
			}
		}
		public CAButton btn_close;
		public CAButton btn_command;

		public UILabel lb_name;
		public UILabel lb_tier;
		public UITexture tx_img;
		/// <summary>
		/// Maximum thumbnail height in pixels after the 1.5x scale in SetThumb.
		/// </summary>
		protected int MAX_TEXTURE_H = 128;
		public UILabel lb_desc;
		public UILabel lb_time_need;

		public UILabel lb_build_size;
		public UILabel lb_food_use;

		public GameObject go_use;
		public CA.UI.ViewListItem list_view_use;

		public GameObject go_require;
		public CA.UI.ViewListItem list_view_require;

		public UILabel lb_result;
		public GameObject go_result;
		public CA.UI.ViewListItem list_view_result;

		#region properties
		public CACFG_Create config_create { get; private set; }
		public CACFG_Research config_research { get; private set; }
		#endregion

		public override void Awake()
		{		
			base.Awake ();

			// Default results heading; SetResearch replaces it with the research text.
			this.lb_result.SetText (CAText.Get ("CREATE_RESULTS"));

			this.eventManager.AddEventListener (this.btn_close, EVENT_CLICK, OnClickClose);
			this.eventManager.AddEventListener (this.btn_command, EVENT_CLICK, OnClickCommand);

			this.isViewCloseButton = false;
			this.isViewCommandButton = false;
			// The panel docks on the left and appears from a -64 offset.
			window_view_position = VIEW_POSITION.LEFT;
			SetAppearPos (-64);
		}

		public void SetCommandText(string s)
		{
			if (this.btn_command != null)
                this.btn_command.SetButtonText (s);
		}
		
		/// <summary>
		/// A non-empty second string goes on its own line inside a grey colour tag; otherwise only
		/// the first string is shown.
		/// </summary>
		public void SetDesc(string s, string s2)
		{
			if (this.lb_desc == null)
				return;

			if (string.IsNullOrEmpty (s2)) {
				lb_desc.SetText (s);
			} else {
				lb_desc.SetText (string.Format ("{0}\n[8E8E8E]{1}[-]", s, s2));
			}
		}

		/// <summary>
		/// Each section shows only when its list has lines. The description is 170 high when
		/// requirements are visible and 250 otherwise, taking the freed space.
		/// </summary>
		void SetListVisible()
		{
			if (this.list_view_use != null) {
				this.go_use.SetActive (this.list_view_use.CountLine > 0);
			}
			if (this.list_view_require != null) {

				bool hasRequires = this.list_view_require.CountLine > 0;

				this.go_require.SetActive (hasRequires);
					
				if (this.lb_desc != null) {
					this.lb_desc.height = hasRequires ? 170 : 250;
				}
			}
			if (this.list_view_result != null) {
				this.go_result.SetActive (this.list_view_result.CountLine > 0);
			}

		}
		protected void SetThumb(string s_thumb_path)
		{
			// A failed load hides the image. Otherwise the texture is scaled by 1.5, and if that
			// height passes MAX_TEXTURE_H both sides shrink proportionally. For example, 100x120
			// becomes 150x180, then 106x128.
			CAPlay.rsc.SetTextureFullPath (this.tx_img, s_thumb_path, (GLoaderTexture gtx)=> {

				this.tx_img.SetActive(gtx.hasTexture);

				if (gtx.hasTexture) {
					int w = (int)(gtx.width * 1.5); 
					int h = (int)(gtx.height * 1.5);
					this.tx_img.width = h > MAX_TEXTURE_H ? (int)(w * ((float)MAX_TEXTURE_H / h)) : w; 
					this.tx_img.height = h > MAX_TEXTURE_H ? MAX_TEXTURE_H :  h; 
				}
			});			
		}
		protected void SetRequireTime(int iSec)
		{
			this.lb_time_need.SetText (CAG.FormatTime (iSec, "-"));
		}
		/// <summary>
		/// Costs are added to the use list in order: sphere, materials, food, nyang, then refine.
		/// Each is checked against the haven. The DoRequireTid entries then go through AddRequire
		/// for deduplication. A null req adds nothing and leaves scroll positions as they were.
		/// </summary>
		protected void SetRequire(CARequire req, CAHaven hv)
		{
			if (req == null)
				return;

			if (req.PriceSphere > 0) 
				this.list_view_use.AddLine (CAItemType.sphere, req.PriceSphere).CheckUserStatus (hv, true,false);

			if (req.PriceMaTidCount != null) {
				for (int i = 0, iLen = req.PriceMaTidCount.Length; i < iLen; i++) {
					this.list_view_use.AddLine (req.PriceMaTidCount[i]).CheckUserStatus (hv, true, false);
				}
			}

			if (req.PriceFood > 0) 
				this.list_view_use.AddLine (CAItemType.food, req.PriceFood).CheckUserStatus (hv, true, false);

			if (req.PriceNyang > 0) 
				this.list_view_use.AddLine (CAItemType.nyang, req.PriceNyang).CheckUserStatus (hv, true, false);

			// AddLines returns the refine lines it created, so each one gets the same status check
			// as the single-price lines.
			foreach (var r in this.list_view_use.AddLines (req.PriceRefine, false))
				r.CheckUserStatus (hv, true, false);

			if (req.DoRequireTid != null) {
				for (int i = 0, iLen = req.DoRequireTid.Length; i < iLen; i++) {
					AddRequire (req.DoRequireTid[i], hv);
				}
			}

			if (this.list_view_use.list_view != null) {
				this.list_view_use.list_view.ResetPosition (false, 4);
			}
			if (this.list_view_require.list_view != null) {
				this.list_view_require.list_view.ResetPosition (false, 4);
			}
		}
		/// <summary>
		/// Tids already in the require list; this stops the upgrade source, the worker building and
		/// DoRequireTid from adding the same entry twice. ClearForm empties it.
		/// </summary>
		readonly List<string> _tids_require = new List<string> ();
		/// <summary>
		/// Adds nothing when the list is missing, the entry is null or its tid is already present.
		/// bExceptUpgrading is passed straight to CheckUserStatus.
		/// </summary>
		private void AddRequire(CATIDCount tc, CAHaven hv, bool bExceptUpgrading = false)
		{
			if (this.list_view_require == null)
				return;
			if (tc == null)
				return;
			if (_tids_require.IndexOf (tc.tid) >= 0) {
				return;
			}
			this.list_view_require.AddLine (tc).CheckUserStatus (hv, true, bExceptUpgrading);

			_tids_require.Add (tc.tid);
		}
	
		/// <summary>
		/// AddLine only appends, so this must run before refilling. It also resets the list options
		/// and the dedupe set, and hides the building-only labels.
		/// </summary>
		protected void ClearForm()
		{
			this.lb_build_size.ActiveOff ();
			this.lb_food_use.ActiveOff ();
		
			this.list_view_use.ClearLines ();
			this.list_view_use.isViewButton = false;
			this.list_view_use.isSelectWithDoubleClick = false;

			this.list_view_require.ClearLines ();
			this.list_view_require.isViewButton = false;
			this.list_view_require.isSelectWithDoubleClick = false;
			_tids_require.Clear ();
			
			this.list_view_result.ClearLines ();
			this.list_view_result.isViewButton = false;
			this.list_view_result.isSelectWithDoubleClick = false;		
		}
		/// <summary>
		/// The floor size is always shown for a building; the food label appears only when UseFood
		/// is non-zero and is prefixed with "-".
		/// </summary>
		protected void SetLeftDescSubBuild(CACFG_Building bd)
		{
			if (bd == null)
				return;
			
			this.lb_build_size.ActiveOn ();
			this.lb_build_size.SetText (bd.SizeFloor);

			if (bd.UseFood != 0) {
				this.lb_food_use.ActiveOn ();
				this.lb_food_use.SetText ("-" + CAText.Get ("CREATE_BUILD_FOOD_USE_PER_TURN", bd.UseFood));	
			}

		}

		// 제작물 설명.
		public void SetCreate(CACFG_Create crt, CAHaven hv)
		{
			// config_create is stored even when null, and in that case the form keeps its previous
			// contents.
			config_create = crt;
			if (crt == null)
				return;
		
			ClearForm ();

			this.lb_tier.SetText (crt.Tier);
			this.lb_name.SetText (crt.Name);

			string sDesc = crt.Desc;

			string sPath = string.Empty;

			// The type picks the thumbnail and description. Ships and cannons build a multi-line
			// stats text from their result config. Agent, forge and workshop set only the
			// thumbnail. Buildings use the build image and show size and food. Any other type
			// leaves the path empty.
			switch (crt.config_type) {
			case CACFG.Type.create_ship:

				sPath = CAPath.GetPathFullThumb (crt.ImgName, "jpg");

				CACFG_Ship ship = CACFG_Ship.Get (crt.ResultTid);
				if (ship != null) {

					StringBuilder sb = new StringBuilder ();
					// The result's description replaces the recipe's only when the recipe's is
					// empty and the result's is not. Either way a line break follows.
					if (string.IsNullOrEmpty (sDesc) && !string.IsNullOrEmpty (ship.Desc)) {
						sb.Append (ship.Desc);
						sb.Append ("\r\n");
					} else {
						sb.Append (crt.Desc);
						sb.Append ("\r\n");
					}
					// Each stat is a light-grey label followed by its value, with dark-grey
					// slashes between stats on a line.
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_TYPE"), CAG.
											  GetShipTypeText (ship.type)));
					sb.Append (" [555555]/[-] ");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_CAPACITY"), CAG.FormatNum (ship.Capacity)));
					sb.Append (" [555555]/[-] ");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_LIMIT_SEC"), CAG.FormatTime (ship.TimeLimitSec, "99FF00")));
					sb.Append ("\r\n");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_CANNON_EQUIPABLE"), 
											  (ship.EnableCannon ? string.Format("[55FF55]{0}[-]", CAText.Get("ENABLE")) 
					            : string.Format("[FF0000]{0}[-]", CAText.Get("DISABLE")))
					           		)); 
					sb.Append (" [555555]/[-] ");


					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_LIMIT_SLOT_ITEM"), 
											  (ship.SlotCount <= 0 ? string.Format("[55FF55]{0}[-]", ship.SlotCount) 
					            : ship.SlotCount.ToString())
					       )); 

					sb.Append (" [555555]/[-] ");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_LIMIT_SLOT_AGENT"), ship.SlotCountAgent));

					sb.Append ("\r\n");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_HP"), ship.Hp));
					// Attack and defence appear only when positive.
					if (ship.Atk > 0) {
						sb.Append (" [555555]/[-] ");
						sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_ATK"), ship.Atk));
					}
					if (ship.Def > 0) {
						sb.Append (" [555555]/[-] ");
						sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("SHIP_DEF"), ship.Def));
					}
					// The stats text replaces the description only if the ship config was found;
					// otherwise the plain recipe description remains.
					sDesc = sb.ToString ();
				}

				break;
			case CACFG.Type.create_canon:

				sPath = CAPath.GetPathFullThumb (crt.ImgName, "jpg");

				CACFG_Item_Canon cannon = CACFG_Item_Canon.Get (crt.ResultTid);
				if (cannon != null) {

					StringBuilder sb = new StringBuilder ();
					if (string.IsNullOrEmpty (sDesc) && !string.IsNullOrEmpty (cannon.Desc)) {
						sb.Append (cannon.Desc);
						sb.Append ("\r\n");
					} else {
						sb.Append (crt.Desc);
						sb.Append ("\r\n");
					}

					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("CANNON_ATK_ACT"), 
											  cannon.CannonAtk)); 
					sb.Append (" [555555]/[-] ");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("CANNON_COOL"), 
											  CAG.FormatTime (cannon.CannonCd, "99FF00")));

					sb.Append ("\r\n");
					sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("CANNON_TYPE"), 
					                          CAG.GetAttackTypeText (cannon.CannonType)));

					if (cannon.Atk > 0) {
						sb.Append (" [555555]/[-] ");
						sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("CANNON_ATK"), cannon.Atk));
					}
					if (cannon.Def > 0) {
						sb.Append (" [555555]/[-] ");
						sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("CANNON_DEF"), cannon.Def));
					}
					// The ship-type line appears only for cannons that have a ship type set.
					if (cannon.hasShipType) {
						sb.Append ("\r\n");
						sb.Append (string.Format ("[BBBBBB]{0}[-] {1}", CAText.Get ("CANNON_SHIPTYPE"), 
												  CAG.GetShipTypesText (cannon.ShipType)));					
					}

					sDesc = sb.ToString ();
				}

				break;
			case CACFG.Type.create_agent: 
			case CACFG.Type.create_forge:
			case CACFG.Type.create_workshop:
				
				sPath = CAPath.GetPathFullThumb (crt.ImgName, "jpg");

				break;
			case CACFG.Type.create_building:
				
				CACFG_Create_Building crtBuild = (CACFG_Create_Building)crt;
				if (crtBuild == null)
					return;
				
				// Buildings show their build image instead of a jpg thumbnail.
				sPath = crtBuild.ImgPathBuild;

				SetLeftDescSubBuild (CACFG_Building.Get (crtBuild.ResultTid));

				break;
			}

			SetThumb (sPath);
			SetDesc (sDesc, crt.Desc2);

			// 업그레이드인 경우에는 이전 상태인 tid 를 표시해줌.
			if (crt.isUpgrade) {
				// Passing true for bExceptUpgrading marks this as the upgrade source. Adding it
				// before the worker and DoRequireTid entries keeps it first, and the dedupe then
				// drops any later copy.
				AddRequire (new CATIDCount(crt.BeforeTid, 1), hv, true);
			}

			// Minutes become whole seconds, truncated; for example, 2.5 min gives 150 s and 0.51
			// min gives 30 s.
			SetRequireTime ((int)(crt.CreateTimeMin * 60));
			SetRequireWorker (crt, hv);
			SetRequire (crt.require, hv);

			if (this.list_view_result != null) {
				// Every entry in ResultsAll gets a line, in array order.
				for (int i = 0, iLen = crt.ResultsAll.Length; i < iLen; i++)
					this.list_view_result.AddLine (crt.ResultsAll [i]);

				if (this.list_view_result.list_view != null)
					this.list_view_result.list_view.ResetPosition (true, 4);
			}
			this.SetListVisible ();

		}

		// Build
		private void SetRequireWorker(CACFG_Create crt, CAHaven hv)
		{
			// Applies only when MinBdLv is above zero. It finds the first building whose Tgroup is
			// build_tgroup_work and whose Lv is MinBdLv, and adds it as a one-count requirement.
			// If no building matches, nothing is added.
			if (crt == null || crt.MinBdLv <= 0)
				return;
			
			List<CACFG_Building> ld = CACFG_Building.table.GetList ();
			CACFG_Building cfg_bd_work = ld.Find (delegate(CACFG_Building cfgt) {
                return cfgt.Tgroup == crt.build_tgroup_work && cfgt.Lv == crt.MinBdLv;
			});
			if (cfg_bd_work == null)
				return;	
			
			// Skipped when DoRequireTid already names that building's tid, since SetRequire will
			// add it there.
			if (crt.require == null || crt.require.DoRequireTid == null ||
			    System.Array.Find(crt.require.DoRequireTid, delegate(CATIDCount ct) {
					return ct.tid == cfg_bd_work.Tid;
				}) == null) 
				AddRequire (new CATIDCount(cfg_bd_work.Tid,1), hv);			
			
		}

		// 연구
		public void SetResearch(CACFG_Research crt, CAHaven hv)
		{	
			// Same form as SetCreate, with the research duration and costs. Results come from
			// GetTid. There is no worker or upgrade requirement.
			config_research = crt;
			if (crt == null)
				return;

			ClearForm ();

			SetThumb (CAPath.GetPathFullThumb (crt.ImgName, "jpg"));

			this.lb_tier.SetText (crt.Tier);
			this.lb_name.SetText (crt.Name);
			SetDesc (crt.Desc, crt.Desc2);

			SetRequireTime ((int)(crt.TimeMin * 60));
			SetRequire (crt.require, hv);

			// Overrides the heading set in Awake.
			this.lb_result.SetText (CAText.Get ("RESEARCH_RESULT_NEW"));

			if (this.list_view_result != null) {
				if (crt.GetTid != null) {
					for (int i = 0, iLen = crt.GetTid.Length; i < iLen; i++)
						this.list_view_result.AddLine (crt.GetTid [i]);
				}
				if (this.list_view_result.list_view != null)
					this.list_view_result.list_view.ResetPosition (true, 4);
			}
			this.SetListVisible ();
		}

		#region events
		void OnClickClose(Zenbenia.Unity.GEvent evt)
		{
			// Closing disposes the whole window.
			StartDispose (null);
		}
		void OnClickCommand(Zenbenia.Unity.GEvent evt)
		{
			// No payload is sent; listeners can read config_create or config_research from the
			// panel.
			dispatchEvent (EVENT_COMMAND);
		}
		#endregion
	}
}
