/*
 * Decodes a PvP ship battle record from server JSON into three lists: the ships taking part, the
 * damage history round by round and the final ship states. New first checks that the ship and
 * history arrays exist and returns null if either is missing; then Parse fills a fresh record.
 * Damage and Result entries are read from positional JSON arrays.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CaGameLib;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Util;


using CA;
using static CA.CACFG;
namespace CA.ServerData
{
	public class CASD_ShipBattleRecord
	{
		public class Ship
		{
			public long Id;
			public string Name;
			public int hp;
			public CACFG_Ship ship;
			public CACFG_Item_Canon canon;
			public bool isInvader;

			public Ship(JToken jt)
			{
				GJSConvert.To( ref Id, jt, "Id", true );
				GJSConvert.To( ref Name, jt, "Name", true );
				GJSConvert.To( ref hp, jt, "Hp", true );

				string sTidShipData = GJSConvert.ToString(jt, "Tid");
				ship = CACFG_Ship.Get( sTidShipData );

				string sTidCanon = GJSConvert.ToString(jt, "CanonTid");

				this.canon = CACFG_Item_Canon.Get(sTidCanon);
				// Any positive "Team" value marks the ship as an invader, and 0 or negative does
				// not.
				this.isInvader = GJSConvert.ToInt32(jt, "Team") > 0;
			}
		}

		public class Damage
		{
			public int round;
			public bool isInvader;
			public long Id_ship_atk;
			public long Id_ship_def;
			public int damage;
			public int hp_remain;
			public Damage(JToken jr)
			{
				if (jr == null)
					return;
				// A null or non-array token leaves every field at its default.
				if (jr.Type != JTokenType.Array)
					return;
				// The positions are [round, team, attacking ship id, defending ship id, damage,
				// remaining hp]. Entries past the array's end keep their defaults, so [3, 1, 10,
				// 20] gives no damage or hp.
				JArray ar = (JArray)jr;
				if (ar.Count > 0)
					round = GJSConvert.To<int>(ar[0]);
				if (ar.Count > 1)
					isInvader = GJSConvert.To<int>(ar[1]) > 0;
				if (ar.Count > 2)
					Id_ship_atk = GJSConvert.To<long>(ar[2]);
				if (ar.Count > 3)
					Id_ship_def = GJSConvert.To<long>(ar[3]);
				if (ar.Count > 4)
					damage = GJSConvert.To<int>(ar[4]);
				if (ar.Count > 5)
					hp_remain = GJSConvert.To<int>(ar[5]);
			}
		}

		public class Result
		{
			public bool isInvader;
			public long Id_ship;
			public int hp_remain;
			public Result(JToken jr)
			{
				if (jr == null)
					return;
				if (jr.Type != JTokenType.Array)
					return;
				// The positions are [team, ship id, remaining hp], each read only if the array
				// reaches it.
				JArray ar = (JArray)jr;
				if (ar.Count > 0)
					isInvader = GJSConvert.To<int>(ar[0]) > 0;
				if (ar.Count > 1)
					Id_ship = GJSConvert.To<long>(ar[1]);
				if (ar.Count > 2)
					hp_remain = GJSConvert.To<int>(ar[2]);
			}
		}

		public CASD_ShipBattleRecord()
		{
		}

		public static CASD_ShipBattleRecord New( JToken jt )
		{
			JArray jShip = GJSConvert.GetArray( jt, GString.EnumToString( CONSTANT.PACKET_CODE.PC_PVP_JOIN_PARTY_SHIP_LIST) );
			if( jShip == null )
				return null;
			JArray jHistory = GJSConvert.GetArray( jt, GString.EnumToString( CONSTANT.PACKET_CODE.PC_PVP_JOIN_PARTY_HISTORY_LIST) );
			if( jHistory == null )
				return null;
			CASD_ShipBattleRecord record = new CASD_ShipBattleRecord();
			record.Parse( jt );
			return record;
		}

		public bool Parse( JToken jt  )
		{
			// Ships are added before the history check, so a missing history returns false with
			// the ship list already filled. The lists are appended to and never cleared, so
			// parsing twice into one record duplicates entries.
			JArray jShip = GJSConvert.GetArray( jt, GString.EnumToString( CONSTANT.PACKET_CODE.PC_PVP_JOIN_PARTY_SHIP_LIST) );
			if( jShip == null )
				return false;
			for(int i = 0, c = jShip.Count; i < c; i++)
				ships.Add( new Ship( jShip[ i ] ) );

			JArray jHistory = GJSConvert.GetArray( jt, GString.EnumToString( CONSTANT.PACKET_CODE.PC_PVP_JOIN_PARTY_HISTORY_LIST) );
			if( jHistory == null )
				return false;
			for(int i = 0, c = jHistory.Count; i < c; i++)
				history.Add( new Damage( jHistory[ i ] ) );

			// The final ship list is optional; without it Parse still returns true, with last
			// empty.
			JArray jlast = GJSConvert.GetArray( jt, GString.EnumToString( CONSTANT.PACKET_CODE.PC_PVP_JOIN_PARTY_FIANL_SHIP_LIST) );
			if( jlast != null )
			for(int i = 0, c = jlast.Count; i < c; i++)
				last.Add( new Result( jlast[ i ] ) );
			return true;
		}

		public List<Ship> ships = new List<Ship>();
		public List<Damage> history = new List<Damage>();
		public List<Result> last = new List<Result>();
	}
}
