/*
 * Shows the outcome of an equipment quality upgrade side by side. Init places a CAContext view of
 * the old item under go_prev and one of the new item under go_new. It shows the quality-up message
 * only when the quality rose, half-fades both context backgrounds, and sizes the popup background
 * to fit the taller view. On the first Update, the two context panels are moved above the popup's
 * own panel.
 */
using UnityEngine;
using System;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Util;
using CA;
using CA.UI;

////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// ポップアップ・・機器品質アップ結果
/// </summary>
////////////////////////////////////////////////////////////////////////////////

public class PopEquipUpgradeResult : GMonoBehaviour
{
	/// <summary>
	/// PREFAB経路
	/// </summary>
	private const string PREFAB = "UICommon/Popup/PopEquipUpgradeResult";

	/// <summary>
	/// 標題
	/// </summary>
	public UILabel	lb_title;
	/// <summary>
	/// テキスト
	/// </summary>
	public UILabel	lb_text;
	/// <summary>
	/// ゲームオブジェクト・・修正前の機器データためContext表示する
	/// </summary>
	public GameObject	go_prev;
	/// <summary>
	/// ゲームオブジェクト・・作った機器データためContext表示する
	/// </summary>
	public GameObject	go_new;
	/// <summary>
	/// ボタン閉鎖
	/// </summary>
	public CAButton	btn_close;
	/// <summary>
	/// テクスチャ背景・・variable更新する
	/// </summary>
	public UITexture	tx_bg;

	/// <summary>
	/// NAZITIC働くテクスチャバー景每元深さ値變えるため變數
	/// </summary>
	private bool	_hasUpdateDepth = false;

	// context関連
	/// <summary>
	/// Context・・修正前の機器
	/// </summary>
	private CAContext	_context_prev	= null;
	/// <summary>
	/// Context・・作った機器
	/// </summary>
	private CAContext	_context_new	= null;


	/// <summary>
	/// 構造STORING制御するため
	/// </summary>
	public PopEquipUpgradeResult() : base() {}

	/// <summary>
	/// 制作する
	/// </summary>
	/// <param name="eq_prev">修正前の機器データ</param>
	/// <param name="eq_new">作った機器データ</param>
	/// <returns>ポップ業</returns>
	public static PopEquipUpgradeResult New(CAUO_Item_Equip eq_prev, CAUO_Item_Equip eq_new)
	{
		PopEquipUpgradeResult rlt = GMonoBehaviour.New<PopEquipUpgradeResult>(PREFAB, CAPlay.trans);
		rlt.Init(eq_prev, eq_new);
		return rlt;
	}

	/// <summary>
	/// EliminationText時
	/// </summary>
	public override void Dispose (EventManager evtm = null)
	{
		base.Dispose(evtm);

		// The contexts are children of this popup, so only the references are dropped here.
		_context_new	= null;
		_context_prev	= null;
	}

	/// <summary>
	/// 初期化する
	/// </summary>
	/// <param name="eq_prev">修正前の機器データ</param>
	/// <param name="eq_new">作った機器データ</param>
	private void Init(CAUO_Item_Equip eq_prev, CAUO_Item_Equip eq_new)
	{
		GNGUI.SetText(lb_title, CAText.Get("TITLE_EQUIP_QUALUP_RESULT"));
		// 品質上がった場合表示
		GNGUI.SetText(lb_text , eq_prev.Quality < eq_new.Quality ? CAText.Get("MSG_EQUIP_QUALUP_RESULT_QUALITY_UP"): string.Empty);

		// 修正前の機器
		CAContext	c_prev	= New<CAContext>("UICommon/Component/CAContext", go_prev.transform);
		// Both contexts get the same settings: kept at their set position, no sub buttons, and not
		// closed by a touch-up.
		c_prev.isNotCorrectPos	= true;
		c_prev.isUseSubButton	= false;
		c_prev.isDisposeTouchUp	= false;
		c_prev.SetUserObject(eq_prev);
		c_prev.FinalizeContext();
		this._context_prev	= c_prev;

		// 作り機器
		CAContext	c_new	= New<CAContext>("UICommon/Component/CAContext", go_new.transform);
		c_new.isNotCorrectPos	= true;
		c_new.isUseSubButton	= false;
		c_new.isDisposeTouchUp	= false;
		c_new.SetUserObject(eq_new);
		c_new.FinalizeContext();
		this._context_new	= c_new;

		// 底枚数大&変数用意する
		float	f_bg_h_max	= Math.Max(c_prev.bg_h_for_repos, c_new.bg_h_for_repos);
		// 中央体制整える
		GUnity.SetX(c_prev	, -c_prev.bg_w_for_repos/2);
		// Each view is shifted left by half its width; the new one moves 14 more, so a 300-wide
		// view lands at -150 and -164.
		GUnity.SetX(c_new	, -c_new .bg_w_for_repos/2-14);

		// 薄くして見せる二つとも
		GNGUI.SetAlpha(c_prev.tx_bg, 0.5f);
		GNGUI.SetAlpha(c_new .tx_bg, 0.5f);

		// Background height is the taller view plus 150, capped at 576: views of 380 and 420 give
		// 570, while a 500 view gives 650 and is capped to 576.
		if (tx_bg != null) tx_bg.height = Math.Min((int)(f_bg_h_max+150), 576);

		// ボタンでクリック
		eventManager.AddEventListener(btn_close, EVENT_CLICK, delegate(GEvent ev)
		{
			// スルーよ單純Dispose
			Dispose();
		});
	}



	/// <summary>
	///アップデートする時
	/// </summary>
	public override void Update()
	{
		base.Update();

		// 一回の深さ設定する
		if (_hasUpdateDepth == false)
		{
			// The flag is set before the panel check, so the depth step runs only once even if no
			// UIPanel is found.
			_hasUpdateDepth = true;

			UIPanel	p = GetComponent<UIPanel>();
			if (p != null)
			{
				UIPanel	p_prev	= _context_prev.GetComponent<UIPanel>();
				UIPanel	p_new	= _context_new .GetComponent<UIPanel>();

				// Offsets of +10 and +11 put both views above this popup, with the new item's
				// panel over the old one's.
				if (p_prev != null)	GNGUI.SetDepthPanel(p_prev, p.depth+10);	// 今回のポップの深さ+10
				if (p_new  != null)	GNGUI.SetDepthPanel(p_new , p.depth+11);	// 今回のポップの深さ+11
			}
		}
	}

}
