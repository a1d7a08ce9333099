/*
 * Shows one haven building on the map as a clickable button. OnBuildUpdate copies a
 * CAUO_Building's id, size, HP and position. It also loads the texture and collider from the
 * building's config. RefreshStatus then sets the tint, the zero-HP destroy effect and a sleep or
 * work sign. The building reacts to user-wide events only when the event carries its own Id_Build,
 * or when the work list changes. SetAsConstructNew, SetAsVirtual and SetAsViewOnly set up a
 * building from a config id alone, without building data. Update keeps the front, back and destroy
 * layers ordered around the texture's z.
 */
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using CAG = CaGameLib.CONSTANT;
using Zenbenia.Unity.SpineUtil;
using CaGameLib;
namespace CA.Sim
{
  public class CAHavenBuild : CA.UI.CAButton
  {
    private static UnityEngine.Color color_normal = new UnityEngine.Color(1, 1, 1, 1);
    /// <summary>
    /// Grey tint that RefreshStatus applies to a workable building that has no main work.
    /// </summary>
    private static UnityEngine.Color color_sleep = new UnityEngine.Color(0.6f, 0.6f, 0.6f, 1);

    public const string PREFAB = "Scenes/Sim/HavenDisplay/CAHavenBuild";
    private const string PREFAB_WORK_FRONT = "Scenes/Sim/HavenDisplay/CAHavenBuildWorkFront";
    private const string PREFAB_WORK_BACK = "Scenes/Sim/HavenDisplay/CAHavenBuildWorkBack";
    public const string EVENT_ADD_HAVEN_UI ="OnAddHavenUI";

    public int buildPosX { get; set; }
    public int buildPosY { get; set; }
    /// <summary>
    /// Stays 1 until a config is read. The scaffold prefabs and the destroy holder are scaled from
    /// this value.
    /// </summary>
    private int _buildSize = 1;
    public int buildSize
    {
      get { return _buildSize; }
    }

    public UnityEngine.BoxCollider box;
    public UnityEngine.GameObject go_destroy;
    public UnityEngine.GameObject go_front;
    public UnityEngine.GameObject go_back;
    private GSpine _sp_destroy = null;
    /// <summary>
    /// Shared by every instance. It is loaded on the first zero-HP refresh and released only by
    /// DisposeClass.
    /// </summary>
    private static GSkeletonDataAsset __spine_data_set = null;
    private GTextureObject _texture_build = null;
    private UnityEngine.GameObject _workfront = null, _workback = null;

    private string _tid_build;
    public CACFG_Building config { get; private set; }
    public CAUO_Building build { get; private set; }
    public long Id_Build { get; private set; }
    /** Hp가 마이너스일 경우는 내구도 및 HP가 없는 건물이다. */
    public int Hp, HpMax;
    /// <summary>
    /// Needs a positive HpMax. Hp 0 with HpMax 100 gives true, while Hp -1 with HpMax -1 gives
    /// false.
    /// </summary>
    public bool isHpZero { get { return this.Hp <= 0 && this.HpMax > 0; } }

    private CASign _sign = null;
    public bool isDIsplaySign = true;

    /** 건물을 건축하고 있는 중인 경우 가진 Build id, 선언한 Work Id는 build 에 들어있다. */
    public long Id_Work_Build_New { get; private set; }
    private bool _isConstructing = false;
    public bool isConstructing
    {
      get { return _isConstructing; }
      // Setting true loads each scaffold prefab only if it is not loaded yet, so repeated calls
      // add no copies. Setting false destroys both and clears the fields.
      set
      {
        _isConstructing = value;
        if (_isConstructing)
        {
          if (_workback == null)
          {
            _workback = GMonoBehaviour.LoadResource(PREFAB_WORK_BACK, go_back.transform);
            var back = _workback.GetComponentInChildren<UITexture>();
            if (back != null)
            {
              // The prefab's UITexture is swapped for a GTextureObject built on the same texture.
              // Destroy removes only the UITexture component.
              var back_new = GTextureObject.New((UnityEngine.Texture2D)back.mainTexture, null, 1);
              GUnity.AddChildTo(back_new, back, true);
              UnityEngine.Object.Destroy(back);
            }
            // Scaled by buildSize, so _buildSize must be set first; SetAsConstructNew does this
            // before setting isConstructing.
            GUnity.SetScales(_workback, buildSize);
          }
          if (_workfront == null)
          {
            _workfront = GMonoBehaviour.LoadResource(PREFAB_WORK_FRONT, go_front.transform);
            var front = _workfront.GetComponentInChildren<UITexture>();
            if (front != null)
            {
              var front_new = GTextureObject.New((UnityEngine.Texture2D)front.mainTexture, null, 1);
              GUnity.AddChildTo(front_new, front, true);
              UnityEngine.Object.Destroy(front);
            }
            GUnity.SetScales(_workfront, buildSize);
          }
        }
        else
        {
          if (_workback != null)
          {
            UnityEngine.Object.Destroy(_workback);
            _workback = null;
          }
          if (_workfront != null)
          {
            UnityEngine.Object.Destroy(_workfront);
            _workfront = null;
          }
        }
      }
    }

