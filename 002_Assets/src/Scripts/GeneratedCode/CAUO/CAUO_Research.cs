/*
 * User-side research entry built from a research config row, tracking its end time and completion.
 * Timing properties take the duration from the config minutes and the remaining time from the
 * server clock. The MaxBuild and haven-size properties expose the config option value only once
 * the research is completed and its option type matches. SetFromServerJS raises
 * OnUserResearchUpdate only when completion or end time actually changed.
 */
using System;
using System.Collections.Generic;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;


namespace CA
{
	public class CAUO_Research : CAUO
	{
		public	DateTime		EndDt;
		public	bool			IsCompleted;



		private CAUO_Research( CACFG_Research con ) : base( con ) { _type = TYPE.RESEARCH; }

		public static CAUO_Research New( string s_tID )
		{
			CACFG_Research	con		= CACFG_Research.table.GetRow( s_tID );

			return	con != null ? new CAUO_Research( con ) : null;
		}





		public	CACFG_Research	config							{ get { return (CACFG_Research)_config; } }
		public	override int	Tier							{ get { return config.Tier; } }

		public	int				TotalSecond						{ get { return (int)(config.TimeMin * 60); } }		// 총 몇초 걸리는지.
		public	int				remain_sec						{ get { return CAPlay.GetRemainSecServerTime( this.EndDt ); } }
		/// <summary>
		/// Fraction done, floored at 0: TotalSecond 600 with 150 s remaining gives 0.75.
		/// </summary>
		public	float			rate_progress					{ get { return Math.Max( 1f - (float)remain_sec / (float)TotalSecond, 0 ); } }


		public	int				MaxBuildConstruct				{ get { return this.IsCompleted && this.config != null && this.config.option_type == CACFG_Research.OptionType.MaxBuildConstruct ? this.config.option_value : 0; } }
		public	int				MaxBuildMedical					{ get { return this.IsCompleted && this.config != null && this.config.option_type == CACFG_Research.OptionType.MaxBuildMedical ? this.config.option_value : 0; } }
		public	int				MaxHavenSize					{ get { return this.IsCompleted && this.config != null && this.config.option_type == CACFG_Research.OptionType.HavenSize ? this.config.option_value : 0; } }

		public	WorkStatus		status
		{
			get
			{
				// Completion is checked before timing, so an uncompleted entry past its end time
				// reports ready_to_complete.
				if( this.IsCompleted )						return WorkStatus.completed;
				if( this.EndDt < CAPlay.server_time )		return WorkStatus.ready_to_complete;

				return WorkStatus.in_progress;
			}
		}



		public override void SetFromServerJS( JToken js, List<GEvent> event_record )
		{
			base.SetFromServerJS( js, event_record );


			bool	changed		= false;

			// The call sits before || so it always runs, even when changed is already true.
			changed	= GJSConvert.To( ref this.IsCompleted, js, "IsCompleted" ) || changed;


			if( GJSConvert.Has( js, "EndDt" ) )
			{
				DateTime	new_EndDt	= CAPlay.ParseServerTime( GJSConvert.To<string>( js, "EndDt" ) );

				// EndDt counts as a change only when the parsed time differs from the stored one.
				if( new_EndDt != this.EndDt )
				{
					this.EndDt		= new_EndDt;
					changed			= true;
				}
			}
			

			if( changed )
				CAEvent.Add( event_record, new GEvent<CAUO_Research>( "OnUserResearchUpdate", this ) );
		}
	};
};
