/*
 * Replays a recorded ship battle round by round. Init puts invaders on the left field and
 * defenders on the right, keeps the damage history minus zero-damage entries, and starts round 1
 * after 60 frames. While a round is shown, each Update plays at most one invader and one defender
 * hit of that round and removes them from the history. OnEndRound relays out both sides and moves
 * on until the history is empty. The close button first skips to SetToEnd, which applies the
 * record's final hit points; a second press disposes the player.
 */
using System.Collections.Generic;
using System.Linq;
using CaGameLib;
using CA.ServerData;
using Zenbenia.Unity;
using Zenbenia.Util;
using UnityEngine;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.SpineUtil;
using Debug = UnityEngine.Debug;
using Zenbenia.Unity.Matrix;
using CA.UI.Talk;

namespace CA.UI.World {
	public class CAShipBattlePlayer : GMonoBehaviour{
		public const string PREFAB = "Scenes/World/war/CAShipBattlePlayer";
		private const float RATE_SHIP = 0.2f;
		private const float X_TERM = 160f;
		private const float Y_TERM = 130f;
		private const float X_ADD_TO_ODD = 25f;
		private const float Y_TERM_PER_X = -50f;
		private const int MAX_SHIP_DISPLAY = 49;
		public UIPanel pn_ui;
		public UITexture tx_repre_agent_l, tx_repre_agent_r;
		public GameObject go_eff_l, go_eff_r;
		public GameObject go_field_l, go_field_r;
		public CAButton btn_close;
		public UILabel lb_round;
		public UILabel lb_count_l, lb_destory_count_l;
		public UILabel lb_count_r, lb_destory_count_r;

