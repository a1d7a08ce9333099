/*
 * Turns effect requests, raised as events by the act core, environment, stage and character
 * controllers, into spine effect objects, and also spawns missiles and pooled damage and heal
 * numbers. StartEventListen and AddEventListenChr register handlers that unpack EvtEffect,
 * EvtEffectPg or EvtEffectCamFix payloads and call PlayEffect, PlayPgEffect or
 * PlayEffectCameraFix. Each of those builds a CsEffectOption, takes a CsSpineEffect from a pool
 * keyed by spine number or creates a new GameObject, and hands it to the act core through
 * AddEffect. Init must run first, because every effect and missile path uses the stored act core
 * and parents objects under its controls transform. Effect and missile object names share one
 * static id counter, which ResetClass restarts.
 */
using CA;
using CA.GActData;
using Zenbenia.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CA.Act
{
    /// <summary>
    /// CS FX Manager
    /// </summary>
    public class CsFxManager : GMonoBehaviour
    {
        /// <summary>
        /// event name of effect
        /// </summary>
        public const string EVENT_ACT_EFFECT = "onActFireEffect";
        /// <summary>
        /// Event name for hit/block style effects; it is handled by UpdateProPgEffectEvent and
        /// registered only on the act core.
        /// </summary>
        public const string EVENT_ACT_EFFECT_PG = "onActFirePgEffect";
        /// <summary>
        /// effect wrapping gameobject ( EffectScreen )
        /// </summary>
        public GameObject go_fx_screen;
        public Transform Trans_camera_spine;

        /// <summary>
        /// hidden object pool parent
        /// </summary>
        public GameObject hiddenParent;
        /// <summary>
        /// normalized effect pool
        /// </summary>
        public List<ObjectPool> nmFxPool = new List<ObjectPool>();
        /// <summary>
        /// pg(hit,block..) effect pool
        /// </summary>
        public List<ObjectPool> pgFxPool = new List<ObjectPool>();
        /// <summary>
        /// event has set? if set , return
        /// </summary>
        private bool _hasEventSet = false;
        /// <summary>
        /// my parent act core
        /// </summary>
        private AC _ac;
        /// <summary>
        /// prefab_number_damage(no reflect)
        /// </summary>
        private GameObject _prefab_number_damage;
        /// <summary>
        /// Loaded lazily from Resources on the first heal number, like the damage prefab.
        /// </summary>
        private GameObject _prefab_number_heal;

        /// <summary>
        /// Each number pool keeps every instance ever created, and its count field is increased
        /// with each Add, so it matches the list's Count; an entry is free for reuse while its
        /// GameObject is inactive.
        /// </summary>
        private List<GameObject> _num_heal_pool = new List<GameObject>();
        private int _num_heal_pool_count = 0;
        private List<GameObject> _num_dmg_pool = new List<GameObject>();
        private int _num_dmg_pool_count = 0;

        /// <summary>
        /// Static, so it is shared by all instances; GetNextGID pre-increments, so the first id
        /// after start or ResetClass is 1.
        /// </summary>
        private static int __last_effect_id = 0;
        /// <summary>
        /// get effect object id
        /// </summary>
        public static int GetNextGID()
        {
            __last_effect_id++;
            return __last_effect_id;
        }

        /// <summary>
        /// Restarts id numbering, so ids handed out earlier can appear again in new object names.
        /// </summary>
        public static void ResetClass()
        {
            __last_effect_id = 0;
        }

        /// <summary>
        /// get my controls.transform (with ac)
        /// </summary>
        Transform Trans_Controls
        {
            get
            {
                // Null until Init has stored the act core; callers pass the result straight on as
                // a parent.
                if (_ac != null) return _ac.Trans_Controls;
                return null;
            }
        }

        /// <summary>
        /// init
        /// </summary>
        /// <param name="actCore"></param>
        public void Init(AC actCore)
        {
            // Must be called before any play method, since they read the act core through _ac and
            // Trans_Controls.
            _ac = actCore;
        }

        /// <summary>
        /// start event listen
        /// </summary>
        /// <param name="ac"></param>
        public void StartEventListen(AC ac, CsEnvironmentManager env, CsStageManager sta)
        {
            //if sta (env) has already its eventlistenner
            //not need for the second call...
            if (_hasEventSet) return;
            // The flag is set before registering, so a repeated call is ignored entirely, even if
            // it passes different env or sta objects.
            _hasEventSet = true;

            // Plain effects can come from the act core, environment and stage senders, and all
            // three go to the same handler.
            eventManager.AddEventListener(ac, EVENT_ACT_EFFECT, UpdateProEffectEvent); //for ac's character sprite effect
            eventManager.AddEventListener(env, EVENT_ACT_EFFECT, UpdateProEffectEvent); //for enviroment special effect
            eventManager.AddEventListener(sta, EVENT_ACT_EFFECT, UpdateProEffectEvent); //for stage special effect
            // Pg effects are listened for only on the act core.
            eventManager.AddEventListener(ac, EVENT_ACT_EFFECT_PG, UpdateProPgEffectEvent); //for ac's character PG spine sprite effect
            // Camera-fixed effects and camera size changes are listened for only on the
            // environment.
            eventManager.AddEventListener(env, "onActFireCameraFixEffect", UpdateProEffectCamFixEvent); //for camera combine effect
            eventManager.AddEventListener(env, "onChangeCameraSize", OnChangeCameraSize);
        }

        /// <summary>
        /// Add event listen(Called By CsSpineSprite , when instantiated.)
        /// </summary>
        public void AddEventListenChr(CsCharacterController ccon)
        {
            // Null controllers are ignored; unlike StartEventListen, there is no guard against
            // registering the same controller twice.
            if (ccon == null) return;
            eventManager.AddEventListener(ccon, EVENT_ACT_EFFECT, UpdateProEffectEvent); 
        }

        public void RemoveEventListenChr(CsCharacterController ccon)
        {
            if (ccon == null) return;
            // Only the controller is passed, with no event name or handler.
            eventManager.RemoveEventListener(ccon);
        }
        /// <summary>
        /// effect event
        /// </summary>
        /// <param name="evt"></param>
        public void UpdateProEffectEvent(GEvent evt)
        {
            // The payload must be an EvtEffect; a null value is dropped without playing anything.
            EvtEffect ee = evt.GetValue<EvtEffect>();
            if (ee == null) return; //invalid event value
            PlayEffect(ee);
        }

        /// <summary>
        /// Pg effect event
        /// </summary>
        /// <param name="evt"></param>
        public void UpdateProPgEffectEvent(GEvent evt)
        {
            EvtEffectPg epg = evt.GetValue<EvtEffectPg>();
            if (epg == null) return; //invalid event value
            // Unpacks the payload field by field; targetCs becomes the target passed to the
            // spawned effect.
            PlayPgEffect(epg.fxNum, epg.evtStr, epg.leftView, epg.targetCs, epg.atkPoint, epg.hitRotate, epg.effectSize, epg.fixedPosition);
        }

        public void OnChangeCameraSize(GEvent evt)
        {
            // The event value is a float, which is applied as a scale to go_fx_screen, the parent
            // of camera-following effects.
            float size = evt.GetValue<float>();
            GUnity.SetScales(go_fx_screen, size);
        }

        /// <summary>
        /// Pg effect event
        /// </summary>
        /// <param name="evt"></param>
        public void UpdateProEffectCamFixEvent(GEvent evt)
        {
            EvtEffectCamFix epg = evt.GetValue<EvtEffectCamFix>();
            if (epg == null) return; //invalid event value
            PlayEffectCameraFix(epg.fxNum, epg.depth);
        }

        /// <summary>
        /// play missile ( called by frame event )
        /// </summary>
        /// <param name="fe"></param>
        /// <param name="sn"></param>
        public void PlayMissile(FRAME_EVENT fe, ChrState cs_invoker, bool b_left_view,
            int i_skill_num)
        {
            // Returns without spawning when the frame event or its missile data is missing.
            if (fe == null) return;
            MISSILE ms = fe.missile;
            if (ms == null) return;
            int n = ms.spineInt;
            // One damage id is drawn per call and shared by every missile spawned here, so all
            // missiles from one frame event carry the same id.
            int id_damage = SetDamageInfo.GetNextDID();
            // Counts of 0 or less still spawn one missile; for example, missile_count 3 gives
            // three and 0 gives one.
            int miscount = Math.Max(fe.missile_count, 1);

            //in act mode 
            //missile's base sprite have't been setted on actspine
            //we have to find it myself
            CsEffectOption ceo = new CsEffectOption();
            // A single option object is parsed once and passed to every missile in the loop, so
            // they all share it.
            ceo.Parse(ms.fxString);
            ceo.leftView = b_left_view;
            for (int i = 0; i < miscount; ++i)
            {
                GameObject go = new GameObject(string.Format("Missile_{0}_{1}", n, GetNextGID()));
                AC.ObjSetParent(go, Trans_Controls);
                CsSpineMissile cm = go.AddComponent<CsSpineMissile>();
                cm.SetSpineNum(n);
                cm.id_damage = id_damage;
                cm.Init(cs_invoker, ceo, fe, _ac, i_skill_num);

                // Missiles are tracked in the act core's missile list instead of a pool here.
                _ac.missile.Add(cm);
            }
        }

        /// <summary>
        /// Creates an effect under go_fx_screen that follows the camera. It is never pooled, so
        /// each call makes a new GameObject, and nothing is created while visual effects are turned
        /// off.
        /// </summary>
        public void PlayEffectCameraFix(int fxNum, int depth)
        {
            //#3619[커스터마이징][전투] 전투화면 고정 이펙트 끄기. 성능 개선
            if (ACOption.option_visualFxOff)
                return;

            GameObject go = new GameObject(string.Format("Effect(CamFix)_{0}", fxNum, GetNextGID()));
            AC.ObjSetParent(go, go_fx_screen.transform);
            CsSpineEffect cs = go.AddComponent<CsSpineEffect>(); //effect allways follow the camera
            cs.SetSpineNum(fxNum);
            CsEffectOption ceo = new CsEffectOption();
            // The options are set directly instead of parsed: left view, unit scale, the given
            // depth, camera follow and outsider.
            ceo.leftView = true;
            ceo.xScale = 1f;
            ceo.yScale = 1f;
            ceo.depth = depth;
            ceo.cameraFollow = true;
            ceo.outSider = true;
            ceo.fxNum = fxNum;
            // No target and no pool entry are passed to the effect.
            cs.PlayEffect(ceo, null, null);
            // Registered with false, the same flag PlayPgEffect uses, whereas PlayEffect forwards
            // the event's isNoneGameProcess.
            _ac.AddEffect(cs, false);
        }

        /// <summary>
        /// Play effect
        /// </summary>
        /// <param name="evt"></param>
        public CsSpineEffect PlayEffect(EvtEffect v)
        {
            //#3619[커스터마이징][전투] 전투화면 이펙트 끄기. 성능 개선
            if (ACOption.option_visualFxOff && v.FOE == null && v.Wall == null)
            {
                // With visual effects off, only effects carrying FOE or Wall data still play; the
                // others return null, so callers must accept a null result.
                return null;
            }

            // create_new marks an effect that may be pooled; create_new_enable stays true until a
            // free pooled effect with the same spine number is found.
            bool create_new = true;
            bool create_new_enable = true;

            ChrState c = v.targetCs;   //target chrstate
            CsEffectOption ceo = v.GetEffectOption();   //effect option
            int n = ceo.fxNum;          //spine number
            // A gid is drawn even when a pooled effect is reused, in which case it is consumed
            // without being used in a name.
            int gid = GetNextGID(); //effect gid(unique)
            Transform fx_par = null;

            // Camera-follow effects go under go_fx_screen and bypass the pool, so they are always
            // newly created; other effects go under the controls transform.
            if (ceo.cameraFollow)
            {
                fx_par = go_fx_screen.transform;
                create_new = false;
            }
            else
            {
                fx_par = Trans_Controls;
            }

            //find same spine object in pool
            int find = 0;
            if (create_new)
            {
                // Linear search for the first entry with this spine number whose alive flag is
                // false; for example, entries [spine 5 alive, spine 5 free] with n 5 pick index 1.
                for (int i = 0, imax = nmFxPool.Count; i < imax; ++i)
                {
                    if (nmFxPool[i].spineNum == n && nmFxPool[i].alive == false)
                    {
                        create_new_enable = false;
                        find = i;
                        break;
                    }
                }
            }

            CsSpineEffect cs = null;

            // True when nothing free was found or when the effect follows the camera.
            if (create_new_enable || create_new == false) //not same found in pool (or always_create_mode)
            {
                //create new effect
                GameObject go = new GameObject(string.Format("Effect_{0}_{1}", n, gid));
                AC.ObjSetParent(go, fx_par);
                CsSpineEffect se = go.AddComponent<CsSpineEffect>();
                se.SetSpineNum(n);
                // Order matters: wall data is set before PlayEffect, and FOE data after it.
                se.InitWall(v.Wall, c);
                if (create_new)
                {
                    // New normal effects join the pool already alive, and their pool entry is
                    // handed to the effect.
                    ObjectPool op = new ObjectPool();
                    op.obj = go;
                    op.spineNum = n;
                    op.se = se;
                    nmFxPool.Add(op);
                    se.PlayEffect(ceo, c, op);   //call after InitWall
                }
                else
                {
                    // Camera-follow effects get no pool entry.
                    se.PlayEffect(ceo, c, null);   //call after InitWall
                }

                se.InitFOE(v.FOE, v.skillNum, c);
                cs = se;
            }
            else
            {
                //recover from effect pool 
                ObjectPool op = nmFxPool[find];
                // Reuse reactivates the object and marks the entry alive before replaying; the
                // entry is not passed to PlayEffect again.
                op.obj.SetActive(true);
                op.alive = true;
                op.se.InitWall(v.Wall, c);
                op.se.PlayEffect(ceo, c, null);
                op.se.InitFOE(v.FOE, v.skillNum, c);

                cs = op.se;
            }
            
            // Every effect that gets this far is registered with the act core, tagged with the
            // event's isNoneGameProcess flag.
            _ac.AddEffect(cs, v.isNoneGameProcess);
            return cs;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Drops the pool lists after the base cleanup has run.
            nmFxPool = null;
            pgFxPool = null;
        }

        /// <summary>
        /// Play pg(hit,block..) effect
        /// </summary>
        private void PlayPgEffect(int fxNum, string eventStr, bool leftView, ChrState cs, Vector2 atkPoint, int hitRotate, float effectSize, Vector2 fixedPosition)
        {
            // Skipped entirely when pg effects are turned off; unlike PlayEffect, no payload kind
            // is exempt.
            if (ACOption.option_pgFxOff)
                return;

            //find same spine object in pool
            bool create_new = true;
            int find = 0;
            // Same first-free lookup as PlayEffect, but against the separate pg pool, so normal
            // and pg effects never share objects.
            for (int i = 0, imax = pgFxPool.Count; i < imax; ++i)
            {
                if (pgFxPool[i].spineNum == fxNum && pgFxPool[i].alive == false)
                {
                    create_new = false;
                    find = i;
                    break;
                }
            }

            CsEffectOption ceo = new CsEffectOption();
            ceo.fxNum = fxNum;
            ceo.leftView = leftView;
            // X starts at 0 and y at the attack point's height; for example, atkPoint (4, 1.2)
            // gives (0, 1.2).
            ceo.SetXY(0f, atkPoint.y);
            ceo.rotate = hitRotate;
            // Rotation is mirrored for right-facing views: hitRotate 30 becomes -30 when leftView
            // is false.
            if (!leftView)
                ceo.rotate *= -1f;
            // effectSize scales both axes equally.
            ceo.xScale = effectSize;
            ceo.yScale = effectSize;
            ceo.noMagnet = true;
            ceo.outSider = true;
            ceo.isPg = true;

            // Vector2.zero means no fixed position, so a position exactly at the origin counts as
            // unset. Otherwise x is used as given and y is offset by the attack height: fixed (3,
            // 1) with atkPoint.y 0.5 gives (3, 1.5).
            if (fixedPosition != Vector2.zero)
            {
                ceo.useFixedPosition = true;
                ceo.x = fixedPosition.x;
                ceo.y = fixedPosition.y + atkPoint.y;
            }

            //color options (cr, cg, cb)
            if (eventStr != null)
            {
                // Any parse failure ends the loop without an error, and channels set by earlier
                // parts keep their values.
                try
                {
                    // eventStr is a comma-separated list. Each trimmed part containing cr, cg or
                    // cb sets that colour channel from the text after the key, so "cr0.5" sets
                    // color_r to 0.5, while parts containing outsider are skipped.
                    string[] parts = eventStr.Split(new char[] { ',' });
                    for (int i = 0; i < parts.Length; ++i)
                    {
                        string s = parts[i].Trim();
                        if (s.IndexOf("outsider") != -1)
                            continue;

                        // Keys are checked in the order cr, cg, cb, so a part that holds more than
                        // one key sets only the first match.
                        if (s.IndexOf("cr") != -1)
                        {
                            // Everything up to and including the key is removed, and the remainder
                            // must parse as a float.
                            string val = s.Remove(0, s.IndexOf("cr") + 2);
                            ceo.color_r = Convert.ToSingle(val);
                        }
                        else if (s.IndexOf("cg") != -1)
                        {
                            string val = s.Remove(0, s.IndexOf("cg") + 2);
                            ceo.color_g = Convert.ToSingle(val);
                        }
                        else if (s.IndexOf("cb") != -1)
                        {
                            string val = s.Remove(0, s.IndexOf("cb") + 2);
                            ceo.color_b = Convert.ToSingle(val);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            CsSpineEffect se = null;

            // New pg effects join the pool alive and are linked to their pool entry, as in
            // PlayEffect.
            if (create_new)
            {
                //create new effect
                GameObject go = new GameObject(string.Format("PgEffect_{0}_{1}", fxNum, GetNextGID()));
                AC.ObjSetParent(go, Trans_Controls);
                CsSpineEffect ne = go.AddComponent<CsSpineEffect>();
                ne.SetSpineNum(fxNum);
                ObjectPool op = new ObjectPool();
                op.obj = go;
                op.spineNum = fxNum;
                op.se = ne;
                pgFxPool.Add(op);
                ne.PlayEffect(ceo, cs, op);
                se = ne;
            }
            else
            {
                //recover from effect pool 
                ObjectPool op = pgFxPool[find];
                // Reused pg effects are reactivated and replayed with the new options.
                op.obj.SetActive(true);
                op.alive = true;
                op.se.PlayEffect(ceo, cs, null);
                se = op.se;
            }

            // Registered with the act core with the flag false.
            _ac.AddEffect(se, false);
        }

        /// <summary>
        /// EvtEffect
        /// </summary>
        public class EvtEffect
        {
            /// <summary>
            /// spine number
            /// </summary>
            public int fxNum;
            /// <summary>
            /// effect event string (component )
            /// </summary>
            public string eventStr;
            /// <summary>
            /// view is left 
            /// </summary>
            public bool leftView;
            /// <summary>
            /// target(!) non-original chr
            /// </summary>
            public ChrState targetCs;
            /// <summary>
            /// position and x,y scale are fixed , if this is setted to true
            /// </summary>
            public bool useFixedPosition = false;
            /// <summary>
            /// f(ollow) o(n) e(enemy) position setting 
            /// </summary>
            public EffFOE FOE;
            /// <summary>
            /// set target wall effect
            /// </summary>
            public EffWall Wall;
            /// <summary>
            /// skill number
            /// </summary>
            public int skillNum;
            /// <summary>
            /// Zero is read as unset by GetEffectOption; a non-zero value replaces the parsed x and
            /// y.
            /// </summary>
            public Vector2 fixedPosition = Vector2.zero;
            /// <summary>
            /// Optional data source, applied before eventStr is parsed.
            /// </summary>
            public GADEffect data_effect = null;

            /// <summary>
            /// Forwarded by PlayEffect to the act core's AddEffect.
            /// </summary>
            public bool isNoneGameProcess = false;

            public EvtEffect()
            {

            }
            /// <summary>
            /// fxNum is left at 0 here; the data is read only by the SetFrom step in
            /// GetEffectOption.
            /// </summary>
            public EvtEffect(GADEffect ef, bool b_leftView)
            {
                data_effect = ef;
                leftView = b_leftView;
            }
            public EvtEffect(int i_fxNum, string s_eventStr, bool b_leftView)
            {
                fxNum = i_fxNum;
                eventStr = s_eventStr;
                leftView = b_leftView;
            }
            /// <summary>
            /// A fixed position of (0, 0) here is treated the same as giving none.
            /// </summary>
            public EvtEffect(int i_fxNum, string s_eventStr, bool b_leftView, float f_fixed_pos_x, float f_fixed_pos_y)
            {
                fxNum = i_fxNum;
                eventStr = s_eventStr;
                leftView = b_leftView;
                fixedPosition = new Vector2(f_fixed_pos_x, f_fixed_pos_y);
            }
            /// <summary>
            /// Copies the character's current x and y; null leaves the position unchanged, and the
            /// method returns this so calls can be chained.
            /// </summary>
            public EvtEffect SetFixedPosToChr(ChrState c)
            {
                if (c != null)
                {
                    fixedPosition = new Vector2(c.x, c.y);
                }
                return this;
            }

            public EvtEffect SetTargetCs(ChrState c)
            {
                targetCs = c;
                return this;
            }
            /// <summary>
            /// fe must be non-null, and cs must be non-null whenever the frame event has wall data,
            /// because its enemy flag is copied onto the wall. useFixedPosition defaults to true.
            /// </summary>
            public void SetFromFrameEvent(ChrState cs, FRAME_EVENT fe, int i_skillNum, bool bUseFixedPos = true)
            {
                targetCs = cs;
                useFixedPosition = bUseFixedPos;
                FOE = fe.jangpan;
                Wall = fe.isWall;
                skillNum = i_skillNum;
                if (Wall != null)
                {
                    Wall.isEnemy = cs.enemy;
                }
            }

            /// <summary>
            /// Builds the options in layers: plain fields first, then data_effect through SetFrom
            /// if present, then eventStr parsing, and finally a non-zero fixedPosition overwriting
            /// x and y. A new option object is returned on each call.
            /// </summary>
            public CsEffectOption GetEffectOption()
            {
                CsEffectOption e = new CsEffectOption();

                e.useFixedPosition = this.useFixedPosition;
                e.fxNum = this.fxNum;
                e.leftView = this.leftView;
                if (data_effect != null)
                    e.SetFrom(data_effect);

                e.Parse(eventStr);
                if (fixedPosition != Vector2.zero)
                {
                    e.SetXY(fixedPosition);
                }
                return e;
            }
        }

        /// <summary>
        /// PG effect
        /// </summary>
        public class EvtEffectPg
        {
            /// <summary>
            /// Plain payload for pg effects; PlayPgEffect receives each of these fields as a
            /// separate argument.
            /// </summary>
            public int fxNum;
            public string evtStr;
            public bool leftView;
            public ChrState targetCs;
            public Vector2 atkPoint;
            public int hitRotate;
            public float effectSize;
            public Vector2 fixedPosition;
        }

        public class EvtEffectCamFix
        {
            /// <summary>
            /// depth is passed unchanged into the camera-fixed effect's option.
            /// </summary>
            public int fxNum;
            public int depth;
            public EvtEffectCamFix()
            {

            }
            public EvtEffectCamFix(int i_fxnum, int i_depth)
            {
                fxNum = i_fxnum;
                depth = i_depth;
            }
        }

        /// <summary>
        /// src order XY..
        /// target order YX..
        /// </summary>
        private Vector2 UseSineCosine(double degrees)
        {
            // Returns the unit vector (cos, sin) for an angle in degrees; for example, 90 gives
            // about (0, 1) and 0 gives (1, 0).
            double radian = System.Math.PI * degrees / 180; // Convert from degrees to radians via multiplication by PI/180 
            double sine = System.Math.Sin(radian);// Get the sine of the angle
            double cosine = System.Math.Cos(radian);// Get the cosine of the angle

            return new Vector2((float)cosine, (float)sine);
        }

        /// <summary>
        /// set damage number
        /// </summary>
        public void SetDmgNumber(int value, Vector2 pos_attack, Vector2 pos_create, Color color, int hitRotate = 0, float fontSize = 1, bool is_dot = false, bool is_cri = false)
        {
            ///generate position by enter args
            CsDamageNumber dmg = SetDmgNumber(value, pos_create, is_dot, fontSize, color, is_cri);

            //dotdamage always off/offset value
            if (is_dot)
            {
                // Damage over time always drifts straight up by 8, whatever the rotation or side.
                dmg.SetStrong(0f, 8f, fontSize);
            }
            else
            {
                // With no rotation the number is pushed sideways: -25 when the attacker is right
                // of the spawn point, otherwise 15.
                if (hitRotate == 0)
                {
                    if (pos_attack.x > pos_create.x)
                        dmg.SetStrong(-25f, 0f, fontSize);
                    else
                        dmg.SetStrong(15, 0f, fontSize);
                }
                else
                {
                    // With a rotation the push follows the angle: hitRotate 60 gives about (-12.5,
                    // 21.7) from the right and (12.5, 21.7) from the left, and 90 gives about (0,
                    // 25) either way.
                    Vector2 strong = UseSineCosine(hitRotate);

                    if (pos_attack.x > pos_create.x)
                        dmg.SetStrong(strong.x * -25, strong.y * 25, fontSize);
                    else
                        dmg.SetStrong(strong.x * 25, strong.y * 25, fontSize);
                }
            }
        }

        /// <summary>
        /// Damage number
        /// </summary>
        /// <param name="value"></param>
        /// <param name="creatPosition"></param>
        /// <param name="dotDamage"></param>
        /// <param name="size"></param>
        /// <param name="c"></param>
        /// <param name="critical"></param>
        /// <returns></returns>
        private CsDamageNumber SetDmgNumber(int value, Vector3 creatPosition, bool dotDamage, float fontSize, Color c, bool critical)
        {
            // The prefab is loaded once from Resources and then cached.
            if (_prefab_number_damage == null)
            {
                _prefab_number_damage = Resources.Load("Prefab/DamageNumber") as GameObject;
            }

            GameObject loading = null;

            bool find = false;
            // Reuses the first inactive number; a number becomes free once its GameObject is
            // deactivated.
            for (int i = 0; i < _num_dmg_pool_count; i++)
            {
                if (!_num_dmg_pool[i].activeSelf)
                {
                    loading = _num_dmg_pool[i];
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                // New numbers are created under hiddenParent and then reparented to the controls
                // transform; each name carries its pool index, so the third one is DamageNumber2.
                loading = NGUITools.AddChild(hiddenParent, _prefab_number_damage);
                loading.transform.parent = Trans_Controls;
                loading.name = "DamageNumber" + _num_dmg_pool_count;
                _num_dmg_pool.Add(loading);
                _num_dmg_pool_count++;
            }

            CsDamageNumber cs = loading.transform.GetComponent<CsDamageNumber>();
            cs.SetDmgFont(value, fontSize, c, critical);
            cs.SetPosition(creatPosition);
            // Activated only after the font and position are set, which also marks it as in use
            // for later pool scans.
            loading.SetActive(true);

            return cs;
        }
        
        /// <summary>
        /// Uses the same pooling scheme as damage numbers, with its own prefab and list; new heal
        /// objects are not renamed, and each shown number gets a fixed upward push of 6.
        /// </summary>
        public CsHealNumber SetHealNumber(int value, Vector3 creatPosition, float f_font_size)
        {
            if (_prefab_number_heal == null)
            {
                _prefab_number_heal = Resources.Load("Prefab/HealNumber") as GameObject;
            }

            GameObject loading = null;

            bool find = false;
            for (int i = 0; i < _num_heal_pool_count; i++)
            {
                if (!_num_heal_pool[i].activeSelf)
                {
                    loading = _num_heal_pool[i];
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                loading = NGUITools.AddChild(hiddenParent, _prefab_number_heal);
                loading.transform.parent = Trans_Controls;
                _num_heal_pool.Add(loading);
                _num_heal_pool_count++;
            }

            CsHealNumber cs = loading.transform.GetComponent<CsHealNumber>();
            cs.SetHealFont(value, f_font_size);
            cs.SetPosition(creatPosition);

            loading.SetActive(true);
            cs.SetStrong(0f, 6f);

            return cs;
        }

        /// <summary>
        /// effect object pool
        /// </summary>
        public class ObjectPool
        {
            public GameObject obj;
            public CsSpineEffect se;
            public int spineNum;
            /// <summary>
            /// Starts true because entries are created for an effect that is already playing;
            /// lookups reuse an entry only when this is false, and this class only ever sets it to
            /// true.
            /// </summary>
            public bool alive = true;
        }
    }
}
