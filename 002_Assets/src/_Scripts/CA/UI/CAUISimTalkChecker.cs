/*
 * Plays every pending talk script the user has for one menu, one after another. Each step removes
 * the first matching script, opens its talk, and reports it read to the server once the talk is
 * disposed. When none are left, it calls the optional callback, dispatches EVENT_END_SCRIPT and
 * disposes itself.
 */
using CA.ServerData;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
	public class CAUISimTalkChecker : GMonoBehaviour
	{
		public const string EVENT_END_SCRIPT = "OnEndScript";

		CASD_Script.MENU		_menu			= CASD_Script.MENU.none;
		GEvent.EventFunction	_OnEndScripts	= null;

		public static CAUISimTalkChecker New(CASD_Script.MENU menu, GEvent.EventFunction OnEndScripts = null)
		{
			GameObject	go	= new GameObject();
			go.name			= GetNextName("CAUISimTalkChecker");

			go.AddChildTo   ( CAPlay.trans.gameObject );
			CAUISimTalkChecker	checker = go.AddComponent<CAUISimTalkChecker>();
			checker.Init(menu, OnEndScripts);
			return checker;
		}

		/*----------------------------------------------------------------------------*/
		void Init(CASD_Script.MENU menu, GEvent.EventFunction onEndScripts)
		{
			_menu			= menu;
			_OnEndScripts	= onEndScripts;
			FindNext();
		}

		/*----------------------------------------------------------------------------*/
		void FindNext(GEvent evt=null)
		{
			CASD_Script		script		= CAPlay.user.scripts.Find(sct=>sct.Menu == _menu);
			if(script == null)
			{
				if(_OnEndScripts != null) _OnEndScripts(new GEvent(EVENT_END_SCRIPT));

				dispatchEvent(EVENT_END_SCRIPT);
				Dispose();
			}
			else
			{
				string		filename = script.FileName;
				string		s_tid	 = script.Tid;

				// Removing the script before showing it keeps the next Find from returning it
				// again; its file name and id are copied first so they can be used after removal.
				CAPlay.user.scripts.Remove(script);

				CA.UI.Talk.CATalk	talk = CA.UI.Talk.CATalk.New(filename, false);
				talk.addEventListener(EVENT_DISPOSE, (ev)=>{ ReqScriptRead(s_tid); });
			}
		}

		/*----------------------------------------------------------------------------*/
		void ReqScriptRead(string s_tid)
		{
			CAPlay.net.Req_User_ScriptRead(s_tid)
					  .Add( new CAWebResultCallBack( (wrlt)=>
			{
				bool is_error = wrlt.CheckError(false, false);
				if(is_error)
				{
					if(wrlt.isNetworkError)
					{
						// Only network errors retry the same request, with a delay of 60 passed to
						// GDelayFunction. Other errors move on as a success does, so one bad reply
						// does not stall the chain.
						GDelayFunction.New(this, 60, ()=>{ ReqScriptRead(s_tid); });
					}
					else
					{
						FindNext();
					}
				}
				else
				{
					FindNext();
				}				
			}));
		}
	}
}
