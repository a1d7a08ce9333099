/*
 * Loads skill config rows from three JSON nodes into one static table, choosing a subclass for
 * each row by its tid prefix. Every subclass sets sk_type in its constructor, and after the shared
 * Rank it reads its own fields.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace CA
{
	/// <summary>
	/// conf for Skill
	/// </summary>
	public abstract class CACFG_Skill : CACFG_Data
	{
		static public CACFG_Table_Skill table;
		
		public string Rank;

		public CACFG_Skill( JToken tx ) : base( tx ) 
		{
			Zenbenia.Json.GJSConvert.To( ref Rank, tx, "Rank", true );
		}
		
		static public void InitClass( JToken root )
		{
			table = new CACFG_Table_Skill();
			table.Init( root );
		}
		
		static public CACFG_Skill Get( string tID ) { return table == null ? null : table.GetRow( tID ); }
		
		public CASkillType sk_type { get; protected set; }

		/// <summary>
		/// The thumbnail path is built from the row's image name with a png extension through
		/// CAPath.
		/// </summary>
		public override string ImgPathThumb
		{
			get
			{
				return CAPath.GetPathFullThumb(ImgName,"png");
			}
		}

		public class CACFG_Table_Skill : Zenbenia.Json.GJSTable< CACFG_Skill, string >
		{
			public override string DEFINE_NODE_NAME() { return null; }
			/// <summary>
			/// Lists the active, passive and manager nodes as the sources for this one table, in
			/// place of the single node name, which is null.
			/// </summary>
			public override string[] DEFINE_NODE_NAMES() { return new string[]{ "skill_active", "skill_passive", "skill_manager" }; }
			/// <summary>
			/// Prefixes are tested in the order passive, active, manager, so a tid such as "SA0001"
			/// becomes an active skill. A tid with none of these prefixes yields null instead of a
			/// row.
			/// </summary>
			public override CACFG_Skill CreateRow ( JToken tx )
			{
				string tID = string.Empty;
				Zenbenia.Json.GJSConvert.To( ref tID, tx, "Tid", true );
				if( tID.StartsWith( CACFG_Skill_Passive.TID_HEAD ) )
				{
					return new CACFG_Skill_Passive( tx );
				}
				else if( tID.StartsWith( CACFG_Skill_Active.TID_HEAD ) )
				{
					return new CACFG_Skill_Active( tx );
				}
				else if( tID.StartsWith( CACFG_Skill_Manager.TID_HEAD ) )
				{
					return new CACFG_Skill_Manager( tx );
				}
				return null;
			}
		}
	}
	
	public class CACFG_Skill_Manager : CACFG_Skill
	{
		public const string TID_HEAD					= "MN";
		
		public BUILD_TGROUP[] BuildingGroup;
		
		public CACFG_Skill_Manager( JToken tx ) : base( tx )
		{
			sk_type = CASkillType.manager;
			string[] arr = null;
			// The "&" in the key name marks a list split on '&'. Each name maps to a group through
			// CAG.GetBuildTgroup, and a missing field gives an empty array instead of null.
			Zenbenia.Json.GJSConvert.ToArray( ref arr, tx, "BuildingGroup&", true, '&' );
			if( arr != null )
			{
				BuildingGroup = new BUILD_TGROUP[arr.Length];
				for( int i = 0; i < arr.Length; i ++ )
				{
					BuildingGroup[i] = CAG.GetBuildTgroup(arr[i]);
				}
			}
			else
			{
				BuildingGroup = new BUILD_TGROUP[0];
			}
		}
	}

	public class CACFG_Skill_Passive : CACFG_Skill
	{
		public const string TID_HEAD					= "PS";
		
		public CACFG_Skill_Passive( JToken tx ) : base( tx ) 
		{
			sk_type = CASkillType.passive;
		}
	}
	
	public class CACFG_Skill_Active : CACFG_Skill
	{
		public const string TID_HEAD					= "SA";
		
		public readonly int CooltimeSec;
		public readonly int MP;
		
		public CACFG_Skill_Active( JToken tx ) : base( tx )
		{
			sk_type = CASkillType.active;
			Zenbenia.Json.GJSConvert.To( ref CooltimeSec, tx, "CooltimeSec", true );
			Zenbenia.Json.GJSConvert.To( ref MP, tx, "MP", true );
		}
	}
}
