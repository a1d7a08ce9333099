/*
 * Reads a requirement set from server JSON: material tid counts, refined and raw resource sets,
 * nyang, food and sphere amounts, and required tids.
 */
using System.Collections.Generic;

using CaGameLib;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CA;
using Zenbenia.Json;
using Zenbenia;

namespace CA.ServerData
{
	public class CASD_Require
	{
		public List<CATIDCount> Materials;
		public CAResourceSet rsc;			// Refined.
		public CAResourceSet rsc_raw;		// Raw
		public long Nyang;					// 이용시 목록 보여줄 때 이용하자 (no 실제 체크 기능)
		public long Food;					// 이용시 목록 보여줄 때 이용하자
		public long Sphere;					// 이용시 목록 보여줄 때 이용하자
		public CATIDCount[] Requires;

		public CASD_Require( JToken tk )
		{
			Materials = CATIDCount.ParseJObject( GJSConvert.GetObject(tk, "Materials") );
			rsc = CAResourceSet.NewFromJson( GJSConvert.GetToken(GJSConvert.GetObject(tk, "Resource"), "Refined") );
			rsc_raw = CAResourceSet.NewFromJson( GJSConvert.GetToken(GJSConvert.GetObject(tk, "Resource"), "Raw") );
			GJSConvert.To( ref Nyang, tk, "Nyang", true );
			GJSConvert.To( ref Food, tk, "Food", true );
			GJSConvert.To( ref Sphere, tk, "Sphere", true );
			// Each tid becomes a requirement with count 1, so ["t1","t2"] yields two entries; a
			// missing list yields an empty array, never null.
			string[] r = GJSConvert.ToStringArray( tk, "Tids", ' ' );
			int c = r != null ? r.Length : 0;
			Requires = new CATIDCount[ c ];
			for(int i = 0; i < c; i++ )
				Requires[ i ] = new CATIDCount( r[i], 1 );
		}
	}
}
