using CA;
using CA.UI;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 해븐 상단 알림 중 서버가 보내는 메시지. "Type" 은 ALERT / WARNING / NOTIFY.
	/// </summary>
	public class CASD_HavenMsgServer
	{
		public long Id;
		public string Name;
		public string Desc;
		public CAUISimNotify.MsgType msgType = CAUISimNotify.MsgType.NOTIFY;

		public CASD_HavenMsgServer(JToken tx)
		{
			GJSConvert.To(ref Id, tx, "Id", false);
			GJSConvert.To(ref Name, tx, "Name", false);
			GJSConvert.To(ref Desc, tx, "Desc", false);
			GJSConvert.ToEnum(ref msgType, tx, "Type", false);
		}
	}

	/// <summary>
	/// 해븐 상단 알림 중 클라이언트가 만드는 메시지.
	/// </summary>
	public class CASD_HavenMsgClient
	{
		public string Title;
		public string Text;
		public CAUISimNotify.MsgType msgType;

		public CASD_HavenMsgClient(CAUISimNotify.MsgType type, string s_title, string s_text)
		{
			msgType = type;
			Title = s_title;
			Text = s_text;
		}
	}

	/// <summary>
	/// 턴 사이 관리자(요원)의 활동 기록.
	/// </summary>
	public class CASD_ManagerActivity
	{
		public long AgentId;
		public string Message;

		public CASD_ManagerActivity(JToken tx)
		{
			GJSConvert.To(ref AgentId, tx, "AgentId", false);
			GJSConvert.To(ref Message, tx, "Message", false);
		}
	}
}
