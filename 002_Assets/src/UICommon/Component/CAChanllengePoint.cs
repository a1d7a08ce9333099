/*
 * Shows the user's challenge points as up to six lit slots, with a charge button and a countdown
 * to the next recovery. Start subscribes to the user's "OnUserChange" event and to the button
 * click, then runs the handler once so the display matches current data before any change arrives.
 * SetPoint lights the slots below the point count, shows the charge button only at zero or fewer
 * points, and shows the timer only below CAUser.RAID_TICKET_MAX_COUNT. Update rewrites the
 * countdown each frame from the server-time gap to ChanllengePointNextDt.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI
{
	/// <summary>
	/// チャレンジポイント
	/// </summary>
	public class CAChanllengePoint : GMonoBehaviour
	{
		public const int MAX_DISPLAY = 6;

		/// <summary>
		/// 残り回復時間（ラベル）
		/// </summary>
		public UILabel lb_time_remain_charge;
		/// <summary>
		/// チャージボタン（レイド用では使用しません）
		/// </summary>
		public CAButton btn_charge;
		/// <summary>
		/// チャレンジポイント数の値の表示させる描画オブジェクトの配列
		/// ダウン時（光っていない状態）の表示領域
		/// </summary>
		public UITexture[] tx_points_on = new UITexture[MAX_DISPLAY];
		/// <summary>
		/// チャレンジポイント数の値の表示させる描画オブジェクトの配列
		/// 回復時（黄色く光る時の）表示領域
		/// </summary>
		public UITexture[] tx_points_off = new UITexture[MAX_DISPLAY];

		// ================================================================================
		public override void Start()
		{
			base.Start();
			// #########################
			// いろんなイベントのセット
			// #########################
			eventManager.AddEventListener(CAPlay.user, "OnUserChange", OnChangeUser); // ユーザ情報が変更された時
			eventManager.AddEventListener(btn_charge, EVENT_CLICK, OnClickCharge); // チャージボタンが押された時
			OnChangeUser(null);
		}

		/// <summary>
		/// Reacts only when points are zero or fewer; at any positive count a click does nothing.
		/// </summary>
		private void OnClickCharge(GEvent evt)
		{
			if (CAPlay.user.ChanllengePoint <= 0)
			{
				CAUIUtil.DisplayChallengePointZero();
			}
		}

		/// <summary>
		/// チャレンジポイント数が増減した時
		/// </summary>
		private void OnChangeUser(GEvent evt = null)
		{
			SetPoint(CAPlay.user.ChanllengePoint);
		}
		/// <summary>
		/// チャレンジポイント描画領域にチャレンジポイントの数を表示させ
		/// 描画オブジェクトのonとoff表示を切り替える
		/// </summary>
		/// <param name="i_point"></param>
		private void SetPoint(int i_point)
		{
			// -----------------------------------------
			// iの数だけ、繰り返す
			// -----------------------------------------
			for (int i = 0; i < MAX_DISPLAY; i++)
			{
				// -----------------------------
				// チャレンジポイントを引いて
				// ---------------------------- 
				if (i < i_point)
				{	// 現在持っているポイント
					// Slot i is lit when i is below the count: with 3 points slots 0 to 2 are on
					// and 3 to 5 off, and any count of 6 or more lights all six. Running motions
					// are removed first so a leftover animation cannot change a lit slot.
					GMotion.RemoveAllMotion(tx_points_on[i]); // モーションを取り消し
					GUnity.ActiveOn(tx_points_on[i]); // 光らせる（回復する時の描画オブジェクト）
				}
				else
				{	// 現在持ってないポイント
					GUnity.ActiveOff(tx_points_on[i]);	// 光らせない

					if (i == i_point)	// 次に出現するポイントの場合
					{
					}
				}
			}
			// ---------------------------------
			// ボタン
			// ---------------------------------
			GUnity.SetActive(btn_charge, i_point <= 0);

			// ---------------------------------
			// 時間
			// ---------------------------------
			GUnity.SetActive(lb_time_remain_charge, i_point < CAUser.RAID_TICKET_MAX_COUNT);
		}

		// ================================================================================
		public override void Update()
		{
			base.Update();
			// At or above the maximum the label is left as SetPoint set it, which is hidden.
			if (CAPlay.user.ChanllengePoint < CAUser.RAID_TICKET_MAX_COUNT)
			{	// MAXを超えて表示しない
				int sec = CAPlay.GetRemainSecServerTime(CAPlay.user.ChanllengePointNextDt);
				// Hides the label once the remaining seconds reach zero, even if the point count
				// has not been updated yet.
				GUnity.SetActive(lb_time_remain_charge, sec > 0);
				if (sec > 0)
				{
					GNGUI.SetText(lb_time_remain_charge, CAG.FormatTimeSimple(sec));
				}
			}
		}
		// ================================================================================
	}
}