    private CAOP_Work _work = null;

    public bool isViewDestroy
    { set { GUnity.SetScales(go_destroy, value ? 1 : 0); } }

    public override void Dispose(Zenbenia.Unity.EventManager evtm = null)
    {
      if (_sign != null)
      {
        _sign.Dispose(eventManager);
        _sign = null;
      }
      _work = null;

      base.Dispose(evtm);
    }

    public override void Awake()
    {
      base.Awake();
      // This event is heard by every building, so the id check limits it to the matching one.
      eventManager.AddEventListener(CAPlay.user, "OnBuildUpdate", (ev) =>
      {
        var uo_bd = ev.GetValue<CAUO_Building>();
        if (uo_bd != null && uo_bd.Id == this.Id_Build)
        {
          OnBuildUpdate(uo_bd);
          RefreshStatus();
        }
      });

      // Not filtered by building: every instance re-reads its own build's main work and refreshes.
      eventManager.AddEventListener(CAPlay.user, "OnOperateWorkChangeList", (ev) =>
      {
        OnChangeWork();
        RefreshStatus();
      });
    }

    public void InitAs(CAUO_Building uo_bd)
    {
      // The building must be set first so that OnChangeWork can read work_main from it.
      OnBuildUpdate(uo_bd);
      OnChangeWork();
      RefreshStatus();
    }

    public void OnBuildUpdate(CAUO_Building uo_bd)
    {
      if (uo_bd == null) return;
      // Checked before _tid_build is overwritten, so the image reloads only when the tid changes.
      // On the first call the stored tid is still null.
      bool b_need_update_image = this._tid_build != uo_bd.Tid;

      this.build = uo_bd;
      this._tid_build = uo_bd.Tid;
      this.config = uo_bd.config;
      this.Id_Build = this.build != null ? this.build.Id : 0;
      var cf_bd = uo_bd.config;
      // With no config, only the build, tid and id are updated; size, HP, position and status stay
      // as they were.
      if (cf_bd == null) return;
      this._buildSize = cf_bd.Size;
      this.Hp = uo_bd.Hp;
      this.HpMax = uo_bd.MaxHp;

      if (b_need_update_image)
      {
        this.SetImage(cf_bd, uo_bd.ImgPathBuild);
      }
      this.buildPosX = this.build.PositionX;
      this.buildPosY = this.build.PositionY;

      RefreshStatus();
    }
    private void OnChangeWork()
    {
      // When build is null the previous _work is kept.
      if (this.build != null)
        this._work = this.build.work_main;
    }

    /// <summary>
    /// The destroy holder scales by 0.35 per size unit and moves down 20 per unit: size 2 gives
    /// scale 0.7 and y -40. The spine effect is created once while HP is zero and disposed as soon
    /// as it is not.
    /// </summary>
    public void RefreshHP()
    {
      if (config != null)
      {
        GUnity.SetScales(go_destroy, this.config.Size * 0.35f);
        GUnity.SetY(go_destroy, this.config.Size * -20);
      }
      var ishpz = this.isHpZero;
      if (ishpz)
      {
        if (_sp_destroy == null)
        {
          if (__spine_data_set == null)
          {
            __spine_data_set = CAPlay.rsc.LoadSpineDataAsset("Effect/EF20024", "spine.atlas", "spine.json");
          }
          _sp_destroy = GSpine.New(__spine_data_set, "ef");
          GUnity.AddChildTo(_sp_destroy.gameObject, go_destroy);
          GUnity.SetY(_sp_destroy, 108);
        }
      }
      else
      {
        if (_sp_destroy != null)
          _sp_destroy.Dispose();
        _sp_destroy = null;
      }
    }
    public void RefreshStatus()
    {
      RefreshHP();

      // Tint and signs depend on the live building's config, so virtual and view-only buildings
      // only get the HP refresh.
      var cfb = this.build != null ? this.build.config : null;
      if (cfb == null) return;
      // The tint is reset on every call and turned grey again below only if the building is still
      // idle.
      if (_texture_build != null) _texture_build.color = color_normal;
      if (cfb.isWorkable)
      {
        if (_work == null)
        {
          // Keeps at most one sign. The opposite kind is cleared before a new one is made, and a
          // new sign appears only while isDIsplaySign is set.
          if (_sign != null && _sign is CASignWork)
          {
            ClearSign();
          }
          if (isDIsplaySign && _sign == null)
          {
            _sign = GMonoBehaviour.LoadResource<CASignSleep>("Scenes/Sim/HavenDisplay/CASignSleep", null);
            _sign.SetLinkedBuild(this);
            // Hands the sign's GameObject to listeners, since the sign is loaded with no parent.
            this.dispatchEvent<UnityEngine.GameObject>(EVENT_ADD_HAVEN_UI, _sign.gameObject);
          }
          if (_texture_build != null) _texture_build.color = color_sleep;
        }
        else
        {
          if (_sign is CASignSleep)
          {
            ClearSign();
          }
          if (isDIsplaySign && _sign == null)
          {
            _sign = CASignWork.New(build, null);
            _sign.SetLinkedBuild(this);
            this.dispatchEvent<UnityEngine.GameObject>(EVENT_ADD_HAVEN_UI, _sign.gameObject);
          }
        }
      }
    }
    private void ClearSign()
    {
      if (_sign != null)
      {
        _sign.Dispose(eventManager);
      }
      _sign = null;
    }

