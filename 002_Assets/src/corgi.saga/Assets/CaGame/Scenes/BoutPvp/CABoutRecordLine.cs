/*
 * Fills one row of the bout history from a stored record: SetData only keeps the record, and
 * SetContents draws it. The user and the enemy are each drawn on the attacker or defender side of
 * the row, depending on whether the user attacked. The result, the score change and the end time
 * follow.
 */
using Zenbenia.Unity;
using UnityEngine;
using CaGameLib;
using CA.UI;
using CA.ServerData;
using clniBinary;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.PvpBout
{
	public class CABoutRecordLine:GScrollItem
	{
		public const string PREFAB = "Scenes/PVPBout/CABoutRecordLine";

		public UITexture	tx_agent_atk;
		public UILabel		lb_name_atk;
		public UILabel		lb_name_party_atk;
		public UILabel		lb_score_atk;

		public UITexture 	tx_agent_def;
		public UILabel		lb_name_def;
		public UILabel		lb_name_party_def;
		public UILabel		lb_score_def;

		public UILabel		lb_time;
		public UILabel		lb_win_lose;
		public UILabel		lb_score_change;

		private CASD_BoutRecord _record;

		public void SetData(CASD_BoutRecord br) {
			_record = br;
		}

		/// <summary>
		/// bUser picks whose data is drawn and bAtk picks which side's widgets receive it, so two
		/// calls with opposite bAtk values fill both sides of the row.
		/// </summary>
		private void Set(bool bUser, bool bAtk) {
			if(_record == null) {
				return;
			}
			UITexture tx_ag 	= bAtk ? tx_agent_atk : tx_agent_def;
			UILabel lb_name 	= bAtk ? lb_name_atk : lb_name_def;
			UILabel lb_name_pt 	= bAtk ? lb_name_party_atk : lb_name_party_def;
			UILabel lb_sc 		= bAtk ? lb_score_atk : lb_score_def;

			string s_tid	= bUser ? CAPlay.user.AgentTid	: _record.EnemyAgentTid;
			string s_name	= bUser ? CAPlay.user.Name		: _record.EnemyName;
			string s_npt	= bUser ? _record.UserPartyName	: _record.EnemyPartyName;
			int i_sc		= bUser ? _record.UserScore		: _record.EnemyScore;

			CAUIUtil.SetAgentThumbTexture(tx_ag, s_tid, true);
			GNGUI.SetText(lb_name,		CAUserSimple.GetName(s_name));
			GNGUI.SetText(lb_name_pt,	s_npt);
			GNGUI.SetText(lb_sc, CAText.Get("TXT_BOUT_SCORE", i_sc));
		}

		public override void SetContents ()
		{
			if(_record == null) {
				return;
			}

			Set(true, _record.IsAttack);
			Set(false, !_record.IsAttack);

			if(_record.IsWin) {
				GNGUI.SetText(lb_win_lose, CAText.Get("WIN"));
				GNGUI.SetColor(lb_win_lose, new Color32(0x1d, 0xad, 0xff, 0xff));
				GNGUI.SetColor(lb_score_change, new Color32(0x75, 0xcd, 0xff, 0xff));
			}else {
				GNGUI.SetText(lb_win_lose, CAText.Get("LOSE"));
				GNGUI.SetColor(lb_win_lose, new Color32(0xff, 0x1d, 0x1d, 0xff));
				GNGUI.SetColor(lb_score_change, new Color32(0xff, 0x75, 0x75, 0xff));
			}

			// A positive change gets an explicit plus sign, while zero and negative values use
			// their own text: 15 becomes "+15" and -8 stays "-8", each followed by the score name.
			GNGUI.SetText(lb_score_change, 
				_record.AddScore > 0 ? 
				"+" + _record.AddScore + CAText.Get("NAME_BOUT_SCORE") : 
				_record.AddScore.ToString() + CAText.Get("NAME_BOUT_SCORE")
			);

			// The end time is converted to local time and split over two lines, with the date
			// above and the time below.
			GNGUI.SetText(lb_time, 	_record.EndDt.ToLocalTime().ToString("yyyy/MM/dd") + "\r\n" +
									_record.EndDt.ToLocalTime().ToString("HH:mm:ss"));
		}
	}
}
