/*
 * One haven row in PopSelectorHaven. Init binds a CAHaven, and SetContents shows its tier, name,
 * orbit coordinates, main-haven mark, HOL and agent scores, shield state and orbit image. The move
 * and transport buttons each re-dispatch a plain event, which the popup turns into one carrying
 * the haven. The isSelected setter is empty, so selection has no visual here.
 */
namespace CA.UI
{
	using UnityEngine;

	using Zenbenia.Unity;
	using Zenbenia.Unity.IO;

	using CA.App;
	using CA.ServerData;

	public class SelectorHavenLine : SelectorLine
	{
		public const string PREFAB = "Scenes/Sim/Selector/SelectorHavenLine";
		/// <summary>
		/// These must match PopSelectorHaven's constants, which it subscribes to by these exact
		/// strings.
		/// </summary>
		public const string EVENT_MOVE_HAVEN = "OnMoveHaven";
		public const string EVENT_TRANSPORT = "OnTransport";

		public UILabel lb_tier;
		public UILabel lb_name;
		public UILabel lb_XYZ;
		public GameObject go_main_haven;
		public GameObject go_shield;
		public UITexture tx_haven;
		public UILabel lb_score_hol;
		public UILabel lb_score_agent;
		public CAButton btn_move_haven;
		public CAButton btn_transport;

		public CAHaven haven { get; private set; }

		public override bool isSelected
		{
			set
			{
			}
		}

		public override void Awake()
		{
			base.Awake();

			isSelected = false;

			eventManager.AddEventListener(btn_move_haven, EVENT_CLICK, OnClickMoveHaven);
			eventManager.AddEventListener(btn_transport, EVENT_CLICK, OnClickTransport);

			this.isViewCommandButton = true;
		}

		public void Init(CAHaven hv)
		{
			haven = hv;
		}

		public override void SetContents()
		{
			// With no bound haven, every widget keeps its prefab state.
			if (haven == null)
				return;

			GNGUI.SetText(lb_tier, haven.tier);
			GNGUI.SetText(lb_name, haven.Name);
			GNGUI.SetText(lb_XYZ, haven.orbitXYZ);

			GUnity.SetActive(go_main_haven, haven.IsMain);

			GNGUI.SetText(lb_score_hol, haven.HolScore);
			GNGUI.SetText(lb_score_agent, haven.AgentScore);

			GUnity.SetActive(go_shield, haven.Shield);
			CAPlay.rsc.SetTextureFullPath(tx_haven, haven.config.PathImgOrbit);
		}

		private void OnClickMoveHaven(GEvent evt)
		{
			// Dispatched with no payload; PopSelectorHaven reads this line's haven property to
			// attach it.
			dispatchEvent(EVENT_MOVE_HAVEN);
		}

		private void OnClickTransport(GEvent evt)
		{
			dispatchEvent(EVENT_TRANSPORT);
		}
	}
}