    public void SetAsConstructNew(string sTid, long l_Id_Work_Build_New)
    {
      this.config = CACFG_Building.Get(sTid);
      if (config == null) return;

      this._buildSize = config.Size;
      this.SetImage(config);

      this.Id_Work_Build_New = l_Id_Work_Build_New;
      // Triggers the scaffold loading in the isConstructing setter.
      this.isConstructing = true;
    }

    public void SetAsVirtual(string sTid, float alpha = 0.75f)
    {
      this.config = CACFG_Building.Get(sTid);
      if (config == null) return;

      this._buildSize = config.Size;
      this.SetImage(config);
      // Semi-transparent preview, 0.75 by default. The collider is then shrunk to zero size.
      this._texture_build.alpha = alpha;

      this.box.size = new UnityEngine.Vector2(0, 0);
    }

    public void SetAsViewOnly(string sTid)
    {
      this.config = CACFG_Building.Get(sTid);
      if (config == null) return;

      this._buildSize = config.Size;
      this.SetImage(config);
    }

    /// <summary>
    /// s_path defaults to the config image. The collider centre treats ButtonRect x,y as its
    /// top-left with y pointing up: x -50, y 80, width 100, height 60 gives centre (0, 50). Any old
    /// texture is disposed before the new one is added.
    /// </summary>
    private void SetImage(CACFG_Building con_bd, string s_path = null)
    {
      if (s_path == null) s_path = con_bd.ImgPathBuild;
      this.box.size = new UnityEngine.Vector2(con_bd.ButtonRect.width, con_bd.ButtonRect.height);
      this.box.center = new UnityEngine.Vector2(box.size.x / 2 + con_bd.ButtonRect.x, con_bd.ButtonRect.y - box.size.y / 2);

      if (_texture_build != null) { _texture_build.Dispose(); _texture_build = null; }

      GLoaderTexture texture = CAPlay.rsc.GetTexture(s_path);
      this._texture_build = GTextureObject.NewWith(texture, "build");
      GUnity.AddChildTo(_texture_build, this);
      GUnity.SetXY(_texture_build, con_bd.ImgPos.x, con_bd.ImgPos.y);
    }

    /// <summary>
    /// Instances come only from the prefab via New.
    /// </summary>
    private CAHavenBuild() { }

    /// <summary>
    /// Lets the next zero-HP refresh load the spine asset again.
    /// </summary>
    public static void DisposeClass()
    {
      CAHavenBuild.__spine_data_set = null;
    }

    public static CAHavenBuild New(UnityEngine.Transform parent_transform, string name_of_object = null)
    {
      return GMonoBehaviour.LoadResource<CAHavenBuild>(CAHavenBuild.PREFAB, parent_transform, name_of_object);
    }
    public static CAHavenBuild NewAsVirtual(CAHavenDisplaySimple hvdp, string tID
        , UnityEngine.Transform parent_transform, string name_of_object = null)
    {
      var hvBuild = CAHavenBuild.New(parent_transform, name_of_object);
      hvBuild.SetAsVirtual(tID);
      return hvBuild;
    }

    public static CAHavenBuild NewAsConstructNew(CAHavenDisplaySimple hvdp, string tID, long Id_Work_Build_New
      , UnityEngine.Transform parent_transform, string name_of_object = null)
    {
      var hvBuild = CAHavenBuild.New(parent_transform, name_of_object);
      hvBuild.SetAsConstructNew(tID, Id_Work_Build_New);
      return hvBuild;
    }

    /// <summary>
    /// Starts at MinValue so the first Update always places the layers.
    /// </summary>
    private float _z_last = float.MinValue;
    public override void Update()
    {
      base.Update();
      if (_texture_build != null)
      {
        float z = GUnity.z(_texture_build);
        // Layers move only when the texture's z changes. Front and destroy sit at lower z than the
        // texture, back at higher.
        if (_z_last != z)
        {
          _z_last = z;
          GUnity.SetZ(go_front, z - 1);
          GUnity.SetZ(go_back, z + 1);
          GUnity.SetZ(go_destroy, z - 2);
        }
      }
    }
  }
}
