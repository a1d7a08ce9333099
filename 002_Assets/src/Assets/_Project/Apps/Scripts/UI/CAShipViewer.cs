/*
 * Builds a ship picture under this object from configs: a body, an optional bridge, and a pair of
 * left and right cannons. Each part is built either as an NGUI UITexture (after InitForUI) or as a
 * GTextureObject sprite (after InitForGame, or by default), so the Init call must come before
 * SetShip. SetShip disposes pending sound delays, rebuilds the body and bridge, then the cannons,
 * and RelocateObjects chains config offsets from a fixed start point to the bridge and then to
 * each cannon. The Start methods park parts far off screen and let delayed GMotion steps bring
 * them back. In UI mode they also arm countdowns that Update turns into shock effects on the
 * bridge.
 */
namespace CA.UI {
    using System;
    using System.Collections.Generic;
    using Zenbenia;
    using Zenbenia.Unity;
    using Zenbenia.Unity.Motion;
    using CA;
    using CA.App;
    using CA.Graphic;
    using UnityEngine;

    public class CAShipViewer : GMonoBehaviour {
        /// <summary>
        /// Start point that RelocateObjects offsets the bridge from; ClearCannon also uses Y_START
        /// as the fall distance.
        /// </summary>
        private const float X_START = -256f;
        private const float Y_START = 256f;

        /// <summary>
        /// In UI mode these become UITexture.depth; in game mode they are negated into Z. The
        /// disappear depth 0 puts a falling left cannon below the body (10).
        /// </summary>
        private const int DEPTH_BODY = 10;
        private const int DEPTH_BRIDGE = 30;
        private const int DEPTH_CANNON_L_DISAPPEAR = 0;
        private const int DEPTH_CANNON_L = 20;
        private const int DEPTH_CANNON_R = 40;

        /// <summary>
        /// Set only by InitForUI or InitForGame and left false otherwise; it decides which
        /// component kind the Set methods build and whether effects are scheduled.
        /// </summary>
        public bool isNGUI {
            get; private set;
        }

        public GameObject go_body {
            get; private set;
        }

        public GameObject go_bridge {
            get; private set;
        }

        public GameObject go_cannon_L {
            get; private set;
        }

        public GameObject go_cannon_R {
            get; private set;
        }

        public CACFG_Ship cfg_ship {
            get; private set;
        }

        public CACFG_Item_Canon cfg_cannon {
            get; private set;
        }

        #region Anmiation Delay

        /// <summary>
        /// Countdowns that Update lowers by one per call; zero means no effect is pending.
        /// </summary>
        private int _delay_for_effect_bridge;
        private int _delay_for_effect_cannon;

        #endregion

        #region Cache

        /// <summary>
        /// Reused on every relocation so no new vectors are made; they keep the last computed part
        /// positions.
        /// </summary>
        private Vector2 _pos_bridge = new Vector2();
        private Vector2 _pos_cannon_L = new Vector2();
        private Vector2 _pos_cannon_R = new Vector2();

        #endregion

        #region Function

        /// <summary>
        /// isNGUI stays false until InitForUI or InitForGame is called; without a parent the object
        /// is left at the scene root.
        /// </summary>
        public static CAShipViewer New(Transform parent) {
            GameObject go = new GameObject("CAShipViewer");

            CAShipViewer t = go.AddComponent<CAShipViewer>();

            if (parent != null) {
                GUnity.AddChildTo(go, parent.gameObject);
            }

            return t;
        }

        public void InitForUI() {
            isNGUI = true;
        }

        public void InitForGame() {
            isNGUI = false;
        }

        #region Set Image

        /// <summary>
        /// Shared by every game-mode part: after loading, it moves the sprite half its width right
        /// and half its height down. For a 64x32 texture that is (32, -16), so the part's origin
        /// sits at the texture's top-left corner, like the TopLeft pivot in UI mode.
        /// </summary>
        private static GTextureObject.OnLoadComplete _tex_load_complete = (GTextureObject to, Zenbenia.Unity.IO.GLoaderTexture gtx) =>
         {
             GUnity.SetXY(to.sprite_object, to.width / 2f, to.height / -2f);
         };

        /// <summary>
        /// The UITexture sits on a child "grp" object, so the part object can be moved while the
        /// texture stays pinned by its top-left. Its size is set only once the texture has loaded.
        /// </summary>
        private static void SetSubTextureUI(GameObject target, int iDepth, string s_filename){
            GameObject go = new GameObject("grp");
            UITexture tx = go.AddComponent<UITexture>();
            tx.depth = iDepth;
            tx.pivot = UIWidget.Pivot.TopLeft;
            GUnity.AddChildTo(go,target);
            CAPlay.rsc.SetTextureFullPath(tx, CAPath.data_path + s_filename, (gtx) => {
                GNGUI.SetTextureSize(tx, gtx.texture);
            });
        }

