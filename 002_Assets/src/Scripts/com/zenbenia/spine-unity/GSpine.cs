/*
 * Wraps a Spine SkeletonAnimation in a GMonoBehaviour that can be built from raw skeleton data or
 * from a prepared skeleton data asset. Initialization runs InitFromData, then Init through
 * GSpineFactory, then InitFromAsset and finally OnLoadSkeletonData. Each step that depends on
 * loading polls in a coroutine until its input is ready. A default animation name is held in
 * _default_animation until the skeleton exists, then played once. Spine track callbacks are
 * re-dispatched as named events, and alpha and color are pushed to every SkeletonAnimation under
 * this object.
 */
using System.Collections;
using UnityEngine;
using Spine;
using Spine.Unity;
using Animation = Spine.Animation;
using AnimationState = Spine.AnimationState;

namespace Zenbenia.Unity.SpineUtil
{
	public class GSpine : GMonoBehaviour
	{
		public const string EVENT_INIT = "OnSpineInited";
		public const string EVENT_TRACK_START = "OnTrackStart";
		public const string EVENT_TRACK_END = "OnTrackEnd";
		public const string EVENT_TRACK_COMPLETE = "OnTrackComplete";
		public const string EVENT_TRACK_EVENT = "OnTrackEvent";
		
		/// <summary>
		/// Creates a new GameObject carrying a GSpine. With a data set, initialization may finish
		/// in later frames, so wait for isLoaded or EVENT_INIT before relying on AniState.
		/// </summary>
		public static GSpine New(GSpineDataSet sds = null, string s_default_animation = null)
		{
			GameObject go = new GameObject();
			GSpine spine = go.AddComponent<GSpine> ();
			if(sds != null) spine.InitFromData (sds, s_default_animation);
			return spine;
		}
		
		/// <summary>
		/// Same as the data-set overload but starts from a skeleton data asset. If the asset is not
		/// loaded yet, the SetAni call here does nothing because AniState is still null.
		/// </summary>
		public static GSpine New(GSkeletonDataAsset sda, string s_default_animation = null)
		{
			GameObject go = new GameObject();
			GSpine spine = go.AddComponent<GSpine> ();
			if(sda != null) spine.InitFromAsset (sda, s_default_animation);
			if(s_default_animation != null) spine.SetAni (s_default_animation);
			return spine;
		}

		/// <summary> 是否已经加载完毕 </summary>
		public bool isLoaded{ get; protected set; }
		public SkeletonAnimation SkeletonAni{ get; protected set; }
		/// <summary>
		/// Null until OnLoadSkeletonData has added the SkeletonAnimation.
		/// </summary>
		public AnimationState AniState{ get { return SkeletonAni == null ? null : SkeletonAni.state; } }
		public GSkeletonDataAsset DataAsset{ get; protected set; }
		
		/// <summary> 动画集合 </summary>
		protected Dic<string, Animation> _animations = null;
		/// <summary> 动画集合 </summary>
		public Dic<string, Animation> Animations
		{ 
			// Built lazily on the first access after skeleton data exists, then cached. Before
			// that it returns null and tries again on the next access. If two animations share a
			// name, the entry later in list order wins.
			get{
				if( _animations == null && SkeletonAni != null && 
				   SkeletonAni.Skeleton != null && SkeletonAni.Skeleton.Data != null )
				{
					_animations = new Dic<string, Animation> ();
					ExposedList<Animation> list_anim = SkeletonAni.Skeleton.Data.Animations;
					for (int i = 0, len = list_anim.Count; i < len; i++) {
						Animation ani = list_anim.Items[i];
						if(_animations.ContainsKey(ani.name)){
							_animations[ani.Name] = ani;
						}else{
							_animations.Add(ani.Name, ani);
						}
					}
				}
				return _animations;
			}
		}
		
		/// <summary> 释放 </summary>
		public override void Dispose (EventManager evtm = null)
		{
			base.Dispose (evtm);
			
			SkeletonAni = null;
			DataAsset = null;
			
			// Dropping the cache keeps a disposed component from serving the old animation table.
			_animations = null;
		}

		public override void Awake ()
		{
			base.Awake ();
			// Added here so the mesh components already exist when OnLoadSkeletonData adds the
			// SkeletonAnimation.
			if(gameObject.GetComponent<MeshFilter>() == null){
				gameObject.AddComponent<MeshFilter>();
			}
			
			if(gameObject.GetComponent<MeshRenderer>() == null){
				gameObject.AddComponent<MeshRenderer>();
			}
			
		}

		
		#region init

		/// <summary>
		/// Pending animation name; OnLoadSkeletonData plays it and then clears it.
		/// </summary>
		private string _default_animation = null;

		public void InitFromData(GSpineDataSet sds, string s_default_animation = null)
		{
			// Stored before the null check, so a null data set still replaces any pending default.
			_default_animation = s_default_animation;
			if(sds == null){
				return;
			}
			
			if(sds.isLoadedTexture){
				OnLoadSpineData( sds );
			}else{
				// StartCoroutine needs this GameObject to be active. The coroutine polls once per
				// frame until the textures arrive.
				StartCoroutine( CouroutineWaitLoadData(sds) );
			}
		}
		
		private IEnumerator CouroutineWaitLoadData(GSpineDataSet sds)
		{	
			if(sds == null){
				yield break;
			}
			while(!sds.isLoadedTexture){
				yield return null;
			}
			OnLoadSpineData( sds );
		}
		
		private void OnLoadSpineData(GSpineDataSet sds)
		{
			if(sds == null || !sds.isLoadedTexture){
				return;
			}
			
			Init(sds.texture_count, sds.texture_filenames, sds.data_atlas, sds.data_json, sds.textures);
		}
		
