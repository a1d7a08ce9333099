/*
 * Renders one quest as a selectable row in a selector list and routes its clicks. SetQuest stores
 * the quest and whether it can be played. SetContents later reads that stored quest to fill the
 * labels, so SetQuest must run first. OnClickThis passes the quest up as OnQuestSelect.
 * OnClickCommand either passes it up as OnQuestStart or, for an unplayable quest, explains why it
 * cannot start.
 */
using CA.ServerData;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI
{
	public class SelectorQuestLine : SelectorLine
	{
		public const string				PREFAB						= "Scenes/Sim/Selector/SelectorQuestLine";

		public CASD_Quest				data						{ get; private set; }
		public string					questTid					{ get; private set; }
		public string					questName					{ get; private set; }
		public bool						isPlayable					{ get; private set; }

		public GameObject				go_RightInfo;
		public UILabel					label_QuestName;
		public UILabel					label_QuestType;
		public UILabel					label_Pirodo;
		public UILabel					label_Pirodo_2;
		public UILabel					label_StageCount;
		public UILabel					lb_daily_count;
		public GameObject				tx_new;

		public GameObject				vitality;

		/// <summary>
		/// Selection only toggles the vitality object; the property has no getter.
		/// </summary>
		override public bool			isSelected			{ set { GUnity.SetActive( vitality, value ); } }
		override public bool			isViewCommandButton	{ set
		{
			base.isViewCommandButton = value;

			if( value && commandButton != null )
			{
				// Clearing running motions before resetting x keeps an earlier slide from moving
				// the button while the new one starts from -164.
				GMotion.RemoveAllMotion( commandButton );
				commandButton.SetX( -164 );

				GMotion.New( commandButton, 8, false ).SetMotionX( 34, 0.5f );
			}
		}}

		override public void Awake()
		{
			base.Awake();

			line_size_half = 40;
		}

		public void SetQuest ( CASD_Quest q, bool bPlayable )
		{
			questTid = q.Tid;
			questName = q.Name;
			data = q;
			isPlayable = bPlayable;

			// An unplayable quest is greyed out; a playable one leaves color as it was.
			if( !isPlayable )
				color = new Color( 0.5f, 0.5f, 0.5f );
		}

		private void SetTypeSubText ( string s )
		{
			// With no sub text, the type and count labels both sit at y 0 and the count is
			// blanked; with text they split to y 8 and -8 so the two stack.
			if( string.IsNullOrEmpty( s ) )
			{
				label_QuestType.SetY( 0 );
				lb_daily_count.SetY( 0 );

				lb_daily_count.SetText( string.Empty );
			}
			else
			{
				label_QuestType.SetY( 8 );
				lb_daily_count.SetY( -8 );

				lb_daily_count.SetText( s );
			}
		}

		override public void SetContents()
		{
			if( data == null )
				return;

			string type_str = CACFG_Quest.GetQuestGroupText( data.QuestGroup );

			label_QuestType.SetText( type_str );

			string q_name = data.Name;
			string type_sub = string.Empty;

			// Daily quests show a count, such as "1 / 3" for TodayCount 1 and DailyCount 3, except
			// when TodayCount is 0 and GroupSubText is non-empty, in which case the sub text is
			// shown instead.
			if( data.DailyCount > 0 )
			{
				if( data.TodayCount == 0 && !string.IsNullOrEmpty( data.GroupSubText ) )
					type_sub = data.GroupSubText;
				else
					type_sub = data.TodayCount + " / " + data.DailyCount;
			}
			else if( !string.IsNullOrEmpty( data.GroupSubText ) )
				type_sub = data.GroupSubText;

			SetTypeSubText( type_sub );

			label_QuestName.SetText( q_name );
			label_Pirodo.SetText( data.UseFatigue );
			label_Pirodo_2.SetText( data.UseFatigue );
			label_StageCount.SetText( data.StageCount );
			
			int i_clear_count = CAPlay.GetQuestClearCount( data.Tid );

			// The new marker shows until the quest has been cleared at least once; for the main
			// end quest the check below hides it anyway, together with the right info.
			tx_new.SetActive( i_clear_count <= 0 );

			if( data.Tid == CAPlayConst.TidQuestMainEnd ) {

				go_RightInfo.ActiveOff();
				tx_new.ActiveOff();
			}
		}

		public void OnClickThis()
		{
			dispatchEvent( "OnQuestSelect", data );
		}

		public void OnClickCommand()
		{
			if( !isPlayable )
			{
				// When today's runs have reached the daily limit, a plain alert is shown; any
				// other unplayable case opens the popup whose events lead to the tech or build
				// screens.
				if( data.DailyCount > 0 && data.TodayCount >= data.DailyCount )
				{
					PopBasic.Alert( string.Empty, CAText.Get( "MSG_QUEST_CANNOT_START_DAY_COUNT", data.DailyCount, data.TodayCount ) );
				}
				else
				{
					PopBasic p2 = PopQuestCannotStart.New( data );

					eventManager.AddEventListener( p2, EVENT_DISPOSE, OnDisposeTarget );

					eventManager.AddEventListener( p2, "OnGoToTech", delegate( GEvent ev ) {

						GMonoBehaviour.New<PopTech>( "Scenes/Sim/Pop/PopTech", CAPlay.trans ).Init( CAPlay.view_haven_Id, CAPlay.user.tier );
					} );

					eventManager.AddEventListener( p2, "OnGoToBuild", delegate(GEvent ev) {

						PopCreate.DisplayNewBuild( CAPlay.view_haven_Id, BUILD_TGROUP.NONE );
					} );
				}
			}
			else
			{
				dispatchEvent( "OnQuestStart", data );
			}
		}
	}
}