        private static void SetSubTexture(GTextureObject to, int iDepth, string s_filename) {
            // A higher depth gives a more negative Z; for example, the bridge at 30 gets Z -30.
            GUnity.SetZ(to.gameObject, iDepth * -1);
            to.SetLoader(CAPlay.rsc.GetTexture(CAPath.data_path + s_filename, true), _tex_load_complete);
        }

        #endregion

        public void SetShip(CAUO_Ship sh) {
            SetShip(sh.config, sh.Canon);
        }

        public void SetShip(CACFG_Ship cfg_ship, CACFG_Item_Canon cfg_canon) {
            // Pending footstep sounds from an earlier animation are disposed so they do not fire
            // over the new ship.
            if(_list_sfx != null){
                for (int i = _list_sfx.Count - 1; i >= 0; --i) {
                    if(_list_sfx[i] != null){
                        _list_sfx[i].Dispose();
                    }
                }
                _list_sfx.Clear();
            }
            SetConfigShip(cfg_ship);
            SetConfigCannon(cfg_canon);

            RelocateObjects();
        }

        private CACFG_Grp_Ship_Body grp_body {
            get {
                return cfg_ship != null ? cfg_ship.grp_body : null;
            }
        }

        private CACFG_Grp_Ship_Bridge grp_bridge {
            get {
                return cfg_ship != null ? cfg_ship.grp_bridge : null;
            }
        }

        private CACFG_Grp_Ship_Cannon grp_cannon {
            get {
                return cfg_cannon != null ? cfg_cannon.grp_cannon : null;
            }
        }

        /// <summary>
        /// Body and bridge configs are both required, and the cannons are skipped as well, because
        /// their offsets hang off the bridge. Example: with XFromBridge 100 and XToBody 40, the
        /// bridge x is -256 + 100 - 40 = -196; with YFromBridge 50 and YToBody 20, its y is 256 -
        /// 50 + 20 = 226. The body itself is not moved here.
        /// </summary>
        private void RelocateObjects() {
            if (grp_body == null || grp_bridge == null) {
                return;
            }
            _pos_bridge.x = X_START + grp_body.XFromBridge + grp_bridge.XToBody * -1f;
            _pos_bridge.y = Y_START - grp_body.YFromBridge + grp_bridge.YToBody;
            GUnity.SetXY(go_bridge, _pos_bridge.x, _pos_bridge.y);

            if (go_bridge != null && grp_cannon != null) {
                // The cannons are placed from the bridge's actual position, using the same
                // add-from and subtract-to pattern, with y inverted.
                float bx = GUnity.x(go_bridge);
                float by = GUnity.y(go_bridge);

                _pos_cannon_L.x = bx + grp_bridge.XFromCannonLeft + grp_cannon.XToBridgeLeft * -1f;
                _pos_cannon_L.y = by - grp_bridge.YFromCannonLeft + grp_cannon.YToBridgeLeft;

                _pos_cannon_R.x = bx + grp_bridge.XFromCannonRight + grp_cannon.XToBridgeRight * -1f;
                _pos_cannon_R.y = by - grp_bridge.YFromCannonRight + grp_cannon.YToBridgeRight;

                GUnity.SetXY(go_cannon_L, _pos_cannon_L.x, _pos_cannon_L.y);
                GUnity.SetXY(go_cannon_R, _pos_cannon_R.x, _pos_cannon_R.y);
            }
        }

