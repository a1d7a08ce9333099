/*
 * Plays Spine skeleton effects and projectiles whose frames are stepped by the caller rather than
 * by Unity's clock. The shared base holds a pending skeleton asset and checks it on each update
 * until it reports loaded. At that point it builds the skeleton as a child and calls OnLoadAsset,
 * where each subclass starts its looping animation, switches to manual stepping and catches up to
 * the current frame. CsSpineEffect is placed by the camera, at a fixed spot or on a character, and
 * fades over time. It can also act as a wall or as a ticking damage, heal and buff area, and it is
 * destroyed or returned to its pool. CsSpineMissile moves along a normal, parabola or gravity
 * path. The expected call order is SetSpineNum, then PlayEffect or Init, then one UpdateManual per
 * game frame.
 */
using CaObject;
using Zenbenia.Unity;
using MaterialUI;
using UnityEngine;

namespace CA.Act
{
	/// <summary>
	/// _option must be assigned before CheckAssetLoad finds the asset loaded, because skeleton
	/// creation reads _option.aniName.
	/// </summary>
	public abstract class CsSpineEff : MonoBehaviour
	{
		/// <summary>
		/// Holds the asset only until its skeleton is built or loading throws. It is set to null in
		/// both cases, so one SetSpineNum builds at most one skeleton.
		/// </summary>
		protected Zenbenia.Unity.SpineUtil.GSkeletonDataAsset _asset;
		protected CsEffectOption _option = null;
		/// <summary>
		/// Subclass update methods advance these counters. UpdateFadeInOut compares them with the
		/// option's fade frames.
		/// </summary>
		protected int _frame_now;
		protected int _frame_max;
		protected Spine.Unity.SkeletonAnimation _skelAni;

		protected Color _color;
		/// <summary>
		/// Alpha taken straight from the option. Fades scale down from this value, while the red,
		/// green and blue options are divided by 255.
		/// </summary>
		protected float _color_alpha_first;

		protected CsSpineEff()
		{
		}

		public void SetSpineNum(int spineInt)
		{
			// The returned asset is only checked for IsLoaded later in CheckAssetLoad, so the
			// skeleton may appear on a later frame than the effect starts.
			_asset = CAPlay.rsc.LoadSpineDataAsset(CsLoadingManager.GetSpineFolderName(spineInt), false, "spine.atlas", "spine.json");
		}

		/// <summary>
		/// Runs on every update while the effect is alive. It does nothing until the asset is
		/// loaded and none is pending.
		/// </summary>
		protected void CheckAssetLoad()
		{
			try
			{
				if (_asset != null && _asset.IsLoaded)
				{
					Zenbenia.Unity.SpineUtil.GSpine gsData = Zenbenia.Unity.SpineUtil.GSpine.New(_asset, _option.aniName);

					// 스파인 파일을 이펙트 자식으로
					GUnity.AddChildTo(gsData, this, true);

					gsData.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
					gsData.transform.localScale = Vector3.one;
					gsData.transform.localPosition = Vector3.zero;

					// Clearing the asset here makes later calls skip creation, so the skeleton is
					// built once.
					_asset = null;

					_skelAni = gsData.SkeletonAni;

					OnLoadAsset(gsData);
				}
			}
			catch
			{
				// Any exception drops the asset, so the effect goes on without visuals. If it
				// failed before _skelAni was set, the null checks on _skelAni later skip animation
				// stepping.
				_asset = null;
			}
		}

		/// <summary>
		/// Hook called once, right after the skeleton is attached and _skelAni is set.
		/// </summary>
		protected virtual void OnLoadAsset(Zenbenia.Unity.SpineUtil.GSpine gs)
		{

		}

		protected void SetColorFromOption()
		{
			// 이펙트 옵션이 없다면 리턴
			if (_option == null)
				return;

			// Example: color_r 255 gives r 1.0 and color_r 128 gives about 0.5.
			_color = new Color();
			_color.a = _option.color_a;
			_color.r = _option.color_r / 255.0f;
			_color.g = _option.color_g / 255.0f;
			_color.b = _option.color_b / 255.0f;

			_color_alpha_first = _option.color_a;

			if (_skelAni != null)
				_skelAni.skeleton.SetColor(_color);
		}

		/// <summary>
		/// Fade-out runs first and fade-in second, so fade-in wins where both ranges overlap. A
		/// value of 0 turns off either fade. Fade-out example: fadeOutStart 40 and _frame_max 60
		/// give part 0.05. At frame 50 the alpha is first × (1 − 10 × 0.05) = half. Fade-in
		/// example: fadeInEnd 10 gives half alpha at frame 5.
		/// </summary>
		protected void UpdateFadeInOut()
		{
			// 이펙트 옵션이 없다면 리턴
			if (_option == null)
				return;

			if( _option.fadeOutStart != 0 && _frame_max != 0)
			{
				float gap = _frame_max - _option.fadeOutStart;
				// When fadeOutStart equals _frame_max, gap is 0. Part then stays 0 and the alpha
				// stays full instead of dividing by zero.
				float part = gap == 0 ? 0.0f : 1.0f / gap;
				if( _frame_now > _option.fadeOutStart )
				{
					_color.a = _color_alpha_first * (1.0f - (_frame_now - _option.fadeOutStart) * part);
					if( _skelAni != null )
						_skelAni.skeleton.SetColor(_color);
				}
			}

			if( _option.fadeInEnd != 0 )
			{
				float gap = _option.fadeInEnd;
				float part = gap == 0 ? 0 : 1.0f / gap;
				if ( _frame_now <= _option.fadeInEnd )
				{
					_color.a = _color_alpha_first * ( _frame_now * part );
					if (_skelAni != null)
						_skelAni.skeleton.SetColor(_color);
				}
			}
		}

