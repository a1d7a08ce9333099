/*
 * Loads an act: it requests act info from the server, then the quest JSON, then runs a coroutine
 * that downloads the needed data files, builds characters and reports progress to the loading
 * scene. It then confirms readiness and dispatches EVENT_LOAD_FIRST with the parsed quest. Each
 * network step starts the next one from its callback, and each failure either retries through a
 * popup or exits the act. In PvP acts, both rosters are assigned by attack range through
 * AowPositionInfo and spawned off camera. A registered clear listener later lets AowStageChange
 * swap in the next enemy stage. Downloads are awaited by polling _is_downloading_actfiles, so
 * callers start one batch and wait for it before the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.SpineUtil;
using Zenbenia.Json;
using Zenbenia.Util;
using CA.UI;
using CA.GActObject;
using CA.GActData;

namespace CA.Act
{
	public class CsLoadingManager : GMonoBehaviour
	{
		/// <summary>
		/// Carries the file-path-to-content map delivered by the "onlyForActStrings" event;
		/// DownloadActFiles copies every entry into ActDataFile.
		/// </summary>
		public class ActFiles
		{
			public Dictionary<string, string> actFiles = new Dictionary<string, string>();
		}
		
		/// <summary>
		/// Payload of EVENT_LOAD_FIRST, handing listeners the quest data parsed in OnRecvDataQuest.
		/// </summary>
		public class LoadingCallbackData
		{
			public ExQuestData exQuestData;
		}
		
		/// <summary>
		/// Wraps a server response to a stage clear; SetAowClearCallback receives it from the net
		/// event, and AowStageChange reads its actData as the next stage.
		/// </summary>
		public class AowClear
		{
			public CANet.REQ req_code;
			public WWW www;
			public ACT_DATA actData;
			public readonly CAWebResult webresult;
			public readonly bool isEmptyResponse;
			
			public AowClear(WWW www, CANet.REQ req_code, string s_res)
			{
				this.req_code = req_code;
				this.www = www;
				
				// A parse failure only raises an alert; construction continues with actData left
				// null, which AowStageChange treats as an error and answers by exiting the act.
				try
				{
					actData = JsonConvert.DeserializeObject<ACT_DATA>(s_res);
				}
				catch (System.Exception e)
				{
					PopBasic.Alert("Server Request DATA ERROR", "치명적인 오류. 서버의 stage 관련 응답의 파싱에 실패했습니다.\n" + e, null, null);
				}
				
				webresult = new CAWebResult(www, req_code, s_res);
				// True for a null or empty response string, whether or not parsing succeeded.
				isEmptyResponse = string.IsNullOrEmpty(s_res);
			}
		}
		
		/// <summary>
		/// Event name dispatched once loading and the ready request have both finished.
		/// </summary>
		public const string EVENT_LOAD_FIRST = "OnLoadFirst";
		private ACT_DATA _act_data = null;
		private AC _ac = null;
		private CsEnvironmentManager _mng_env = null;
		private CsChrSet _chr_set_linked = null;
		/// <summary>
		/// Hidden enemy template characters keyed by spec id, filled in FirstLoading for non-PvP
		/// quests and cloned by CreateChrBySpecID.
		/// </summary>
		private Dic<int, ChrState> _stamp_list;
		
		/// <summary>
		/// Cannon tid, set from the ship data in the non-PvP branch of FirstLoading; it names
		/// Cannon/{tid}.json for queueing and parsing.
		/// </summary>
		private string _tid_cannon = string.Empty;
		private ExQuestData exQuestData;
		
		/// <summary>
		/// Filled from the act response in OnRecvDataAct; an empty value aborts the load, otherwise
		/// it names the quest JSON file to fetch.
		/// </summary>
		public string nowSelectedQuestTid = string.Empty; // 상대방이 원하는 Quest Tid(Aow)
		
		/// <summary>
		/// Latest stage clear response, stored by the SetAowClearCallback handler before it
		/// notifies the stage manager.
		/// </summary>
		public AowClear aowClearResponse;
		
		/// <summary>
		/// True only while AowStageChange is running.
		/// </summary>
		public bool aowStageChangeProcess = false;
		
		/// <summary>
		/// Set by DownloadActFiles and cleared only when a non-empty file set arrives; loading
		/// coroutines check it every frame, so an empty reply keeps them waiting until a retry
		/// succeeds.
		/// </summary>
		private bool _is_downloading_actfiles = false;
		
		/// <summary>
		/// Index 0 holds the player side and index 1 the enemy side; each is a consumable copy of
		/// that side's agent list.
		/// </summary>
		public AowPositionInfo[] aowPositionInfo = new AowPositionInfo[2];
		
		
		/// <summary>
		/// Pads the number to five digits, so 42 gives "Effect/EF00042".
		/// </summary>
		public static string GetSpineFolderName(int i_efnum)
		{
			return string.Format("Effect/EF{0}", i_efnum.ToString("00000"));
		}
		
		
		/// <summary>
		/// Null until Init has linked an act core.
		/// </summary>
		private Transform Trans_Controls
		{
			get
			{	return _ac != null ? _ac.Trans_Controls : null;	}
		}
		
		
		public GameObject PrefabChr
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Entry point: stores the collaborators, creates the stamp table and loads the character
		/// prefab before ReqDataAct starts the request chain, because every later step uses them.
		/// </summary>
		public void Init(CsChrSet chr_set, AC actCore, CsEnvironmentManager environment)
		{
			_chr_set_linked = chr_set;
			_stamp_list = new Dic<int, ChrState>();
			
			_ac = actCore;
			_mng_env = environment;
			
			PrefabChr = Resources.Load("Prefab/Character") as GameObject;
			
			LoadingPercent(0);
			ReqDataAct();
		}
		
		private void ReqDataAct()
		{
			// The callback added to this list runs when the act info response arrives.
			List<CAWebResultCallBack> _cb = CAPlay.net.Req_Act_Quest_Info(ACSetting.actId, ACSetting.actTid);
			_cb.Add(delegate(CAWebResult wrlt)
			{
				if (wrlt.CheckError())
				{
					PopBasic pop;
					// A positive ErrCode shows the server message; anything else is treated as a
					// timeout. In both cases, closing the popup calls ReqDataAct again, so the
					// request repeats until it succeeds.
					if (0 < wrlt.ErrCode)
						pop = PopBasic.Alert("RAQ ERROR", wrlt.Message, CAText.Get("WEB_RETRY"), null);
					else
						pop = PopBasic.Alert("TimeOut", CAText.Get("NETWORK_ERROR_WITH_MSG", string.Empty), CAText.Get("WEB_RETRY"), null);
					
					GNGUI.BringForward(pop);
					pop.addEventListener(EVENT_DISPOSE, delegate
					{
						ReqDataAct();
					});
					return;
				}
				
				// The parsed act data stays in _act_data and is read by every later loading step.
				_act_data = JsonConvert.DeserializeObject<ACT_DATA>(wrlt.res);
				OnRecvDataAct();
			});
		}
		
		private void OnRecvDataAct()
		{
			// Progress values go straight to LoadingScene.SetPer; the request chain reports 0 to 2
			// before the loading coroutine takes over.
			LoadingPercent(1);
			
			ADR adr = _act_data.Result;
			this.nowSelectedQuestTid = adr.Act.ActTid;
			
			// Without a quest tid there is no quest file to fetch, so the act is left instead.
			if (string.IsNullOrEmpty(this.nowSelectedQuestTid))
			{
				CAToast.New(CAText.Get("MSG_ERROR_ACT_LOAD_QUEST_INFO"), 240);
				AC.ExitAct();
				return;
			}
			
			AC.isReplay = adr.Act.IsReplay;
			
			// The mode is chosen from the act tid. A tid containing "RD" gives 3 and one
			// containing "IV" gives 2; they are checked in that order, so a tid containing both
			// ends as 2. The exact PvP tids below then override it.
			ACSetting.MODE = 1;
			
			if (ACSetting.actTid.IndexOf("RD") != -1)
				ACSetting.MODE = 3;
			if (ACSetting.actTid.IndexOf("IV") != -1)
				ACSetting.MODE = 2;
			
			if (ACSetting.actTid.Equals("PVP0001"))
				ACSetting.isPVP = true;
			
			if (ACSetting.actTid.Equals("PVP0002"))
			{
				ACSetting.MODE = 11;
				ACSetting.isPVP = true;
				
				if (Application.platform == RuntimePlatform.WindowsEditor) CAToast.New("[ffffff]약탈전[-]", 240);
			}
			
			if (ACSetting.actTid.Equals("PVP0003"))
			{
				ACSetting.MODE = 12;
				ACSetting.isPVP = true;
				
				if (Application.platform == RuntimePlatform.WindowsEditor) CAToast.New("[ffffff]총력전[-]", 240);
			}
			
			// PVP0004 is the only tid here that sets isBout; for every other tid the bout UI
			// object is destroyed.
			if (ACSetting.actTid.Equals("PVP0004"))
			{
				ACSetting.MODE = 21;
				ACSetting.isBout = true;
				ACSetting.isPVP = true;
				
				if (Application.platform == RuntimePlatform.WindowsEditor) CAToast.New("[ffffff]무도회[-]", 240);
			}
			else
				Destroy(_ac.con_ui.UI_Bout.gameObject);
			
			// Bout acts get 60*60*24 = 86400. PvP acts use only the act's AddMaxPlaySecond and
			// also register the stage clear listener. Other acts add the ship's QuestMaxPlaySecond
			// to it.
			if (ACSetting.isBout)
				AC.questTimeLimit = 60 * 60 * 24;
			else if (ACSetting.isPVP)
			{
				AC.questTimeLimit = adr.Act.AddMaxPlaySecond;
				SetAowClearCallback();
			}
			else
				AC.questTimeLimit = adr.Act.AddMaxPlaySecond + adr.Ship.QuestMaxPlaySecond;
			
			// A quest tid Q1, for example, requests "Quest/Q1.json".
			ReqDataQuest(string.Format("Quest/{0}.json", nowSelectedQuestTid));
		}
		
		public void ReqDataQuest(string path)
		{
			// Falls back to a haven id of 3 when there is no user.
			long haven_id = 3;
			if( CAPlay.user != null )
				haven_id = CAPlay.user.view_haven_Id;
			
			// Remove all other EventListener. It is not my event.
			eventManager.RemoveEventListener(CAPlay.net, "onlyForActString");
			// Removing the handler first keeps retries from stacking handlers on the shared net
			// event.
			eventManager.AddEventListener(CAPlay.net, "onlyForActString", delegate(GEvent evt)
			{
				string s_res = evt.GetValue<string>();
				// An empty response shows a popup; its OK handler removes the popup's listener and
				// requests the same path again.
				if (string.IsNullOrEmpty(s_res))
				{
					PopBasic pop = PopBasic.Alert(null, CAText.Get("MSG_ERROR_NETWORK_RETRY"), null, null);
					GNGUI.BringForward(pop);
					
					eventManager.AddEventListener(pop, "OnOK", delegate(GEvent ev)
					{
						if (eventManager != null)
							eventManager.RemoveEventListener(pop);
						
						ReqDataQuest(path);
					});
				}
				else
					OnRecvDataQuest(s_res.Trim());
			});
			
			// The reply arrives through the listener above, not as a return value.
			CAPlay.net.Req_Act_DataFile(haven_id, path);
		}
		
		private void OnRecvDataQuest(string actStrData)
		{
			LoadingPercent(2);
			
			// A malformed quest file leaves nothing to load, so the act is exited.
			try
			{
				exQuestData = JsonConvert.DeserializeObject<ExQuestData>(actStrData.Trim());
			}
			catch (System.Exception)
			{
				CAToast.New("WTF! Check the error of the Quest.json file.", 240);
				AC.ExitAct();
				return;
			}
			
			// Init must run on the parsed quest before FirstLoading reads its stages, spec list
			// and fixed players.
			exQuestData.Init();
			StartCoroutine(FirstLoading());
		}
		
		
		private void SetCommonFx()
		{
			
		}
		
		/// <summary>
		/// Coroutine that loads everything the act needs. The PvP branch reports 10 plus a count of
		/// spawn steps; the other branch spreads characters over 10 to 60 and stamps over 60 to 90.
		/// Both branches then report 90, then 99 before requesting act ready.
		/// </summary>
		private IEnumerator FirstLoading()
		{
			ADR adr = _act_data.Result;
			
			// Records raw stats and applies item bonuses to the player's agents before they are
			// copied into the team lists.
			SetAgentList(adr.Agent, adr.AgentItem, adr.AgentGladia);
			
			// Shared skill tables are queued only when their classes have not been initialised;
			// SetSubJsons checks the same flags when reading them.
			if (!GADBuff.HAS_INITED)
				ActDataFile.AddActFileForDown("Skills/Buff.json");
			if (!GADPassive.HAS_INITED)
			{
				ActDataFile.AddActFileForDown("Skills/Passive.json");
				ActDataFile.AddActFileForDown("Skills/EquipItem.json");
			}
			
			if (ACSetting.isPVP)
			{
				LoadingPercent(3);
				
				// Player agents are copied into the act core list, which AowPositionInfo and the
				// character loop below read.
				for (int i = 0, in_this_cnt_loop = adr.Agent.Length; i < in_this_cnt_loop; ++i)
					_ac.aow_AgentPlayer.Add(adr.Agent[i]);
				
				AC.troopLevel = adr.TroopLevel;
				AC.troopTech = adr.TroopTech;
				AC.buildingLevel = adr.BuildingLevel;
				AC.buildingTech = adr.BuildingTech;
				
				LoadingPercent(4);
				
				// Must run after the player list is filled, because the counts and both position
				// snapshots below are taken from the two lists.
				SetAowEnemy();
				int playerAgentCnt = _ac.aow_AgentPlayer.Count;
				int enemyAgentCnt = _ac.aow_AgentEnemy.Count;
				
				ACSetting.detected = adr.StageIsDetected;
				
				// Each snapshot is a separate copy, so the slot lookups below can remove entries
				// without touching the act core lists.
				aowPositionInfo[0] = new AowPositionInfo();
				aowPositionInfo[0].SetInit(_ac.aow_AgentPlayer);
				aowPositionInfo[1] = new AowPositionInfo();
				aowPositionInfo[1].SetInit(_ac.aow_AgentEnemy);
				
				// Bout acts keep their existing item set; other PvP acts take the ship's items.
				if (!ACSetting.isBout)
					AC.SetMyItem(adr.ShipItem);
				
				LoadingPercent(5);
				
				for (int i = 0; i < AC.myItem.Count; ++i)
					ActDataFile.AddActFileForDown(string.Format("Item/{0}.json", AC.myItem[i].tid));
				if (!string.IsNullOrEmpty(_tid_cannon))
					ActDataFile.AddActFileForDown(string.Format("Cannon/{0}.json", _tid_cannon));
				
				for (int i = 0; i < playerAgentCnt; i++)
					ActDataFile.AddActFileForDownChr(_ac.aow_AgentPlayer[i].Tid);
				
				for (int i = 0; i < enemyAgentCnt; i++)
					ActDataFile.AddActFileForDownChr(_ac.aow_AgentEnemy[i].Tid);
				
				LoadingPercent(6);
				// Downloads everything queued so far and waits frame by frame until the flag
				// clears.
				DownloadActFiles(ActDataFile.GetActFilesNeed());
				while (_is_downloading_actfiles)
					yield return null;
				
				LoadingPercent(7);
				ActDataFile.TraceActfiles();
				
				LoadingPercent(8);
				// Parses item, cannon and skill JSON from the downloaded files, so it must come
				// after the download wait.
				SetSubJsons();
				
				LoadingPercent(9);
				// 캐릭터 정보 추가.
				for (int l = 0; l < 2; ++l)
				{
					// Builds a hidden ChrState for every agent, players first (l == 0) then
					// enemies, including troops and buildings; GID and stageId are the index
					// within the team.
					for (int id = 0, in_this_cnt_loop = (l == 0) ? playerAgentCnt : enemyAgentCnt; id < in_this_cnt_loop; ++id)
					{
						ChrState cs_load = new ChrState();
						cs_load.ID_agent_from_server = (l == 0) ? _ac.aow_AgentPlayer[id].Id : _ac.aow_AgentEnemy[id].Id;
						cs_load.state = STATE.Hide;
						cs_load.empty = false;
						cs_load.enemy = (l == 0) ? false : true;
						cs_load.GID = id;
						cs_load.stageId = id;
						
						AD_AGENT ad_agent = (l == 0) ? _ac.aow_AgentPlayer[id] : _ac.aow_AgentEnemy[id];
						
						cs_load.InitGameObject(PrefabChr, id, cs_load.ID_agent_from_server.ToString(), null, _ac);
						cs_load.InitByAD_AGENT(ad_agent, _ac);
						
						if (l == 0) _chr_set_linked.ChrsPlayer.Add(cs_load);
						else _chr_set_linked.ChrsEnemy.Add(cs_load);
					}
				}
				
				// Summon files depend on the factors of the characters just created and on the
				// parsed items, so this runs after both.
				DownloadActFilesForSummon();
				while (_is_downloading_actfiles)
					yield return null;
				
				LoadingPercent(10);
				if (ACSetting.isBout)
				{
					_ac.con_ui.UI_Bout.Init(_chr_set_linked, adr.User);
					_ac.mng_stage.SetBoutUser(adr.User);
				}
				
				if (!ACSetting.isBout)
				{
					// Counts spawn steps; progress is 10 plus this count, so with four bottom
					// slots per team and ten structure steps it reaches 28.
					int i_load_count = 0;
					for (int l_team = 0; l_team < 2; ++l_team)
					{
						// Each lookup removes the agent it returns from the snapshot, so the four
						// slots get distinct agents; a missing role falls back to others, and 0
						// means none remain.
						long tankerId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_1_TANKER);
						long dealerId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_2_DEALER);
						long wondealerId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_3_RANGED);
						long suporterId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_4_SUPPORT);
						
						for (int slotNumber = 0; slotNumber < AC.COUNT_BOTTOM_SLOT; slotNumber++)
						{
							long targetId = 0;
							
							switch (slotNumber)
							{
								case 0:
									targetId = tankerId;
									break;
								case 1:
									targetId = dealerId;
									break;
								case 2:
									targetId = wondealerId;
									break;
								case 3:
									targetId = suporterId;
									break;
							}
						
							// Slots 0 to 3 map to tanker, dealer, ranged and support, while any
							// higher slot keeps id 0, which yields null and spawns nothing. The
							// player side approaches from the left.
							ChrState cs_load = InPvpSetStateToNormal(targetId, slotNumber, (l_team == 0));
							if (cs_load != null && cs_load.chaCon != null)
							{
								while (!cs_load.chaCon.isLoadCompleted)
									yield return null;
							}

							// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
							yield return null;
							
							++i_load_count;
							LoadingPercent(10 + i_load_count);
							
						}
						
						// 적일 때, 군함과 빌딩을 스폰시킨다. (아이디가 0이면 알아서 무시해준다.)
						if (l_team == 1)
						{
							// The enemy side alternates troop and building lookups five times,
							// each taking the next unused one; a 0 id skips the spawn but still
							// counts a progress step.
							for (int i_idx = 0; i_idx < 5; ++i_idx)
							{
								// 군함 스폰
								long i_id = aowPositionInfo[l_team].GetAgentIdTroop();
								if (i_id != 0)
								{
									ChrState cs_load = InPvpSetStateToNormalEnemy(i_id, (l_team == 0));
									if (cs_load != null && cs_load.chaCon != null)
									{
										while (!cs_load.chaCon.isLoadCompleted)
											yield return null;
									}
								}
								
								// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
								yield return null;
								
								++i_load_count;
								LoadingPercent(10 + i_load_count);
								
								// 빌딩 스폰
								i_id = aowPositionInfo[l_team].GetAgentIdBuild();
								if (i_id != 0)
								{
									ChrState cs_load = InPvpSetStateToNormalEnemy(i_id, (l_team == 0));
									if (cs_load != null && cs_load.chaCon != null)
									{
										while (!cs_load.chaCon.isLoadCompleted)
											yield return null;
									}
								}
								
								// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
								yield return null;
								
								++i_load_count;
								LoadingPercent(10 + i_load_count);
							}
						}
					}
				}
				else if (ACSetting.isBout)
				{
					// Bouts spawn by list order rather than by role, up to four per side, and each
					// step adds 2 to progress, so eight steps reach 26.
					int i_load_count = 0;
					for (int l_team = 0; l_team < 2; ++l_team)
					{
						for (int i_idx = 0; i_idx < 4; ++i_idx)
						{
							if (l_team == 0)
							{
								if (i_idx >= _ac.aow_AgentPlayer.Count)
									break;
								
								// Bout players get bottom slots by index; enemies get none,
								// because InPvpSetStateToNormalEnemy passes slot -1.
								ChrState cs_load = InPvpSetStateToNormal(_ac.aow_AgentPlayer[i_idx].Id, i_idx, (l_team == 0));
								if (cs_load != null && cs_load.chaCon != null)
								{
									while (!cs_load.chaCon.isLoadCompleted)
										yield return null;
								}
								
								// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
								yield return null;
							}
							else if (l_team == 1)
							{
								if (i_idx >= _ac.aow_AgentEnemy.Count)
									break;
								
								ChrState cs_load = InPvpSetStateToNormalEnemy(_ac.aow_AgentEnemy[i_idx].Id, (l_team == 0));
								if (cs_load != null && cs_load.chaCon != null)
								{
									while (!cs_load.chaCon.isLoadCompleted)
										yield return null;
								}
								
								// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
								yield return null;
							}
							
							++i_load_count;
							LoadingPercent(10 + (i_load_count * 2));
						}
					}
				}
				
				// 로딩 스폰 루프의 첫 번째만 load 한다.
				ExQuestData.Stage stage_info = (GArray.Vaild(exQuestData.stage)) ? exQuestData.stage[0] : null;
				// Only the first stage's background is loaded during loading.
				if (stage_info != null)
				{
					_mng_env.LoadingBackGround(stage_info.backGroundFile, stage_info.backGroundSkyFile, stage_info.stageWidth, false);
					Debug.LogWarning("============================ stage_info.stageWidth : " + stage_info.stageWidth);
				}
			}
			else
			{
				// Non-PvP branch: background first, then item, cannon and character files, then
				// player characters and enemy stamps.
				LoadingPercent(3);
				
				ExQuestData.Stage stage_info = (GArray.Vaild(exQuestData.stage)) ? exQuestData.stage[0] : null;
				if (stage_info != null)
				{
					_mng_env.LoadingBackGround(stage_info.backGroundFile, stage_info.backGroundSkyFile, stage_info.stageWidth, false);
				}
				
				LoadingPercent(5);
				
				AD_AGENT[] arr_ad_ag = adr.Agent;
				
				// Keeps the current cannon tid when the ship has none.
				if (!string.IsNullOrEmpty(adr.Ship.CanonTid))
					_tid_cannon = adr.Ship.CanonTid;
				
				AC.SetMyItem(adr.ShipItem);
				for (int i = 0; i < AC.myItem.Count; ++i)
					ActDataFile.AddActFileForDown(string.Format("Item/{0}.json", AC.myItem[i].tid));
				if (!string.IsNullOrEmpty(_tid_cannon))
					ActDataFile.AddActFileForDown(string.Format("Cannon/{0}.json", _tid_cannon));
				for (int i = 0, in_this_cnt_loop = arr_ad_ag.Length; i < in_this_cnt_loop; ++i)
					ActDataFile.AddActFileForDownChr(arr_ad_ag[i].Tid);
				// Enemy specs and fixed players need character files too, so they are queued with
				// the user's agents.
				for (int i = 0, in_this_cnt_loop = exQuestData.specList.Length; i < in_this_cnt_loop; ++i)
					ActDataFile.AddActFileForDownChr(exQuestData.specList[i].tid);
				if (exQuestData.fixedPlayer != null)
				{
					for (int i = 0; i < exQuestData.fixedPlayer.Length; i++)
						ActDataFile.AddActFileForDownChr(exQuestData.fixedPlayer[i].tid);
				}
				
				LoadingPercent(6);
				DownloadActFiles(ActDataFile.GetActFilesNeed());
				while (_is_downloading_actfiles)
					yield return null;
				
				LoadingPercent(7);
				ActDataFile.TraceActfiles();
				
				SetSubJsons();
				LoadingPercent(10);
				
				ExQuestData.FixedPlayer[] fixpl = exQuestData.fixedPlayer;
				// Fixed players from the quest replace the user's agents entirely, and each is
				// created with state 0.
				if (fixpl != null && 0 < fixpl.Length)
				{
					// 퀘스트 data에 의해 Chr 생성
					for (int idx_chr = 0, len = fixpl.Length; idx_chr < len; ++idx_chr)
					{
						int i_state = 0;
						ChrState cs_load = ChrState.CreateAsQuestAgent(i_state, idx_chr);
						cs_load.skillGuardBreak = fixpl[idx_chr].special_skillGuardBreak;
						cs_load.antPulLv = fixpl[idx_chr].special_antiPulseLv;
						// Builds an agent record from the fixed player entry, since these
						// characters come from quest data rather than the act response.
						AD_AGENT ad_ag = AD_AGENT.CreateAsFixedPlayer(idx_chr, fixpl[idx_chr]);
						cs_load.InitGameObject(PrefabChr, idx_chr, string.Empty, null, _ac);
						cs_load.ID_agent_from_server = ad_ag.Id;
						cs_load.InitByAD_AGENT(ad_ag, _ac);
						// Characters are loaded one at a time, each waited on before the next is
						// created.
						cs_load.chaCon.SetStartInLoad();
						_chr_set_linked.ChrsPlayer.Add(cs_load);
						
						while (!cs_load.chaCon.isLoadCompleted)
							yield return null;
						
						// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
						yield return null;
					}
				}
				else
				{
					int i_count_add = 0;
					long[] arr_ag_start = adr.Ship.FirstAgentIds;
					
					// 유저 정보에 의해 Chr 생성
					for (int idx_chr = 0, len = arr_ad_ag.Length; idx_chr < len; ++idx_chr)
					{
						AD_AGENT ad_ag = arr_ad_ag[idx_chr];
						int i_state = 1;
						
						// State 0 goes only to agents among the first four in the list whose Id
						// appears in FirstAgentIds; all others get state 1, because i_count_add
						// rises for every agent, not just starters.
						if (i_count_add < 4
							&& arr_ag_start != null
							&& System.Array.IndexOf(arr_ag_start, ad_ag.Id) >= 0) i_state = 0;
						
						ChrState cs_load = ChrState.CreateAsQuestAgent(i_state, idx_chr);
						cs_load.InitGameObject(PrefabChr, idx_chr, string.Empty, null, _ac);
						cs_load.ID_agent_from_server = ad_ag.Id;
						cs_load.InitByAD_AGENT(ad_ag, _ac);
						cs_load.chaCon.SetStartInLoad();
						_chr_set_linked.ChrsPlayer.Add(cs_load);
						
						while (!cs_load.chaCon.isLoadCompleted)
							yield return null;
						
						// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
						yield return null;
						// Progress runs from 10 to just under 60: with 5 agents, index 2 gives 10
						// + (int)(50 * 0.4) = 30.
						LoadingPercent(10 + (int)(50 * (((float)idx_chr) / len)));
						++i_count_add;
					}
				}
				
				DownloadActFilesForSummon();
				while (_is_downloading_actfiles)
					yield return null;
				
				LoadingPercent(60);
				
				// 스탬프 생성.
				for (int idx_chr = 0, len = (exQuestData.specList != null) ? exQuestData.specList.Length : 0; idx_chr < len; ++idx_chr)
				{
					// Each spec becomes a template, parked at -4000, -4000 and deactivated after
					// loading, then stored by spec id for CreateChrBySpecID.
					ExQuestData.SpecList mob = exQuestData.specList[idx_chr];
					ChrState cs_load = ChrState.CreateAsEnemyStamp();
					cs_load.InitGameObject(PrefabChr, mob.id, string.Empty, mob, _ac);
					cs_load.InitForQuestStamp(mob);
					cs_load.chaCon.SetStartInLoad();
					cs_load.SetEnemy(-4000, -4000);
					_stamp_list.Add(mob.id, cs_load);
					
					while (!cs_load.chaCon.isLoadCompleted)
						yield return null;
					
					if (cs_load.motherObj != null)
						cs_load.motherObj.SetActive(false);
					
					// 한번은 yield를 해주어야 로딩창이 업데이트 되기 때문에 강제로 yield 1개를 부가시켜준다.
					yield return null;
					// Progress runs from 60 to just under 90 by the same formula with a span of
					// 30.
					LoadingPercent(60 + (int)(30 * (((float)idx_chr) / len)));
				}
			}
			
			LoadingPercent(90);
			// The camera is switched on only after all characters exist.
			if (_ac != null) _ac.SetActiveCamera(true);
			
			// Gives the environment one extra frame when the background is not yet marked as set.
			if (!_mng_env.isSetBG)
				yield return null;
			
			LoadingPercent(99);
			// Final step; its success path finishes the load.
			ReqActReady(ACSetting.actId, ACSetting.actTid);
		}
		
		
		/// <summary>
		/// Copies current stats into the Raw fields before SetItemFx adds bonuses, so Raw keeps the
		/// base value: Dps 100 with a +20 item ends as RawDps 100 and Dps 120. Item and gladia
		/// entries are both added, and a null agent array does nothing.
		/// </summary>
		private void SetAgentList(AD_AGENT[] arr_ag, AD_ITEM[] arr_it, AD_ITEM[] arr_gd)
		{
			if (arr_ag == null)
				return;
			
			for (int i = 0; i < arr_ag.Length; i++)
			{
				AD_AGENT ag = arr_ag[i];
				ag.RawDps = ag.Dps;
				ag.RawTech = ag.Tech;
				ag.RawDef = ag.Def;
				ag.RawHp = ag.Hp;
			}
			
			if (arr_it != null)
				SetItemFx(arr_it, arr_ag);
			
			if (arr_gd != null)
				SetItemFx(arr_gd, arr_ag);
		}
		
		
		/// <summary>
		/// Retries through the popup's dispose event until the server accepts; only then does
		/// OnEndActReady run.
		/// </summary>
		private void ReqActReady(long l_actId, string s_actTid)
		{
			CAPlay.net.Req_Act_Ready(l_actId, s_actTid).Add(delegate(CAWebResult wrlt)
			{
				if (wrlt.CheckError())
				{
					PopBasic pop = PopBasic.Alert(null, CAText.Get("NETWORK_ERROR_WITH_MSG", wrlt.Message), null, null);
					pop.addEventListener(EVENT_DISPOSE, delegate(GEvent ev_end_pop)
					{
						ReqActReady(l_actId, s_actTid);
					});
					return;
				}
				
				OnEndActReady();
			});
		}
		
		private void OnEndActReady()
		{
			LoadingPercent(100);
			// Unused assets are released before the loading scene is disposed and listeners are
			// told that loading is done.
			Resources.UnloadUnusedAssets();
			
			if (LoadingScene.instance != null) LoadingScene.instance.Dispose();
			
			LoadingCallbackData data = new LoadingCallbackData();
			data.exQuestData = exQuestData;
			dispatchEvent<LoadingCallbackData>(EVENT_LOAD_FIRST, data);
		}
		
		/// <summary>
		/// Turns downloaded JSON into runtime data. An item whose parse fails is skipped and keeps
		/// no exItem, while a bad cannon file raises an alert.
		/// </summary>
		private void SetSubJsons()
		{
			for (int i = 0; i < AC.myItem.Count; i++)
			{
				try
				{
					string s_json_data = ActDataFile.GetActFile(string.Format("Item/{0}.json", AC.myItem[i].tid));
					JObject jo = JsonConvert.DeserializeObject(s_json_data) as JObject;
					AC.myItem[i].exItem = new GADUseItem(AC.myItem[i].tid, jo);
				}
				catch (System.Exception)
				{
				}
			}
			
			LoadingPercent(9);
			
			if (!string.IsNullOrEmpty(_tid_cannon))
			{
				try
				{
					string s_json_cannon = ActDataFile.GetActFile(string.Format("Cannon/{0}.json", _tid_cannon));
					AC.exCannon = JsonConvert.DeserializeObject<ExCannon>(s_json_cannon);
					if (AC.exCannon != null)
						AC.exCannon.tid = _tid_cannon;
				}
				catch (System.Exception)
				{
					PopBasic.Alert(_tid_cannon + ".json DATA ERROR", "함포 데이터 파일의 무결성을 확인하십시오.");
				}
			}
			
			// Skill tables are read only under the same flags that queued their download in
			// FirstLoading, so the files are present when read.
			if (!GADBuff.HAS_INITED)
			{
				string s_json_buff = ActDataFile.GetActFile("Skills/Buff.json");
				JObject jo_buff = JsonConvert.DeserializeObject(s_json_buff) as JObject;
				GADBuff.InitClass(GJSConvert.GetArray(jo_buff, "buff"));
			}
			if (!GADPassive.HAS_INITED)
			{
				string s_json_passive = ActDataFile.GetActFile("Skills/Passive.json");
				JObject jo_passive = JsonConvert.DeserializeObject(s_json_passive) as JObject;
				// Passive.json and EquipItem.json both feed GADPassive; the second call passes
				// false.
				GADPassive.InitClass(GJSConvert.GetArray(jo_passive, "passive"), true);
				
				string s_json_EquipPassive = ActDataFile.GetActFile("Skills/EquipItem.json");
				JObject jo_EquipPassive = JsonConvert.DeserializeObject(s_json_EquipPassive) as JObject;
				GADPassive.InitClass(GJSConvert.GetArray(jo_EquipPassive, "passive"), false);
			}
		}
		
		//spawn on player's pvp setting
		public ChrState InPvpSetStateToNormalPlayer(long agentId, int slotNumber, bool bApprochFromLeft)
		{
			// Passes the player's slot number through, so the spawn can bind a bottom slot.
			return InPvpSetStateToNormal(agentId, slotNumber, bApprochFromLeft);
		}
		//spawn on enemy's pvp setting
		public ChrState InPvpSetStateToNormalEnemy(long agentId, bool bApprochFromLeft)
		{
			// Enemies get slot -1, which CoroutineInPvpSetStateToNormal treats as no bottom slot.
			return InPvpSetStateToNormal(agentId, -1, bApprochFromLeft);
		}
		
		// Dummy 캐릭터들 out view에서 찾아 보내기
		public ChrState InPvpSetStateToNormal(long agentId, int slotNumber, bool bApprochFromLeft)
		{
			// 0 is the "none" id returned by AowPositionInfo, so it spawns nothing and returns
			// null.
			if (agentId == 0) return null;
			
			ChrState rlt = _chr_set_linked.GetChrByAgentID(agentId);
			return InPvpSetStateToNormal(rlt, slotNumber, bApprochFromLeft);
		}
		
		/// <summary>
		/// Picks a spawn x to one side of the action and starts the spawn coroutine. The character
		/// is returned at once while still loading, so callers wait on chaCon.isLoadCompleted.
		/// </summary>
		private ChrState InPvpSetStateToNormal(ChrState rlt, int slotNumber, bool bApprochFromLeft)
		{
			if (rlt == null) return null;
			
			int i_near_max_x_offset = 500;
			int i_max_x_offset = 1000;
			
			if (ACSetting.isBout)
				i_near_max_x_offset = 700;
			
			if (ACSetting.isBout)
				i_max_x_offset = 1200;
			
			int i_first_x = 0;
			
			// From the left, the base is camera x minus the far offset, floored at 10. Live
			// players then move it 500 (700 in bouts) left of the leftmost player; otherwise live
			// enemies move it 1000 (1200 in bouts) left of the leftmost enemy. No live players and
			// minX_EN 2500 give 1500.
			if (bApprochFromLeft)
			{
				i_first_x = (_ac != null && _ac.mng_env != null) ? (int)(_ac.mng_env.nowCameraX - i_max_x_offset) : 10;
				if (i_first_x < 10)
					i_first_x = 10;
				
				if (0 < _chr_set_linked.countAlive_PL)
					i_first_x = (int)(_chr_set_linked.minX_PL - i_near_max_x_offset);
				else if (0 < _chr_set_linked.countAlive_EN)
					i_first_x = (int)(_chr_set_linked.minX_EN - i_max_x_offset);
			}
			else
			{
				// From the right the rules mirror the left side: live players give the rightmost
				// player plus the far offset, otherwise live enemies give the rightmost enemy plus
				// the near offset; there is no floor here.
				i_first_x = (_ac != null && _ac.mng_env != null) ? (int)(_ac.mng_env.nowCameraX + (i_max_x_offset)) : 20000000;
				if (0 < _chr_set_linked.countAlive_PL)
					i_first_x = (int)(_chr_set_linked.maxX_PL + i_max_x_offset);
				else if (0 < _chr_set_linked.countAlive_EN)
					i_first_x = (int)(_chr_set_linked.maxX_EN + i_near_max_x_offset);
			}
			
			StartCoroutine(CoroutineInPvpSetStateToNormal(rlt, slotNumber, i_first_x));
			return rlt;
		}
		
		/// <summary>
		/// Switches the character into play, waits for its spine to load, then makes it alive,
		/// drops it in from the air and plays DROP1.
		/// </summary>
		private IEnumerator CoroutineInPvpSetStateToNormal(ChrState cs, int slotNumber, int firstX)
		{
			if (cs == null || cs.empty)
				yield break;
			
			yield return StartCoroutine(cs.chaCon.SetStartInPlay());
			
			GSpine gs = cs.spiCon.gameObject.GetComponent<GSpine>();
			
			while (!gs.isLoaded)
				yield return null;
				
			cs.state = STATE.NormalAlive;
			cs.y = -125 + UnityEngine.Random.Range(50, 0);
			cs.air = 500;
			cs.frame_ai_sk_block = 40;
			
			// In bouts, characters with GID 4 or more receive the "moveUp" buff.
			if (ACSetting.isBout && 4 <= cs.GID)
				_ac.Func_AddBuffTo(0, "moveUp", cs, cs, 400, 0, 0, 360, 0);
			if (cs.isPlayer)
			{
				cs.x = firstX;
				// Only a slot number within the bottom slot range binds a slot UI, so -1 from
				// enemy spawns is skipped.
				if (0 <= slotNumber && slotNumber < AC.COUNT_BOTTOM_SLOT)
					_ac.con_ui.bottomSlot[slotNumber].SetChr(cs);
			}
			else
			{
				// Enemies are scattered to the right of the base and turned to face left.
				cs.x = firstX + UnityEngine.Random.Range(250, 0);
				cs.y = -100;
				cs.SetLeftView(true); // 적은 기본적으로 왼쪽을 향함.
			}
			
			cs.SetAction(ACTION.DROP1, 0);
			yield return null;
		}
		
		
		
		
		/// <summary>
		/// Does nothing when no loading scene exists.
		/// </summary>
		private void LoadingPercent(int a)
		{
			if (LoadingScene.instance != null)
				LoadingScene.instance.SetPer(a);
		}

		
		/// <summary>
		/// Replaces any earlier handler, then stores each stage clear response and forwards it to
		/// the stage manager.
		/// </summary>
		private void SetAowClearCallback()
		{
			eventManager.RemoveEventListener(CAPlay.net, "onlyForActAowClear");
			eventManager.AddEventListener(CAPlay.net, "onlyForActAowClear", delegate(GEvent evt)
			{
				aowClearResponse = evt.GetValue<AowClear>();
				this._ac.mng_stage.OnRecvAowStageClear(this.aowClearResponse);
			});
		}
		
		/// <summary>
		/// Rebuilds the enemy list from the current act data: stage agents with item bonuses
		/// applied, then synthetic troops and buildings.
		/// </summary>
		private void SetAowEnemy()
		{
			ADR adr = _act_data.Result;
			
			_ac.aow_AgentEnemy.Clear();
			SetAgentList(adr.StageAgent, adr.StageAgentItem, adr.StageAgentGladia);
			
			for (int i = 0, in_this_cnt_loop = adr.StageAgent.Length; i < in_this_cnt_loop; ++i)
				_ac.aow_AgentEnemy.Add(adr.StageAgent[i]);
			
			if (adr.StageTroop != null)
			{
				for (int i = 0, in_this_cnt_loop = adr.StageTroop.Length; i < in_this_cnt_loop; ++i)
				{
					AD_AGENT ag = new AD_AGENT();
					// Troops get ids -1, -2, … and buildings -100, -101, …. All are non-zero, so
					// none matches the 0 "none" value, and troop ids stay distinct from building
					// ids while there are at most 99 troops.
					ag.Id = -1 - i;
					ag.Tid = adr.StageTroop[i];
					ag.AttackType = 2;
					ag.Injury = new int[4];
					ag.Dps = ag.RawDps;
					ag.Tech = ag.RawTech;
					ag.ImgName = ag.Tid;
					ag.Tier = 1;
					ag.StatusTough = new int[2];
					ag.MoveSpeed = 400;
					ag.Weight = 1;
					
					ag.SetAsTroop();
					
					_ac.aow_AgentEnemy.Add(ag);
				}
			}
			
			if (adr.StageBuilding != null)
			{
				for (int i = 0, in_this_cnt_loop = adr.StageBuilding.Length; i < in_this_cnt_loop; ++i)
				{
					AD_AGENT ag = new AD_AGENT();
					ag.Id = -100 - i;
					ag.Tid = adr.StageBuilding[i];
					ag.AttackType = 2;
					ag.Injury = new int[4];
					ag.Dps = ag.RawDps;
					ag.Tech = ag.RawTech;
					ag.ImgName = ag.Tid;
					ag.Tier = 1;
					ag.StatusTough = new int[2];
					ag.MoveSpeed = 400;
					ag.Weight = 1;
					
					ag.SetAsBuild();
					
					_ac.aow_AgentEnemy.Add(ag);
				}
			}
		}
		
		/// <summary>
		/// Adds each item's stats to the first agent whose Id matches its AgentId and records the
		/// item as equipped. It also records the item as a special effect item when it has an
		/// EffectTid; items with no matching agent are skipped.
		/// </summary>
		private void SetItemFx(AD_ITEM[] agentItem, AD_AGENT[] agent)
		{
			if (agentItem == null || agent == null)
				return;
			
			for (int i = 0; i < agentItem.Length; i++)
			{
				for (int l = 0; l < agent.Length; l++)
				{
					if (agent[l].Id == agentItem[i].AgentId)
					{
						agent[l].Dps += agentItem[i].Dps;
						agent[l].Def += agentItem[i].Def;
						agent[l].Hp += agentItem[i].Hp;
						agent[l].Tech += agentItem[i].Tech;
						agent[l].MoveSpeed += agentItem[i].MoveSpeed;
						agent[l].Weight += agentItem[i].Weight;
						agent[l].StatusTough[0] += agentItem[i].StatusTough[0];
						agent[l].StatusTough[1] += agentItem[i].StatusTough[1];
						
						if (!string.IsNullOrEmpty(agentItem[i].EffectTid))
							agent[l].specialFxItem.Add(agentItem[i]);
						
						agent[l].equipItem.Add(agentItem[i]);
						
						// Loops over the agent's AttrDef length and adds the item's value at the
						// same index.
						for (int k = 0, in_this_cnt_loop = agent[l].AttrDef.Length; k < in_this_cnt_loop; ++k)
							agent[l].AttrDef[k] += agentItem[i].AttrDef[k];
						
						break;
					}
				}
			}
		}
			
		/// <summary>
		/// Swaps in the next PvP enemy stage from aowClearResponse. On an error it shows the code
		/// and message and exits; otherwise it rebuilds the enemies, downloads their files, spawns
		/// them from the right and hides the loading scene.
		/// </summary>
		public IEnumerator AowStageChange()
		{
			aowStageChangeProcess = true;
			
			if (LoadingScene.instance != null) LoadingScene.instance.SetPer(0);
			// The new act data replaces _act_data, so SetAowEnemy below reads the next stage.
			_act_data = aowClearResponse.actData;
			
			if (_act_data == null || _act_data.ErrCode != 0)
			{
				string s_err_code = (_act_data != null) ? _act_data.ErrCode.ToString() : string.Empty;
				string s_err_msg = (_act_data != null) ? _act_data.Message : string.Empty;
				
				CAToast.New("ERROR CODE : [FF0000]" + s_err_code + "[-]", 240);
				CAToast.New("ERROR MESSAGE : [FF0000]" + s_err_msg + "[-]", 240);
				
				PopBasic.Alert("ERROR CODE : [FF0000]" + s_err_code + "[-]", "ERROR MESSAGE : [FF0000]" + s_err_msg + "[-]");
				
				AC.ExitAct();
				yield break;
			}
			
			ADR adr = _act_data.Result;
			
			// Old enemy ChrStates are dropped from the set; the player side and its position
			// snapshot stay as they were.
			_chr_set_linked.ChrsEnemy.Clear();
			
			//다음 스테이지의 ememy agent set
			SetAowEnemy();
			//ememy agent set
			aowPositionInfo[1] = new AowPositionInfo();
			aowPositionInfo[1].SetInit(_ac.aow_AgentEnemy);
			
			int i_cnt_agent_player = _ac.aow_AgentPlayer.Count;
			int i_cnt_agent_en = _ac.aow_AgentEnemy.Count;
			
			ACSetting.detected = adr.StageIsDetected;
			
			for (int i = 0; i < i_cnt_agent_en; i++)
				ActDataFile.AddActFileForDownChr(_ac.aow_AgentEnemy[i].Tid);
			
			DownloadActFiles(ActDataFile.GetActFilesNeed());
			while (_is_downloading_actfiles)
				yield return null;
			
			ActDataFile.TraceActfiles();
			
			// Only the enemy side (l == 1) is rebuilt, so the l == 0 branches inside are not taken
			// here.
			for (int l = 1; l < 2; ++l)
			{
				for (int id = 0, in_this_cnt_loop = (l == 0) ? i_cnt_agent_player : i_cnt_agent_en; id < in_this_cnt_loop; ++id)
				{
					ChrState cs_load = new ChrState();
					cs_load.ID_agent_from_server = (l == 0) ? _ac.aow_AgentPlayer[id].Id : _ac.aow_AgentEnemy[id].Id;
					cs_load.state = STATE.Hide;
					cs_load.empty = false;
					cs_load.enemy = (l == 0) ? false : true;
					cs_load.GID = id;
					cs_load.stageId = id;
					cs_load.guardMax = cs_load.hpMax;
					cs_load.guardNow = cs_load.hpMax;
					// New enemies start 300 beyond AC.stageStartPoint.
					cs_load.x = AC.stageStartPoint + 300;
					
					AD_AGENT ad_agent = (l == 0) ? _ac.aow_AgentPlayer[id] : _ac.aow_AgentEnemy[id];
					
					cs_load.InitGameObject(PrefabChr, id, cs_load.ID_agent_from_server.ToString(), null, _ac);
					cs_load.InitByAD_AGENT(ad_agent, _ac);
					
					if (l == 0) _chr_set_linked.ChrsPlayer.Add(cs_load);
					else _chr_set_linked.ChrsEnemy.Add(cs_load);
				}
			}
			
			DownloadActFilesForSummon();
			while (_is_downloading_actfiles)
				yield return null;
			
			//Loop 2
			for (int l_team = 1; l_team < 2; ++l_team)
			{
				// Same role lookups as in FirstLoading, each spawned from the right and waited on
				// before the next.
				long tankerId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_1_TANKER);
				long dealerId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_2_DEALER);
				long wondealerId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_3_RANGED);
				long suporterId = aowPositionInfo[l_team].GetAgentIdByPosition(AD_AGENT.RANGE_4_SUPPORT);
				
				ChrState cs = InPvpSetStateToNormal(tankerId, 0, false);
				if (cs != null && cs.chaCon != null)
				{
					while (!cs.chaCon.isLoadCompleted)
						yield return null;
				}
				
				cs = InPvpSetStateToNormal(dealerId, 1, false);
				if (cs != null && cs.chaCon != null)
				{
					while (!cs.chaCon.isLoadCompleted)
						yield return null;
				}
				
				cs = InPvpSetStateToNormal(wondealerId, 2, false);
				if (cs != null && cs.chaCon != null)
				{
					while (!cs.chaCon.isLoadCompleted)
						yield return null;
				}
				
				cs = InPvpSetStateToNormal(suporterId, 3, false);
				if (cs != null && cs.chaCon != null)
				{
					while (!cs.chaCon.isLoadCompleted)
						yield return null;
				}
				
				//적일 때, 군함과 빌딩을 스폰시킨다. (아이디가 0이면 알아서 무시해준다.)
				if (l_team == 1)
				{
					// All five troop lookups run before the five building lookups, unlike the
					// alternating order in FirstLoading.
					for (int i_idx = 0; i_idx < 5; ++i_idx)
					{
						//군함 스폰
						long id = aowPositionInfo[l_team].GetAgentIdTroop();
						cs = InPvpSetStateToNormalEnemy(id, false);
						if (cs != null && cs.chaCon != null)
						{
							while (!cs.chaCon.isLoadCompleted)
								yield return null;
						}
					}
					
					for (int i_idx = 0; i_idx < 5; ++i_idx)
					{
						//빌딩 스폰
						long id = aowPositionInfo[l_team].GetAgentIdBuild();
						cs = InPvpSetStateToNormalEnemy(id, false);
						if (cs != null && cs.chaCon != null)
						{
							while (!cs.chaCon.isLoadCompleted)
								yield return null;
						}
					}
				}
			}
			
			// The loading scene is hidden rather than disposed, then aowStageChangeProcess is
			// cleared.
			if (LoadingScene.instance != null) LoadingScene.instance.SetPer(100);
			
			//**loading Scene, Hide로 모두 처리함
			if (LoadingScene.instance != null) LoadingScene.instance.Hide(true);
			aowStageChangeProcess = false;
		}
		
		/// <summary>
		/// Returns at once for an empty list, so callers do not wait. Otherwise it sets the flag,
		/// replaces the reply listener and sends the request; an empty reply shows a retry popup
		/// that resends the same list on close, and the flag stays set until files arrive.
		/// </summary>
		private void DownloadActFiles(string s_files)
		{
			if (string.IsNullOrEmpty(s_files))
				return;
			
			_is_downloading_actfiles = true;
			
			// Remove all other EventListener. It is not my event.
			eventManager.RemoveEventListener(CAPlay.net, "onlyForActStrings");
			eventManager.AddEventListener(CAPlay.net, "onlyForActStrings", delegate(GEvent evt)
			{
				Dictionary<string, string> dic_act_files = evt.GetValue<ActFiles>().actFiles;
				
				bool issueOccur = (dic_act_files == null || dic_act_files.Count == 0);
				if (issueOccur)
				{
					PopBasic pop = PopBasic.Alert("ADD ERROR", CAText.Get("MSG_ERROR_ACT_LOAD_ACT_INFO"), CAText.Get("WEB_RETRY"), null);
					GNGUI.BringForward(pop);
					pop.addEventListener(EVENT_DISPOSE, delegate
					{
						DownloadActFiles(s_files);
					});
				}
				else
				{
					foreach (string key in dic_act_files.Keys)
						ActDataFile.SetFile(key, dic_act_files[key]);
					
					_is_downloading_actfiles = false;
				}
			});
			
			CAPlay.net.Req_Act_DataFiles(CAPlay.user.view_haven_Id, s_files);
		}
		
		/// <summary>
		/// Queues summon files: first a call with no argument, then the summon of each character
		/// factor with an active fx and of each parsed item; it then downloads them. Characters and
		/// exItem data must already exist.
		/// </summary>
		private void DownloadActFilesForSummon()
		{
			if (_chr_set_linked == null)
				return;
			
			ActDataFile.AddActFileForSummon();
			_chr_set_linked.Util_RunChrsAll(delegate(ChrState cs)
			{
				cs.Util_RunChrFactors(delegate(GAOFactor fo)
				{
					if (fo.factor.fx_active != null)
						ActDataFile.AddActFileForSummon(fo.factor.fx_active.summon);
				});
			});
			
			if (AC.myItem != null)
			{
				foreach (AC.UseItem item in AC.myItem)
				{
					if (item.exItem != null)
						ActDataFile.AddActFileForSummon(item.exItem.summon);
				}
			}
			
			DownloadActFiles(ActDataFile.GetActFilesNeed());
		}
		
		/// <summary>
		/// Returns null when specId has no stamp; otherwise copies the stamp's GameObject and
		/// ChrState into a new enemy.
		/// </summary>
		public ChrState CreateChrBySpecID(int specId, int idInSpawn)
		{
			ChrState cs_origin = null;
			_stamp_list.TryGetValue(specId, out cs_origin);
			
			if (cs_origin == null)
				return null;
			
			// The template is active only around the Instantiate call so that the copy starts
			// active, then it is hidden again.
			cs_origin.motherObj.SetActive(true);
			GameObject go = GameObject.Instantiate(cs_origin.motherObj, Vector3.zero, Quaternion.identity);
			cs_origin.motherObj.SetActive(false);
			
			AC.ObjSetParent(go, _ac.Trans_Controls);
			// Parks the copy off screen at -3456, -100.
			ChangePos(go.transform, new Vector3(-3456, -100, 0));
			
			// The cloned state is then pointed at the new object's controller and spine components
			// before setup runs.
			ChrState cs_try = cs_origin.Clone();
			_chr_set_linked.ChrsEnemy.Add(cs_try);
			
			cs_try.chaCon = go.GetComponent<CsCharacterController>();
			cs_try.chaCon.SetChr(cs_try);
			cs_try.chaCon.SetTouchArea();
			cs_try.motherObj = go;
			cs_try.empty = false;
			// A stamp with tid T, spec 7 and 3 enemies gives "CsStamp_T_7_3".
			go.name = string.Format("CsStamp_{0}_{1}_{2}", cs_try.tid, specId, _chr_set_linked.CountEnemy);
			
			GameObject go_spine = go.transform.GetComponentInChildren<CsSpine>().gameObject;
			cs_try.chaCon.SetSpineObject(go_spine);
			cs_try.chaCon.Init(_ac);
			cs_try.spiCon = go_spine.GetComponent<CsSpine>();
			cs_try.spiCon.cs = cs_try;
			
			cs_try.chaCon.SetSpineEvent();
			cs_try.chaCon.SetMaxFrame();
			
			cs_try.stageId = idInSpawn;
			cs_try.chaCon.OnLoadComplete();
			
			return cs_try;
		}
		
		
		
		
		
		
		
		/// <summary>
		/// Consumable copy of one side's agents: every lookup removes the agent it returns, so
		/// repeated calls hand out each agent at most once and return 0 when nothing matches.
		/// </summary>
		public class AowPositionInfo
		{
			private List<AD_AGENT> _list = new List<AD_AGENT>();
			
			
			
			public int GetCount()
			{
				return _list.Count;
			}
			
			public void SetInit(List<AD_AGENT> agentList)
			{
				// ToList makes a copy, so removals here leave the caller's list unchanged.
				_list = agentList.ToList();
			}
			
			/// <summary>
			/// Tries the exact role, then either role of its own pair (tanker and dealer, or ranged
			/// and support), then fixed fallbacks from the other pair. If only a ranged and a
			/// support agent remain, a tanker request takes and removes the ranged agent, so a
			/// following dealer request gets the support agent.
			/// </summary>
			public long GetAgentIdByPosition(int i_attack_range)
			{
				AD_AGENT ad_ag_set = null;
				
				// Any other range value matches nothing and returns 0.
				if (i_attack_range == AD_AGENT.RANGE_1_TANKER || i_attack_range == AD_AGENT.RANGE_2_DEALER)
				{
					if (i_attack_range == AD_AGENT.RANGE_1_TANKER)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_1_TANKER);
					else if (i_attack_range == AD_AGENT.RANGE_2_DEALER)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_2_DEALER);
					
					if (ad_ag_set == null)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_1_TANKER || aa.AttackRange == AD_AGENT.RANGE_2_DEALER);
					
					if (ad_ag_set == null)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_3_RANGED);
					
					if (ad_ag_set == null)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_4_SUPPORT);
				}
				else if (i_attack_range == AD_AGENT.RANGE_3_RANGED || i_attack_range == AD_AGENT.RANGE_4_SUPPORT)
				{
					if (i_attack_range == AD_AGENT.RANGE_3_RANGED)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_3_RANGED);
					else if (i_attack_range == AD_AGENT.RANGE_4_SUPPORT)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_4_SUPPORT);
					
					if (ad_ag_set == null)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_3_RANGED || aa.AttackRange == AD_AGENT.RANGE_4_SUPPORT);
					
					if (ad_ag_set == null)
						ad_ag_set = _list.Find(aa => aa.AttackRange == AD_AGENT.RANGE_1_TANKER);
					
					if (ad_ag_set == null)
						ad_ag_set = _list.Find(aa => aa.AttackRange == 2);
				}
				
				if (ad_ag_set == null)
					return 0;
				
				_list.Remove(ad_ag_set);
				
				return ad_ag_set.Id;
			}
			
			public long GetAgentIdTroop()
			{
				// Takes the first remaining troop and removes it, or returns 0 when none is left.
				AD_AGENT ad_specType = _list.Find(aa => aa.isTroop == true);
				
				if (null == ad_specType)
					return 0;
				
				_list.Remove(ad_specType);
				
				return ad_specType.Id;
			}
			
			public long GetAgentIdBuild()
			{
				AD_AGENT ad_specType = _list.Find(aa => aa.isBuild == true);
				
				if (null == ad_specType)
					return 0;
				
				_list.Remove(ad_specType);
				
				return ad_specType.Id;
			}
			
			/// <summary>
			/// Picks the next id of the same kind as cs: a troop, a building, or one chosen by its
			/// attack range; a null cs gives 0.
			/// </summary>
			public long GetAgentIdNext(ChrState cs)
			{
				if (null == cs)
					return 0;
				
				if (cs.isTroop)
					return GetAgentIdTroop();
				else if (cs.isBuild)
					return GetAgentIdBuild();
				else
					return GetAgentIdByPosition(cs.attackRange);
			}
		}
	}
}
