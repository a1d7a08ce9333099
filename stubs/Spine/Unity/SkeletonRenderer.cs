// Stand-in for the Spine runtime (spine-unity): Spine.Unity.SkeletonRenderer and Spine.Unity.SkeletonAnimation.
// A renderer with no drawing: it holds the Skeleton made from its SkeletonDataAsset; SkeletonAnimation also
// holds the AnimationState and advances it in Update by Time.deltaTime.
// From this project's modified runtime: SkeletonRenderer.IS_UPDATE_PER_2_FRAME (rebuild the mesh every second
// frame; there is no mesh here, so nothing reads it), SkeletonAnimation.isNotAutoUpdate (Update does not
// advance the state) and SkeletonAnimation.UpdateManual(delta) (applies the state to the skeleton's mesh;
// the caller advances the state itself with AnimationState.UpdateManual, so it does not advance time).
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public static bool IS_UPDATE_PER_2_FRAME = true;

		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] public bool valid;
		[NonSerialized] public Skeleton skeleton;

		/// <summary> The skeleton, made first if need be. </summary>
		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		public virtual void Awake()
		{
			Initialize(false);
		}

		/// <summary> Makes the skeleton from skeletonDataAsset (again, when overwrite is set). </summary>
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null) return;
			SkeletonData data = skeletonDataAsset.GetSkeletonData(true);
			if (data == null) return;
			skeleton = new Skeleton(data);
			valid = true;
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public AnimationState state;
		/// <summary> When set, Update does not advance the state. </summary>
		public bool isNotAutoUpdate;

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			base.Initialize(overwrite);
			state = valid ? new AnimationState(skeleton.data) : null;
		}

		public virtual void Update()
		{
			if (!valid || state == null || isNotAutoUpdate || state.isNotAutoUpdate) return;
			state.Update(Time.deltaTime);
		}

		/// <summary> Applies the state to the skeleton's mesh; there is no mesh, and time is not advanced here. </summary>
		public void UpdateManual(float delta)
		{
		}
	}
}
