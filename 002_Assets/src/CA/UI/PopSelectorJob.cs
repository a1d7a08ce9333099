/*
 * Shows a popup that lists the jobs of one haven. New instantiates the prefab under the given
 * parent, or under CAPlay.trans when none is given, sets the title with a localized default, and
 * then calls InitHaven. InitHaven makes the close and back buttons Dispose the popup and fills the
 * embedded ViewListJob for the haven and list mode. StartAppear is optional and animates the popup
 * growing out of another transform.
 */
namespace CA.UI
{
    using CA.ServerData;
    using Zenbenia.Unity;
    using Zenbenia.Unity.Motion;
    using UnityEngine;

    /// <summary>
    /// 하단의 활동 리스트
    /// </summary>
    public class PopSelectorJob : GMonoBehaviour
    {
        /// <summary>
        /// 프리팹 경로
        /// </summary>
        private const string PREFAB = "Scenes/Sim/Pop/PopSelectorJob";

        #region COMPONETS
        public UILabel lb_title;
        public CAButton btn_close;
        public ViewListJob list_dp;
        public CAButton btn_back;
        #endregion

        public PopSelectorJob()
        {

        }

        #region STATIC
        /// <summary>
        /// 생성
        /// </summary>
        /// <param name="l_Id_Haven"></param>
        /// <param name="md"></param>
        /// <param name="s_title"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static PopSelectorJob New(long l_Id_Haven, ViewListJob.LIST_MODE md, string s_title = null, Transform parent = null)
        {
            if (parent == null)
            {
                parent = CAPlay.trans;
            }
            PopSelectorJob pop = GMonoBehaviour.New<PopSelectorJob>(PREFAB, parent);
            // Only a null title gets the default text; an empty string is shown as given.
            if (s_title == null)
            {
                s_title = CAText.Get("TITLE_POP_JOBS");
            }
            pop.SetTitle(s_title);
            // InitHaven reads the button and list fields of the instantiated prefab, so it runs
            // after GMonoBehaviour.New.
            pop.InitHaven(l_Id_Haven, md);
            return pop;
        }
        #endregion


        /// <summary>
        /// 더블 클릭 선택
        /// </summary>
        public bool isSelectWithDoubleClick
        {
            // Reads as false and ignores writes when no list is attached.
            get { return this.list_dp != null ? this.list_dp.isSelectWithDoubleClick : false; }
            set
            {
                if (this.list_dp != null)
                {
                    this.list_dp.isSelectWithDoubleClick = value;
                }
            }
        }
        /// <summary>
        /// 제목
        /// </summary>
        /// <param name="s"></param>
        public void SetTitle(string s)
        {
            GNGUI.SetText(this.lb_title, s);
        }

        /// <summary>
        /// 아이 배경 초기화
        /// </summary>
        /// <param name="l_Id_Haven"></param>
        /// <param name="md"></param>
        public void InitHaven(long l_Id_Haven, ViewListJob.LIST_MODE md)
        {
            eventManager.AddEventListener(btn_close, EVENT_CLICK, (e) =>
            {
                this.Dispose();
            });
            eventManager.AddEventListener(btn_back, EVENT_CLICK, (e) =>
            {
                this.Dispose();
            });
            if (this.btn_back != null)
            {
                this.btn_back.EnableButtonMode();
            }

            // The list is set to the haven and mode before it is refreshed, so the refresh shows
            // that haven's jobs.
            this.list_dp.Init(l_Id_Haven, md, false);
            this.list_dp.RefreshList(false);
            CAUISimTalkChecker.New(CASD_Script.MENU.jobs, null);
        }

        /// <summary>
        /// 열릴 때 모션
        /// </summary>
        public void StartAppear(Transform target_transform)
        {
            // Starts at the target's position at scale 0.2. The QuartEaseOut motion then moves the
            // popup to XY (0, 0) and scales it back to 1, so it seems to grow out of the target.
            this.transform.position = target_transform.position;
            this.SetScales(0.2f);
            GMotion mo = GMotion.New(this, MOTION_EASE_TYPE.QuartEaseOut, false);
            mo.SetMotionXY(0, 0, 0.2f);
            mo.SetMotionScales(1, 0.2F);
        }
    }
}