		protected virtual void OnDestroy()
		{
			_skelAni = null;
		}
	}

	/// <summary>
	/// Effect bound to an optional owner character. Depending on its option, it follows that
	/// character and may act as a wall or as a field of effect.
	/// </summary>
	public class CsSpineEffect : CsSpineEff
	{
		private float _depthZ;
		private float _localRotationY = 0f;

		public float x;
		public float y;

		/// <summary>
		/// True from PlayEffect until SetDestroy.
		/// </summary>
		public bool isAlive { get; private set; }

		/// <summary>
		/// When set, SetDestroy hides the object and marks the pool entry free instead of
		/// destroying it.
		/// </summary>
		private CsFxManager.ObjectPool _objectPool = null;

		//Wall///////////////////////////////////
		// 벽을 지니는 이펙트가 이벤트에서 사용됨.
		public int hpMax = 0;
		public int hpNow = 0;
		/// <summary>
		/// SetFxDamage sets this to 10. It then counts down one step per update while the effect
		/// shakes sideways.
		/// </summary>
		private int _hitFrame = 0;

		public int wallRangeX = 0;
		public int wallRangeY = 0;
		private bool _wallIsEnemy = true;

		//FieldOfEffect//////////////////////////
		private EffFOE _FOE = null;
		/// <summary>
		/// Last frame on which UpdateFOE ran, so ticks are not processed twice for the same frame
		/// value.
		/// </summary>
		private int _frame_last_update_FOE = 0;
		private int _skillNum = 0;
		/// <summary>
		/// Share of the area damage given on each tick: 1 / restCnt, or 1 when a tick formula is
		/// used.
		/// </summary>
		private double _rate_damanage = 1.0d;
		private int _count_tick_rest = 0;
		private int _tickInterval = 0;
		private int _tickHeal = 0;
		/// <summary>
		/// Area position, truncated from the spawn x and y. It then moves by speedX on every
		/// processed frame.
		/// </summary>
		private int _x_FOE;
		private int _y_FOE;
		/////////////////////////////////////////

		public ChrState chr { get; private set; }
		/// <summary>
		/// The owner's y, raised by damageRange.y when the option asks for the head. It is 0 when
		/// there is no owner.
		/// </summary>
		private float chr_y
		{
			get
			{
				if (chr == null)
					return 0;
				return ( ( _option != null && _option.on_head ) ? chr.y + chr.damageRange.y : chr.y );
			}
		}

		private void Awake()
		{

		}

		/// <summary>
		/// obj_opt must not be null. The option object itself is changed: NaN or infinite x and y
		/// are reset to 0, and noMagnet is forced when there is no owner.
		/// </summary>
		public void PlayEffect(CsEffectOption obj_opt, ChrState obj_cs, CsFxManager.ObjectPool obj_pool = null)
		{
			isAlive = true;

			_option = obj_opt;
			// A null pool keeps any earlier pool, so a pooled instance stays pooled when it is
			// played again.
			if (obj_pool != null)
				_objectPool = obj_pool;

			CheckNan(ref _option.x);
			CheckNan(ref _option.y);

			chr = obj_cs;
			if( chr == null )
				_option.noMagnet = true;

			_frame_now = 0;
			// Returns early if the skeleton is not built yet. OnLoadAsset calls it again once the
			// skeleton exists.
			RefreshMaxFrame();

			SetColorFromOption();

			if (chr != null)
			{
				// Depth 0 places the effect 0.1 below the owner's spineZ. Otherwise depth is added
				// in tenths, so depth 5 gives spineZ + 0.5.
				if (_option.depth == 0)
					_depthZ = chr.spineZ - 0.1f;
				else
					_depthZ = chr.spineZ + (_option.depth / 10.0f);
			}
			else
				_depthZ = ( _option.depth / 10.0f );

			/// 카메라를 따라가는 이펙트라면 x = 0, y = 0, depth를 100또는 그 이상 이여야합니다.
			/// 이펙트는 depth가 카메라와 비슷하거나 낮다면
			/// 타격을 하더라도 피격자가 깜빡이지않습니다.
			Vector3 effectPos = Vector3.zero;
			Vector3 effectScale = Vector3.one;
			Quaternion effectRotation = Quaternion.Euler(0f, 0f, 0f); //Rotation z : angle

			// Placement modes are chosen in this order: camera follow, then fixed or ownerless,
			// then relative to the owner.
			if (_option.cameraFollow)
			{
				x = 0.0f;
				y = 0.0f;
				effectPos = new Vector3(x, y, _depthZ + 100.0f);
				effectScale = new Vector3(_option.xScale, _option.yScale, 1.0f);
			}
			else
				if (chr == null || _option.useFixedPosition)
			{
				x = _option.x;
				y = _option.y;
				effectPos = new Vector3(x, y, _depthZ);
				effectScale = new Vector3(_option.xScale, _option.yScale, 1.0f);
				effectRotation = Quaternion.Euler(0f, _localRotationY, _option.rotate);
			}
			else
			{
				if (!_option.isPg)
				{
					// Example: option x 10, scaleLast 2 and chr.x 100 give x = 120. The scale is
					// also multiplied by 2.
					effectScale = new Vector3(_option.xScale * chr.scaleLast, _option.yScale * chr.scaleLast, 1.0f);
					x = _option.x * chr.scaleLast + chr.x;
					y = (_option.y * chr.scaleLast) + chr_y;
					effectPos = new Vector3(x, y, _depthZ);
				}
				else
					if (_option.isPg)
				{
					// This path ignores the owner's scale and uses only the offsets.
					effectScale = new Vector3(_option.xScale, _option.yScale, 1.0f);
					x = _option.x + chr.x;
					y = _option.y + chr_y;
					effectPos = new Vector3(x, y, _depthZ);
				}
				effectRotation = Quaternion.Euler(0f, _localRotationY, _option.rotate);
			}

			if (_option.isKeepBuff)
				MagnetScale();

			// Mirrors the effect horizontally when the option is not facing left.
			if (!_option.leftView)
				effectScale.x *= -1.0f;

			GUnity.ChangePos(this.transform, effectPos);
			GUnity.ChangeScale(this.transform, effectScale);
			this.transform.localRotation = effectRotation;

			_x_FOE = (int)x;
			_y_FOE = (int)y;

			/// 지속형이라면 column 0번의 애니메이션으로 고정이다.
			if (_skelAni != null)
			{
				if (_skelAni.Skeleton != null)
					_skelAni.Skeleton.SetToSetupPose();

				if (_skelAni.state != null)
					_skelAni.state.SetAnimation(0, _option.aniName, true);
			}
		}

