/*
 * Wraps an NGUI button on the same GameObject so that a click can toggle an optional checker
 * object and is then re-sent as EVENT_CLICK through dispatchEvent. Awake caches the UIButton,
 * UISprite, UITexture and BoxCollider found on the object and registers one click delegate on the
 * button. The size and pivot properties read from the sprite first and the texture second.
 * DisableButtonMode and EnableButtonMode remove or add the button and collider at runtime.
 * EnableButtonMode reuses the same delegate, so clicks still reach OnButtonClick after it runs.
 */
using UnityEngine;

namespace Zenbenia.Unity
{
    public class GSimpleButton : GMonoBehaviour
    {
        /// <summary>
        /// Applied to label in Awake when it is non-empty, and overwritten each time SetButtonText
        /// runs.
        /// </summary>
        public string label_text;
        public UILabel label;
        /// <summary>
        /// Shown while isChecked is true; its tweens restart every time it becomes checked.
        /// </summary>
        public GameObject checker;
        protected UIButton _button;
        protected BoxCollider  _box_collider;
        protected UISprite _sprite;
        protected UITexture _texture;
        protected bool _isChecked;
        /// <summary>
        /// Created once and shared by the Awake and EnableButtonMode registrations, so both paths
        /// add the same handler.
        /// </summary>
        private EventDelegate delOnClick;

        /// <summary>
        /// When true and checker is set, each click flips isChecked before the click event is
        /// dispatched.
        /// </summary>
        public bool isCheckerAuto { get; set; }
        public int button_img_width
        {
            // The sprite wins when both a sprite and a texture are cached. The result is 0 when
            // neither is cached, for example before Awake.
            get
            {
                if(_sprite != null)
                {
                    return _sprite.width;
                }
                if(_texture != null)
                {
                    return _texture.width;
                }

                return 0;
            }
            set
            {
                // Unlike the getter, the setter writes to both widgets when both are present.
                if(_sprite != null)
                {
                    _sprite.width = value;
                }
                if(_texture != null)
                {
                    _texture.width = value;
                }
            }
        }
        /// <summary>
        /// Uses the same precedence as button_img_width: sprite first, then texture, else 0. The
        /// setter writes to both widgets.
        /// </summary>
        public int button_img_height
        {
            get
            {
                if (_sprite != null)
                {
                    return _sprite.height;
                }
                if (_texture != null)
                {
                    return _texture.height;
                }

                return 0;
            }
            set
            {
                if (_sprite != null)
                {
                    _sprite.height = value;
                }
                if (_texture != null)
                {
                    _texture.height = value;
                }
            }
        }
        public UIWidget.Pivot button_pivot
        {
            // Falls back to TopLeft when neither widget has been cached.
            get
            {
                if (_sprite != null)
                {
                    return _sprite.pivot;
                }
                if (_texture != null)
                {
                    return _texture.pivot;
                }
                return UIWidget.Pivot.TopLeft;
            }
        }
        public string button_id     { get; set; }
        public System.Enum button_id_enum { get; set; }
        public int button_id_int { get; set; }

        public bool isChecked
        {
            get { return _isChecked; }
            // Stores the flag and mirrors it to checker's active state. On becoming checked, every
            // UITweener on checker is rewound and played forward, so its animation starts from the
            // beginning each time.
            set
            {
                _isChecked = value;
                if (checker != null)
                {
                    checker.SetActive(_isChecked);
                    if (_isChecked)
                    {
                        foreach (UITweener tween in checker.GetComponents<UITweener>())
                        {
                            tween.ResetToBeginning();
                            tween.PlayForward();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the base cleanup first, then drops the references to the button, label and text.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            _button        = null;
            label          = null;
            label_text     = null;
        }


        public override void Awake()
        {
            // The delegate may already exist if EnableButtonMode ran before Awake.
            if (delOnClick == null)
            {
                delOnClick = new EventDelegate(OnButtonClickVirtual);
            }


            // Null or empty text is skipped, so the label keeps whatever it already shows.
            if (label_text != null && label_text.Length > 0)
            {
                SetButtonText(label_text);
            }
            _button         = GetComponent<UIButton>();
            if (_button != null)
            {
                // Matching on method name keeps a second copy of this handler out of onClick,
                // which would otherwise call OnButtonClick twice per click.
                if(_button.onClick.FindIndex(new System.Predicate<EventDelegate>(del=> { return del.methodName == delOnClick.methodName; }))<0)
                {
                    _button.onClick.Add(delOnClick);
                }
            }
            
            // These caches feed the size and pivot properties and DisableButtonMode.
            _sprite         = GetComponent<UISprite>();
            _texture        = GetComponent<UITexture>();
            
            _box_collider  = GetComponent<BoxCollider>();
        }

        public virtual void SetButtonText(string s)
        {
			// The label is updated through GNGUI first; label_text then holds the latest text.
			GNGUI.SetText(label, s);
            label_text = s;
        }

        /// <summary>
        /// The click delegate targets this private wrapper, which calls OnButtonClick virtually so
        /// subclass overrides are reached.
        /// </summary>
        private void OnButtonClickVirtual()
        {
            OnButtonClick();
        }

        public virtual void OnButtonClick()
        {
            // The toggle happens before dispatch, so listeners of the click event already see the
            // new isChecked value.
            if (isCheckerAuto && checker != null)
            {
                isChecked = !isChecked;
            }
            dispatchEvent(new GEvent(EVENT_CLICK));
        }

        /// <summary>
        /// Removes the UIButton and BoxCollider so the object stops receiving clicks; the sprite,
        /// texture and checker are left untouched.
        /// </summary>
        public void DisableButtonMode()
        {
            if (_button != null)
            {
                Destroy(_button);
                _button = null;
            }
            if(_box_collider != null)
            {
                Destroy(_box_collider);
                _box_collider = null;
            }
        }

        /// <summary>
        /// Leaves the button with no tween target while its click handler stays registered.
        /// </summary>
        public void DisableButtonTween()
        {
            if (_button != null)
            {
                _button.tweenTarget = null;
            }            
        }

        /// <summary>
        /// Adds only what is missing: a UIWidget of i_w by i_h if the object has none, a
        /// BoxCollider if none is cached, and a UIButton carrying the shared delegate if none is
        /// cached. For example, after DisableButtonMode, EnableButtonMode(200, 80) adds a 200x80x1
        /// collider and a new button.
        /// </summary>
        public void EnableButtonMode(int i_w = 100, int i_h = 100)
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget == null)
            {
                widget = gameObject.AddComponent<UIWidget>();
                widget.width = i_w;
                widget.height = i_h;
            }

            if (_box_collider == null)
            {
                _box_collider = gameObject.AddComponent<BoxCollider>();

                // The size is applied only to a newly added collider; an existing one keeps its
                // size.
                SetButtonSize(i_w, i_h);
            }

            if (_button == null)
            {
                if (delOnClick == null)
                {
                    delOnClick = new EventDelegate(OnButtonClickVirtual);
                }

                _button = gameObject.AddComponent<UIButton>();
                if (_button != null)
                {
                    if (_button.onClick.FindIndex(new System.Predicate<EventDelegate>(del => { return del.methodName == delOnClick.methodName; })) < 0)
                    {
                        _button.onClick.Add(delOnClick);
                    }
                }
            }

        }

        /// <summary>
        /// Depth is fixed at 1. Nothing happens when no collider is cached.
        /// </summary>
        public void SetButtonSize(int iw, int ih)
        {
            if (_box_collider != null)
            {
                _box_collider.size = new Vector3(iw, ih, 1);
            }
        }
    }
}