		private CASD_ShipBattleRecord _record;
		private List<CASD_ShipBattleRecord.Damage> _history;
		private List<CAShipInBattle> _ships_left = new List<CAShipInBattle>();
		private List<CAShipInBattle> _ships_right = new List<CAShipInBattle>();
		/// <summary>
		/// Totals from the record, fixed after Init. The remaining counts come from the live lists,
		/// which shrink as Refresh drops sunk ships.
		/// </summary>
		private int _ship_count_left;
		private int _ship_count_right;
		private int _round, _damage_count_round;
		/// <summary>
		/// Frames to wait between hits; DisplayDamage sets it to 2, so a new pair of hits is shown
		/// every second frame.
		/// </summary>
		private int _round_frame_delay;
		private bool _isDisplayRound, _hasEnd;
		private int ship_count_remain_left{get{return _ships_left != null ? _ships_left.Count : 0;}}
		private int ship_count_remain_right{get{return _ships_right != null ? _ships_right.Count : 0;}}
		/// <summary>
		/// Caches spine data per effect key; Dispose sets it to null, so every use checks it first.
		/// </summary>
		private Dic<string, GSpineDataSet> _dic_eff = new Dic<string, GSpineDataSet>();
		public override void Dispose (EventManager evtm = null) {
			base.Dispose(evtm);
			_dic_eff = null;
		}
		public override void Awake () {
			base.Awake ();
			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
		}
		private void OnClickClose(GEvent evt) {
			if(_hasEnd) {
				Dispose();
				return;
			}
			Skip();
		}
		private CAShipInBattle GetShip(bool bIsInader, long l_Id_Ship) {
			// Invaders live in the left list. Refresh removes sunk ships, so looking them up
			// returns null.
			var sl = bIsInader ? _ships_left : _ships_right;
			if(sl == null) return null;
			return sl.Find(s => s.Id == l_Id_Ship);
		}
		public void Init(CASD_ShipBattleRecord sbr, CAHavenSimple hv_atk, CAHavenSimple hv_def) {
			GNGUI.SetText(lb_round, string.Empty);
			_record = sbr;
			if(_record == null) {
				 Dispose();
				return;
			}
			if(hv_atk != null && !string.IsNullOrEmpty(hv_atk.UserAgentTid)) {
				var a = CACFG_Agent.Get(hv_atk.UserAgentTid);
				if(a != null &&!string.IsNullOrEmpty(a.ImgPathThumb)) CAPlay.rsc.SetTextureFullPath(tx_repre_agent_l, a.ImgPathThumb);
			}
			if(hv_def != null && !string.IsNullOrEmpty(hv_def.UserAgentTid)) {
				var a = CACFG_Agent.Get(hv_def.UserAgentTid);
				if(a != null &&!string.IsNullOrEmpty(a.ImgPathThumb)) CAPlay.rsc.SetTextureFullPath(tx_repre_agent_r, a.ImgPathThumb);
			}
			CAPlay.snd.BGMStop(false,true);
			CAPlay.snd.BGMPlay("Mus/ost_06_firetown.mp3",1f);
			var lsL = _record.ships.FindAll(s => s.isInvader == true);
			_ship_count_left = lsL.Count;
			for(int i = 0, im = lsL.Count; i < im; i++) {
				if(lsL[i].ship == null) continue;
				var sh = CAShipInBattle.New(lsL[i], true, go_field_l.transform);
				sh.ActiveOff();
				_ships_left.Add(sh);
			}
			var lsR = _record.ships.FindAll(s => s.isInvader == false);
			_ship_count_right = lsR.Count;
			for(int i = 0, im = lsR.Count; i < im; i++) {
				if(lsR[i].ship == null) continue;
				var sh = CAShipInBattle.New(lsR[i], false, go_field_r.transform);
				sh.ActiveOff();
				_ships_right.Add(sh);
			}
			_history = _record.history.ToList();
			// Zero-damage entries are dropped so they neither animate nor count as hits in a
			// round.
			_history.RemoveAll (bd => bd.damage == 0);


			var stl = CAPlayConst.GetStrings("eff_ship_battle_die");
			if(stl != null) for(int i = 0, im = stl.Length; i < im; i++) {
				CAPlay.rsc.LoadSpineData(stl[i],"spine.atlas","spine.json");
			}
			stl = CAPlayConst.GetStrings("eff_ship_battle_dmg");
			if(stl != null) for(int i = 0, im = stl.Length; i < im; i++) {
				CAPlay.rsc.LoadSpineData(stl[i],"spine.atlas","spine.json");
			}
			// Snaps both layouts without animation before the fields slide in from x ±2304 to
			// ±256.
			Refresh(true, false);
			Refresh(false, false);
			RefreshCountTexts();
			GMotion.New(go_field_l, 30, false).SetFirst(GMotion.TYPE.x, -2304f).SetMotionX(-256f, 0.9f);
			GMotion.New(go_field_r, 30, false).SetFirst(GMotion.TYPE.x, 2304f).SetMotionX(256f, 0.9f);
			GDelayFunction.New(this, 60, ()=>{
				SetRound(1);
			});
		}
		public void RefreshCountTexts() {
			GNGUI.SetText(lb_count_l, ship_count_remain_left +"/"+_ship_count_left);
			GNGUI.SetText(lb_count_r, ship_count_remain_right+"/"+_ship_count_right);
			GNGUI.SetText(lb_destory_count_l, _ship_count_left - ship_count_remain_left);
			GNGUI.SetText(lb_destory_count_r, _ship_count_right - ship_count_remain_right);
		}
		private void Refresh(bool bLeft, bool bAnimate = true) {
			var _sl = bLeft ? _ships_left : _ships_right;
			var go = bLeft ? go_field_l : go_field_r;
			// Sunk ships fade out over 30 frames while being removed from the list, so they stop
			// counting as remaining.
			var ls0 = _sl.FindAll(s => s.hp <= 0);
			foreach(var s in ls0) {
				GMotion.RemoveAllMotion(s);
				GMotion.New(s, 30, true).SetMotionAlpha(0);
			}
			_sl.RemoveAll (s => s == null || s.hp <= 0);
			var io = _sl.Count;
			float sc = 1f;
			// The field shrinks as the fleet grows: up to 9 ships at scale 1, up to 25 at 0.6,
			// more at 0.45.
			if(io <= 9) {
			}else if(io <= 25){
				sc = 0.6f;
			}else{
				sc = 0.45f;
			}
			if(bAnimate) {
				GMotion.RemoveAllMotion(go);
				GMotion.New(go, 30, false).SetMotionScales(sc, 0);
			}else{
				GUnity.SetScales(go, sc);
			}
			for(int i = 0; i < io; i++) {
				if(i >= MAX_SHIP_DISPLAY) break;
				// Spiral cell to local position. With cell (1, 1) on the left, x = 160 + 25 for
				// the odd row = 185 and y = 130 + 50 = 180; on the right, y is 130 - 50 = 80.
				var gsp = GSpiral.GetPos(i, GSpiral.DIRECT.bottom, false);
				float x = (float)gsp.x * X_TERM;
				float y = (float)gsp.y * Y_TERM;
				if(System.Math.Abs(gsp.y) % 2 == 1) x += X_ADD_TO_ODD;
				y += gsp.x * (bLeft ? -Y_TERM_PER_X : Y_TERM_PER_X);
				var s = _sl[i];
				if(s == null) continue;
				s.ActiveOn();
				if(s.view == null) s.CreateView();
				if(bAnimate) {
					GMotion.RemoveAllMotion(s.view);
					GMotion.New(s, 15, false).SetMotionXY(x, y, RATE_SHIP);
				}else{
					s.SetXY(x, y);
				}
			}
		}
		private void SetRound(int i_round) {
			_round = i_round;
			_damage_count_round = 0;
			GNGUI.SetText(lb_round, "ROUND "+i_round);
			_isDisplayRound = true;
		}
		private void OnEndRound() {
			// An empty history means every hit has been shown, so the battle ends. Otherwise
			// rounds continue, even ones with no hits.
			if(_history == null || _history.Count <= 0) {
				SetToEnd();
				return;
			}
			Refresh(true);
			Refresh(false);
			RefreshCountTexts();
			GDelayFunction.New (this, 25, ()=>{
				SetRound(_round+1);
			});
		}
		public override void Update () {
			base.Update ();
			if( _isDisplayRound ) DisplayRound();

			// Keeps each effect layer at its field's scale, since hit effects are placed at a
			// ship's x and y.
			GUnity.SetScales(go_eff_l, GUnity.scaleX(go_field_l));
			GUnity.SetScales(go_eff_r, GUnity.scaleX(go_field_r));
		}
		private void DisplayRound() {
			if(_round_frame_delay > 0) _round_frame_delay--;
			if(_round_frame_delay > 0) return;
			var bda = _history == null ? null : _history.Find (h => h.round == _round && h.isInvader == true);
			var bdd = _history == null ? null : _history.Find (h => h.round == _round && h.isInvader == false);
			if(bda == null && bdd == null) {
				_isDisplayRound = false;
				// With no hits shown the round ends at once. Otherwise it waits 90 frames, leaving
				// room for the hit effects that start 30 frames after each shot.
				if(_damage_count_round <= 0) OnEndRound();
				else GDelayFunction.New(this,60 + 30,OnEndRound);
				return;
			}
			if(bda != null) DisplayDamage(bda);
			if(bdd != null) DisplayDamage(bdd);
		}
		private void DisplayDamage(CASD_ShipBattleRecord.Damage bd) {
			if(bd == null) return;
			// Removing the entry keeps DisplayRound from finding it again and lets OnEndRound see
			// when the history is empty.
			if(_history != null) _history.Remove(bd);
			_damage_count_round++;
			_round_frame_delay = 2;
			var sh_atk = GetShip(bd.isInvader, bd.Id_ship_atk);
			if(sh_atk != null && sh_atk.view != null) sh_atk.view.StartAniCannonShot();

			var sh_def = GetShip(!bd.isInvader, bd.Id_ship_def);
			if(sh_def != null && sh_def.view != null) {
				bool bDefIsInvader = !bd.isInvader;
				GDelayFunction.New (this, 30, ()=>{
					if(sh_def == null) return;
					// A hit that leaves 0 hp or less uses a die effect and other hits use a damage
					// effect, each chosen at random from its key.
					string strDmg = CAPlayConst.GetRandomString(bd.hp_remain <= 0 ? "eff_ship_battle_die" : "eff_ship_battle_dmg");
					string strSnd = CAPlayConst.GetRandomString("sfx_ship_battle_dmg");
					if(!string.IsNullOrEmpty(strDmg)) {
						GSpineDataSet sp = null;
						if(_dic_eff != null) _dic_eff.TryGetValue(strDmg, out sp);
						if(sp == null) {
							sp = CAPlay.rsc.LoadSpineData(strDmg,"spine.atlas","spine.json");
							if(_dic_eff != null) _dic_eff.Add(strDmg, sp);
						}
						var spsp = GSpine.New();
						spsp.gameObject.AddChildTo(bDefIsInvader ? go_eff_l : go_eff_r);
						eventManager.AddEventListener(spsp, "OnSpineInited",e=>{
							// Effects without an 'ef' animation are removed at once; the rest
							// remove themselves when their track completes.
							if(spsp.GetAni("ef") == null) spsp.Dispose(null);
						});
						eventManager.AddEventListener(spsp, "OnTrackComplete",e=>{
							spsp.Dispose(null);
						});
						spsp.InitFromData(sp, "ef");
						spsp.SetXY(sh_def.x, sh_def.y);
						spsp.SetScales(0.75f);
						spsp.SetZ(-2000f + sh_def.y);
					}
					if(!string.IsNullOrEmpty(strSnd)) {
						CAPlay.snd.SFXPlay(strSnd);
					}
					if(sh_def.view != null) {
						sh_def.view.SetXY(0, 0);
						GMotionVibrate.New(sh_def.view.gameObject, true, 50, 10).SetLast(0, 0);
					}
					// The new hp animates on the ship's label; the ship stays in the list until
					// the next Refresh.
					sh_def.hp = bd.hp_remain;
					if(sh_def.hp <= 0) GMotion.New(sh_def, 30, false).SetMotionAlpha(0);
				});
			}
		}
		private void Skip() {
			// The curtain is drawn 10000 depth levels higher, starts at x 1154, slides to 0 and
			// later out to -1154. The end state is set 15 frames in.
			var curtain = New<CATalkCurtain>("UICommon/Talk/CATalkCurtain", pn_ui.transform, null);
			GNGUI.AddDepth(curtain.gameObject, 10000);
			GUnity.ActiveOff(go_eff_l);
			GUnity.ActiveOff(go_eff_r);

			const float F = 1154f;
			curtain.SetX(F);
			var gm2 = GMotion.New(curtain, 85, false).SetMotionX(0, -0.9f,0,15);
			gm2.SetMotionX(-F, -0.9f,70,15);
			GDelayFunction.New(this, 15, SetToEnd);
		}
		private void SetToEnd() {
			_hasEnd = true;
			GUnity.ActiveOff(lb_round);
			// Shows the highest round still in the history, or the current one if none is left.
			// SetRound's display flag is cleared right after, so no more hits play.
			var nx = _history != null && _history.Count > 0 ? _history.Max(h => h.round) : _round;
			SetRound(nx);
			_isDisplayRound = false;
			if(btn_close != null) btn_close.SetButtonText(CAText.Get("TEXT_NEXT"));
			if(_record == null || _record.last == null) return;
			// Applies each ship's final hp from the record, then Refresh fades out every ship that
			// ended sunk.
			foreach(var rlt in _record.last) {
				var sh = GetShip(rlt.isInvader, rlt.Id_ship);
				if(sh == null) continue;
				sh.hp = rlt.hp_remain;
			}
			Refresh(true);
			Refresh(false);
			RefreshCountTexts();
		}
	}
}