		/// <summary>
		/// With time 0, the lifetime comes from the animation length at 60 frames per second, so a
		/// 1.5 s animation gives 90 frames. If the lookup throws, for example because the animation
		/// is missing, it falls back to 60.
		/// </summary>
		private void RefreshMaxFrame()
		{
			if (_option == null || _skelAni == null)
				return;

			if (_option.time == 0)
			{
				try
				{
					float dur = _skelAni.skeleton.data.FindAnimation(_option.aniName).duration;
					_frame_max = (int)(dur * 60);
				}
				catch { _frame_max = 60; }
			}
			else
				_frame_max = _option.time;
		}

		/// <summary>
		/// Frames counted while the asset was loading are replayed in one step, so the animation
		/// matches _frame_now. For example, 30 frames become 0.5 s. Errors are logged and
		/// swallowed.
		/// </summary>
		protected override void OnLoadAsset(Zenbenia.Unity.SpineUtil.GSpine gs)
		{
			try
			{
			if (_skelAni.Skeleton != null)
				_skelAni.Skeleton.SetToSetupPose();

			/// 지속형이라면 column 0번의 애니메이션으로 고정이다.
			_skelAni.state.SetAnimation(0, _option.aniName, true);

			/// 애니메이션 설정은.. 반드시 최초 1회 UpdateManual을 일반 재생처럼 사용하고, 그 다음 부터 isNotAutoUpdate를 유지해야 한다.
			_skelAni.state.isNotAutoUpdate = true;
			_skelAni.skeleton.SetColor(_color);
			///
			if (_frame_now > 0)
				_skelAni.state.UpdateManual(0.016666f * _frame_now);

			RefreshMaxFrame();
			}
			catch( System.Exception e )
			{
				UnityEngine.Debug.Log("Effect Error : " + e.ToString());
			}
		}

		/// <summary>
		/// One game frame, in this order: asset check, following the owner, pause checks, fade,
		/// game logic, animation and lifetime. Following runs before the pause checks, so the
		/// effect stays on its owner while paused.
		/// </summary>
		public void UpdateManual(AC ac, bool bRunGameLogic)
		{
			if (isAlive)
				CheckAssetLoad();

			// 옵션이 없다면 에러. 에러를 띄워도 함수가 실행되니 리턴
			if (_option == null)
				return;

			if (chr != null && _option.useFixedPosition == false && _option.noMagnet == false && _option.cameraFollow == false)
			{
				// 이펙트의 x, y 좌표는 옵션으로부터 받아온 값에 히어로 위치로부터 계산한 값을 더해준다.
				x = (_option.x * chr.scaleLast) + chr.x;
				// Unlike PlayEffect, this adds the owner's air height, so the effect rises with an
				// airborne owner.
				y = (_option.y * chr.scaleLast) + chr_y + chr.air;
				GUnity.ChangePos(this.transform, new Vector3(x, y, _depthZ));
			}

			if (ACStatus.nowPause)
				return;

			if( AC.hitAllPause > 0 )
				return;
			// When a pause exception is set, only effects owned by that character keep advancing.
			if( AC.hitAllPauseBut != null && AC.hitAllPauseBut.c != chr )
				return;

			if (isFOE && ACStatus.nowBlackOut)
				return;

			UpdateFadeInOut();

			// When false, only visuals advance; wall pushing and area ticks are skipped.
			if( bRunGameLogic )
			{
				if( isFOE )
					UpdateFOE(ac);
				if( isWall )
					UpdateWall(ac);
			}

			////////////////////////////////////////////////////////////////////////////
			/// 애니메이션 관련 로직
			if (_option.cameraFollow)
			{
				// Camera-follow effects skip every owner-based removal check and end only at their
				// frame limit.
				Continue();
				return;
			}

			if (_option.noMagnet)
			{
				if (_hitFrame > 0)
				{
					// The shake offset flips sign with parity and shrinks by one each frame: 10
					// gives −10, then +9, −8 and so on down to +1.
					int valueRunDamage = _hitFrame;
					if (_hitFrame % 2 == 0)
						valueRunDamage *= -1;

					Zenbenia.Unity.GUnity.ChangePos(this.transform, new Vector3(x + valueRunDamage, y, _depthZ));
					_hitFrame--;
				}

				// An area x of 0 is treated as not set, so the effect keeps its current position.
				if (_FOE != null && _x_FOE != 0)
				{
					x = _x_FOE;
					y = _y_FOE;
					Zenbenia.Unity.GUnity.ChangePos(this.transform, new Vector3(x, y, _depthZ));
				}
			}

			bool destroy = false;

			if (chr != null)
			{
				// Effects marked outSider are exempt from removal caused by the owner's action.
				if (!_option.outSider)
				{
					int actionNow = chr.nowAction;
					if (_option.isKeepBuff == false)
						if (actionNow == ACTION.AERIAL_UP || actionNow == ACTION.AERIAL_DOWN ||
							actionNow == ACTION.DMG1 || actionNow == ACTION.DMG2 ||
							actionNow == ACTION.KO || actionNow == ACTION.KBACK ||
							actionNow == ACTION.BDASH)
							destroy = true;
					// When the owner enters a skill's first frame, any non-buff effect older than
					// 2 frames is removed.
					if (chr.nowActionIsSk && chr.chaCon.frame == 1 && _frame_now > 2)
						if (_option.isKeepBuff == false)
							destroy = true;
				}

				if (!_option.isPg && chr.fxRemoveRequestAll)
					destroy = true;
				if (_option.isKeepBuff && chr.nowAction == ACTION.DEATH_SPECIAL)
					destroy = true;
			}
			else
				if (_option.isKeepBuff)
				destroy = true;

			// Removal skips Continue, so the frame counter does not advance on the removal frame.
			if (destroy)
				SetDestroy();
			else
				Continue();
			/// 애니메이션 관련 로직
			////////////////////////////////////////////////////////////////////////////
		}

