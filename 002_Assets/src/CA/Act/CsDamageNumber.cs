/*
 * Shows a floating damage number made of one SpriteRenderer per digit, centred under a child
 * container, which drifts and pops in scale for 60 frames and then deactivates itself. SetDmgFont
 * builds the digits: it loads the ten digit sprites once into a static array and returns the
 * previous digits to a static pool shared by every instance, keyed by digit. SetPosition sets the
 * start point and SetStrong the drift per frame. Update moves the object, clamping x to the map
 * bounds, and decays the drift. DisposeClass clears the static sprites and the pool.
 */
using UnityEngine;
using System.Collections.Generic;
namespace CA.Act
{
    /// <summary>
    /// ダメージ数字表示
    /// 
    /// かなり複雑です＞＜
    /// </summary>
    public class CsDamageNumber : Zenbenia.Unity.GMonoBehaviour
    {
        public static readonly Color FONTCOLOR_SHIELD = new Color32(128, 128, 128, 255);
        public static readonly Color FONTCOLOR_GUARD = new Color32(128, 128, 176, 255);
        
        private const string PATH_SPRITES_HEAD = "ActAtlas/DamageFont_img/DamageFont_";
        /// <summary>
        /// Digit sprites indexed by digit value 0–9, loaded lazily by InitClass and released by
        /// DisposeClass.
        /// </summary>
        private static Sprite[] __sprites;
        /// <summary>
        /// Pairs a renderer with the digit it shows, so the pool can hand back a renderer whose
        /// sprite already matches without reassigning it.
        /// </summary>
        private class Num
        {
            public int index_sprite;
            public SpriteRenderer sprite;
            public Num(int i , SpriteRenderer sr)
            {
                this.index_sprite = i;
                this.sprite = sr;
            }
        }
        /// <summary>
        /// Digits currently shown, left to right; null before the first SetDmgFont and after
        /// OnDestroy.
        /// </summary>
        private Num[] _nums;

        //	再生位置
        private float x, y ;
        /// <summary>
        /// Horizontal drift added to x each frame; stays 0 unless SetStrong is called.
        /// </summary>
        private float x_strong;
        private int frame;
        private GameObject _go_font;
        /// <summary>
        /// Makes sure the digit container is created only once per instance.
        /// </summary>
        private bool _has_go_font;
        private GameObject criticalObj;
        private Zenbenia.Unity.GTextureObject criticalGto;
        /// <summary>
        /// クリティカルか
        /// </summary>
        private bool critical;

        #region リサイクル
        /// <summary>
        /// Inactive renderers waiting for reuse. They stay parented to their last container until
        /// GetNumFromPool hands them out and SetDmgFont reparents them.
        /// </summary>
        private static List<Num> __pool_nums = new List<Num>();
        public static void DisposeClass()
        {
            // Returns at once when the sprites were never loaded, so in that case the pool is not
            // cleared either. Pooled GameObjects are only dropped from the list here, not
            // destroyed.
            if (__sprites == null)
            {
                return;
            }

            for (int i = __sprites.Length - 1; i >= 0; i--)
            {
                __sprites[i] = null;
            }
            __sprites = null;
            if (__pool_nums != null)
            {
                __pool_nums.Clear();
            }
        }
        private static void InitClass()
        {
            // Idempotent: later calls return immediately until DisposeClass nulls the array.
            if (__sprites != null)
            {
                return;
            }
            __sprites = new Sprite[10];
            for (int i = 0; i < 10; i++)
            {
                Sprite s = Resources.Load<Sprite>(PATH_SPRITES_HEAD + i);
                __sprites[i] = s;
            }
        }

        
        /// <summary>
        /// Maps element types 1 to 7 to fixed RGB tints, with 6 giving plain white. Any other
        /// value, including 0, also gives white. Alpha stays 1 from Color.white.
        /// </summary>
        public static Color GetColor(int eleType)
        {
            Color col = Color.white;
            switch (eleType)
            {
                default:
                    break;
                case 1:
                    col.r = 0.89f;
                    col.g = 0.63f;
                    col.b = 0.4f;
                    break;
                case 2:
                    col.r = 1f;
                    col.g = 0.42f;
                    col.b = 0.16f;
                    break;
                case 3:
                    col.r = 1f;
                    col.g = 0.15f;
                    col.b = 0.15f;
                    break;
                case 4:
                    col.r = 0.14f;
                    col.g = 0.68f;
                    col.b = 1f;
                    break;
                case 5:
                    col.r = 1f;
                    col.g = 0.97f;
                    col.b = 0.14f;
                    break;
                case 6:
                    col.r = 1f;
                    col.g = 1f;
                    col.b = 1f;
                    break;
                case 7:
                    col.r = 0.71f;
                    col.g = 0.16f;
                    col.b = 1f;
                    break;

            }
            return col;
        }