        /// <summary>
        /// Timeline relative to iDelayBase: at 0 the body slides from (213,122) to (0,0); at 16 the
        /// bridge drops in from 500 above; at 21 the body and bridge shake and the footstep plays;
        /// at 32 the cannon animation starts. RelocateObjects runs first so the targets are the
        /// config positions.
        /// </summary>
        public void StartAniUnion(int iDelayBase = 0) {
            RelocateObjects();
            if (go_body != null){
                GMotion gm_body = GMotion.New(go_body, 5, false).SetMotionXY(213f, 122f, 0f, 0, 1).SetMotionXY(0, 0, 0.8f,1,4).SetDelay(iDelayBase);
                if (go_bridge != null){
					int delay_bridge = iDelayBase + 16 + 5;
                    GMotion gm_body2 = GMotion.New(go_body, 11, false).SetDelay(delay_bridge);
                    gm_body2.first_y = 0;
                    for (int i = 0; i < DEPTH_BODY; ++i) {
                        // The offsets alternate in sign and shrink: i=0 gives -10, i=1 gives 9,
                        // i=2 gives -8, and so on, ending at 0 on step 10.
                        gm_body2.SetMotionY((DEPTH_BODY - i) * (i % 2 == 0 ? -1 : 1), 0, i, 1);
                    }
                    gm_body2.SetMotionY(0, 0, DEPTH_BODY, 1);
					_list_sfx.Add(GDelayFunction.New(this, delay_bridge, SFXCombine));
                }
            }

            if (go_bridge != null) {
                // The bridge's y is read before the bridge is parked off screen below, so both
                // motions aim at the real spot.
                float yy = GUnity.y(go_bridge);
                GMotion.New(go_bridge, 5, false).SetMotionY(yy + 500, 0f, 0, 1).SetMotionY(yy, 0.8f, 1, 4).SetDelay(iDelayBase + 16);

                GMotion gm_bridge2 = GMotion.New(go_bridge, 7, false).SetDelay(iDelayBase + 16 + 5);
                gm_bridge2.first_y = 0;
                for (int i = 0; i < 6; ++i) {
                    gm_bridge2.SetMotionY(yy + (6 - i) * (i % 2 == 0 ? -1 : 1), 0, i, 1);
                }
                gm_bridge2.SetMotionY(yy, 0, 6, 1);
            }
            StartAniCannon(iDelayBase + 32);

            // Parts are parked at 1E+07 after their motions are set up, so they stay out of sight
            // until their delayed motions move them.
            GUnity.SetXY(go_body, 1E+07f, 1E+07f);
            GUnity.SetY(go_bridge, 1E+07f);

            // Shock effects are scheduled only in UI mode; in game mode the countdown is left
            // untouched.
            if (isNGUI) {
                _delay_for_effect_bridge = iDelayBase + 16;
            }
		}

        #region SFX Function

		/// <summary>
		/// Holds every scheduled sound so SetShip can dispose the ones not yet played.
		/// </summary>
		private List<GDelayFunction> _list_sfx = new List<GDelayFunction>();
		private void SFXCombine(){
			CAPlay.snd.SFXPlay("Snd/robot-footstep.mp3", 0.15f);
		}
		#endregion

		/// <summary>
		/// The cannons fly in diagonally from outside, each starting one gap further out, where the
		/// gap is the distance between the two cannons. Example: with lx=-50 and rx=50 the gap is
		/// 100, so the left cannon starts at x -150 and the right at x 150. At iDelayBase+5 the
		/// body and bridge shake, the sound plays and, in UI mode, the cannon effect is armed.
		/// </summary>
		public void StartAniCannon(int iDelayBase = 0) {
            RelocateObjects();
            if (go_cannon_L != null && go_cannon_R != null) {
                float lx = GUnity.x(go_cannon_L);
                float ly = GUnity.y(go_cannon_L);
                float rx = GUnity.x(go_cannon_R);
                float ry = GUnity.y(go_cannon_R);

                // Hidden until the delayed motion takes over; the real coordinates were read just
                // above.
                GUnity.SetXY(go_cannon_L,1E+07f, 1E+07f);
                GMotion.New(go_cannon_L, 5, false).SetMotionXY(lx - Math.Abs(lx - rx), ly + Math.Abs(ly - ry), 0f,0,1).SetMotionXY(lx, ly, 0.8f,1,4).SetDelay(iDelayBase);

                GUnity.SetXY(go_cannon_R, 1E+07f, 1E+07f);
                GMotion.New(go_cannon_R, 5, false).SetMotionXY(rx + Math.Abs(lx - rx), ry - Math.Abs(ly - ry), 0f, 0, 1).SetMotionXY(rx, ry, 0.8f, 1,4).SetDelay(iDelayBase);

                if (go_body != null) {
                    int delay_combine = iDelayBase + 10 - 5;
                    GMotion gm_body2 = GMotion.New(go_body, 7, false).SetDelay(delay_combine);
                    gm_body2.first_y = 0;
                    for (int i = 0; i < 6; ++i) {
                        gm_body2.SetMotionY((6 - i) * (i % 2 == 0 ? -1 : 1), 0, i, 1);
                    }
                    gm_body2.SetMotionY(0, 0, 6, 1);
                    _list_sfx.Add(GDelayFunction.New(this, delay_combine, SFXCombine));
                }
                if (go_bridge != null) {
                    float yy = GUnity.y(go_bridge);
                    GMotion gm_bridge2 = GMotion.New(go_bridge, 7, false).SetDelay(iDelayBase + 10 - 5);
                    gm_bridge2.first_y = 0;
                    for (int i = 0; i < 6; ++i) {
                        gm_bridge2.SetMotionY(yy + (6 - i) * (i % 2 == 0 ? -1 : 1), 0, i, 1);
                    }
                    gm_bridge2.SetMotionY(yy, 0, 6, 1);
                }

                if (isNGUI) {
                    _delay_for_effect_cannon = iDelayBase + 10 - 5;
                }
            }
        }