		/// <summary>
		/// Advances one frame and steps the animation by a 60th of a second. Example: with
		/// _frame_max 90, the effect is moved off screen and destroyed on the call where _frame_now
		/// becomes 91.
		/// </summary>
		private void Continue()
		{
			// Replaces the scale with the current zoom value, which drops the option's scale and
			// mirroring.
			if (_option.noZoom)
				GUnity.ChangeScale(this.transform, new Vector3(CsEnvironmentManager.zoomOutNow, CsEnvironmentManager.zoomOutNow, 1f));

			// 프레임 증가
			_frame_now++;

			if (_skelAni != null)
				_skelAni.state.UpdateManual(0.016666f);

			if (_frame_max > 0 && _frame_now > _frame_max)
			{
				x = -3000;
				y = -1000;
				Zenbenia.Unity.GUnity.ChangePos(this.transform, new Vector3(x, y, 0));
				SetDestroy();
			}
		}

		private void MagnetScale()
		{
			if (chr != null)
			{
				// Example: damageRange.x 100 and scale 1 give ratioX 2.
				float ratioX = chr.damageRange.x / 50f * chr.scale;
				float ratioY = chr.damageRange.y / 85f * chr.scale;

				GUnity.ChangeScale(this.transform, new Vector3(ratioX, ratioY, 1f));
			}
		}

		public static void CheckNan(ref float f)
		{
			// Resets NaN and infinite values to 0 so that invalid option coordinates cannot reach
			// the transform.
			if (float.IsInfinity(f) || float.IsNaN(f))
				f = 0;
		}

		public void SetDestroy()
		{
			// Clearing these flags stops wall and area logic even if UpdateManual is called again.
			isAlive = false;
			isFOE = false;
			isWall = false;

			chr = null;
			_FOE = null;

			// 오브젝트 풀링을 사용하는 경우
			if (_objectPool != null)
			{
				GUnity.SetActive(this, false);
				_objectPool.alive = false;
			}
			else // 수동으로 오브젝트를 생성하는 경우
			if (this != null && this.gameObject != null)
				Destroy(this.gameObject);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			chr = null;
			_option = null;
			_objectPool = null;
		}

		/// <summary>
		/// 자식의 피격처리시에만 사용한다.
		/// 현재 발사체 이펙트에서만 사용중.
		/// </summary>
		public void SetFxDamage(int damage)
		{
			// Damage is subtracted with no lower bound. Reaching 0 or below ends the effect
			// immediately.
			hpNow -= damage;
			_hitFrame = 10;
			if (hpNow <= 0)
				SetDestroy();
		}

		public bool isWall { get; private set; }
		public void InitWall(EffWall _wall, ChrState _cs)
		{
			// A null wall or owner leaves the effect as a non-wall and keeps earlier values.
			if (_wall == null || _cs == null)
				return;

			wallRangeX = _wall.rangeX;
			wallRangeY = _wall.rangeY;
			_wallIsEnemy = _wall.isEnemy;

			hpMax = _wall.hp;
			hpNow = _wall.hp;
			isWall = true;

			if (ACSetting.isPVP)
			{
				// PVP quadruples the wall's hit points, so 250 becomes 1000.
				hpMax = ((int)(hpMax * 4.0f));
				hpNow = ((int)(hpNow * 4.0f));
			}
		}

