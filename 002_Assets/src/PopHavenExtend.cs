/*
 * Offers two ways to pay for extending a haven, spheres or a material, and reports the player's
 * choice as an event without spending anything itself. New builds the popup and Init shows the
 * needed and owned amounts. Each click handler checks the cost, then dispatches EVENT_USE_SPHERE
 * or EVENT_USE_MATERIAL and disposes the popup.
 */
using UnityEngine;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;
using Zenbenia.Unity.Motion;
using Zenbenia.Util;
using CA;
using CA.UI;


public class PopHavenExtend : GMonoBehaviour
{
	private const string PREFAB = "UICommon/Popup/PopHavenExtend";
	
	public const string		EVENT_USE_SPHERE 				= "OnUseSphere";
	public const string		EVENT_USE_MATERIAL 				= "OnUseMaterial";
	
	public UILabel 			lb_title;
	public UILabel 			lb_text;
	
	public UILabel 			lb_sphere_need;
	public UILabel 			lb_sphere_have;
	
	public UITexture 		tx_material;
	public UILabel 			lb_material_name;
	public UILabel 			lb_material_need;
	public UILabel 			lb_material_have;
	
	public CA.UI.CAButton 	btn_use_sphere;
	public CA.UI.CAButton 	btn_use_material;
	public CA.UI.CAButton 	btn_close;
	
	/// <summary>
	/// Costs kept from Init so the click handlers can check them later.
	/// </summary>
	int						_need_sphere	= 0;
	CATIDCount[] 			_need_material  = null;
	
	// ============================================================================================================
	public static PopHavenExtend New( string s_title, string s_text, int i_sphere, CATIDCount[] arr_tc )
	{
	 	PopHavenExtend pop = GMonoBehaviour.New<PopHavenExtend>(PREFAB, CAPlay.trans);
		pop.Init( s_title, s_text, i_sphere, arr_tc );
		GNGUI.BringForward(pop);
		return pop;
	}
	
	// ============================================================================================================
	public override void Awake()
	{
		base.Awake();
		
		eventManager.AddEventListener(btn_close,			EVENT_CLICK, 	delegate(GEvent ev) { Dispose(); } );
		eventManager.AddEventListener(btn_use_sphere,	EVENT_CLICK, 	OnClickUseSphere);
		eventManager.AddEventListener(btn_use_material,	EVENT_CLICK, 	OnClickUseMaterial);	
	}
	
	//초기화.
	public void Init( string s_title, string s_text, int i_sphere, CATIDCount[] arr_tc )
	{
		_need_sphere	 = i_sphere;
		_need_material = arr_tc;
	
		lb_title.			SetText(	s_title 	);
		lb_text.			SetText(	s_text 		);
	
		//구체 표시.
		lb_sphere_need.	SetText( i_sphere 							);
		lb_sphere_have.		SetText( "/" + CAPlay.user.Sphere 		);
		
		CAHaven haven = CAPlay.view_haven;
		
		//진화재료 표시.
		if( haven != null && _need_material != null && _need_material.Length > 0 )
		{
			// Only the first material is displayed, while OnClickUseMaterial checks the whole
			// array. A negative needed count is displayed as 0.
			CATIDCount tc 		= _need_material[0];
			
			CACFG_Item itm		= CACFG.GetConfigItem(tc.tid);
			
			if( itm != null )
			{
				lb_material_name.	SetText(itm.Name);
				CAPlay.rsc.SetTextureFullPath(tx_material, itm.ImgPathThumb);
			}
			
			int t_have	 			 = haven.GetItemCount( tc.tid, false );
			
			lb_material_need.	SetText( System.Math.Max(tc.count,0) );
			lb_material_have.	SetText( "/" + t_have );
		}
		else
		{
			// Without a current haven or any material, the material option is hidden and only
			// spheres can be used.
			GUnity.ActiveOff(btn_use_material);
		}
	}
	
	//진화재료를 사용합니다.
	private void OnClickUseMaterial(GEvent evt)
	{
		CAHaven haven = CAPlay.view_haven;
		if(haven == null)		return;
		
		// When the haven lacks the materials, an alert lists the needed item icons and this popup
		// stays open.
		if( haven.CheckCondition(_need_material) == false )
		{
			new CAPopFactory(CAText.Get("TITLE_NOT_ENOUGH_ITEMS"), string.Empty, 34)
			.AddIconsTIDCount(_need_material)
			.EndWithAlert();
			
			return;
		}
		
		// The event is dispatched before Dispose so that listeners receive it while the popup
		// still exists.
		dispatchEvent( EVENT_USE_MATERIAL );
		Dispose();
	}
	
	//구체를 사용합니다.
	private void OnClickUseSphere(GEvent evt)
	{
		//구체.
		if (CAUIUtil.CheckCash (_need_sphere))
			return;
		
		
		// This point is reached only when CheckCash returned false. The event and the disposal
		// wait for the player's yes on a confirm popup.
		PopBasic pop = PopBasic.Confirm (null, CAText.Get("CONFIRM_HAVEN_EXTNED_SPHERE", _need_sphere));
		pop.addEventListener("OnYes",	delegate(GEvent evt_yes) { dispatchEvent( EVENT_USE_SPHERE ); Dispose(); });
	}
}
