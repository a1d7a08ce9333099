/*
 * Shows one agent's experience gain on a result screen. Init sets the starting level from the old
 * total, starts the displayed value at the old total with the new total as its target, loads the
 * agent's big image asynchronously, and sizes the clip panel to the agent's share of a 1024-wide
 * row. Each Update advances the animated value, redraws the "+gain" label and the 152-pixel gauge,
 * and calls OnLevelUp whenever the level derived from the displayed value differs from the stored
 * one. OnLevelUp plays scale and sprite effects and opens the level-up dialog at most once per
 * instance.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.Motion;
using Zenbenia.Util;
using CA.App;
using CA.Texts;

namespace CA.UI{
public class CAResultAgentExp : GMonoBehaviour {
	public const string PREFAB	= "UICommon/Component/CAResultAgentExp";

	public GameObject go_lv;
	public UILabel lb_lv;
	public UITexture tx_gauge;
	public UILabel lb_exp_get;
	public GameObject go_lv_up;

	public UIPanel pn_chr;
	public UITexture tx_chr;
	public UITexture tx_border_l;
	public UITexture tx_border_r;

	public UISpriteAnimation fx_lv_up;
	public UILabel lb_lv_up_detail;

	/// <summary>
	/// Init writes value_display (old total) and value (new total); Update reads value_display on
	/// each frame where _exp.Update() returns true.
	/// </summary>
	private AnimateLong _exp = new AnimateLong(0.05, 1L);
	private	long	_exp_prev;
	private	int		_lv;

	/// <summary>
	/// Set on the first level-up, so the dialog opens only once even when the animation crosses
	/// several levels.
	/// </summary>
	private bool	_hasViewDialog;
	public CAUO_Agent agent{get;private set;}

	public override void Awake()
	{
		base.Awake();
		go_lv_up.ActiveOff();
		fx_lv_up.ActiveOff();
		lb_lv_up_detail.ActiveOff();
	}

	public void Init(CAUO_Agent ag,long i_exp_prev ,long i_exp_after,int i_person_count){
		agent				= ag;
		_lv					= CACFG_AgentExp.GetLv(i_exp_prev);
		_exp_prev			= i_exp_prev;
		_exp.value_display	= i_exp_prev;
		_exp.value			= i_exp_after;

		lb_exp_get.SetText("");
		lb_lv.SetText(_lv);

		// tx
		tx_chr.SetActive(false);
		// The same path feeds both the texture load and the face-based positioning inside the
		// callback.
		string s_path		= CAPath.GetPathFullBigImage(ag.ImgName_Display_NoInjury,"png");
        CAPlay.rsc.SetTextureFullPath(tx_chr,s_path,delegate(GLoaderTexture gtx) {
            // The image is shown only once a texture has loaded. It fades from black to white over
            // 60 and is then placed around the face.
            if(gtx.hasTexture){
                tx_chr.SetActive(true);
                GMotion vmRed	= GMotion.New(tx_chr,60);
                vmRed.first_color = new Color(0,0,0);
                vmRed.SetMotionColorRGB(1f,1f,1f,0);
                CA.Graphic.CACFG_Grp_Chr.SetTexturePosWithFace(tx_chr,s_path,0,140,1.3f);
            }
		});

		// margin
		int w	= 1024/i_person_count;
		// w is the integer share of the 1024-wide row: 3 agents give 341. With one agent the
		// borders are hidden; otherwise they sit at -w/2 and +w/2 (±170.5 here). The clip panel is
		// w wide and 576 tall.
		if(i_person_count <= 1){
			tx_border_l.ActiveOff();
			tx_border_r.ActiveOff();
		}
		else{
			tx_border_l.SetX(w * -0.5f);
			tx_border_r.SetX(w * 0.5f);
		}
		pn_chr.baseClipRegion	= new Vector4(0,0,w,576);

		CAUO_Agent.InfoPrevLvUp ag_info	= ag.GetLvUpInfoAndClear();

		if(ag_info != null){
			lb_lv_up_detail.ActiveOn();
			lb_lv_up_detail.SetText(ag_info.GetText(ag));
		}

	}

	public override void Update(){
		base.Update();

		if(_exp.Update()){
			lb_exp_get.SetText("+" + (_exp.value_display - _exp_prev));

			// The gauge is 152 pixels at full rate. A rate of 0.5 gives 76, any rate above 1 is
			// capped at 152, and a rate of 0 or below hides the gauge.
			float f = CACFG_AgentExp.GetExpRate(_exp.value_display);
			tx_gauge.width	= System.Math.Min((int)(152 *f),152);
			tx_gauge.SetActive(f > 0);

			// lv
			int lv_work = CACFG_AgentExp.GetLv(_exp.value_display);

			// Comparing levels rather than counting them means a jump of several levels still
			// fires OnLevelUp once per changed frame.
			if(_lv != lv_work){
				_lv		= lv_work;
				lb_lv.SetText(_lv);
				OnLevelUp();
			}
		}
	}

	public void OnLevelUp(){
		go_lv_up.ActiveOn();
		GMotion.New(go_lv,8).SetMotionScales(1f,0.8f);

		GMotion.RemoveAllMotion(go_lv_up);
		go_lv_up.SetScales(0.1f);
		GMotion.New(go_lv_up,30).SetMotionScales(1.5f,1.25f);

		fx_lv_up.ActiveOn();
		fx_lv_up.loop	= false;
		fx_lv_up.ResetToBeginning();
		fx_lv_up.Play();

		// Later level-ups still replay the effects but skip the dialog. Without an agent, no
		// dialog opens.
		if(!_hasViewDialog){
			_hasViewDialog	= true;
			if(agent != null){
				CATextDialog.NewDialog(transform,CAD_DialogAgent.TYPE.LEVEL_UP,agent,-60,150,360);
			}
		}		
	}

}
}//end of namespace
