/*
 * Shows a paged list of defence battle logs fetched from "pvp/history/defence". Init stores the
 * haven id and requests a page with no page number; prev and next request one page below or above
 * the PageNo of the last response. Each response clears the old rows and their listeners, reads
 * HasPrev, HasNext and PageNo to show the paging buttons, then builds one PopWarLogLine per entry.
 * Rows show the enemy haven, the time and the outcome, and offer a damage popup and a revenge
 * menu. Both dispatch EVENT_SELECTED, which the list uses to return every other row to its normal
 * button set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Util;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

using CA.App.CAResource;
using CaGameLib;
using CA.ServerData;

namespace CA.UI.World
{
	public class PopWarLog : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/World/ui/PopWarLog";
		
		[SerializeField] public GScrollView list_dp;
		[SerializeField] public UILabel lb_no_list;
		[SerializeField] public CAButton btn_close;

		[SerializeField] public CAButton btn_prev;
		[SerializeField] public CAButton btn_next;

		/// <summary>
		/// Copied from the latest response. They start false, so prev and next request nothing
		/// before the first reply arrives.
		/// </summary>
		bool _hasPrev;
		bool _hasNext;
		int _PageNo;

		List<PopWarLogLine> _lines = new List<PopWarLogLine>();

		public long Id_Haven{ get; private set; }
		
		public override void Awake ()
		{
			base.Awake();
			eventManager.AddEventListener(btn_close, CAButton.EVENT_CLICK, (GEvent evt) =>
			{
				Dispose();			
			});
			eventManager.AddEventListener(btn_prev, CAButton.EVENT_CLICK, OnClickPrev);
			eventManager.AddEventListener(btn_next, CAButton.EVENT_CLICK, OnClickNext);
			// Hidden until a response reports that an earlier or later page exists.
			btn_next.ActiveOff();
			btn_prev.ActiveOff();
		}
		
		/// <summary>
		/// Ignored until Init has stored a positive haven id.
		/// </summary>
		void OnClickPrev(GEvent evt)
		{
			if (this.Id_Haven <= 0)
			{
				return;
			}
			ReqWarLogToPrev();
		}

		void OnClickNext(GEvent evt)
		{
			if (this.Id_Haven <= 0)
			{
				return;
			}
			ReqWarLogToNext();
		}

		public void Init (long l_Id_Haven)
		{
			Id_Haven = l_Id_Haven;
			ReqWarLog();
		}

		public void ReqWarLog ()
		{
			Newtonsoft.Json.Linq.JObject req = CANet.NewClientReq();			
			CAPlay.net.Request("pvp/history/defence", req, CANet.REQ.WORLD_WAR_LOG_DEF).Add(new CAWebResultCallBack(this.OnRecv_List));
		}

		public void ReqWarLogToPrev ()
		{
			if (!_hasPrev)
			{
				return;
			}
			Newtonsoft.Json.Linq.JObject req = CANet.NewClientReq();
			// For example, a last response with PageNo 3 makes this request page 2.
			req.Add("pageNo", _PageNo -1);
			CAPlay.net.Request("pvp/history/defence", req, CANet.REQ.WORLD_WAR_LOG_DEF).Add(new CAWebResultCallBack(this.OnRecv_List));
		}

		public void ReqWarLogToNext ()
		{					
			if (!_hasNext)
			{
				return;
			}
			Newtonsoft.Json.Linq.JObject req = CANet.NewClientReq();
			req.Add("pageNo", _PageNo +1);
			CAPlay.net.Request("pvp/history/defence", req, CANet.REQ.WORLD_WAR_LOG_DEF).Add(new CAWebResultCallBack(this.OnRecv_List));
		}


		/// <summary>
		/// An error result leaves the current list untouched. Otherwise rows are cleared before the
		/// root is checked, so a reply without a root leaves an empty list with the paging buttons
		/// unchanged.
		/// </summary>
		void OnRecv_List (CAWebResult wrlt)
		{
			if (wrlt.CheckError())
			{
				return;
			}
			if (list_dp == null || _lines == null)
			{
				return;
			}

			list_dp.ClearLines(eventManager);

			// ClearLines
			for (int i = _lines.Count -1; i >= 0 ; i--)
			{
				// Drops the selection listeners registered on the previous rows before the list is
				// rebuilt.
				eventManager.RemoveEventListener(_lines[i]);
			}
			_lines.Clear();

			JObject root = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.PvpHistoryRoot));

			if (root == null)
			{
				return;
			}

			_hasPrev = GJSConvert.ToBoolean(root, "HasPrev");
			_hasNext = GJSConvert.ToBoolean(root, "HasNext");
			_PageNo = GJSConvert.ToInt32(root, "PageNo");

			btn_prev.SetActive(_hasPrev);
			btn_next.SetActive(_hasNext);


			JArray jarr = GJSConvert.GetArray(root, "List");
			if(jarr == null) {
				return;
			}


			for(int i = 0, n = jarr.Count; i < n; i++)
		   	{
				JObject jobj_jarr = GJSConvert.GetObject(jarr[i]);
				if (jobj_jarr == null)
				{
					return;
				}
				CASD_PvpLog csd_pvplog = new CASD_PvpLog(jobj_jarr);

				var cmp = GMonoBehaviour.New<PopWarLogLine>(PopWarLogLine.PREFAB);			
				cmp.SetLog(csd_pvplog);
				_lines.Add(cmp);
				list_dp.AddLine(cmp, false);
				eventManager.AddEventListener(cmp, PopWarLogLine.EVENT_SELECTED, OnSelectLine);
			}
			list_dp.ResetPosition(true, 4f);
			lb_no_list.SetActive(list_dp.CountLine <= 0);
		}

		/// <summary>
		/// Keeps the selected row as it is and resets every other row to its normal buttons.
		/// </summary>
		void OnSelectLine (GEvent evt)
		{
			var line = evt.GetTarget<PopWarLogLine>();
			if (line == null)
			{
				return;
			}

			if (_lines == null)
			{
				return;
			}
			for (int i = _lines.Count -1; i >= 0 ; i--)
			{
				if (_lines[i] == null || _lines[i] == line)
				{
					continue;
				}

				_lines[i].SetMenuNormal();	
			}
		}


	}

	/// <summary>
	/// Row for one defence log. SetLog stores the data, and OnViewArea draws it the first time the
	/// row is viewed.
	/// </summary>
	public class PopWarLogLine : CAUIWarCmd, IGScrollItem
	{
		public const string PREFAB = "Scenes/World/ui/PopWarLogLine";

		public const string EVENT_SELECTED = "OnSelected";
		
		[SerializeField] public UITexture tx_icon_war_general;
		[SerializeField] public UITexture tx_icon_war_pillage;

		[SerializeField] public UITexture tx_agent;

		[SerializeField] public UILabel lb_name_user;
		[SerializeField] public UITexture tx_haven;

		[SerializeField] public GameObject go_shield;

		[SerializeField] public UILabel lb_tier_haven;
		[SerializeField] public UILabel lb_name_haven;
		[SerializeField] public UILabel lb_xyz;
		[SerializeField] public UILabel lb_time;

		[SerializeField] public GameObject go_defence_sucess;
		
		[SerializeField] public GameObject go_btn_set_normal;		
		[SerializeField] public CAButton btn_damage;
		[SerializeField] public CAButton btn_revenge;

		[SerializeField] public GameObject go_btn_set_revenge;
		[SerializeField] public CAButton btn_war_scout;
		[SerializeField] public CAButton btn_war_pillage;
		[SerializeField] public CAButton btn_war_general;
		[SerializeField] public CAButton btn_war_cancel;

		bool _hasView = false;

		public CASD_PvpLog log { get; private set; }

		/// <summary>
		/// Both ids fall back to 0 when the log or its enemy haven is missing.
		/// </summary>
		public long ld_Log { get { return log == null ? 0 : log.Id_Log; } }

		public long ld_Haven { get { return log == null || log.HavenEnemy == null ? 0 : log.HavenEnemy.Id; } }

		public override void Awake ()
		{
			base.Awake();
			eventManager.AddEventListener(btn_revenge, CAButton.EVENT_CLICK, OnClickRevenge);
			eventManager.AddEventListener(btn_damage, CAButton.EVENT_CLICK, OnClickViewDamage);

			eventManager.AddEventListener(btn_war_scout, CAButton.EVENT_CLICK, OnClickWarScout);
			eventManager.AddEventListener(btn_war_pillage, CAButton.EVENT_CLICK, OnClickWarPillage);
			eventManager.AddEventListener(btn_war_general, CAButton.EVENT_CLICK, OnClickWarGeneral);
			eventManager.AddEventListener(btn_war_cancel, CAButton.EVENT_CLICK, SetMenuNormal);

			// Every row starts with the normal button set showing.
			SetMenuNormal();
		}

		public override void Start ()
		{
			base.Start();
			btn_revenge.DisableButtonTween();
		}

		public void SetPos (float x, float y)
		{
			SetXY(x, y);
		}

		/// <summary>
		/// Copies the enemy haven id, user id and shield flag into inherited fields that
		/// OnClickRevenge checks. Nothing is drawn here.
		/// </summary>
		public void SetLog (CASD_PvpLog log)
		{
			this.log = log;
			if (log.HavenEnemy != null)
			{
				Id_Haven = log.HavenEnemy.Id;
				Id_User = log.HavenEnemy.UserId;
				isShield = log.HavenEnemy.Shield;

			}
		}

		/// <summary>
		/// _hasView is set before the log check, so the drawing below runs at most once per row.
		/// </summary>
		public void OnViewArea ()
		{
			if (_hasView)
			{
				return;
			}
			_hasView = true;

			if (log == null || log.HavenEnemy == null)
			{
				return;
			}
			
			// BATTLE shows the general icon and COMBAT the pillage icon; any other type shows
			// neither.
			tx_icon_war_general.SetActive(log.PvpType == CONSTANT.PVP_TYPE.BATTLE);
			tx_icon_war_pillage.SetActive(log.PvpType == CONSTANT.PVP_TYPE.COMBAT);
			

			// The blank icon is used both when the tid is empty and when the thumbnail loads
			// without a texture.
			if (string.IsNullOrEmpty(log.HavenEnemy.UserAgentTid))
			{
				tx_agent.SetTexture(GUnity.LoadTexture("UICommon/Blank/Blank_icon"));	
			}
			else
			{
				CAPlay.rsc.SetTextureThumbNail(tx_agent, CACFG.GetImgName(log.HavenEnemy.UserAgentTid), (GLoaderTexture gtx) => {
					if (!gtx.hasTexture)
					{
						tx_agent.SetTexture(GUnity.LoadTexture("UICommon/Blank/Blank_icon"));	
					}
				});
			}

			lb_name_user.SetText(CAUserSimple.GetName(log.HavenEnemy.UserName));

			
			// An unknown haven tid falls back to the "HV0001" config.
			CACFG_Haven cfg_h = CACFG_Haven.Get(log.HavenEnemy.HavenTid);
			if (cfg_h == null)
			{
				cfg_h = CACFG_Haven.Get("HV0001");
			}
			CAPlay.rsc.SetTextureFullPath(tx_haven, cfg_h.PathImgOrbit);

			go_shield.SetActive(log.HavenEnemy.Shield);

			lb_tier_haven.SetText(log.HavenEnemy.tier);
			lb_name_haven.SetText(CAHavenSimple.GetName(log.HavenEnemy.Name));
			lb_xyz.SetText(log.HavenEnemy.orbitXYZ);

			// Local date and local time are shown on two lines.
			lb_time.SetText(log.StartDt.ToLocalTime().ToString("yyyy/MM/dd") + "\r\n" + log.StartDt.ToLocalTime().ToString("HH:mm:ss"));

			go_defence_sucess.SetActive(!log.IsSuccess);
	
			// Shown only when the reward has at least one attached row.
			btn_damage.SetActive(log.Reward != null && log.Reward.rowCountAttach > 0);

			// 沒有復仇券時
			bool enabled = true;
			if (log.HavenEnemy.Shield && !CAPlay.user.GetHasRevengeTicket(log.HavenEnemy.UserId))
			{
				enabled = false;
			}

			btn_revenge.SetAlpha(enabled ? 1f : 0.5f);
		}

		public void OnViewAreaOut ()
		{

		}

		void OnClickRevenge(GEvent evt)
		{
			// Repeats the dimming check from the fields SetLog stored. When it passes, the row
			// switches to the revenge button set and tells the list.
			if (isShield && !CAPlay.user.GetHasRevengeTicket(Id_User))
			{
				PopBasic.Alert(CAText.Get("TITLE_WAR_DISABLE_TARGET_IN_SHIELD"), CAText.Get("MSG_WAR_DISABLE_TARGET_IN_SHIELD"));
				return;
			}

			go_btn_set_revenge.SetActive(true);
			go_btn_set_normal.SetActive(false);
			dispatchEvent(EVENT_SELECTED);
		}

		void OnClickViewDamage (GEvent evt)
		{
			if (log == null)
			{
				return;
			}

			// Opens an alert listing the reward attachments, then dispatches EVENT_SELECTED so
			// other rows close their revenge menus.
			CAPopFactory factory = new CAPopFactory(CAText.Get("TITLE_WAR_LOG_DAMAGE"), " ");
			factory.AddIconsAttach(log.Reward);			 			
			factory.EndWithAlert();			

			dispatchEvent(EVENT_SELECTED);
		}

		/// <summary>
		/// The event argument is optional, so this works both as a direct call and as the cancel
		/// button's listener.
		/// </summary>
		public void SetMenuNormal (GEvent evt = null)
		{
			go_btn_set_revenge.SetActive(false);
			go_btn_set_normal.SetActive(true);
		}
	}
}
