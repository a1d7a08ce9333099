/*
 * Loads cannon item rows from the "item_canon" JSON node, adding ship types, attack and defense
 * values, cannon stats and a link to a cannon graphic row. The constructor resolves that graphic
 * through CACFG_Grp_Ship_Cannon.Get, which returns null while its table is unset. So the graphic
 * table has to be initialised before this one, or grp_cannon stays null.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;
using CaGameLib;
using CA.Graphic;

namespace CA
{
	public class CACFG_Item_Canon : CACFG_Item
	{
		public static CACFG_Table_Item_Canon	table;
		public const string TID_HEAD = "CN";
		public readonly CONSTANT.SHIP_TYPE[]	ShipType;
		public readonly int		Atk;						// 선제 공격에 대응하기 위해 기본 Def/Atk를 구분
		public readonly int		Def;
		public readonly int		CannonAtk;					// 함포 평타
		public readonly int		CannonCd;					// 0 = 무제한 공격
		public readonly CONSTANT.ATTACK_TYPE	CannonType;
		public readonly CACFG_Grp_Ship_Cannon	grp_cannon;

		public CACFG_Item_Canon(JToken tx) : base(tx)
		{
			config_type = CACFG.Type.item_canon;
			this._IsUser = false;
			// A max stack count of 0 is raised to 1.
			if ( 0 == _MaxStackCount ) this._MaxStackCount = 1;

			int[] arr = null;
			GJSConvert.ToArray(ref arr, tx, "ShipType&", true, '&');
			if (null != arr)
			{
				ShipType = new CONSTANT.SHIP_TYPE[ arr.Length ];
				// Each int is narrowed to a byte before the enum cast, so the low eight bits
				// decide the value; for example 257 becomes 1.
				for (int i=0; i<arr.Length; ++i) ShipType[i] = (CONSTANT.SHIP_TYPE)((byte)arr[i]);
			}
			else ShipType = new CONSTANT.SHIP_TYPE[0];
			GJSConvert.To(ref Atk, tx, "Atk", true);
			GJSConvert.To(ref Def, tx, "Def", true);
			GJSConvert.To(ref CannonAtk, tx, "CannonAtk", true);
			GJSConvert.To(ref CannonCd, tx, "CannonCd", true);
			GJSConvert.ToEnum<CONSTANT.ATTACK_TYPE>(ref CannonType, tx, "CannonType", true);

			grp_cannon = CACFG_Grp_Ship_Cannon.Get(GJSConvert.ToInt64(tx, "_CdGrpCannon"));
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Item_Canon();
			table.Init( root );
		}
		public static CACFG_Item_Canon Get(string tID
		)
		{
			return null == table ? null : table.GetRow(tID);
		}
		public bool		hasShipType		{get{return null != ShipType && 0 < ShipType.Length;}}

		public class CACFG_Table_Item_Canon : GJSTable<CACFG_Item_Canon, string>
		{
			public CACFG_Table_Item_Canon() {}
			public override string				DEFINE_NODE_NAME() { return "item_canon"; }
			public override CACFG_Item_Canon	CreateRow(JToken tx) { return new CACFG_Item_Canon(tx); }
		}
	}
}
