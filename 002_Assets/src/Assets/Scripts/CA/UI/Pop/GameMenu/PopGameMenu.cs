/*
 * Game menu popup with a close button, two action buttons (code input and daily gift) and four tab
 * buttons, each paired with a panel. Start hides and unchecks every tab and wires each button to
 * its handler. Tab clicks go through SetTab, which blocks reloading a panel that is already
 * visible and resets the others before the panel's Load runs. Code input opens a text popup, sends
 * the code to the server and, on success, offers to open the mailbox.
 */
using CA.ServerData;
using CA.UI.Service;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CA.UI.GameMenu
{
	public class PopGameMenu : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopGameMenu";

		public CAButton btn_close;

		public CAButton btn_sphere_log;

		public SphereLog go_sphere_log;

		public CAButton btn_rank_user;

		public GlobalRank go_rank_user;

		public CAButton btn_agent_archive;

		public AgentArchive go_agent_archive;

		public CAButton btn_input_code;

		public CAButton btn_daily_gift;

		public CAButton btn_gameSetting;

		public GameSetting go_gameSetting;

		public override void Start()
		{
			base.Start();
			this.ClearTabs();
			base.eventManager.AddEventListener(this.btn_close, EVENT_CLICK, delegate(GEvent e)
			{
				this.Dispose(null);
			});
			GUnityPlatform.OS os = GUnityPlatform.os;
			if (os == GUnityPlatform.OS.IOS)
			{
				// On iOS the code button is deactivated, though its click listener is still
				// registered below.
				GUnity.ActiveOff(this.btn_input_code);
			}
			base.eventManager.AddEventListener(this.btn_input_code, EVENT_CLICK, new GEvent.EventFunction(this.OnClickInputCode));
			base.eventManager.AddEventListener(this.btn_daily_gift, EVENT_CLICK, new GEvent.EventFunction(this.OnClickDailyGift));
			base.eventManager.AddEventListener(this.btn_sphere_log, EVENT_CLICK, new GEvent.EventFunction(this.OnClickSphereLog));
			base.eventManager.AddEventListener(this.btn_rank_user, EVENT_CLICK, new GEvent.EventFunction(this.OnClickGlobalRank));
			base.eventManager.AddEventListener(this.btn_agent_archive, EVENT_CLICK, new GEvent.EventFunction(this.OnClickAgentArcheive));
			base.eventManager.AddEventListener(this.btn_gameSetting, EVENT_CLICK, new GEvent.EventFunction(this.OnClickGameSetting));
			CAUISimTalkChecker.New(CASD_Script.MENU.gamemenu, null);
		}

		private void OnClickDailyGift(GEvent evt)
		{
			PopDailyGift.New(false);
		}

		private void OnClickInputCode(GEvent evt)
		{
			PopTextInput popTextInput = PopTextInput.New();
			popTextInput.SetTexts(CAText.Get("TITLE_INPUT_CODE"), CAText.Get("TEXT_INPUT_CODE"), string.Empty);
			popTextInput.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), null);
			base.eventManager.AddEventListener(popTextInput, EVENT_DISPOSE, new GEvent.EventFunction(base.OnDisposeTarget));
			base.eventManager.AddEventListener(popTextInput, "OnOk", delegate(GEvent e)
			{
				// The listener is removed and the popup disposed before the request, so blank
				// input just closes it.
				base.eventManager.RemoveEventListener(e.currentTarget);
				PopTextInput popTextInput2 = e.GetTarget<PopTextInput>();
				string text_input = popTextInput2.text_input;
				e.currentTarget.Dispose(null);
				if (string.IsNullOrEmpty(text_input))
				{
					return;
				}
				this.ReqCodeInput(text_input);
			});
		}

		private void ReqCodeInput(string s_code)
		{
			CAPlay.net.Req_UseCode(s_code).Add(delegate(CAWebResult wrlt)
			{
				if (wrlt.CheckError(false, false))
				{
				}
				else
				{
					// The success prompt appears only when the reply's EVENT_CODE_USED token is
					// true; a missing or false token shows nothing.
					bool flag = false;
					JToken jToken = GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.EVENT_CODE_USED));
					if (jToken != null)
					{
						flag = GJSConvert.ToBoolean(jToken, false);
					}
					if (flag)
					{
						PopBasic popBasic = PopBasic.Confirm(null, CAText.Get("MSG_CODE_INPUT_SUCCESS"), null, null, null);
						base.eventManager.AddEventListener(popBasic, EVENT_DISPOSE, new GEvent.EventFunction(base.OnDisposeTarget));
						// Confirming opens the mailbox popup under CAPlay.trans for the current
						// view_haven_Id.
						base.eventManager.AddEventListener(popBasic, "OnYes", delegate(GEvent evt_yes)
						{
							PopMailbox popMailbox = GMonoBehaviour.New<PopMailbox>("Scenes/Sim/Pop/PopMailbox", CAPlay.trans, null);
							popMailbox.Init(CAPlay.view_haven_Id);
						});
					}
				}
			});
		}

		/// <summary>
		/// Returns false when the panel is already active, so its handler skips a reload. Otherwise
		/// it clears every tab and checks only the given button. SetTab does not activate the panel
		/// itself; of the handlers here, only OnClickGameSetting calls ActiveOn explicitly, after
		/// Load.
		/// </summary>
		private bool SetTab(MonoBehaviour go, CAButton btn)
		{
			if (GUnity.GetActive(go))
			{
				return false;
			}
			this.ClearTabs();
			btn.isChecked = true;
			return true;
		}

		private void OnClickSphereLog(GEvent evt)
		{
			if (!this.SetTab(this.go_sphere_log, this.btn_sphere_log))
			{
				return;
			}
			this.go_sphere_log.Load();
		}

		private void OnClickGlobalRank(GEvent evt)
		{
			if (!this.SetTab(this.go_rank_user, this.btn_rank_user))
			{
				return;
			}
			this.go_rank_user.Load();
		}

		private void OnClickAgentArcheive(GEvent evt)
		{
			if (!this.SetTab(this.go_agent_archive, this.btn_agent_archive))
			{
				return;
			}
			this.go_agent_archive.Load();
		}

		private void OnClickGameSetting(GEvent evt)
		{
			if (!this.SetTab(this.go_gameSetting, this.btn_gameSetting))
			{
				return;
			}
			this.go_gameSetting.Load();
			GUnity.ActiveOn(this.go_gameSetting);
		}

		/// <summary>
		/// Unchecks all four tab buttons and deactivates their panels, leaving no tab selected.
		/// </summary>
		private void ClearTabs()
		{
			this.btn_sphere_log.isChecked = false;
			GUnity.ActiveOff(this.go_sphere_log);
			this.btn_rank_user.isChecked = false;
			GUnity.ActiveOff(this.go_rank_user);
			this.btn_agent_archive.isChecked = false;
			GUnity.ActiveOff(this.go_agent_archive);
			this.btn_gameSetting.isChecked = false;
			GUnity.ActiveOff(this.go_gameSetting);
		}
	}
}
