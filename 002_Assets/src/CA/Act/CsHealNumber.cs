/*
 * Shows a floating heal number with the same per-digit sprite and pooling scheme as the damage
 * numbers, using its own static sprites and pool. SetHealFont builds the digits, SetPosition
 * places the number above the given point, and SetStrong sets the drift. Update moves and pops the
 * number for 60 frames and then deactivates it. There is no map clamping, and only vertical drift
 * decays.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CA.Act
{
    /// <summary>
    /// ヒールナンバー
    /// </summary>
    public class CsHealNumber : MonoBehaviour
    {
    
    private const string PATH_SPRITES_HEAD = "ActAtlas/HealFont_img/HealFont_";
    /// <summary>
    /// Heal digit sprites indexed 0–9, loaded once by InitClass.
    /// </summary>
    private static Sprite[] __sprites;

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
    private Num[] _nums;

    //	再生位置
    private float x, y ;
    private float x_strong;
    private int frame;
    private GameObject _go_font;
    private bool _has_go_font;

    #region リサイクル
    /// <summary>
    /// Separate from the damage-number pool, so heal and damage renderers are never mixed.
    /// </summary>
    private static List<Num> __pool_nums = new List<Num>();
    /// <summary>
    /// 遅延読み込みなどで使用している資源を破棄
    /// </summary>
    public static void DisposeClass()
    {
        // Skips everything, pool included, when the sprites were never loaded. Pooled GameObjects
        // are only removed from the list, not destroyed.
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
    /// Returns a reactivated renderer already showing digit idx_sp, or null so the caller creates
    /// one.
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
    private static void AddNumToPool(Num n)
    {
        __pool_nums.Add(n);
        n.sprite.gameObject.SetActive(false);
    }
    #endregion

    private float size = 1f;

    /// <summary>
    /// Drawn at z = -95, 10 units further toward negative z than damage numbers at -85.
    /// </summary>
    private const float Z_DEFAULT = -95f;
    private const float SPACING = -4f;
    
    private const float BASE_FONT_SIZE = 1.25f;


    /// <summary>
    /// Default upward drift of 0.3 per frame; horizontal drift defaults to 0.
    /// </summary>
    private float y_strong = 0.3f;

    /// <summary>
    /// Stores the drift exactly as given, with no size-based scaling.
    /// </summary>
    public void SetStrong(float x, float y)
    {
            this.x_strong = x;
            this.y_strong = y;
    }

    /// <summary>
    /// 色
    /// </summary>
    private Color _color = Color.white;
    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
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
    private void Awake()
    {
    }
    
    private void Start()
    {
    }
    
    private void OnDestroy()
    {
        _nums = null;
    }
    
    /// <summary>
    /// Unlike the damage number, x is not clamped to the map, and horizontal drift never decays, so
    /// it moves the same distance every frame for the whole lifetime.
    /// </summary>
    private void Update()
    {
        Zenbenia.Unity.GUnity.ChangePos(this.transform, new Vector3(x, y, Z_DEFAULT));
        x += x_strong;
        y += y_strong;

        // Vertical drift shrinks 10% per frame while it is larger than 0.1 either way; inside that
        // band it stays constant.
        if (0.1f < y_strong)
        {
            y_strong *= 0.9f ;
        }
        if (y_strong < -0.1f)
        {
            y_strong *= 0.9f;
        }

        // The same pop-in curve as damage numbers, but multiplied by size on all three axes.
        float sc = 1f;
        switch (frame)
        {
            case 0: sc = 0.3f ; break;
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
        sc *= this.size;
        Zenbenia.Unity.GUnity.ChangeScale(this.transform, new Vector3(sc, sc, sc));
        
        frame++;
        // 寿命
        if (frame >= 60)
        {
            // Deactivates after 60 updates; SetHealFont resets frame for reuse.
            if (this != null && this.gameObject != null)
            {
                this.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 回復量をＳＥＴ
    /// </summary>
    /// <param name="num"></param>
    /// <param name="f_font_size"></param>
    public void SetHealFont(int num, float f_font_size)
    {
        // Loads the heal digit sprites on first use.
        CsHealNumber.InitClass();
        // 前の数字以外
        try
        {
            // Puts the previous digits back in the pool before building the new ones.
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
        this.size = f_font_size;
                // Container made once per instance and scaled by BASE_FONT_SIZE.
                if (_has_go_font == false)
                {
                    _has_go_font = true;
                    _go_font = new GameObject();
                    Zenbenia.Unity.GUnity.AddChildTo(_go_font, base.gameObject, true, true);
                    Zenbenia.Unity.GUnity.SetScales(_go_font, BASE_FONT_SIZE );

                }
        frame = 0;
        // Zero and negative amounts display as "0".
        if (num <= 0)
        {
            num = 0;
        }
        {
            string s = num.ToString() ;
            int l = s.Length ;
            _nums = new Num[l];
            float w = 0f ;       //	数字の横幅
            for (int i = 0; i < l; i++)
            {
                int sx = 0;
                    int.TryParse(s.Substring(i, 1), out sx);

                    Num num_i;
                    GameObject g;
                    SpriteRenderer sr;
                    // A reused digit keeps whatever colour the color property last gave it;
                    // SetHealFont never sets a colour, so new renderers keep the default.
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
                    // Each digit adds its texture width minus 4 to the total width.
                    w += (sr.sprite.texture.width + SPACING);
                    _nums[i] = num_i;
            }

            //	最初の位置
            float wx2 = w/-2f;
            //	各位置を決める
            for (int i = 0; i < l; i++)
            {
                SpriteRenderer sr = _nums[i].sprite ;
                int wl = sr.sprite.texture.width;
                // Centres the row: the first digit starts at -w/2, and each later digit moves
                // right by its width minus 4.
                Zenbenia.Unity.GUnity.ChangePos(sr.transform, new Vector3(wx2+(wl/2f), 0f, 0f));
                wx2 += wl + SPACING;
            }
        }
    }

    public void SetPosition(Vector3 a)
    {
        // The random offsets on x and y lie between -50 and 30, and y gets an extra 150. For a.y =
        // 100, y falls between 200 and 280.
        x = a.x + Random.Range(-50f, 30f);
        y = a.y + Random.Range(-50f, 30f) + 150f;
    }

    }
}
