/*
 * One ship in the battle replay. Init copies id, hp, name and configs from a battle record entry,
 * and the ship's viewer is built only when CreateView is called. Hit points are held in an
 * AnimateInt, and Update rewrites the hp label whenever its animated value advances.
 */
using Zenbenia.Unity;
using CaGameLib;
using CA.ServerData;
using Zenbenia.Util;
using UnityEngine;

namespace CA.UI.World {
	public class CAShipInBattle : GMonoBehaviour {
		private const string PREFAB = "Scenes/World/war/CAShipInBattle";
		public GameObject go_ship;
		public UILabel lb_name;
		public UILabel lb_hp;
		public CACFG_Ship config_ship;
		public CACFG_Item_Canon config_cannon;
		[HideInInspector]public CAShipViewer view;
		public long Id{get;private set;}
		public int hp{
			get{
				return _hp != null ? _hp.value : 0;
			}
			set{
				_hp.value = value;
			}
		}
		private AnimateInt _hp = new AnimateInt(0.05, 1);
		private CAShipInBattle() {
		}
		public static CAShipInBattle New(CASD_ShipBattleRecord.Ship dt, bool bReverse, Transform parent) {
			var o = New<CAShipInBattle>(PREFAB, parent);
			o.Init(dt, bReverse);
			return o;
		}
		public override void Update () {
			base.Update ();
			if(_hp != null && _hp.Update()) {
				GNGUI.SetText(lb_hp, _hp.value_display);
			}
		}
		public void Init(CASD_ShipBattleRecord.Ship dt, bool bReverse) {
			if(dt == null) return;
			Id = dt.Id;
			hp = dt != null ? dt.hp : 0;
			GNGUI.SetText(lb_name, dt.Name);
			config_ship = dt.ship;
			config_cannon = dt.canon;
			// Mirrors the ship horizontally by negating its x scale; the battle player passes true
			// for invader ships.
			if(bReverse) go_ship.SetScaleX(go_ship.scaleX() * -1);
		}
		public void CreateView() {
			var sv = CAShipViewer.New(go_ship.transform);
			sv.InitForUI();
			sv.SetShip(config_ship, config_cannon);
			view = sv;
		}
	}
}