		/// <summary>
		/// Pushes overlapping characters out to the nearer edge of the wall. Example: myX 100 and
		/// range 20 give edges 80 and 120. A character at 85 with half-width 10 has its right edge
		/// at 95. It moves to 85 − (95 − 80) = 70, which puts that edge at 80. A range of 0
		/// disables pushing.
		/// </summary>
		private void UpdateWall(AC ac)
		{
			if (isWall == false)
				return;
			if (wallRangeX == 0)
				return;

			bool targetEnemy = _wallIsEnemy;
			float myX = this.transform.localPosition.x;
			int myRight = (int)(myX + wallRangeX);
			int myLeft = (int)(myX - wallRangeX);

			ac.Util_RunChrs(targetEnemy, delegate (ChrState cs)
				{
					float distCheck = AC.Util_DistDiff(new Vector2(myX, wallRangeX), cs);

					// Only characters for which Util_DistDiff returns 0 or less are pushed.
					if( distCheck <= 0f )
					{
						int crR = (int)(cs.x + cs.damageRange.x);
						int crL = (int)(cs.x - cs.damageRange.x);

						if (myLeft < crR && crR < myX)
						{
							cs.x = (float)(cs.x - (crR - myLeft));
						}
						if (myX < crL && crL < myRight)
						{
							cs.x = (float)(cs.x + (myRight - crL));
						}
					}
				}
			);
		}

		public bool isFOE { get; private set; }

		/// <summary>
		/// Example: restCnt 4 gives a damage share of 0.25, and a heal of 100 gives 25 per tick. A
		/// restCnt of 0 counts as 1. A tick formula sets the tick count to 10000000, which is
		/// effectively unlimited. An interval of 0 falls back to 60 frames.
		/// </summary>
		public void InitFOE(EffFOE o_jang, int i_skillNum, ChrState o_cs)
		{
			if (o_jang == null || o_cs == null)
				return;

			isFOE = true;
			_FOE = o_jang;
			_skillNum = i_skillNum;

			_frame_last_update_FOE = 0;

			_count_tick_rest = _FOE.restCnt;
			if (_count_tick_rest == 0)
				_count_tick_rest = 1;

			if (_FOE.has_damageTickFormula)
			{
				_count_tick_rest = 10000000;
				_rate_damanage = 1.0d;
			}
			else
				_rate_damanage = 1.0d / (double)_count_tick_rest;

			_tickHeal = _FOE.GetHeal(o_cs);
			if (_FOE.has_healTickFormula)
				_count_tick_rest = 10000000;
			else
				_tickHeal = _tickHeal / _count_tick_rest;

			_tickInterval = _FOE.tickInterval;
			if (_tickInterval == 0)
				_tickInterval = 60;
		}

		/// <summary>
		/// UpdateFOE runs before Continue increments the frame, so the first call sees frame 0,
		/// which never ticks. Example: an interval of 60 with 4 ticks fires at frames 60, 120, 180
		/// and 240. The tick count drops even when IsAllowStateFOE is false. On each tick, damage,
		/// heal and buffs run in that order.
		/// </summary>
		private void UpdateFOE(AC ac)
		{
			if (_FOE == null)
				return;
			if (chr == null)
				return;

			if (_frame_last_update_FOE == _frame_now)
				return;
			_frame_last_update_FOE = _frame_now;

			if (_FOE.speedX != 0)
			{
				if (!chr.leftView)
					_x_FOE += _FOE.speedX;
				else
					_x_FOE -= _FOE.speedX;
			}

			if (_frame_now != 0 && _frame_now % _tickInterval == 0 && _count_tick_rest != 0)
			{
				_count_tick_rest--;

				if ( AC.IsAllowStateFOE )
				{
					InvokeFOEDamage(ac);
					InvokeFOEHeal(ac);
					InvokeFOEBuff(ac);
				}
			}
		}

		/// <summary>
		/// The area's y always comes from the option. Its x is the stage start for camera-follow
		/// effects, otherwise the effect's current x.
		/// </summary>
		protected Vector2 GetPosFOE()
		{
			if (_FOE == null)
				return new Vector2();

			if( _option.cameraFollow )
				return new Vector2(AC.stageStartPoint, _option.y);
			else
				return new Vector2(this.transform.localPosition.x, _option.y);
		}

		protected Vector2 GetRangeFOE()
		{
			if (_FOE == null)
				return new Vector2();

			// Camera-follow areas span the whole stage length.
			if( _option.cameraFollow )
				return new Vector2(AC.stageLength, _FOE.rangeY);
			else
				return new Vector2(_FOE.rangeX, _FOE.rangeY);
		}

