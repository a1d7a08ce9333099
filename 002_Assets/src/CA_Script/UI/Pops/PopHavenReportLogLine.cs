/*
 * One log row in the haven report. SetData stores a manager activity, and the SetContents override
 * fills the agent's full name, the message and a thumbnail. Start blanks both labels and hides the
 * thumbnail, which appears only once a texture loads. If the agent no longer exists, the row stays
 * blank.
 */
namespace CA.UI
{
	using UnityEngine;
	using Zenbenia.Unity;
	using Zenbenia.Unity.IO;
	using CA.App;
	using CA.ServerData;

	public class PopHavenReportLogLine : GScrollItem
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopHavenReportLogLine";

		public UILabel lb_name;
		public UILabel lb_msg;
		public UITexture tx_thumb;

		private CASD_ManagerActivity _data;

		public override void Start()
		{
			base.Start();

			GNGUI.SetText(lb_name, string.Empty);
			GNGUI.SetText(lb_msg, string.Empty);
			GUnity.ActiveOff(tx_thumb);
		}

		public override void SetContents()
		{
			if (_data == null)
				return;

			CAUO_Agent agent = CAPlay.GetAgent(_data.AgentId);
			if (agent == null)
				return;

			GNGUI.SetText(lb_name, agent.NameAgentFull);
			GNGUI.SetText(lb_msg, _data.Message);

			CAPlay.rsc.SetTextureFullPath(tx_thumb, agent.ImgPathThumb,
				gtx =>
				{
					if (!gtx.hasTexture) return;
					GUnity.ActiveOn(tx_thumb);
				});
		}

		public void SetData(CASD_ManagerActivity sdma)
		{
			_data = sdma;
		}
	}
}