        /// <summary>
        /// Recoil: both cannons jump 100 right and 50 up, then ease back to their placed spots. In
        /// UI mode the cannon shocks appear one Update after iDelayBase.
        /// </summary>
        public void StartAniCannonShot(int iDelayBase = 0) {
            RelocateObjects();
            if (go_cannon_L != null && go_cannon_R != null) {
                float lx = GUnity.x(go_cannon_L);
                float ly = GUnity.y(go_cannon_L);
                float rx = GUnity.x(go_cannon_R);
                float ry = GUnity.y(go_cannon_R);

                GMotion.New(go_cannon_L,DEPTH_CANNON_L).SetMotionXY(lx + 100, ly + 50, 0f,0,5).SetMotionXY(lx, ly, 0.8f,5,15).SetDelay(iDelayBase);
                GMotion.New(go_cannon_R, DEPTH_CANNON_L).SetMotionXY(rx + 100, ry + 50, 0f, 0, 5).SetMotionXY(rx, ry, 0.8f, 5, 15).SetDelay(iDelayBase);


                if (isNGUI) {
                    _delay_for_effect_cannon = iDelayBase + 1;
                }
            }
        }

        /// <summary>
        /// Destroys the parts at once and nulls the fields, so RelocateObjects and the animations
        /// skip them until SetConfigShip builds new ones.
        /// </summary>
        public void ClearShip() {
            if (go_body != null) {
                Destroy(go_body.gameObject);
            }
            go_body = null;
            if (go_bridge != null) {
                Destroy(go_bridge.gameObject);
            }
            go_bridge = null;
        }
        /// <summary>
        /// With animation, the cannons are not destroyed here; they are handed to falling motions
        /// and then dropped from the fields either way. The left cannon is moved to depth 0 beneath
        /// the body first, and in UI mode a cannon shock is armed for the next Update.
        /// </summary>
        public void ClearCannon(bool bWithAnimate = false) {
            if (bWithAnimate) {
                if (isNGUI) {
                    _delay_for_effect_cannon = 1;
                }
            }
            if (go_cannon_L != null) {
                if (bWithAnimate) {
                    if (isNGUI) {
                        UITexture tx = go_cannon_L.GetComponentInChildren<UITexture>();
                        if (tx != null) {
                            tx.depth = DEPTH_CANNON_L_DISAPPEAR;
                        }
                    } else {
                        GUnity.SetZ(go_cannon_L, DEPTH_CANNON_L_DISAPPEAR);
                    }

                    // The left cannon moves 50 left and 25 up, then its y moves to Y_START below
                    // where it was. The right cannon mirrors this horizontally.
                    GMotion.New(go_cannon_L, 49,true).SetMotionXY(GUnity.x(go_cannon_L) - 50, GUnity.y(go_cannon_L) + 25, 0f, 0, 4).SetMotionY(GUnity.y(go_cannon_L) - Y_START, -0.5f, 16);

                    _list_sfx.Add(GDelayFunction.New(this, 1, SFXCombine));
                } else {
                    Destroy(go_cannon_L.gameObject);
                }
            }
            go_cannon_L = null;
            if (go_cannon_R != null) {
                if (bWithAnimate) {
                    GMotion.New(go_cannon_R,49, true).SetMotionXY(GUnity.x(go_cannon_R) + 50, GUnity.y(go_cannon_R) - 25, 0f, 0, 4).SetMotionY(GUnity.y(go_cannon_R) - Y_START, -0.5f, 16);
                } else {
                    Destroy(go_cannon_R.gameObject);
                }
            }
            go_cannon_R = null;
        }

