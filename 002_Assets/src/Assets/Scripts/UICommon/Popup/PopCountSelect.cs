using System;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
	/// <summary>
	/// Popup for picking a count between a minimum and a maximum by dragging a gauge 326 wide.
	/// result_count is the selected count times the per-count value, for example 3 × 50 = 150.
	/// </summary>
	public class PopCountSelect : GMonoBehaviour
	{
		/// <summary>
		/// PREFAB經路
		/// </summary>
		public const string PREFAB = "UICommon/Popup/PopCountSelect";

		/// <summary>
		/// ゲージ未のWidth
		/// </summary>
		private const float GAUGE_W = 326f;

		/// <summary>
		/// ラベルTITLE
		/// </summary>
		public UILabel	lb_title;
		/// <summary>
		/// ラベルText
		/// </summary>
		public UILabel	lb_text;
		/// <summary>
		/// ラベルCount
		/// </summary>
		public UILabel	lb_count;
		/// <summary>
		/// UIゲージ
		/// </summary>
		public UISprite	tx_gauge;
		/// <summary>
		/// オブジェNT制御するドラッグしたため
		/// </summary>
		public GameObject	go_scroll;

		/// <summary>
		/// ラベル個数
		/// </summary>
		public UILabel	lb_min;
		/// <summary>
		/// ラベル個数
		/// </summary>
		public UILabel	lb_max;

		/// <summary>
		/// 結果アイコン
		/// </summary>
		public CAIconPrice	icon_result;
		/// <summary>
		/// ラベル結果個数
		/// </summary>
		public UILabel	lb_result_point;

		/// <summary>
		/// ボタンはNO
		/// </summary>
		public CAButton	btn_no;

		/// <summary>
		/// ボタンはYes
		/// </summary>
		public CAButton	btn_yes;

		/// <summary>
		/// アイテムアイコン
		/// </summary>
		private CAItemType	_result_type = CAItemType.nyang;
		/// <summary>
		/// 1μ必要な資源
		/// </summary>
		private long	_result_per_count = 1;
		/// <summary>
		/// 最大
		/// </summary>
		private long	_count_max = 0;
		/// <summary>
		/// 最低
		/// </summary>
		private long	_count_min = 1;

		/// <summary>
		/// 最大個数
		/// </summary>
		public long	result_count_max = -1;

		/// <summary>
		/// 選択中の個数
		/// </summary>
		private long	_selected_count = 1;

		/// <summary>
		/// location ゲージ
		/// </summary>
		private float	_gauge_pos;

		/// <summary>
		/// NAZITIC働作るPOPUPDispose
		/// </summary>
		public bool	isAutoDispose	= false;

		/// <summary>
		/// 要求ため情報アップデート
		/// </summary>
		private bool	_isNeedUpdateArea = true;

		/// <summary>
		/// location制作ため
		/// </summary>
		private PopCountSelect() : base() {}
		/// <summary>
		/// 制作する
		/// </summary>
		/// <param name="parent">親</param>
		public static PopCountSelect New(
			string s_title,
			string s_text,
			string s_button_yes	= null,
			string s_button_no	= null,
			Transform parent	= null)
		{
			// Null arguments fall back to the play root and the shared confirm and cancel texts.
			if (parent == null) parent = CAPlay.trans;
			if (s_button_yes == null) s_button_yes = CAText.Get("TEXT_CONFIRM");
			if (s_button_no  == null) s_button_no  = CAText.Get("TEXT_CANCEL" );

			PopCountSelect rlt = GMonoBehaviour.New<PopCountSelect>(PopCountSelect.PREFAB, parent);
			rlt.SetText(s_title, s_text, s_button_yes, s_button_no);
			return rlt;
		}

		/// <summary>
		/// 結果分類
		/// </summary>
		public CAItemType result_type{get{return _result_type;}}
		/// <summary>
		/// 結果個数
		/// </summary>
		public long result_count{get{return _selected_count*_result_per_count;}}

		/// <summary>
		/// 表示単位すA結果を次の欄
		/// </summary>
		public bool isDisplaySelectResult
		{
			// There is no getter. Setting it shows or hides the result icon and the result label
			// together.
			set
			{
				GUnity.SetActive(icon_result, value);
				GUnity.SetActive(lb_result_point, value);
			}
		}

		/// <summary>
		/// 初期化する時
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			// 薄情报鏡上まだ設定ため結果リンク基本的は表示しないで
			isDisplaySelectResult = false;

			// ボタンでクリック
			eventManager.AddEventListener(btn_no, EVENT_CLICK, delegate(GEvent ev)
			{
				// スルーよ單純Dispose
				dispatchEvent("OnNo");
				// The event is dispatched before Dispose, so listeners still see a live popup.
				// Without isAutoDispose the caller has to close it.
				if (isAutoDispose) Dispose();
			});
			// ボタンでクリック
			eventManager.AddEventListener(btn_yes, EVENT_CLICK, delegate(GEvent ev)
			{
				// スルーよ單純Dispose
				dispatchEvent("OnYes");
				if (isAutoDispose) Dispose();
			});
		}

		/// <summary>
		/// テキスト設定する
		/// </summary>
		private void SetText(string s_title, string s_text, string s_button_yes, string s_button_no)
		{
			GNGUI.SetText(lb_title, s_title);
			GNGUI.SetText(lb_text , s_text);
			btn_yes.SetButtonText(s_button_yes);
			btn_no .SetButtonText(s_button_no );
			// Tells Update to rebuild the drag and touch areas around the gauge.
			_isNeedUpdateArea = true;
		}

		/// <summary>
		/// アイテム個数設定
		/// </summary>
		/// <param name="cnt_max">最大個数</param>
		/// <param name="cnt_min">最低個数</param>
		public void SetCountMax(long cnt_max, long cnt_min = 1)
		{
			// No ordering between min and max is enforced here. The current selection is only
			// re-clamped by the next Update.
			_count_max	= cnt_max;
			_count_min	= cnt_min;
			GNGUI.SetText(lb_min, _count_min);
			GNGUI.SetText(lb_max, _count_max);
			_isNeedUpdateArea = true;
		}

		/// <summary>
		/// 結果単位計算ため情報設定する
		/// </summary>
		/// <param name="t">結果分類</param>
		/// <param name="l_result_per_count">1個当たりの結果数</param>
		public void SetResultAs(CAItemType t, long l_result_per_count)
		{
			// Without a result icon, neither the type nor the per-count value changes, and the
			// result stays hidden.
			if (icon_result == null) return;
			icon_result.SetIcon(t);
			_result_type = t;
			SetResult(l_result_per_count);
		}
		/// <summary>
		/// 結果RyanCoinがためイアルリ
		/// </summary>
		/// <param name="l_result_per_count">1個当たりの結果数</param>
		public void SetResultAsNyang(long l_result_per_count)
		{
			if (icon_result == null) return;
			icon_result.SetIconNyang();
			_result_type = CAItemType.nyang;
			SetResult(l_result_per_count);
		}
		/// <summary>
		/// 結果ため作心必要な組織
		/// </summary>
		/// <param name="l_result_per_count">1個当たりの結果数</param>
		public void SetResultAsSphere(long l_result_per_count)
		{
			if (icon_result == null) return;
			icon_result.SetIconSphere();
			_result_type = CAItemType.sphere;
			SetResult(l_result_per_count);
		}
		/// <summary>
		/// 結果アイテム・・装備必要な組織
		/// </summary>
		/// <param name="tid">id TID</param>
		public void SetResultAsItem(string tid, long l_result_per_count)
		{
			if (icon_result == null) return;
			icon_result.SetIcon(tid, 0, 100);
			// The result type comes from the item config, not from the icon.
			_result_type = CACFG.GetItemType(tid);
			SetResult(l_result_per_count);
		}

		/// <summary>
		/// 結果ため情報設定する
		/// </summary>
		/// <param name="l_result_per_count">1個当たりの結果数</param>
		public void SetResult(long l_result_per_count)
		{
			_result_per_count = l_result_per_count;
			RefreshResultCount();
			// The result is shown only after the value has been set and the text refreshed.
			isDisplaySelectResult = true;
		}

		/// <summary>
		/// 結果リフレッシュする
		/// </summary>
		public void RefreshResultCount()
		{
			// A negative result_count_max means no limit. Otherwise an over-limit total gets the
			// NGUI colour tag FF5555. {0:n0} adds group separators, so 12345 becomes 12,345 in an
			// English culture.
			if (result_count_max >= 0)
			{
				string s = string.Format("{0:n0}", result_count);
				if (result_count > result_count_max) s = "[FF5555]" + s;

				GNGUI.SetText(lb_result_point, s);

			}
			else
			{
				GNGUI.SetText(lb_result_point, string.Format("{0:n0}", result_count));
			}
		}

		/// <summary>
		/// アップデートする時
		/// </summary>
		public override void Update()
		{
			if (_isNeedUpdateArea && tx_gauge != null)
			{
				// Drag and touch share one 476 × 50 area from x -238, which is centred, placed 25
				// above the gauge's y.
				areaGDrag = new GScreenArea(476,50, -238, GUnity.y(tx_gauge)+25);
				areaGTouch = new GScreenArea(476,50, -238, GUnity.y(tx_gauge)+25);
			}
			base.Update();
			// The gauge position drives the count on every frame, so a value written straight to
			// selected_count is overwritten. Ceiling rounds up: with min 1, max 10 and position
			// 163, 9 × 0.5 = 4.5 becomes 5, plus 1 gives 6.
			float f = _gauge_pos / GAUGE_W;
			selected_count = (long)Math.Ceiling((_count_max-_count_min) * f) + _count_min;
		}

		/// <summary>
		/// 選択した個数
		/// </summary>
		public long selected_count
		{
			get {return _selected_count;}
			private set
			{
				// Clamped to the maximum only, not the minimum.
				_selected_count = Math.Min(value, _count_max);
				GNGUI.SetText(lb_count, _selected_count);

				RefreshResultCount();

				long l = _count_max - _count_min;
				// When min equals max, the fraction is 1, so the gauge shows full instead of
				// dividing by zero.
				float f = (l == 0 ? 1 : (float)(_selected_count-_count_min) / l);

				tx_gauge.width = Math.Min(326, (int)(PopCountSelect.GAUGE_W * f));
				// At fraction 0 the gauge sprite is hidden rather than drawn at width 0.
				GUnity.SetActive(tx_gauge, f > 0);
				// -163 is half of GAUGE_W, so the handle runs from -163 to +163 around the centre.
				GUnity.SetX(go_scroll, -163 + PopCountSelect.GAUGE_W * f);
			}
		}

		/// <summary>
		/// 個数選択する
		/// </summary>
		/// <param name="l">選択個数</param>
		public void SetSelectedCount(long l)
		{
			//基本的万全ないが最大であるか確認する
			selected_count = l;
			// ゲージ位置合うのに使う學派使える水值
			long l2 = _count_max - _count_min;
			// The gauge position is recomputed from the clamped count. Without it, the next Update
			// would derive the count again from the old position and undo this call.
			float f2 = (l2 == 0 ? 1f : (float)(_selected_count-_count_min) / l2);
			SetGaugePos(PopCountSelect.GAUGE_W * f2);
		}

		/// <summary>
		/// 位置設定ゲージ
		/// </summary>
		private void SetGaugePos(float f)
		{
			_gauge_pos = f;
			// Keeps the position within 0..GAUGE_W for both drags and taps.
			if (_gauge_pos < 0				) _gauge_pos = 0;
			if (_gauge_pos > GAUGE_W	) _gauge_pos = GAUGE_W;
		}
		/// <summary>
		/// ドラッグする時反應
		/// </summary>
		public override void OnGDrag(Vector2 delta)
		{
			base.OnGDrag(delta);
			if (tx_gauge == null) return;
			SetGaugePos(_gauge_pos + delta.x);
		}
		/// <summary>
		/// 押して會來場
		/// </summary>
		public override void OnGTouchUp(Vector2 pos)
		{
			base.OnGTouchUp(pos);
			// Shifts the tap x by the gauge's half-width, so x = -163 becomes position 0.
			SetGaugePos(pos.x - (-163f));
		}
	}
}
