/*
 * Defines small config value types shared by the game's data tables: a seven-slot elemental stat
 * record, tid/id pairs, and tid/count pairs that can be merged and parsed from JSON objects or
 * delimited strings. It also has a requirement row built from those parsers and a formula node
 * that substitutes a shared quality value. When pair lists are merged, input entries are matched
 * by key and cloned before they are added. Counts of entries already in the result list are
 * changed in place. Formula nodes share one options object across their whole child tree, so a
 * single quality setting feeds every sub-node.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenbenia.Util;

namespace CA
{
	public class CAStatAttrdef
	{
		/// <summary>
		/// Builds a record from an array whose index i fills slot i; a null array leaves every slot
		/// at zero.
		/// </summary>
		static public CAStatAttrdef New( int[] arr )
		{
			CAStatAttrdef rlt = new CAStatAttrdef();
			rlt.Parse( arr );
			return rlt;
		}
		
		/// <summary>
		/// Returns a new record holding the slot-by-slot sums, and neither input is modified. For
		/// example, strike 3 plus strike 4 gives strike 7.
		/// </summary>
		static public CAStatAttrdef Combine( CAStatAttrdef a1, CAStatAttrdef a2 )
		{
			CAStatAttrdef a = new CAStatAttrdef();
			a.s0_strike 		+= a1.s0_strike;
			a.s1_slash 			+= a1.s1_slash;
			a.s2_fire 			+= a1.s2_fire;
			a.s3_ice 			+= a1.s3_ice;
			a.s4_lightning 		+= a1.s4_lightning;
			a.s5_divine 		+= a1.s5_divine;
			a.s6_dark 			+= a1.s6_dark;
			a.s0_strike 		+= a2.s0_strike;
			a.s1_slash 			+= a2.s1_slash;
			a.s2_fire 			+= a2.s2_fire;
			a.s3_ice 			+= a2.s3_ice;
			a.s4_lightning 		+= a2.s4_lightning;
			a.s5_divine 		+= a2.s5_divine;
			a.s6_dark 			+= a2.s6_dark;
			return a;
		}
		
		/// <summary>
		/// Number of slots, matching the indices 0 to 6 that SetAt and GetAt accept.
		/// </summary>
		public const int MAX_COUNT				= 7;
		
		public int s0_strike;
		public int s1_slash;
		public int s2_fire;
		public int s3_ice;
		public int s4_lightning;
		public int s5_divine;
		public int s6_dark;
		
		/// <summary>
		/// Overwrites slots in index order. An array shorter than seven leaves the later slots
		/// unchanged, and entries past index 6 fall through SetAt with no effect.
		/// </summary>
		public void Parse( int[] arr )
		{
			if( arr == null ) return;
			for( int i = 0; i < arr.Length; i ++ )
			{
				SetAt( i, arr[i] );
			}
		}
		
		public void SetAt( int idx, int v )
		{
			switch( idx )
			{
			case 0: s0_strike = v; break;
			case 1: s1_slash = v; break;
			case 2: s2_fire = v; break;
			case 3: s3_ice = v; break;
			case 4: s4_lightning = v; break;
			case 5: s5_divine = v; break;
			case 6: s6_dark = v; break;
			}
		}
		/// <summary>
		/// An index outside 0 to 6 reads as 0 instead of throwing.
		/// </summary>
		public int GetAt( int idx )
		{
			switch( idx )
			{
			case 0:		return s0_strike;
			case 1:		return s1_slash;
			case 2:		return s2_fire;
			case 3:		return s3_ice;
			case 4:		return s4_lightning;
			case 5:		return s5_divine;
			case 6:		return s6_dark;
			default:	return 0;
			}
		}
	}
	
	public class CATIDID
	{
		public CATIDID( string s_tID, long l_id )
		{
			tid = s_tID;
			id = l_id;
		}
		
		/// <summary>
		/// Each key's value is split on spaces into longs, and one pair is produced per id, so
		/// {"A":"1 2"} yields (A,1) and (A,2). A null object gives an empty list.
		/// </summary>
		static public List<CATIDID> ParseJObject( Newtonsoft.Json.Linq.JObject jo_list )
		{
			if( jo_list == null )
				return new List<CATIDID>();
			List<CATIDID> rlt = new List<CATIDID>();
			foreach( var pair in jo_list )
			{
				string key = pair.Key;
				long[] id_arr = Zenbenia.Json.GJSConvert.ToInt64Array( pair.Value, ' ' );
				if( id_arr != null )
				foreach( long l_t in id_arr )
				{
					rlt.Add( new CATIDID( key, l_t ) );
				}
			}
			return rlt;
		}
		
		/// <summary>
		/// Merges both lists into rlt without duplicate (tid, id) pairs, cloning each new entry.
		/// When rlt is one of the inputs, that input is skipped because its entries are already
		/// there. Duplicates inside a1 or a2 are also collapsed, and entries already in a supplied
		/// rlt are kept.
		/// </summary>
		static public List<CATIDID> CombineList( List<CATIDID> a1, List<CATIDID> a2, List<CATIDID> rlt = null )
		{
			if( rlt == null )
			{
				rlt = new List<CATIDID>();
			}
			if( rlt != a1 && a1 != null )
			{
				for( int i = 0, max = a1.Count; i < max; i ++ )
				{
					CATIDID ct = a1[i];
					var find = rlt.Find( (ctt)=>
					{
						return ctt.tid == ct.tid && ctt.id == ct.id;
					});
					if( find == null )
					{
						rlt.Add( ct.Clone() );
					}
				}
			}
			if( rlt != a2 && a2 != null )
			{
				for( int i = 0, max = a2.Count; i < max; i ++ )
				{
					CATIDID ct = a2[i];
					var find = rlt.Find( (ctt)=>
					{
						return ctt.tid == ct.tid && ctt.id == ct.id;
					});
					if( find == null )
					{
						rlt.Add( ct.Clone() );
					}
				}
			}
			return rlt;
		}
		
		/// <summary>
		/// Counts, per tid, the pairs whose object CAPlay.user.GetObject cannot find, adding to or
		/// extending rlt; pairs whose object is found are skipped. Because the walk runs backwards,
		/// [(A,1),(A,2),(B,3)] with none found gives [B:1, A:2].
		/// </summary>
		static public List<CATIDCount> RefreshLosts( List<CATIDID> tidIds, List<CATIDCount> rlt = null )
		{
			if( rlt == null ) rlt = new List<CATIDCount>();
			if( tidIds == null ) return rlt;
			for( int i = tidIds.Count - 1; i >= 0; i -- )
			{
				CATIDID cti = tidIds[i];
				CAUO co = CAPlay.user.GetObject( cti );
				if( co != null ) 
				{
					continue;
				}
				var find = rlt.Find((t)=>{ return t.tid == cti.tid; });
				if( find == null )
				{
					find = new CATIDCount( cti.tid, 1 );
					rlt.Add( find );
				}
				else
				{
					find.SetCount( find.count + 1 );
				}
			}
			return rlt;
		}
		
		public string tid { get; private set; }
		public long id { get; private set; }
		
		public CATIDID Clone()
		{
			return new CATIDID( tid, id );
		}
	}
	
	public class CATIDCount
	{
		/// <summary>
		/// Counts below 1 are raised to 1, so a parsed 0 or a negative value becomes 1; SetCount
		/// does not apply this floor.
		/// </summary>
		public CATIDCount( string s_tID, int i_count )
		{
			tid = s_tID;
			count = Math.Max( i_count, 1 );
		}

		static public bool Has( List<CATIDCount> arr, string s_tid )
		{
			return arr.FindIndex( (CATIDCount ctc)=>{ return ctc.tid == s_tid; } ) >= 0;
		}
		
		/// <summary>
		/// Sums counts per tid into rlt, so a1 [X:2] and a2 [X:3, Y:1] give [X:5, Y:1]. New tids
		/// are cloned, but matching entries already in rlt are updated in place, which also changes
		/// a caller's list passed as rlt.
		/// </summary>
		static public List<CATIDCount> CombineList( List<CATIDCount> a1, List<CATIDCount> a2, List<CATIDCount> rlt = null )
		{
			if( rlt == null )
			{
				rlt = new List<CATIDCount>();
			}
			if( rlt != a1 && a1 != null )
			{
				for( int i = 0, max = a1.Count; i < max; i ++ )
				{
					CATIDCount ct = a1[i];
					var find = rlt.Find( (ctt)=>
					{
						return ctt.tid == ct.tid;
					});
					if( find != null )
					{
						find.SetCount( find.count + ct.count );
					}
					else
					{
						rlt.Add( ct.Clone() );
					}
				}
			}
			if( rlt != a2 && a2 != null )
			{
				for( int i = 0, max = a2.Count; i < max; i ++ )
				{
					CATIDCount ct = a2[i];
					var find = rlt.Find( (ctt)=>
					{
						return ctt.tid == ct.tid;
					});
					if( find != null )
					{
						find.SetCount( find.count + ct.count );
					}
					else
					{
						rlt.Add( ct.Clone() );
					}
				}
			}
			return rlt;
		}
		
		/// <summary>
		/// Each key becomes one entry whose value is read as an int; through the constructor floor,
		/// a zero or negative value becomes 1.
		/// </summary>
		static public List<CATIDCount> ParseJObject( Newtonsoft.Json.Linq.JObject jo_list )
		{
			if( jo_list == null )
				return new List<CATIDCount>();
			List<CATIDCount> rlt = new List<CATIDCount>();
			foreach( var pair in jo_list )
			{
				string key = pair.Key;
				int count = Zenbenia.Json.GJSConvert.ToInt32( pair.Value );
				rlt.Add( new CATIDCount( key, count ) );
			}
			return rlt;
		}
		
		/// <summary>
		/// Parses rows such as "A#2&amp;B&amp;C#x" into A with 2 and B with 1, since a row with no
		/// count gets 1; C is dropped because its count is not an integer. Empty rows and rows with
		/// an empty tid are skipped, and a null or blank string returns an empty array.
		/// </summary>
		static public CATIDCount[] Parse( string s, char delimeter_row = '&', char delimeter_col = '#' )
		{
			if( s == null ) return new CATIDCount[0];
			s = s.Trim();
			if( s.Length <= 0 ) return new CATIDCount[0];
			string[] rows = s.Split( delimeter_row );
			int nlen = rows.Length;
			List<CATIDCount> rlt = new List<CATIDCount>();
			for( int i = 0; i < nlen; i ++ )
			{
				string row = rows[i];
				if( row.Length <= 0 ) continue;
				string[] cols = row.Split( delimeter_col );
				if( cols.Length <= 0 ) continue;
				string tid = cols[0];
				if( tid.Length <= 0 ) continue;
				if( cols.Length == 1 ) 
				{
					rlt.Add( new CATIDCount( tid, 1 ) );
				}
				else
				{
					int i_count = 0;
					if( int.TryParse( cols[1], out i_count ) )
					{
						rlt.Add( new CATIDCount( tid, i_count ) );
					}
				}
			}
			return rlt.ToArray();
		}
		
		public string tid { get; private set; }
		public int count { get; private set; }
		
		public void SetCount( int i )
		{
			count = i;
		}
		
		public CATIDCount Clone()
		{
			return new CATIDCount( tid, count );
		}
	}
	
	public class CARequire
	{
		public readonly int PriceNyang;
		public readonly int PriceFood;
		public readonly int PriceSphere;
		public readonly CAResourceSet PriceRefine;
		public readonly CATIDCount[] PriceMaTidCount;
		
		public readonly CATIDCount[] DoRequireTid;
		
		/// <summary>
		/// The JSON key names contain the delimiters later handed to CATIDCount.Parse, so they must
		/// match the table's column names character for character.
		/// </summary>
		public CARequire( Newtonsoft.Json.Linq.JToken tx )
		{
			Zenbenia.Json.GJSConvert.To( ref PriceNyang, tx, "PriceNyang", true );
			Zenbenia.Json.GJSConvert.To( ref PriceFood, tx, "PriceFood", true );
			Zenbenia.Json.GJSConvert.To( ref PriceSphere, tx, "PriceSphere", true );
			PriceRefine = CAResourceSet.NewFromString( Zenbenia.Json.GJSConvert.ToString( tx, "PriceRefine" ), '&' );
			PriceRefine.isReadOnly = true;
			PriceMaTidCount = CATIDCount.Parse( Zenbenia.Json.GJSConvert.ToString( tx, "PriceMaTid#Count&" ), '&', '#' );
			DoRequireTid = CATIDCount.Parse( Zenbenia.Json.GJSConvert.ToString( tx, "DoRequireTid&" ), '&', '#' );
		}
		
		/// <summary>
		/// True when tID appears among the prerequisite entries, whatever its count.
		/// </summary>
		public bool RequireForDo( string tID )
		{
			if( DoRequireTid == null ) return false;
			return Array.Find( DoRequireTid, (tc)=>{ return tc.tid == tID; } ) != null;
		}

		/// <summary>
		/// Same membership test, run against the material price entries.
		/// </summary>
		public bool RequireForPrice( string tID )
		{
			if( PriceMaTidCount == null ) return false;
			return Array.Find( PriceMaTidCount, (tc)=>{ return tc.tid == tID; } ) != null;
		}
	}

	public class CAFomulaDesc : Zenbenia.Util.GFomulaString
	{
		/// <summary>
		/// Replaces each {name} placeholder with func(name), for example "Atk {A}" becomes "Atk 5"
		/// when func returns "5". Every copy of the same placeholder is replaced at once, so
		/// "{A}+{A}" calls func once. The loop ends when no brace pair remains or after as many
		/// passes as the current string length. If the first '}' comes before the first '{',
		/// Substring throws and the empty catch returns the string as replaced so far.
		/// </summary>
		static public string Convert( string rlt, StringFunction func ) 
		{
			if( rlt!=null && rlt.Length > 0 ) 
			{
				try
				{
					for( int i = 0; i < rlt.Length; i ++ )
					{
						int idx = rlt.IndexOf("{");
						int idx2 = rlt.IndexOf("}");
						if( idx >= 0 && idx2 >= 0 )
						{
							string sA = rlt.Substring( idx, idx2-idx+1 );
							string sName = sA.Replace("{", string.Empty ).Replace("}", string.Empty );
							string sValue = func.Invoke( sName );
							rlt = rlt.Replace( sA, sValue );
						}
						else
							break;
					}
				}
				catch
				{
					
				}
			}
			return rlt;
		}
		
		public enum OBJ_VALUE_TYPE : int
		{
			none					= 0,
			Quality					= 1,
		}
		
		public readonly OBJ_VALUE_TYPE character_value_type;
		
		protected CAFomulaDesc( OBJ_VALUE_TYPE v ) : base( (byte)1, (byte)0 )
		{
			character_value_type = v;
		}

		public CAFomulaDesc( string fomula ) : base( fomula ) {}
		protected CAFomulaDesc( byte i_calc_type ) : base( i_calc_type ) {}
		protected CAFomulaDesc( double d ) : base( d ) {}
		protected CAFomulaDesc( List<GFomulaString<object>> arr ) : base( arr ) {}
		
		/// <summary>
		/// The token "Quality" becomes a variable node. Any other token is parsed as an
		/// invariant-culture double, and text that does not parse becomes the constant 0.
		/// </summary>
		protected override GFomulaString<object> CreateInstance( string s )
		{
			switch( s )
			{
			case "Quality":
				return new CAFomulaDesc( OBJ_VALUE_TYPE.Quality );
			default:
				double d = 0;
				double.TryParse( s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d );
				return new CAFomulaDesc(d);
			}
		}

		/// <summary>
		/// A node built as a Quality variable yields the shared options.quality. Nodes with stack
		/// type 4 evaluate their sub-formula with the given context, and all others use the base
		/// evaluation.
		/// </summary>
		public override double GetValue(object c)
		{
			if( stack_type == 1 )
			{
				switch( character_value_type )
				{
				case OBJ_VALUE_TYPE.Quality:
					return options != null ? options.quality : 0;
				}
			}
			if( stack_type == 4 )
			{
				return Caculate( c );
			}
			return base.GetValue (c);
		}
		
		/// <summary>
		/// Sets the shared quality before evaluating, so every Quality token in the tree reads
		/// i_quality.
		/// </summary>
		public double CaculateEquip( int i_quality )
		{
			options.quality = i_quality;
			return Caculate();
		}
		
		public class AddValues
		{
			public int quality;
			
			public AddValues()
			{
			}
		}
		
		private AddValues _options;
		/// <summary>
		/// Created lazily on first access; Sync then hands the same instance to every descendant
		/// node, which is what lets one quality value reach all Quality tokens.
		/// </summary>
		public AddValues options
		{
			get
			{
				if( _options == null )
				{
					_options = new AddValues();
					Sync();
				}
				return _options;
			}
		}
		
		/// <summary>
		/// Recurses through the child stack and casts every child to CAFomulaDesc, which holds
		/// because the CreateInstance overrides build only this type.
		/// </summary>
		private void Sync()
		{
			if( _stacks != null )
			{
				for( int i = _stacks.Count - 1; i >= 0; i -- )
				{
					CAFomulaDesc sub = (CAFomulaDesc)_stacks[i];
					sub._options = _options;
					sub.Sync();
				}
			}
		}
		
		protected override GFomulaString<object> CreateInstance( List<GFomulaString<object>> arr )
		{
			return new CAFomulaDesc( arr );
		}
		protected override GFomulaString<object> CreateInstance( byte i_calc_type )
		{
			return new CAFomulaDesc( i_calc_type );
		}
	}
}