		/// <summary>
		/// Allies are characters on the owner's side (isPlayer), and enemies are on the other side.
		/// Dead characters and those outside the area are skipped. Legacy and parsed buffs can both
		/// apply to the same target.
		/// </summary>
		private void InvokeFOEBuff(AC ac)
		{
			if (AC.IsAllowStateFOE == false)
				return;

			if (_FOE == null)
				return;
			if (chr == null)
				return;

			Vector2 v_pos = GetPosFOE();
			Vector2 v_range = GetRangeFOE();

			// 아군 조사하여, 대상이면 버프를 건다.

			if (_FOE.addBuffAlly != null || _FOE.add_buff_ally_parsed != null)
			{
				if (_FOE.addBuffAlly != null)
					_FOE.addBuffAlly.SetTargetOnlyHit();


				ac.Util_RunChrs(chr.isPlayer, delegate (ChrState cs)
				{
					if (cs.isAlive == false)
						return;

					if (!ACUtil.CrashCheck(v_pos, v_range, cs.x, cs.air, cs.damageRange.x, cs.damageRange.y))
						return;

					if (_FOE.addBuffAlly != null)
						ac.Func_AddBuffLegacy(_FOE.addBuffAlly, chr, cs, true);
					if (_FOE.add_buff_ally_parsed != null)
						ac.Func_AddBuff(_FOE.add_buff_ally_parsed, chr, cs, null, true);
				});
			}

			if (_FOE.addBuffEnemy != null || _FOE.add_buff_enemy_parsed != null)
			{
				if (_FOE.addBuffEnemy != null)
					_FOE.addBuffEnemy.SetTargetOnlyHit();

				ac.Util_RunChrs(!chr.isPlayer, delegate (ChrState cs)
				{
					if (cs.isAlive == false)
						return;

					if (!ACUtil.CrashCheck(v_pos, v_range, cs.x, cs.air, cs.damageRange.x, cs.damageRange.y))
						return;

					if (_FOE.addBuffEnemy != null)
						ac.Func_AddBuffLegacy(_FOE.addBuffEnemy, chr, cs, true);
					if (_FOE.add_buff_enemy_parsed != null)
						ac.Func_AddBuff(_FOE.add_buff_enemy_parsed, chr, cs, null, true);
				});
			}
		}

		private void InvokeFOEHeal(AC ac)
		{
			if (AC.IsAllowStateFOE == false)
				return;

			if (_FOE == null)
				return;
			if (chr == null)
				return;

			// Also returns when per-tick division has reduced the heal to 0.
			if (_tickHeal <= 0)
				return;

			Vector2 v_pos = GetPosFOE();
			Vector2 v_range = GetRangeFOE();

			bool isPlayerNow = chr.isPlayer;
			ac.Util_RunChrs(isPlayerNow, delegate (ChrState cs)
				{
					if (cs.isEnableHeal == false)
						return;

					if (!ACUtil.CrashCheck(v_pos, v_range, cs.x, cs.air, cs.damageRange.x, cs.damageRange.y))
						return;

					ac.Func_Heal(cs, _tickHeal, true, true);
				}
			);
		}

		private void InvokeFOEDamage(AC ac)
		{
			if( AC.IsAllowStateFOE == false )
				return;

			if (_FOE == null)
				return;
			if (chr == null)
				return;

			// The tick formula takes priority over the plain damage formula. Passing
			// _rate_damanage gives each tick its share of the damage.
			ACCalculator calc = _FOE.has_damageTickFormula ? _FOE.damageTickCalc : _FOE.damageCalc;
			if (calc == null)
				return;

			SetDamageInfo setInfo = new SetDamageInfo(GetPosFOE(), null, chr);
			setInfo.SetDamageFormula(calc, _FOE.damage);
			setInfo.SetFromJangpan(_FOE, _skillNum, chr, _rate_damanage);
			setInfo.range = GetRangeFOE();
			if (_FOE.isAttract)
				setInfo.attractX = this.transform.localPosition.x;

			// 데미지 처리
			ac.ProcDamage(chr, setInfo);
		}
	}

	/// <summary>
	/// Projectile stepped by its own UpdateManual, which returns false once the projectile is dead
	/// or has no missile data. Unity's Update only checks the asset load.
	/// </summary>
	public class CsSpineMissile : CsSpineEff
	{
		// 이 발사체가 어떤 데미지분에 사용되는지, 이전에 어떤 발사체가 생겼는지를 알아본다. 예를 들어 분열발사체였다면, 날라가다가 분열되면, 분열된 발사체의 source는 이전 발사체가 된다.
		public int id_damage = 0;

		public ChrState chr = null;
		public FRAME_EVENT frame_event = null;

		private bool _isAlive = false;
		public bool isAlive { get { return _isAlive; } }

		private float _depthZ = -5;

		public bool bottomJudgement = false;
		public bool routeJudgement = true;
		public bool lastFrame = false;

		/// <summary>
		/// Set from the frame event's hitMaxCount in Init.
		/// </summary>
		public int hitCountRemain = 1;

		//PARABOLA
		private float _startX = 0;
		private float _startY = 0;
		private float _startAir = 0;
		/// <summary>
		/// Flight progress for the parabola path. Frames past the maximum continue in a straight
		/// line using the saved end velocity.
		/// </summary>
		public int _frame_fly_now = 0;
		public int _frame_fly_max = 0;
		public float nowMissileAir = 0;
		private float _speed_gravity = 0;
		private float _dist_total_move_x = 0;
		private float _dist_total_move_y = 0;

		private float _movingXEnd = 0;
		private float _movingYEnd = 0;

		private float _movingXEndSpeed = 0;
		private float _movingYEndSpeed = 0;
		//PARABOLA

		private float _MoveSpeed = -1;

		public bool isEnemy { get; private set; }

		public bool keepView
		{
			get
			{
				return (frame_event != null && frame_event.missile != null && frame_event.missile.keepView);
			}
		}

		public bool isNormalAtk
		{
			get
			{
				return this.skillNum == 0;
			}
		}

		public int skillNum { get; private set; }
		public bool leftView { get; private set; } //Left View인 경우 true

		private void Awake()
		{
		}

		private void Start()
		{
		}

		private double RadianToDegree(double rad)
		{
			return rad * (180.0 / System.Math.PI);
		}

