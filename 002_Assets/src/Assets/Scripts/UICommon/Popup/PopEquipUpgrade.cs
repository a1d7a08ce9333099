/*
 * Shows a popup for raising an equipment item's quality. New builds the prefab and calls Init,
 * which hides the three option buttons and asks the server for the enhance price; the reply either
 * fills the labels and buttons through SetUI or shows a toast and closes the popup. The sphere
 * option asks for confirmation and the equipment option opens a selector of candidate items; each
 * sends a run request whose reply goes to OnRecvResult. The material option only checks stock and
 * alerts when it is short. OnRecvResult builds the new equipment from the reply, opens
 * PopEquipUpgradeResult with the old and new items, and disposes this popup.
 */
using UnityEngine;
using Zenbenia.Unity;
using System;
using CA;
using CA.UI;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using CaGameLib;
using Zenbenia;
using Zenbenia.Util;
using Zenbenia.Json;

public class PopEquipUpgrade : GMonoBehaviour
{
	/// <summary>
	/// PREFAB经路
	/// </summary>
	private const string PREFAB = "UICommon/Popup/PopEquipUpgrade";
	/// <summary>
	/// 標題
	/// </summary>
	public UILabel	lb_title;
	/// <summary>
	/// テキスト
	/// </summary>
	public UILabel	lb_text;
	/// <summary>
	/// ラベル必要電球個数
	/// </summary>
	public UILabel	lb_sphere_need;
	/// <summary>
	/// ラベルに保有電球個数
	/// </summary>
	public UILabel	lb_sphere_have;
	/// <summary>
	/// 必要なアイテム項目
	/// </summary>
	public UITexture	tx_material;
	/// <summary>
	/// ラベルアイテム名称
	/// </summary>
	public UILabel	lb_material_name;
	/// <summary>
	/// ラベル必要アイテム個数
	/// </summary>
	public UILabel	lb_material_need;
	/// <summary>
	/// ラベル保有アイテム個数
	/// </summary>
	public UILabel	lb_material_have;
	/// <summary>
	/// 必要機器項目
	/// </summary>
	public UITexture	tx_equip;
	/// <summary>
	/// ラベル保有機器個数
	/// </summary>
	public UILabel	lb_equip_have;
	/// <summary>
	/// ボタンは必要電球使用
	/// </summary>
	public CAButton	btn_use_sphere;
	/// <summary>
	/// ボタンは必要アイテム使用
	/// </summary>
	public CAButton	btn_use_material;
	/// <summary>
	/// ボタンは必要機器使用
	/// </summary>
	public CAButton	btn_use_equip;
	/// <summary>
	/// ボタン閉鎖
	/// </summary>
	public CAButton	btn_close;

	/// <summary>
	/// 品質アップ対象機器情報
	/// </summary>
	private CAUO_Item_Equip	_equip	= null;
	/// <summary>
	/// 必要電球個数
	/// </summary>
	private int	_need_sphere	= 0;
	/// <summary>
	/// 必要なアイテム個数
	/// </summary>
	private CATIDCount[]	_need_material	= null;


	/// <summary>
	/// 構造位置制御するため
	/// </summary>
	public PopEquipUpgrade() : base(){}

	/// <summary>
	/// 制作する
	/// </summary>
	/// <param name="eq">品質アップ対象機器情報</param>
	public static PopEquipUpgrade New(CAUO_Item_Equip eq)
	{
		// The popup is parented under CAPlay.trans and filled by Init before it is brought forward
		// and returned.
		PopEquipUpgrade rlt = GMonoBehaviour.New<PopEquipUpgrade>(PREFAB, CAPlay.trans);
		rlt.Init(eq);
		GNGUI.BringForward(rlt, true);
		return rlt;
	}

	/// <summary>
	/// 削除する時
	/// </summary>
	/// <param name="evtm">event管理者</param>
	public override void Dispose(EventManager evtm = null)
	{
		// Clearing _equip after the base dispose makes the pending price callback and SetUI return
		// at their null checks if a reply arrives late.
		base.Dispose(evtm);
		_equip			= null;
		_need_material	= null;
	}