        /// <summary>
        /// The previous body and bridge are removed before building. With no body config nothing is
        /// built, so a bridge never exists without a body.
        /// </summary>
        public void SetConfigShip(CACFG_Ship sh_cfg) {
            this.cfg_ship = sh_cfg;
            this.ClearShip();
            if (grp_body == null) {
                return;
            }
            if (isNGUI) {
                go_body = new GameObject("body").AddChildTo(gameObject);

                UITexture tx_body = go_body.AddComponent<UITexture>();
                tx_body.depth = DEPTH_BODY;
                // The body texture sits directly on go_body, while the bridge goes through
                // SetSubTextureUI with a top-left pivot.
                CAPlay.rsc.SetTextureFullPath(tx_body, CAPath.data_path + grp_body.File, gtx => {
                    GNGUI.SetTextureSize(tx_body, gtx.texture);
                });

                if (grp_bridge != null) {
                    go_bridge = new GameObject("bridge").AddChildTo(gameObject);
                    SetSubTextureUI(go_bridge, DEPTH_BRIDGE, grp_bridge.File);
                }
            } else {
                var sprite_body = GTextureObject.New(null, "body", 1);
                go_body = sprite_body.gameObject.AddChildTo(gameObject);
                GUnity.SetZ(go_body, DEPTH_BODY * -1f);
                sprite_body.SetLoader(CAPlay.rsc.GetTexture(CAPath.data_path + grp_body.File, true));

                if (grp_bridge != null) {
                    GTextureObject bridge_tex = GTextureObject.New(null, "bridge", 1);
                    go_bridge = bridge_tex.gameObject.AddChildTo(gameObject);
                    SetSubTexture(bridge_tex, DEPTH_BRIDGE, grp_bridge.File);
                }
            }

            RelocateObjects();
        }

        /// <summary>
        /// Old cannons are cleared without animation before building. Both sides are always built
        /// together, or not at all when the cannon config is missing.
        /// </summary>
        public void SetConfigCannon(CACFG_Item_Canon canon) {
            this.cfg_cannon = canon;
            this.ClearCannon();
            if(grp_cannon == null) {
                return;
            }
            if (isNGUI) {
                go_cannon_L = new GameObject("c_left").AddChildTo(gameObject);
                SetSubTextureUI(go_cannon_L, DEPTH_CANNON_L, grp_cannon.FileLeft);

                go_cannon_R = new GameObject("c_right").AddChildTo(gameObject);
                SetSubTextureUI(go_cannon_R, DEPTH_CANNON_R, grp_cannon.FileRight);
            } else {
                GTextureObject lt_to = GTextureObject.New(null, "cannon_l", 1);
                go_cannon_L = lt_to.gameObject.AddChildTo(gameObject);
                SetSubTexture(lt_to, DEPTH_CANNON_L, grp_cannon.FileLeft);

                GTextureObject rt_to = GTextureObject.New(null, "cannon_r", 1);
                go_cannon_R = rt_to.gameObject.AddChildTo(gameObject);
                SetSubTexture(rt_to, DEPTH_CANNON_R, grp_cannon.FileRight);
            }

            RelocateObjects();
        }

        #endregion


        #region Unity.Event

        /// <summary>
        /// Each countdown fires its effect exactly once, on the Update where it falls from 1 to 0.
        /// </summary>
        public override void Update() {
            base.Update();

            if (_delay_for_effect_bridge > 0) {
                if ((-- _delay_for_effect_bridge) == 0) {
                    DisplayEffectBridge();
                }
            }
            if (_delay_for_effect_cannon > 0) {
                if ((--_delay_for_effect_cannon) == 0) {
                    DisplayEffectCannon();
                }
            }
        }

        /// <summary>
        /// The shock is placed in the bridge's local space near where it meets the body, 40 further
        /// right and 20 lower. Depth 29 sits just under the bridge's depth of 30.
        /// </summary>
        private void DisplayEffectBridge() {
            if (go_bridge != null && grp_bridge != null) {
                CAFXShock t = CAFXShock.New(go_bridge.transform);
                t.SetXY(grp_bridge.XToBody + DEPTH_CANNON_R, grp_bridge.YToBody*-1+20);
                t.SetScale(2f, 0.7f);
                GNGUI.SetDepth(t, 29);
            }
        }
        /// <summary>
        /// A shock is placed at each cannon mount in the bridge's local space, with y negated as in
        /// RelocateObjects. Depths 9 and 39 sit just under the body (10) and the right cannon (40).
        /// </summary>
        private void DisplayEffectCannon() {
            if(go_bridge == null || grp_bridge == null) {
                return;
            }

            CAFXShock left = CAFXShock.New(go_bridge.transform);
            left.SetXY(grp_bridge.XFromCannonLeft, grp_bridge.YFromCannonLeft * -1f);
            left.SetScale(1.7f, 1.2f);
            left.SetRotation(-90);
            GNGUI.SetDepth(left, 9);

            CAFXShock right = CAFXShock.New(go_bridge.transform);
            right.SetXY(grp_bridge.XFromCannonRight, grp_bridge.YFromCannonRight * -1f);
            right.SetScale(1.5f, 1.5f);
            right.SetRotation(-90);
            GNGUI.SetDepth(right, 39);
        }

        #endregion
    }
}