        /// <summary>
        /// Searches from the end for a renderer showing the same digit, reactivates it and removes
        /// it from the pool. Returns null when none matches, and the caller then creates a new one.
        /// </summary>
        private static Num GetNumFromPool(int idx_sp)
        {
            Num num = null;
            for (int i = __pool_nums.Count - 1; i >= 0; i--)
            {
                if (__pool_nums[i].index_sprite == idx_sp)
                {
                    num = __pool_nums[i];
                    num.sprite.gameObject.SetActive(true);
                    __pool_nums.RemoveAt(i);
                    break;
                }
            }
            return num;
        }
        /// <summary>
        /// Deactivated here, so pooled digits disappear as soon as they are returned.
        /// </summary>
        private static void AddNumToPool(Num n)
        {
            __pool_nums.Add(n);
            n.sprite.gameObject.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Scale multiplier taken from SetDmgFont's f_size and applied in Update on x and y only.
        /// </summary>
        private float size = 1f;
        private const float Z_DEFAULT = -85f;
        /// <summary>
        /// Negative, so neighbouring digits overlap by 4 units.
        /// </summary>
        private const float SPACING = -4f;
        private const float BASE_FONT_SIZE = 1.25f;

        /// <summary>
        /// Default upward drift of 0.3 per frame when SetStrong is not called.
        /// </summary>
        private float y_strong = 0.3f;

        /// <summary>
        /// Sizes above 1 are compressed as 1 + f/3 before scaling the drift: 1.5 stays 1.5, 3
        /// becomes 2 and 6 becomes 3. Sizes of 1 or less are used unchanged, so 0.5 halves the
        /// drift.
        /// </summary>
        public void SetStrong(float x, float y, float ftSize)
        {
            if (1f < ftSize)
            {//	強大な攻撃時はさらに強調する
                ftSize = 1f + (ftSize) / 3f;
            }

            x_strong = x * ftSize;
            y_strong = y * ftSize;
        }

        /// <summary>
        /// 色
        /// </summary>
        private Color _cololor_font = Color.white;
        /// <summary>
        /// The setter recolours every current digit. With no digits yet it only stores the value.
        /// SetDmgFont assigns it last, so digits taken from the pool lose any earlier colour.
        /// </summary>
        public Color cololor_font
        {
            get
            {
                return _cololor_font;
            }
            set
            {
                _cololor_font = value;
                if (_nums == null)
                {
                    return;
                }
                for (int i = 0; i < _nums.Length; i++)
                {
                    _nums[i].sprite.color = value;
                }
            }
        }
        public override void Awake()
        {
         
        }

        /// <summary>
        /// Loads the critical texture and attaches it 25 units above the number. SetDmgFont can run
        /// before Start, when criticalObj is still null, so this step applies the critical flag
        /// stored by that call.
        /// </summary>
        public override void Start()
        {
            Zenbenia.Unity.IO.GLoaderTexture gloa = null;
            gloa = CAPlay.rsc.GetTexture(CAPath.data_path + "Act/critical.png", true);
            this.criticalGto = Zenbenia.Unity.GTextureObject.NewWith(gloa, "criticalTexture", 1, true);
            Zenbenia.Unity.GUnity.AddChildTo(this.criticalGto, this.transform, true);
            Zenbenia.Unity.GMonoBehaviour.ChangePos(this.criticalGto.transform, new Vector3(0f, 25f, 0f));
            Zenbenia.Unity.GMonoBehaviour.ChangeScale(this.criticalGto.transform, Vector3.one);
            this.criticalObj = this.criticalGto.gameObject;
            if (this.critical == false)
            {
                this.criticalObj.SetActive(false);
            }
        }

        public override void OnDestroy()
        {
            _nums = null;
        }

        /// <summary>
        /// x is clamped before it is drawn, so the drawn position stays inside the map bounds.
        /// Drift added afterwards can push x past them, but the next frame clamps it again.
        /// </summary>
        public override void Update()
        {
            // 左右の壁を超えないように調整
            if (x < CsEnvironmentManager.mapMaxLeftX)
                x = CsEnvironmentManager.mapMaxLeftX;
            if (x > CsEnvironmentManager.mapMaxRightX)
                x = CsEnvironmentManager.mapMaxRightX;
            
            Zenbenia.Unity.GUnity.ChangePos(this.transform, new Vector3(x, y, Z_DEFAULT));
            x += x_strong;
            y += y_strong;

            // Each drift component shrinks by 10% per frame only while its size is above 0.1. Once
            // inside ±0.1 it stays constant, so the number keeps creeping. Example: 0.3 drops to
            // about 0.105 after 10 frames and stays at about 0.094 after the 11th.
            if (0.1f < x_strong)
            {
                x_strong *= 0.9f;
            }
            if (x_strong < -0.1f)
            {
                x_strong *= 0.9f;
            }
            if (0.1f < y_strong)
            {
                y_strong *= 0.9f;
            }
            if (y_strong < -0.1f)
            {
                y_strong *= 0.9f;
            }

            // Pop-in curve over frames 0–6: 0.3, 0.7, 1, 1.4 overshoot, 1.2, 1.1, 1.04, then 1
            // from frame 7 on, always multiplied by size.
            float sc = 1f;
            switch (frame)
            {
                case 0: sc = 0.3f; break;
                case 1:
                    sc = 0.7f;

                    break;
                case 2:
                    sc = 1f;
                    break;
                case 3:
                    sc = 1.4f;
                    break;
                case 4:
                    sc = 1.2f;
                    break;
                case 5:
                    sc = 1.1f;
                    break;
                case 6:
                    sc = 1.04f;
                    break;
            }
            Zenbenia.Unity.GUnity.ChangeScale(this.transform, new Vector3(sc * this.size, sc * this.size, 1));

            // After 60 updates the object deactivates but is not destroyed. SetDmgFont resets
            // frame to 0, so the same instance can show a new number once it is active again.
            frame++;
            // 寿命
            if (frame >= 60)
            {
                if (this != null && this.gameObject != null)
                {
                    this.gameObject.SetActive(false);
                }
            }
        }

        public void SetDmgFont(int num, float f_size, Color col, bool critical)
        {
            // Stored so that Start can apply it if the critical texture does not exist yet.
            this.critical = critical; 
            CsDamageNumber.InitClass();

            if(this.criticalObj != null)
            {
                if(critical == true)
                {
                    this.criticalObj.SetActive(true);
                }
                else
                {
                    this.criticalObj.SetActive(false);

                }
            }
            this.size = f_size;
            // 前の数字以外
            try
            {
                // Returns the previous digits to the pool first, so this same call can reuse their
                // renderers.
                if (_nums != null)
                {
                    for (int i = _nums.Length - 1; 0 <= i; i--)
                    {
                        AddNumToPool(_nums[i]);
                    }
                    _nums = null;
                }
            }
            catch
            {
            }
            // The container is made once and scaled by BASE_FONT_SIZE. Digits are laid out in its
            // local space.
            if (_has_go_font == false)
            {
                _has_go_font = true;
                _go_font = new GameObject();
                Zenbenia.Unity.GUnity.AddChildTo(_go_font, base.gameObject, true, true);
                Zenbenia.Unity.GUnity.SetScales(_go_font, BASE_FONT_SIZE);
            }
            this.frame = 0;
            // Zero and negative amounts are shown as "0".
            if (num <= 0)
            {
                num = 0;
            }
            string s = num.ToString();
            int l = s.Length;
            _nums = new Num[l];
            float w = 0f;       //	数字の横幅
            // One renderer per character of the decimal string, so 105 needs three: digits 1, 0
            // and 5. A pooled renderer with the same digit is reused; otherwise a new one is made
            // with that digit's sprite and the shared default shader.
            for (int i = 0; i < l; i++)
            {
                int sx = 0;
                int.TryParse(s.Substring(i, 1), out sx);

                Num num_i;
                GameObject g;
                SpriteRenderer sr;
                num_i = GetNumFromPool(sx);
                if (num_i == null)
                {
                    g = new GameObject();
                    sr = g.AddComponent<SpriteRenderer>();
                    sr.sprite = __sprites[sx];
                    sr.material.shader = Zenbenia.Unity.GTextureObject.default_shader;
                    num_i = new Num(sx, sr);
                }
                else
                {
                    g = num_i.sprite.gameObject;
                    sr = num_i.sprite;
                }
                Zenbenia.Unity.GUnity.AddChildTo(g, _go_font, true, true);
                // Total width is the sum of the texture widths minus 4 per digit.
                w += (sr.sprite.texture.width + SPACING);
                _nums[i] = num_i;
            }

            //	最初の位置
            float wx = w / -2f;
            //	各位置を決める
            for (int i = 0; i < l; i++)
            {
                SpriteRenderer sr = _nums[i].sprite;
                int wl = sr.sprite.texture.width;
                // Digits start at -w/2, each centred half its width past the running left edge.
                // Example: two 40-wide digits give w = 72, so the centres are at -16 and 20.
                Zenbenia.Unity.GUnity.ChangePos(sr.transform, new Vector3(wx + (wl / 2f), 0f, 0f));
                wx += wl + SPACING;
            }
            
            // Applied after layout so new and reused digits all take this colour.
            this.cololor_font = col;
        }

        /// <summary>
        /// Adds random jitter of up to ±20 on x and y so nearby hits do not stack exactly; a.z is
        /// ignored.
        /// </summary>
        public void SetPosition(Vector3 a)
        {
            x = a.x + Random.Range(-20f, 20f);
            y = a.y + Random.Range(-20f, 20f);
        }
    }
}