	/// <summary>
	/// 初期化する時
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		eventManager.AddEventListener(btn_close, EVENT_CLICK, delegate(GEvent ev)
		{
			// スルーよ單純Dispose
			Dispose();
		});

		// 必要な電球使用ボタン
		eventManager.AddEventListener(btn_use_sphere, EVENT_CLICK, OnClickUseSphere);
		// 必要なアイテム使用ボタン
		eventManager.AddEventListener(btn_use_material, EVENT_CLICK, OnClickUseMaterial);
		// 必要機器使用ボタン
		eventManager.AddEventListener(btn_use_equip, EVENT_CLICK, OnClickUseEquip);
	}

	/// <summary>
	/// 初期化する
	/// </summary>
	/// <param name="eq">品質アップ対象機器情報</param>
	private void Init(CAUO_Item_Equip eq)
	{
		// _equip must be set before the request is sent, because the reply callback and SetUI both
		// stop when it is null.
		_equip	= eq;

		// All three buttons stay hidden until the price reply arrives, so none can be pressed
		// before _need_sphere and _need_material are filled.
		GUnity	.ActiveOff(		btn_use_sphere);		// 電球使用ボタン
		GUnity	.ActiveOff(		btn_use_material);		// 素材使用ボタン
		GUnity	.ActiveOff(		btn_use_equip);			// 機器使用ボタン

		// ユーザー情報要求
		CAPlay.net.Req_Item_Equip_Enhance_Price(eq.Id, eq.Quality).
			Add(delegate(CAWebResult wrlt)
				{
					if (this.isDisposed) return;
					// isDisposed and a null _equip both mean the popup was closed while the
					// request was in flight.
					if (this._equip == null) return;

					// A failed request closes the popup with no message from this code.
					if (wrlt.CheckError()) { this.Dispose(); return; }

					// b is set to true only on the path that calls SetUI; every other path ends in
					// the toast and dispose.
					bool	b = false;
					JObject	oup = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.ITEM_ENHANCE_BEFORE));
					if (GJSConvert.Has(oup, "Sphere"))	// お玉情報があればよければ
					{
						// お玉情報
						int	ipoint	= GJSConvert.ToInt32(oup, "Sphere");

						// A sphere cost of zero or less, or a missing "Sphere" key, counts as
						// "cannot upgrade".
						if (ipoint > 0)	// お玉情報があれば
						{
							// 必要な素材情報
							List<CATIDCount>	ltc	= GJSConvert.Has(oup, "Materials")
								? CATIDCount.ParseJObject(GJSConvert.GetObject(oup, "Materials"))
								: new List<CATIDCount>();

							// 品質表示文字列
							string	s_q = CAUO_Item_Equipable.GetQulityText(_equip.Quality);
							// あっしょ品質テキスト設定されていることをが
							if (string.IsNullOrEmpty(s_q) == false)
							{
								// ゆくA品質進行再更新アルファ値
								string	s_heavy	= string.Format("{0:x2}", 100 + 15 * _equip.Quality);
								// 品質一軒色変えて
								s_q = string.Format(" [{0}{0}{0}]({1})[-]", s_heavy, s_q);
							}

							// 設定する
							this.SetUI(
								CAText.Get("TITLE_EQUIP_QUALUP"),
								CAText.Get("MSG_EQUIP_QUALUP", _equip.Name, s_q),
								ipoint,
								ltc.ToArray());

							b = true;
						}
					}

					if (b == false)
					{
						CAToast.New(CAText.Get("MSG_EQUIP_CANNOT_QUALUP"), 240);
						this.Dispose();
					}
				});
	}

	/// <summary>
	/// UI設定する
	/// </summary>
	public void SetUI(string s_title, string s_text, int i_sphere, CATIDCount[] arr_tc)
	{
		// The check guards against calls made after disposal.
		if (_equip == null) return;

		// 資料選別
		_need_sphere	= i_sphere;
		_need_material	= arr_tc;

		// 电球为使用できるのか
		GUnity.SetActive(btn_use_sphere, _need_sphere > 0);

		// 標題設定する
		GNGUI.SetText(lb_title, s_title);
		// テキスト設定する
		GNGUI.SetText(lb_text , s_text);
		// ラベル必要電球個数設定する
		GNGUI.SetText(lb_sphere_need, i_sphere);
		// ラベルに保有電球個数設定する
		GNGUI.SetText(lb_sphere_have, "/" + CAPlay.user.Sphere);

		// ホームを求めて素材個数獲得する
		CAHaven	h = CAPlay.view_haven;
		// Only the first entry of the material list is shown, and the material button turns on
		// only when a view haven exists and the list is non-empty.
		if (h != null && _need_material != null && _need_material.Length > 0)
		{
			// はもとけしわすれ・・物資IndexからのみためたIndex0
			CATIDCount	tc	= _need_material[0];
			CACFG_Item		ta	= CACFG.GetConfigItem(tc.tid);
			// With no config for the tid, the name and thumbnail keep whatever the prefab shows,
			// but the counts are still set.
			if (ta != null)
			{
				// 標題設定する
				GNGUI.SetText	(lb_material_name	,  ta.Name);
				// イメージ変更する
				CAPlay.rsc.SetTextureFullPath(tx_material,  ta.ImgPathThumb);
			}
			// ホームがもの個数獲得する
			int	i_have	= h.GetItemCount(tc.tid, false);

			// ラベル必要素材個数設定する
			GNGUI.SetText(lb_material_need, Math.Max(tc.count, 0));
			// ラベル保有素材個数設定する
			GNGUI.SetText(lb_material_have, "/" + i_have);

			// 素材ボタン許容
			GUnity.ActiveOn(btn_use_material);
		}
		else
		{
			// 素材ボタン禁止
			GUnity.ActiveOff(btn_use_material);
		}

		// イメージ変更する
		CAPlay.rsc.SetTextureFullPath(tx_equip, _equip.config.ImgPathThumb);

		// ホームがもの個数獲得する
		int	i_equip	= 0;
		// Candidates come from the currently viewed haven; with no haven the count stays 0, and
		// the equipment button is shown even then.
		if (h != null) i_equip = h.GetItemEquipsForEnhance(_equip).Count;
		// ラベル保有機器個数設定する
		GNGUI.SetText(lb_equip_have, i_equip);
		GUnity.ActiveOn(btn_use_equip);

		// 素材使用ボタンが禁止ある時
		if (GUnity.GetActive(btn_use_material) == false)
		{
			// 電球使用ボタン機器使用ボタン間隔水値調整する
			GUnity.SetX(btn_use_sphere	, -150f);
			// Without the material button the other two are spread to x = -150 and 150; otherwise
			// their prefab positions are kept.
			GUnity.SetX(btn_use_equip	,  150f);
		}
	}

	/// <summary>
	/// ボタンは必要素材使用クリックするような
	/// </summary>
	private void OnClickUseMaterial(GEvent	evt)
	{
		if (_equip == null) return;

		// ホーム情報
		CAHaven	h	= CAPlay.GetHaven(_equip.Id_Haven);
		// These handlers look up the haven that owns the equipment through Id_Haven, not the
		// viewed haven used by SetUI for the counts.
		if (h == null) return;

		// 素材充足判定
		if (h.CheckCondition(this._need_material) == false)
		{
			// ポップ業個数足りない
			new CAPopFactory(
				CAText.Get("TITLE_NOT_ENOUGH_ITEMS"), null
			)	.AddIconsTIDCount(this._need_material)
				.EndWithAlert();
			// The alert lists every required material, not just the first one shown in the labels.
			return;
		}
	}

	/// <summary>
	/// ボタンは必要機器使用クリックするような
	/// </summary>
	private void OnClickUseEquip(GEvent	evt)
	{
		if (_equip == null) return;

		// ホーム情報
		CAHaven	h	= CAPlay.GetHaven(_equip.Id_Haven);
		if (h == null) return;

		// 必要機器リスト位獲得する
		List<CAUO_Item_Equip>	ltu	= h.GetItemEquipsForEnhance(_equip);

		// アイテム選択業開く
		PopSelectorItem	pop	= PopSelectorItem.New(CAText.Get("TITLE_EQUIP_QUALUP_SELECT_EQUIP"));
		pop.Init();
		pop.isUseSubButtonContext	= false;
		pop.isSelectWithDoubleClick	= true;
		// Candidates are the same GetItemEquipsForEnhance list used for the count label, and a
		// double click picks one.
		pop.RefreshByList(ltu);

		// 削除時に執行ため
		eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
		// 決定した時やった時
		eventManager.AddEventListener(pop, "OnSelectItem", delegate(GEvent	ev)
		{
			// 選択した代物获取
			CAUO_Item	uo	= ev.GetValue<CAUO_Item>();
			// A pick that is not equipment is ignored and leaves the selector open.
			if (uo == null || uo is CAUO_Item_Equip == false) return;

			// 選択中画面閉鎖する
			ev.DisposeCurrentTarget();

			// 通信する
			CAPlay.net.
				Req_Item_Equip_Enhance_Run_Equip(_equip.Id, uo.Id).
					Add(OnRecvResult);
		});
	}

	/// <summary>
	/// ボタンは必要電球使用クリックするような
	/// </summary>
	private void OnClickUseSphere(GEvent	evt)
	{
		if (_equip == null) return;

		// A true result from CheckCash stops the flow before any confirmation appears.
		if (CAUIUtil.CheckCash(this._need_sphere)) return;

		PopBasic	pop2	= PopBasic.Confirm(null, CAText.Get("CONFIRM_EQUIP_QUALUP_SPHERE", this._need_sphere));
		// The cash request is sent only on "OnYes" and passes the quality the equipment has now.
		pop2.addEventListener("OnYes", delegate(GEvent evt_yes)
		{
			// 通信する
			CAPlay.net.Req_Item_Equip_Enhance_Run_Cash(_equip.Id, _equip.Quality).Add(OnRecvResult);
		});
	}

	/// <summary>
	/// 通信から基本連絡あった時
	/// </summary>
	/// <param name="wrlt">通信結果</param>
	private void OnRecvResult(CAWebResult wrlt)
	{
		// 結果チェックする
		if (wrlt.CheckError()) return;
		
		// The registered equipment comes under the ION_WEAR_ITEM code and may arrive as an object
		// or an array.
		JToken	jtok = GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.ION_WEAR_ITEM));	// 登録した機器情報

		if (jtok != null)
		{
			JObject	oup = null;
			if (jtok.Type == JTokenType.Object)
			{
				oup = (JObject)jtok;
			}
			else if (jtok.Type == JTokenType.Array)	// 配列形式あれば
			{
				JArray	jarr = (JArray)jtok;
				// An empty array leaves oup null, so the TID lookup gets nothing to read.
				if (jarr.Count > 0)
				{
					oup = GJSConvert.GetObject(jarr[0]);
				}
			}

			// TID取得
			string	s_tid = GJSConvert.To<string>(oup, "Tid", ' ');

			// 結果の機器作る
			CAUO_Item_Equip	eq_new	= CAUO_Item_Equip.New(s_tid);
			// If no equipment can be built from the TID, no result popup opens, but this popup is
			// still disposed.
			if (eq_new != null)
			{
				eq_new.SetFromServerJS(oup, null);

				// 保有している同じ機器取得する
				CAUO_Item	uo	= _equip;		// 応答で保有の方は新しく登録されるので、開いた時の機器
				// The item captured when the popup opened serves as the "before" side, since the
				// reply describes the newly registered item.
				if (uo != null && uo is CAUO_Item_Equip)
				{
					// 結果成果表示する
					PopEquipUpgradeResult.New((CAUO_Item_Equip)uo, eq_new);
				}
			}
		}

		// Reached on every non-error reply; an error reply returns earlier and leaves the popup
		// open.
		Dispose();
	}
}