		public void Init(int i_cnt_texture, string[] arr_filenames_texture, string s_atlas, string str_json, UnityEngine.Texture[] png_texture)
		{
			GSkeletonDataAsset sda = GSpineFactory.GetSkeletonDataAsset(i_cnt_texture, arr_filenames_texture, s_atlas, str_json, png_texture);
			// Passes the stored default on; InitFromAsset writes the same value back.
			InitFromAsset( sda, _default_animation );
		}
		
		public void InitFromAsset(GSkeletonDataAsset sda, string s_default_animation = null)
		{
			_default_animation = s_default_animation;
			if(sda == null){
				return;
			}
			
			if(sda.IsLoaded){
				OnLoadSkeletonData( sda );
			}else{
				StartCoroutine( CouroutineWaitLoadAsset(sda) );
			}
		}
		
		private IEnumerator CouroutineWaitLoadAsset (GSkeletonDataAsset sds)
		{
			if(sds == null){
				yield break;
			}
			while(!sds.IsLoaded){
				yield return null;
			}
			OnLoadSkeletonData( sds );
		}
		
		protected void OnLoadSkeletonData(GSkeletonDataAsset sda)
		{
			DataAsset = sda;
			
			// Reuses an existing SkeletonAnimation, so initializing again with a new asset does
			// not stack components.
			if(SkeletonAni == null){
				SkeletonAni = gameObject.AddComponent<SkeletonAnimation>();
			}
			SkeletonAni.skeletonDataAsset = DataAsset;
			// Initialize(true) rebuilds the skeleton from the newly assigned asset and discards
			// the previous state.
			SkeletonAni.Initialize(true);
			if(_default_animation != null){
				SetAni(_default_animation);
				// Cleared so a later re-initialization does not replay it.
				_default_animation = null;
			}
			
			
			// The skeleton was just created, so the alpha and color already held by the base are
			// applied to it again.
			SetAlpha (alpha, false);
			SetColor (color, false);
			
			// Set just before the event so that listeners see a ready component.
			isLoaded = true;
			dispatchEvent (EVENT_INIT);
		}
				
		#endregion
		
		#region SET
		
		public void SetAni(string s, bool bLoop = true){
			SetAni (0, s, bLoop);
		}
		
		/// <summary>
		/// Silently ignored before loading; use the default-animation argument to request an
		/// animation early. Handlers are attached only to the entry returned for this call.
		/// </summary>
		public void SetAni(int trackIndex, string s, bool bLoop = true){
			if(AniState == null){
				return;
			}
			TrackEntry te = AniState.SetAnimation (trackIndex, s, bLoop);
			te.Start += OnTrackStart;
			te.Event += OnTrackEvent;
			te.End += OnTrackEnd;
			te.Complete += OnTrackComplete;
		}		
		
		private void OnTrackStart(TrackEntry te){
			this.dispatchEvent<TrackEntry> (EVENT_TRACK_START, te);
		}
		
		private void OnTrackEvent(TrackEntry te, Spine.Event e){
			this.dispatchEvent<TrackEntryEvent> (EVENT_TRACK_EVENT, new TrackEntryEvent(te, e));
		}

		private void OnTrackEnd(TrackEntry te){
			this.dispatchEvent<TrackEntry> (EVENT_TRACK_END, te);
		}
		
		/// <summary>
		/// Dispatches before disposing so listeners still receive the event. Spine raises Complete
		/// at the end of each loop, so a looping track with isAutoDispose set disposes after its
		/// first pass.
		/// </summary>
		private void OnTrackComplete(TrackEntry te){
			this.dispatchEvent<TrackEntry> (EVENT_TRACK_COMPLETE, te);
			if(isAutoDispose){
				Dispose();
			}
		}

		/// <summary> 获取动画的持续时间, 单位为[sec/秒] </summary>
		public float GetAniDuration(string v){
			// Returns 0 both for an unknown name and before loading.
			Animation v_anim = GetAni (v);
			return v_anim != null ? v_anim.Duration : 0;
		}

		/// <summary> 获取动画 </summary>
		public Animation GetAni(string v){
			if(Animations == null){
				return null;
			}
			return Animations.ContainsKey(v) ? Animations[v] : null;
		}


		public override void SetAlpha (float value, bool bWithUIWidget)
		{
			base.SetAlpha (value, bWithUIWidget);
			// The true argument includes inactive children. Skeletons that are not initialized yet
			// are skipped.
			SkeletonAnimation[] arr_sa = GetComponentsInChildren<SkeletonAnimation>(true);
			if(arr_sa != null){
				foreach(SkeletonAnimation sa in arr_sa)
				{
					if( sa.skeleton == null ){
						continue;
					}
					sa.skeleton.A = alp;
				}
			}
		}

		public override void SetColor (Color value, bool bWithUIWidget)
		{
			base.SetColor (value, bWithUIWidget);
			SkeletonAnimation[] arr_sa = GetComponentsInChildren<SkeletonAnimation>(true);
			if(arr_sa != null){
				foreach(SkeletonAnimation iSa in arr_sa)
				{
					if( iSa.skeleton == null ){
						continue;
					}
					// Only RGB is written here; the skeleton's alpha is left to SetAlpha.
					iSa.skeleton.R = _color.r;
					iSa.skeleton.G = _color.g;
					iSa.skeleton.B = _color.b;
				}
			}
		}
		#endregion
		
		#region Process

		/// <summary>
		/// When true, the first Complete on any track disposes this component.
		/// </summary>
		public bool isAutoDispose = false;
		
		#endregion

		
	}
}
