/*
 * Shows one texture on a SpriteRenderer placed on a child object, centered on this object's
 * origin. Creation runs Init to build the child and renderer, then SetTexture, which builds a
 * Sprite only once the renderer exists. With a loader, CheckLoader runs at once and then on every
 * Update until the loader reports completion, then applies the texture and invokes the callback a
 * single time. Alpha and color changes are kept in the base fields and copied to the renderer.
 */
using UnityEngine;
using Zenbenia.Unity.IO;

namespace Zenbenia.Unity
{
    /// <summary>
    /// テクスチャを 1 枚表示するオブジェクト (NGUI を使わない SpriteRenderer 版)。
    /// 子の sprite_object に SpriteRenderer が付き、画像の中心が原点に来る。
    /// GLoaderTexture を渡すと、読み込み完了時にテクスチャを貼る。
    /// </summary>
    public class GTextureObject : GMonoBehaviour
    {
        /// <summary>
        /// ローダーの読み込みが終わり、テクスチャを貼った時に呼ばれる
        /// </summary>
        public delegate void OnLoadComplete(GTextureObject to, GLoaderTexture gtx);

        /// <summary>
        /// Cached across all instances; if Shader.Find returns null, the lookup is tried again on
        /// the next access.
        /// </summary>
        private static Shader __default_shader;

        /// <summary>
        /// SpriteRenderer に使うシェーダー
        /// </summary>
        public static Shader default_shader
        {
            get
            {
                if (__default_shader == null)
                {
                    __default_shader = Shader.Find("Sprites/Default");
                }
                return __default_shader;
            }
        }

        // 表示
        private SpriteRenderer _renderer;

        // 1 ユニットあたりのピクセル数
        private float _pixels_to_units = 1f;

        // 貼っているテクスチャ
        private Texture2D _texture;

        // 読み込み待ちのローダー
        private GLoaderTexture _loader;

        // 読み込み完了時の関数
        private OnLoadComplete _func_load_complete;

        /// <summary>
        /// SpriteRenderer の付いた子オブジェクト
        /// </summary>
        public GameObject sprite_object { get; private set; }

        /// <summary>
        /// テクスチャが貼られているか
        /// </summary>
        public bool hasTextureSet { get; private set; }

        /// <summary>
        /// テクスチャの横幅 (ピクセル)
        /// </summary>
        public int width
        {
            get
            {
                return _texture != null ? _texture.width : 0;
            }
        }

        /// <summary>
        /// テクスチャの縦幅 (ピクセル)
        /// </summary>
        public int height
        {
            get
            {
                return _texture != null ? _texture.height : 0;
            }
        }

        /// <summary>
        /// テクスチャを指定して作成 (null なら空で作成)
        /// </summary>
        public static GTextureObject New(Texture2D tx, string name_of_object = null, int i_pixels_to_units = 1)
        {
            GTextureObject to = NewGameObject<GTextureObject>(null, name_of_object);
            // Init must run before SetTexture, because SetTexture needs the renderer to build a
            // sprite.
            to.Init(i_pixels_to_units);
            to.SetTexture(tx);
            return to;
        }

        /// <summary>
        /// ローダーを指定して作成。読み込みが終わり次第テクスチャを貼る。
        /// </summary>
        public static GTextureObject NewWith(GLoaderTexture loader, string name_of_object = null, int i_pixels_to_units = 1, bool bFilterPoint = false)
        {
            GTextureObject to = New(null, name_of_object, i_pixels_to_units);
            // Point filtering is set on the loader before it is attached; a null loader leaves the
            // object empty.
            if (bFilterPoint && loader != null)
            {
                loader.SetFilterPoint();
            }
            to.SetLoader(loader);
            return to;
        }

        private void Init(int i_pixels_to_units)
        {
            _pixels_to_units = i_pixels_to_units;

            sprite_object = new GameObject("sprite");
            GUnity.AddChildTo(sprite_object, gameObject);
            InitObjectView(sprite_object);

            _renderer = sprite_object.AddComponent<SpriteRenderer>();
            // Reading material gives this renderer its own material instance, so the shader change
            // affects only this sprite.
            _renderer.material.shader = default_shader;
            // The renderer starts with the color already held in the base class.
            _renderer.color = _color;
        }

        /// <summary>
        /// テクスチャを貼る (null ならはがす)
        /// </summary>
        public void SetTexture(Texture2D tx)
        {
            // The texture is kept even without a renderer, so width and height still report its
            // size.
            _texture = tx;
            if (_renderer == null)
            {
                return;
            }

            if (tx == null)
            {
                _renderer.sprite = null;
                hasTextureSet = false;
                return;
            }

            // The pivot is the center and the pixels-per-unit value comes from creation; e.g. with
            // 1, a 256x128 texture spans from -128 to 128 and -64 to 64 in local units. Every call
            // creates a new Sprite.
            _renderer.sprite = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), new Vector2(0.5f, 0.5f), _pixels_to_units);
            hasTextureSet = true;
        }

        /// <summary>
        /// ローダーを指定する。読み込みが終わり次第テクスチャを貼り、func を呼ぶ。
        /// </summary>
        public void SetLoader(GLoaderTexture loader, OnLoadComplete func = null)
        {
            _loader = loader;
            _func_load_complete = func;
            // An already complete loader is applied right away; otherwise Update polls it. A null
            // loader clears any pending load.
            CheckLoader();
        }

        // ローダーの読み込みが終わっていればテクスチャを貼る
        private void CheckLoader()
        {
            if (_loader == null || !_loader.isComplete)
            {
                return;
            }

            GLoaderTexture loader = _loader;
            OnLoadComplete func = _func_load_complete;
            // The fields are cleared before the texture is applied and the callback runs, so the
            // load is handled once and the callback may attach a new loader without it being
            // wiped.
            _loader = null;
            _func_load_complete = null;

            SetTexture(loader.texture);

            if (func != null)
            {
                func(this, loader);
            }
        }

        public override void Update()
        {
            base.Update();
            CheckLoader();
        }

        /// <summary>
        /// The widget flag is not used; alpha is kept both in alp and in the color alpha.
        /// </summary>
        public override void SetAlpha(float value, bool bWithUIWidget)
        {
            this.alp = value;
            this._color.a = value;
            if (_renderer != null)
            {
                _renderer.color = _color;
            }
        }

        public override void SetColor(Color value, bool bWithUIWidget)
        {
            // The alpha of the given color is ignored and the current alp kept; e.g. after
            // SetAlpha(0.5), SetColor with alpha 1 still leaves alpha 0.5.
            this._color = new Color(value.r, value.g, value.b, alp);
            if (_renderer != null)
            {
                _renderer.color = _color;
            }
        }

        public override void Dispose(EventManager evtm = null)
        {
            // Only references are dropped here; the texture and sprite objects are not destroyed
            // by this method.
            _loader = null;
            _func_load_complete = null;
            _texture = null;
            _renderer = null;
            sprite_object = null;
            hasTextureSet = false;
            base.Dispose(evtm);
        }
    }
}
