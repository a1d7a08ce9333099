/*
 * Vertical scrollbar whose bar length is a share of the track and whose opacity fades out after
 * each Show. bar_size, SetBarRate and SetBarPos together map a 0 to 1 scroll position onto the
 * bar's y.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI{
public class CAScrollbar : GMonoBehaviour,IGScrollbar{
	public const string PREFAB	= "UICommon/Component/CAScrollbar";

	public UITexture tx_bar;
	public UITexture tx_bg;

	public const float ALPHA_SHOW = 1.8f;
	public const float ALPHA_MINUS_PER_FRAME = 0.015f;

	//------------------------------------------------
	// Variable
	//------------------------------------------------
	private float		_bar_pos = 0f;

	//バーが最上位に来た時のy座標
	private float		_min_y = 0f;

	//バーが最下位に来た時のy座標
	private float		_max_y = 0f;

	//バーが移動できるy座標の範囲
	private float		_range = 0f;

	private float		_alpha_diplay = 1.0f;

	private float		_bar_rate = 1f;
	
	private int			_size = 250;

	public int bar_size{
		get{
			return _size;
		}
		set{
			_size = value;

			if(tx_bar != null){
				tx_bar.width	= (int)(_size * _bar_rate);
			}
			if(tx_bg != null){
				tx_bg.width		= _size;
			}

			// For example, size 250 and rate 0.4 give a bar 100 wide, min_y 75, max_y -75 and
			// range -150. Position 0 then puts the bar at y 75 and position 1 at -75.
			_min_y	= (_size-_size*_bar_rate)*0.5f;		//最上位y座標
			_max_y	= (_size-_size*_bar_rate)*-0.5f;	//最下位y座標
			_range	= _max_y - _min_y;	//移動できるy座標の範囲
		}
	}
	//------------------------------------------------
	// Method
	//------------------------------------------------
	public void Show(){
		_alpha_diplay	= ALPHA_SHOW;
	}

	public void SetBarPos(float f){
		// Positions are clamped to 0 to 1, so overscroll pins the bar at an end.
		f	= Mathf.Min(Mathf.Max(f,0),1);
		_bar_pos = f;
		GUnity.SetY(tx_bar,_min_y + _range * _bar_pos);
	}

	public void SetBarRate(float f){
		_bar_rate		= Mathf.Min(1,f);
		// Reassigning bar_size reruns its setter to resize the bar and recompute the limits. The
		// bar's y is not moved until the next SetBarPos.
		this.bar_size	= this.bar_size;		
	}

	//------------------------------------------------
	// time update
	//------------------------------------------------
	public override void Update(){
		base.Update();

		//フェードアウト用
		if(_alpha_diplay > 0f){
			// Show sets 1.8 and the shown alpha is capped at 1. The bar stays opaque for about 53
			// frames, then fades over about 67.
			_alpha_diplay -= ALPHA_MINUS_PER_FRAME;
		}
		alpha	= Mathf.Min(_alpha_diplay,1);
	}

}
}//namespace
