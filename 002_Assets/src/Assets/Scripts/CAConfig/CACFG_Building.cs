/*
 * Loads building configuration rows from the "building" JSON node and exposes values derived from
 * them, such as floor area, workability, finance level, medical slots and UI positions. InitClass
 * must run before Get. UpdateSubOptions then links each building to its source item through
 * CACFG_Item.GetBuildLinked. The four generic Value arrays are read through GetBuildValue, which
 * returns 0 for any missing array or index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;

namespace CA
{
	public class CACFG_Building : CACFG_Object
	{
		public static CACFG_Table_Building	table;
		public const string TID_HEAD = "BD";
		public const int	MEDIC_PER_HOSPITAL = 4;

		public readonly string	TgroupString;
		public readonly BUILD_TGROUP	Tgroup;
		public readonly bool	isWorkable;
		public readonly int		Lv;
		public readonly int		Size;
		public readonly int		SizeFloor;
		public readonly int		Hp;
		public readonly int		UseFood;
		public readonly int		MaxWeight;
		public readonly int[]	Value1;				// 건물별 유동적으로 사용
		public readonly int[]	Value2;
		public readonly int[]	Value3;
		public readonly int[]	Value4;
		public readonly bool	UseManager;
		public readonly bool	IsWonder;
		public readonly string	Desc2;				// 보조 설명
		public readonly Vector2	ImgPos;
		public readonly Rect	ButtonRect;
		public readonly int		UIPointY;
		public CACFG_Item		SourceItem{get; private set;}
		/// <summary>
		/// Only POST buildings have a finance level, taken from Value1[0]; any other group, or an
		/// empty Value1, gives 0.
		/// </summary>
		public int LvFinance { get { return BUILD_TGROUP.POST == Tgroup && Zenbenia.Util.GArray.Vaild(Value1) && Value1.Length>0 ? Value1[0] : 0; } }
		public bool isMedical { get { return BUILD_TGROUP.HOSPITAL == Tgroup; } }

		public string ImgPathBuild { get { return CAPath.GetPathFile(string.Format("/SimBuild/{0}.png", ImgName)); } }
		/// <summary>
		/// -1 means the slot count has not been computed yet; the getter then caches 0 for
		/// non-hospitals, or Value1[0] via GetBuildValue(1,0) for hospitals.
		/// </summary>
		int _SlotMedical = -1;
		public int SlotMedical
		{
			get
			{
				if (0 > _SlotMedical) _SlotMedical = isMedical ? GetBuildValue(1, 0) : 0;
				return _SlotMedical;
			}
		}

		public CACFG_Building(JToken tx) : base(tx)
		{
			config_type = CACFG.Type.building;
			TgroupString = GJSConvert.ToString(tx, "Tgroup");
			Tgroup = CAG.GetBuildTgroup(TgroupString);
			// Array.IndexOf returns -1 when the group is not listed in CAG.BUILD_TGROUP_WORKABLE,
			// so only listed groups are workable.
			isWorkable = 0 <= Array.IndexOf(CAG.BUILD_TGROUP_WORKABLE, Tgroup);
			GJSConvert.To(ref Lv, tx, "Lv", true);
			GJSConvert.To(ref Size, tx, "Size", true);
			// For example, Size 3 gives SizeFloor 9.
			SizeFloor = Size*Size;
			GJSConvert.To(ref Hp, tx, "Hp", true);
			GJSConvert.To(ref UseFood, tx, "UseFood", true);
			GJSConvert.To(ref MaxWeight, tx, "MaxWeight", true);
			// Each Value field is a '&'-joined list that StringToInt32Array turns into ints.
			Value1 = (GJSConvert.ToString(tx, "Value1")).Trim().StringToInt32Array('&');
			Value2 = (GJSConvert.ToString(tx, "Value2")).Trim().StringToInt32Array('&');
			Value3 = (GJSConvert.ToString(tx, "Value3")).Trim().StringToInt32Array('&');
			Value4 = (GJSConvert.ToString(tx, "Value4")).Trim().StringToInt32Array('&');
			GJSConvert.To(ref UseManager, tx, "UseManager", true);
			GJSConvert.To(ref IsWonder, tx, "IsWonder", true);
			GJSConvert.To(ref Desc2, tx, "Desc2", true);

			int[] imgPos = GJSConvert.ToIntArray(tx, "ImgPos", ',');
			// Resize pads a short array with zeros, and turns a null array into zeros, so both
			// indexes stay in range; for example "5" gives (5,0).
			Array.Resize<int>(ref imgPos, 2);
			ImgPos = new Vector2(imgPos[0], imgPos[1]);

			int[] buttonPos = GJSConvert.ToIntArray(tx, "ButtonRect", ',');
			Array.Resize<int>(ref buttonPos, 4);
			// Reads two corners x1,y1,x2,y2, with width and height taken as absolute differences;
			// for example 10,20,50,60 gives Rect(10,20,40,40). The position is always the first
			// corner.
			ButtonRect = new Rect(buttonPos[0], buttonPos[1], Math.Abs(buttonPos[2] - buttonPos[0]) , Math.Abs( buttonPos[3] - buttonPos[1] ));
			GJSConvert.To(ref UIPointY, tx, "UIPointY", true);
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Building();
			table.Init( root );
		}
		public static CACFG_Building Get(string tID
		)
		{
			return null == table ? null : table.GetRow(tID);
		}

		/// <summary>
		/// Requires InitClass to have run, because table is used here without a null check.
		/// </summary>
		public static void UpdateSubOptions()
		{
			List<CACFG_Building> list = table.GetList();
			if (null == list) return ;

			for (int i=0, n=list.Count; i<n; ++i)
			{
				CACFG_Building bdg = list[i];
				bdg.SourceItem = CACFG_Item.GetBuildLinked(bdg.Tid);
			}
		}
		/// <summary>
		/// i_value_num selects Value1 through Value4. Any other number, a null array or an
		/// out-of-range index yields 0, which cannot be told apart from a stored zero.
		/// </summary>
		public int GetBuildValue(int i_value_num, int i_idx)
		{
			int[] arr = null;
			switch (i_value_num)
			{
			case 1: arr = Value1;	break;
			case 2: arr = Value2;	break;
			case 3: arr = Value3;	break;
			case 4: arr = Value4;	break;
			}
			if (null != arr && 0 <= i_idx && arr.Length > i_idx) return arr[i_idx];
			return 0;
		}
		public class CACFG_Table_Building : GJSTable<CACFG_Building, string>
		{
			public CACFG_Table_Building() {}
			public override string			DEFINE_NODE_NAME() { return "building"; }
			public override CACFG_Building	CreateRow(JToken tx) { return new CACFG_Building(tx); }
		}
	}
}
