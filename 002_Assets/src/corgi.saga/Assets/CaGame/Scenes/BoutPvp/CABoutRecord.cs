/*
 * Shows the player's bout history in a scroll list. The list closes itself on the close button, on
 * the back button or when the history request fails. Init registers the back handler and requests
 * the history. The reply is turned into records, ordered newest first and added as one line each,
 * and a notice is shown when no line was added.
 */
using Zenbenia.Unity;
using System.Collections.Generic;
using UnityEngine;
using CA.ServerData;
using CA.UI;
using clniBinary;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using Zenbenia.Util;
using CaGameLib;

namespace CA.PvpBout
{
	public class CABoutRecord:GMonoBehaviour, IBackButton
	{
		public const string PREFAB			= "Scenes/PVPBout/CABoutRecord";
		public CAButton			btn_close;
		public GScrollView		list_view;
		public UILabel			lb_no_list;

		public override void Awake ()
		{
			base.Awake ();

			GUnity.ActiveOff(lb_no_list);
		}

		public override void Start ()
		{
			base.Start ();
			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
		}

		public void OnBackButton() {
			OnClickClose(null);
		}

		void OnClickClose(GEvent evt = null) {
			Dispose(null);
			return;
		}

		public void Init() {
			CAPlay.RegistIBackButton(this);

			CAPlay.net.Req_Bout_History()
			.Add(new CAWebResultCallBack((CAWebResult wrlt)=>{
				if(wrlt.CheckError(false, false)) {
					Dispose(null);
					return;
				}
				OnRecvList(wrlt.result);
			}));
		}

		void OnRecvList(JToken root) {
			// The reply can arrive after the window was closed, so a disposed window adds nothing.
			if(isDisposed == true) {
				return;
			}
			List<CASD_BoutRecord> arr = new List<CASD_BoutRecord>();

			JArray jar = root.FirstArrayInTree(CaGameLib.CONSTANT.PACKET_CODE.PVP_BOUT_RECORD.EnumToString());
			if(jar != null) {
				for(int i = 0, iC = jar.Count; i < iC; i++) {
					JObject j = jar[i].GetObject();
					if(j != null) {
						arr.Add(new CASD_BoutRecord(j));
					}
				}
			}

			arr.Sort((CASD_BoutRecord s1, CASD_BoutRecord s2)=>{
				// Negating the comparison sorts by end time, latest first: a record ending at
				// 12:00 comes before one ending at 10:00.
				return s1.EndDt.CompareTo(s2.EndDt) * -1;
			});
			for(int i = 0; i < arr.Count; i++) {
				CASD_BoutRecord br = arr[i];
				CABoutRecordLine bp = GMonoBehaviour.New<CABoutRecordLine>(
					CABoutRecordLine.PREFAB
				);
				bp.SetData(br);
				list_view.AddLine(bp, false);
			}

			GUnity.SetActive(lb_no_list, list_view.CountLine <= 0);
		}
	}
}
