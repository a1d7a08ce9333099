/*
 * User object for a quest config row with a clear-count field; New returns null when the tid has
 * no quest row, otherwise the object is typed QUESTCLEAR.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;



/// <summary>
/// 클리어한 퀘스트 항상을 관리한다.
/// </summary>
namespace CA
{
	public class CAUO_Quest_Clear : CAUO
	{
		public	int			count_clear;



		private CAUO_Quest_Clear( CACFG_Quest con ) : base( con ) { _type = TYPE.QUESTCLEAR; }

		public static CAUO_Quest_Clear New( string s_tID )
		{
			CACFG_Quest	con		= CACFG_Quest.table.GetRow( s_tID );

			return	con != null ? new CAUO_Quest_Clear( con ) : null;
		}






		public	CACFG_Quest		config				{ get { return (CACFG_Quest)_config; } }
	};
};
