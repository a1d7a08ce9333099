/*
 * Dims the screen under a parent with a black overlay that fades in. New instantiates the prefab
 * and only flags the work; the first Update builds the overlay. This lets listeners added to the
 * returned block still receive OnJobStart, OnJobEnd and OnAppearEnd. After SetTarget, the block
 * disposes itself when that target goes away.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI{
public class CAScreenBlock : GMonoBehaviour{
	public const string PREFAB	= "UICommon/Component/CAScreenBlock";

	public const string EVENT_JOB_START		="OnJobStart";
	public const string EVENT_JOB_END		="OnJobEnd";
	public const string EVENT_APPEAR_END	="OnAppearEnd";

	bool _isNGUI;
	GMonoBehaviour _target;
	bool _hasTarget;
	bool _isNeedSetToBlack;
	private CAScreenBlock(){
	}
	public static CAScreenBlock New(Transform parent , bool bNGUI = true){
		CAScreenBlock block			= GMonoBehaviour.New<CAScreenBlock>(CAScreenBlock.PREFAB,parent,null);
		block.Init(bNGUI);
		return block;
	}

	#region black
	//----------------------
	// init
	//----------------------
	private void Init(bool bNGUI){
		_isNGUI = bNGUI;
		_isNeedSetToBlack = true;
	}

	//----------------------
	// black
	//----------------------	
	private void SetToBlack(){
		// OnJobStart goes out before the texture is loaded.
		dispatchEvent(EVENT_JOB_START);

		Texture texture	= GUnity.LoadTexture("Image/Talk/fs_black");
		Texture2D sprite = texture as Texture2D;
		if(sprite == null){
			return;
		}

		//object
		if(_isNGUI){
			// Both branches add one child holding the black texture at alpha 0. The NGUI branch
			// uses a UITexture sized to the texture; the other uses a GTextureObject.
			GameObject go		= new GameObject();
			go.AddChildTo(gameObject);
			UITexture graphic	= go.AddComponent<UITexture>();
			graphic.mainTexture	= sprite;
			graphic.width		= sprite.width;
			graphic.height		= sprite.height;
			graphic.alpha		= 0;
		}
		else{
			GTextureObject obj = GTextureObject.New(sprite);
			obj.AddChildTo(this);
			obj.alpha			= 0;
		}

		//motion			
		GMotion m = GMotion.New(this,12);
		// The block's alpha fades from 0 to 0.9 over 12. OnJobEnd is sent as soon as this motion
		// starts, and OnAppearEnd only when the motion is disposed.
		m.first_alpha	= 0;
		m.SetMotionAlpha(0.9f,0);


		dispatchEvent(EVENT_JOB_END);
		m.OnDispose	= delegate() {
			dispatchEvent(EVENT_APPEAR_END);
		};
	}
	#endregion

	#region blur
	//----------------------
	// init
	//----------------------
	private void InitBlur(bool bNGUI){
		_isNGUI = bNGUI;
		SetToBlur();
	}

	//----------------------
	// blur
	//----------------------	
	private void SetToBlur(){

		// create
		GameObject go		= new GameObject();
		go.AddChildTo(gameObject);
		go.SetScales(2f);

		GScreenCaptureBlur blur	= go.AddComponent<GScreenCaptureBlur>();
		blur.Init(GScreen.ratio/2f,4,true,_isNGUI);

		eventManager.AddEventListener(blur,EVENT_JOB_START,delegate(GEvent evt) {
			dispatchEvent(EVENT_JOB_START);
		});
		eventManager.AddEventListener(blur,EVENT_JOB_END,delegate(GEvent evt) {
			GMotion m		= GMotion.New(blur,12);
			m.first_alpha	= 0;
			m.SetMotionAlpha(1F,0);
			m.SetMotionColorRGB(0.67f,0.67f,0.67f,0);
			dispatchEvent(EVENT_JOB_END);

			m.OnDispose	= delegate() {
				dispatchEvent(EVENT_APPEAR_END);
			};
		});
	}
	#endregion


	public override void Update(){
		base.Update();
		
		if(_isNeedSetToBlack){
			_isNeedSetToBlack = false;
			SetToBlack();
		}
		
		if(_hasTarget){
			// Per-frame check: a target that reads as null or reports isDisposed ends the block,
			// even if its dispose event was never received.
			if(_target != null && _target.isDisposed || _target == null){
				Dispose();
			}
		}
	}

	public void SetTarget(GMonoBehaviour mb){
		_target = mb;
		_hasTarget = true;
		// Disposal also follows the target's own dispose event, so the block goes away in the same
		// call as its target.
		eventManager.AddEventListener(mb,EVENT_DISPOSE,delegate(GEvent evt) {
			this.OnDisposeTarget(evt);
			Dispose();
		});
	}

}
}
