/*
 * Loads quest config rows from the "quest" node into a static table and reads each row's group
 * name and group subtext. The group constants are the names that GetQuestGroupText recognizes, and
 * Get returns null until InitClass has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CA
{
	public class CACFG_Quest : CACFG_Data
	{
		static public CACFG_Table_Quest table;
		
		public const string TID_HEAD				= "QE";
		
		public const string GROUP_MAIN				= "main";
		public const string GROUP_SUB				= "sub";
		public const string GROUP_EVENT				= "event";
		public const string GROUP_FREE				= "free";
		public const string GROUP_DAILY				= "daily";
		public const string GROUP_UNIQUE			= "unique";
		public const string GROUP_HUNT				= "hunt";
		
		public readonly string Group;
		public readonly string GroupSubText;
		
		public CACFG_Quest( JToken tx ) : base( tx ) 
		{
			config_type = CACFG.Type.quest;
			Zenbenia.Json.GJSConvert.To( ref Group, tx, "Group", true );
			Zenbenia.Json.GJSConvert.To( ref GroupSubText, tx, "GroupSubText", true );
		}
		
		static public void InitClass( JToken root )
		{
			table = new CACFG_Table_Quest();
			table.Init( root );
		}
		
		static public CACFG_Quest Get( string tID ) { return table == null ? null : table.GetRow( tID ); }
		
		public class CACFG_Table_Quest : Zenbenia.Json.GJSTable< CACFG_Quest, string >
		{
			public override string DEFINE_NODE_NAME () { return "quest"; }
			public override CACFG_Quest CreateRow ( JToken tx ) { return new CACFG_Quest( tx ); }
		}
		
		static private Dictionary<string,int>	avr;
		/// <summary>
		/// Each known group maps to an upper-case label wrapped in a bracketed tag pair. Any other
		/// group returns its raw name after a single leading tag, so it still shows text. Matching
		/// is case-sensitive, so "Main" falls through to the default.
		/// </summary>
		static public string GetQuestGroupText( string sQuestGroup )
		{
			switch( sQuestGroup )
			{
			case GROUP_MAIN:		return "[52EE60]MAIN[-]";
			case GROUP_SUB:			return "[6BB672]SUB[-]";
			case GROUP_EVENT:		return "[E9FF20]EVENT[-]";
			case GROUP_FREE:		return "[8D8D8D]FREE[-]";
			case GROUP_DAILY:		return "[61C1F9]DAILY[-]";
			case GROUP_UNIQUE:		return "[F961F5]UNIQUE[-]";
			case GROUP_HUNT:		return "[FF872B]HUNT[-]";
			default:				return "[d9bc49]" + sQuestGroup;
			}
		}
	}
}