		/// <summary>
		/// Returns the angle in degrees from p1 to p2 using Atan2, so (0,0) to (1,1) gives 45.
		/// </summary>
		private double GetAngle(UnityEngine.Vector2 p1, UnityEngine.Vector2 p2)
		{
			double dx = (double)p2.x - (double)p1.x;
			double dy = (double)p2.y - (double)p1.y;
			return RadianToDegree(System.Math.Atan2(dy, dx));
		}

		public bool hasMoveSpeedSet { get; private set; }
		/// <summary>
		/// Computed once, then cached. Parabola speed is the total x distance divided by flight
		/// frames, so 300 over 30 frames gives 10. An unknown flyType still caches −1.
		/// </summary>
		public float MoveSpeed
		{
			get
			{
				if( !hasMoveSpeedSet )
				{
					// 런타임에서 게산이 필요할수도있다...

					if( frame_event != null && frame_event.missile != null )
					{
						MISSILE msl = frame_event.missile;
						switch (msl.flyType)
						{
							case "NORMAL":
								_MoveSpeed = msl.speedX;
								break;
							case "PARABOLA":
								_MoveSpeed = _dist_total_move_x / _frame_fly_max;
								break;
							case "GRAVITY":
								_MoveSpeed = msl.speedX;
								break;
						}

						hasMoveSpeedSet = true;
					}
				}

				return _MoveSpeed;
			}
		}

		/// <summary>
		/// Returns early on a null frame event or option. With no missile data it stops after
		/// marking the projectile alive, and UpdateManual then returns false on each call.
		/// </summary>
		public void Init(ChrState o_cs, CsEffectOption opt, FRAME_EVENT o_fe, AC o_ac, int i_skillNum)
		{
			if (o_fe == null)
				return;
			if (opt == null)
				return;

			chr = o_cs;
			this._option = opt;
			frame_event = o_fe;
			skillNum = i_skillNum;
			isEnemy = (o_cs != null && o_cs.enemy);

			this.leftView = opt.leftView;
			this.hitCountRemain = frame_event.hitMaxCount;

			_isAlive = true;

			MISSILE msl = frame_event.missile;
			if (msl == null)
				return;

			SetColorFromOption();

			_frame_max = msl.aliveTimeMax;

			this._frame_now = 0;
			float characterSize = 1.0f;
			float msl_y = msl.GetPosYCreate();
			if (chr != null)
			{
				// The launch height scales with the owner's characterSize.
				characterSize = chr.exData.characterSize;
				_startAir = msl_y * characterSize;
				nowMissileAir = msl_y * characterSize;
			}
			else
			{
				_startAir = msl_y;
				nowMissileAir = msl_y;
			}

			this.routeJudgement = msl.routeJudgement;
			this.bottomJudgement = msl.bottomJudgement;

			// The rotation is mirrored when facing left.
			this.transform.localRotation = Quaternion.Euler(0f, 0f, msl.rotate * (leftView ? -1 : 1));
			GUnity.ChangeScale(this.transform, new Vector3(msl.scaleX * _option.xScale, msl.scaleY * _option.yScale));

			float tempPosX = msl.GetPosXCreate();
			float tempPosY = msl.GetPosYCreate();
			if (chr != null)
			{
				_startY = chr.y;

				tempPosX *= characterSize;
				tempPosY *= characterSize;

				// PosCreate
				tempPosX = leftView ? chr.x - tempPosX : chr.x + tempPosX;
				tempPosY = chr.y + tempPosY;
			}

			GUnity.ChangePos(this.transform, new Vector3(tempPosX, tempPosY, _depthZ));

			if (msl.flyType.Equals("GRAVITY"))
			{
				// Gravity flight starts from the actual spawn y, so its height is an absolute y.
				nowMissileAir = this.transform.localPosition.y;
				_speed_gravity = 0f;
			}

			//move x velo check
			// fix flip
			float tMoveX = this.transform.localScale.x;
			// Negates the x scale when facing right, the same mirroring as PlayEffect.
			if (!leftView)
				tMoveX *= -1;

			Vector3 setScale = this.transform.localScale;
			setScale.x = tMoveX;
			GUnity.ChangeScale(this.transform, setScale);

			if (msl.flyType.Equals("PARABOLA"))
			{
				float tPosX = msl.GetPosXCreate();

				_startX = chr == null ? tPosX : (leftView ? chr.x - tPosX : chr.x + tPosX);

				if( msl.guideType == "FIRST_ENEMY" )
				{
					// Results of −999 or less are treated as no enemy found. Otherwise the
					// distance to that enemy is written into the missile data's hitX.
					float tx = (int)o_ac.Util_GetXNearEnemy(_startX, _startY, !isEnemy);
					if (tx > -999)
					{
						tx -= _startX;
						if (tx < 0)
							tx *= -1;
						msl.hitX = (int)tx;
					}
				}

				_frame_fly_now = 0;
				_frame_fly_max = msl.time;
				
				int modHitX = msl.hitX;
				// Random.Range with ints excludes the upper bound, so this adds 0 to hitXRandom −
				// 1.
				if (msl.hitXRandom != 0)
					modHitX += UnityEngine.Random.Range(0, msl.hitXRandom);

				// The travel distance is negated when facing left.
				if (!leftView)
					_dist_total_move_x = modHitX;
				else
					_dist_total_move_x = modHitX * -1;
				_dist_total_move_y = msl.maxY;
			}
		}

		private void Update()
		{
			if (isAlive)
				CheckAssetLoad();
		}

