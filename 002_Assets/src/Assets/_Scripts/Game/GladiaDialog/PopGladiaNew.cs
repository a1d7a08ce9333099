/*
 * A popup announcing a newly gained gladia. NewWith instantiates the prefab under CAPlay.trans and
 * fills it with the gladia's name, picture, a GET dialog and a reward sound. Awake wires the
 * buttons: close disposes the popup, and view-detail toggles a CAContext bound to the gladia.
 * Dispose also releases that context if it is open.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.Motion;


namespace CA.UI
{
    public class PopGladiaNew : GMonoBehaviour
    {
        const string PREFAB = "UICommon/Popup/PopGladiaNew";

        public UITexture tx_img;
        public UILabel lb_name;
        public CAButton btn_view_detail;
        public CAButton btn_close;
        public GameObject go_fx_new;

        CAContext _view_detail;

        public PopGladiaNew()
        {
        }
        protected static PopGladiaNew New()
        {
            return GMonoBehaviour.New<PopGladiaNew>(PREFAB, CAPlay.trans);
        }
        public static PopGladiaNew NewWith(CAUO_Gladia gd)
        {
            var o = New();
            o.Init(gd);
            return o;
        }

        public CAUO_Gladia gladia { get; private set; }
        public long Id_gladia
        {
            // Returns 0 while no gladia has been set.
            get { return gladia != null ? gladia.Id : 0L; }
        }

        public override void Dispose(EventManager evtm = null)
        {
            if (_view_detail != null)
            {
                _view_detail.Dispose();
                _view_detail = null;
            }
            base.Dispose(evtm);
        }

        public override void Awake()
        {
            base.Awake();

            eventManager.AddEventListener(btn_view_detail, EVENT_CLICK, OnClickViewDetail);
            eventManager.AddEventListener(btn_close, EVENT_CLICK, (ev) =>
            {
                Dispose();
            });
        }

        private void Init(CAUO_Gladia gd)
        {
            this.gladia = gd;

            // Sets up a 30-step GMotion on the effect object, with first_scales 0 and motion
            // scales 1 and 0.8.
            var m = GMotion.New(go_fx_new, 30, false);
            m.first_scales = 0;
            m.SetMotionScales(1f, 0.8f);
            lb_name.SetText(gd.Name);

            // Builds the picture path from the config's image name with a png extension.
            DisplayFileDownloadMini.SetTexture(tx_img, CAPath.GetPathGladia(gd.config.ImgName, "png"));

            CATextDialog.NewDialog(transform, CA.Texts.CAD_DialogGladia.TYPE.GET, gd, -55f, 150f, 600);
            // Plays at the BGM base volume.
            CAPlay.snd.SFXPlay("Mus/ost_13_rewardA.mp3", CAPlay.snd.base_volume_bgm);
        }

        private void OnLoadChrImg(GLoaderTexture gtx)
        {
        }

        /// <summary>
        /// A second click disposes the open context instead of opening another, so at most one
        /// exists at a time.
        /// </summary>
        void OnClickViewDetail(GEvent evt)
        {
            if (_view_detail != null)
            {
                _view_detail.Dispose();
                _view_detail = null;
            }
            else
            {
                _view_detail = CAContext.New(btn_view_detail, 0, 0, true);
                _view_detail.SetUserObject(gladia);
            }
        }
    }
}