		/// <summary>
		/// Same setup as the effect version, but exceptions are silently ignored and the lifetime
		/// is not recalculated.
		/// </summary>
		protected override void OnLoadAsset(Zenbenia.Unity.SpineUtil.GSpine gs)
		{
			try
			{
				if (_skelAni.Skeleton != null)
					_skelAni.Skeleton.SetToSetupPose();

				_skelAni.state.SetAnimation(0, _option.aniName, true);

				/// 애니메이션 설정은.. 반드시 최초 1회 UpdateManual을 일반 재생처럼 사용하고, 그 다음 부터 isNotAutoUpdate를 유지해야 한다.
				_skelAni.state.isNotAutoUpdate = true;
				_skelAni.skeleton.SetColor(_color);
				///
				if (_frame_now > 0)
					_skelAni.state.UpdateManual(0.016666f * _frame_now);
			}
			catch { }
		}

		public bool UpdateManual()
		{
			if (_isAlive == false)
				return false;

			if (frame_event == null)
				return false;
			MISSILE msl = frame_event.missile;
			if (msl == null)
				return false;

			UpdateFadeInOut();

			//서 있는 위치에서 각도, 이속에 따라 이동함.
			float moveX = 0;
			float moveY = 0;

			if (msl.flyType.Equals("NORMAL"))
			{
				// Height accumulates speedY on every frame, and y is that height above the owner's
				// starting y.
				nowMissileAir += msl.speedY;
				this.transform.localRotation = Quaternion.Euler(0f, 0f, msl.rotate * (leftView ? -1 : 1));
				moveX = this.transform.localPosition.x + (msl.speedX * (leftView ? -1 : 1));
				moveY = _startY + nowMissileAir;

				// Only a flag for callers; the projectile keeps moving until its frame limit.
				if (nowMissileAir < 0)
				{
					lastFrame = true;
				}
			}
			else if (msl.flyType.Equals("PARABOLA"))
			{
				// x grows linearly with progress, and y = sin(π·t)·maxY, so the peak is at half
				// the flight. Example: time 30 and maxY 100 give 100 at frame 15 and about 0 at
				// frame 30. The difference from the previous frame gives the tangent used for
				// rotation.
				float tx = _dist_total_move_x * ((float)_frame_fly_now / (float)_frame_fly_max);
				float ty = (float)(System.Math.Sin((System.Math.PI / _frame_fly_max) * _frame_fly_now) * _dist_total_move_y);

				float tx2 = _dist_total_move_x * ((float)(_frame_fly_now - 1) / (float)_frame_fly_max);
				float ty2 = (float)(System.Math.Sin((System.Math.PI / _frame_fly_max) * (_frame_fly_now - 1)) * _dist_total_move_y);

				float calTx = tx - tx2;
				float calTy = ty - ty2;

				float theta = (float)GetAngle(Vector2.zero, new Vector2(calTx, calTy));

				if (leftView)
					theta -= 180;

				if( _frame_fly_now == _frame_fly_max )
				{
					// 목표분기에 도달한 순간 x, y 위치와 그때의 속도를 저장한다.
					_movingXEnd = tx;
					_movingYEnd = ty;
					_movingXEndSpeed = calTx;
					_movingYEndSpeed = calTy;
				}
				else
				if( _frame_fly_now > _frame_fly_max )
				{
					// y위치가 움직이지않으면 회전이 갇힌다.
					_movingYEndSpeed *= 1.1f;
					_movingXEnd += _movingXEndSpeed;
					_movingYEnd += _movingYEndSpeed;
					tx = _movingXEnd;
					ty = _movingYEnd;
				}

				moveX = _startX + tx;
				moveY = _startY + _startAir + ty;

				if (msl.antiRotate == false)
					this.transform.localRotation = Quaternion.Euler(0f, 0f, theta);
				nowMissileAir = _startAir + ty;
				_frame_fly_now++;

				if (_startAir + ty < 0)
				{
					lastFrame = true;
				}
			}
			else if (msl.flyType.Equals("GRAVITY"))
			{
				// Speed grows by 0.3 + speedY on every frame. With speedY 0, the height drops by
				// 0, then 0.3, then 0.6.
				nowMissileAir -= _speed_gravity;
				_speed_gravity += 0.3f + msl.speedY;

				moveX = this.transform.localPosition.x + (msl.speedX * (leftView ? -1 : 1)); // 방향만 중력에 따릅니다.
				moveY = nowMissileAir;

				float tx = msl.speedX;
				float ty = _speed_gravity * -1;

				// Rotation follows the current velocity, pointing along speedX and the downward
				// speed.
				float theta = (float)GetAngle(Vector2.zero, new Vector2(tx, ty));

				if (leftView)
					theta -= 180;

				this.transform.localRotation = Quaternion.Euler(0f, 0f, theta);

				if (nowMissileAir < 0)
				{
					lastFrame = true;
				}
			}

			GUnity.ChangePos(this.transform, new Vector3(moveX, moveY, _depthZ));

			///////////////////
			/// 애니메이션
			_frame_now++;

			if (_skelAni != null)
				_skelAni.state.UpdateManual(0.016666f);

			// Destroyed on the call where _frame_now reaches _frame_max, and that call still
			// returns true.
			if (this._frame_now >= _frame_max)
			{
				SetDestroy();
			}

			return true;
		}

		/// <summary>
		/// No pooling: the game object is always destroyed if it exists.
		/// </summary>
		public void SetDestroy()
		{
			this._isAlive = false;

			if (this != null && this.gameObject != null)
				Destroy(this.gameObject);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
