/*
 * Draws one list line for an operation that is in progress. SetJob stores the operation and blanks
 * the label. SetContents later builds an icon for it and picks a localized description. The
 * operation is tested as a work first, then as an acting, then as a transport, and only the first
 * match is drawn. Each branch hides the background and adds a displayer scaled and offset the same
 * way, and the label gets the chosen text or stays empty.
 */
namespace CA.UI
{
    using Zenbenia.Unity;
    using UnityEngine;

    /// <summary>
    /// 활동 중인 슬롯 라인 아이템
    /// </summary>
    public class SelectorJobLine : SelectorLine
    {

        /// <summary>
        /// 프리팹 경로
        /// </summary>
        public const string PREFAB = "Scenes/Sim/Selector/SelectorJobLine";
        /// <summary>
        /// 아이템 이름
        /// </summary>
        public UILabel lb_job_name;
        /// <summary>
        /// 배경 이미지
        /// </summary>
        public GameObject go_bg;
        /// <summary>
        /// 활동 중인 일
        /// </summary>
        public CAOperate job { get; private set; }
        /// <summary>
        /// Casts the stored job when it is an acting and returns null otherwise; the work and
        /// transport accessors below follow the same pattern.
        /// </summary>
        public CAOP_Acting acting
        {
            get { return this.job != null && this.job is CAOP_Acting ? (CAOP_Acting)this.job : null; }
        }
        public CAOP_Work work
        {
            get { return this.job != null && this.job is CAOP_Work ? (CAOP_Work)this.job : null; }
        }
        public CAOP_Transport transport
        {
            get { return this.job != null && this.job is CAOP_Transport ? (CAOP_Transport)this.job : null; }
        }

        /// <summary>
        /// The setter does nothing with the assigned value, so a selection set by a list does not
        /// reach this line.
        /// </summary>
        public override bool isSelected
        {
            set
            {
            }
        }

        /// <summary>
        /// 활동 중인 일 설정
        /// </summary>
        /// <param name="op"></param>
        public void SetJob(CAOperate op)
        {
            // Only the label is cleared here; the icon and the text appear when SetContents runs.
            this.job = op;
            GNGUI.SetText(this.lb_job_name, string.Empty);
        }



        /// <summary>
        /// 컨텐츠 배치
        /// </summary>
        public override void SetContents()
        {

            // Stays empty when no branch or case sets it, which leaves the label blank.
            string s_name = string.Empty;
            if (this.work != null)
            {
                GUnity.ActiveOff(this.go_bg);

                CAOP_Work wk = this.work;
                //모드 아이콘을 만듬
                CAUO_Building bd = CAPlay.GetBuild(wk.WorkerId, wk.Id_Haven);
                CAWorkDisplayer mi = CAWorkDisplayer.New(bd, this.transform);
                mi.isViewArrow = false;
                mi.SetScales(1.4888889f);
                mi.SetY(-67);
                //모드 설명 표시
                switch (this.work.WorkerType)
                {
                    case CaGameLib.CONSTANT.WORKER_TYPE.BUILDER:
                        // Builder and forge work both read the target's config row and choose
                        // upgrade or new text from isUpgrade, but only when the row is a
                        // CACFG_Create.
                        CACFG_Row cfg = CACFG.GetConfig(this.work.TargetTid);
                        if (cfg != null && cfg is CACFG_Create)
                        {
                            s_name = (cfg as CACFG_Create).isUpgrade ? CAText.Get("SelectorCreate.MODE.build_upgrade") : CAText.Get("SelectorCreate.MODE.build_new");
                        }
                        break;
                    case CaGameLib.CONSTANT.WORKER_TYPE.FORGE:
                        CACFG_Row eq = CACFG.GetConfig(this.work.TargetTid);
                        if (eq != null && eq is CACFG_Create)
                        {
                            s_name = (eq as CACFG_Create).isUpgrade ? CAText.Get("SelectorCreate.MODE.item_equip_upgrade") : CAText.Get("SelectorCreate.MODE.item_equip_new");
                        }
                        break;
                    case CaGameLib.CONSTANT.WORKER_TYPE.WORKSHOP:
                        // Workshop text is always the new use-item text; isUpgrade is not
                        // consulted.
                        CACFG_Row us = CACFG.GetConfig(this.work.TargetTid);
                        if (us != null && us is CACFG_Create)
                        {
                            s_name = CAText.Get("SelectorCreate.MODE.item_use_new");
                        }
                        break;
                    case CaGameLib.CONSTANT.WORKER_TYPE.HOSPITAL:

                        // Hospital work uses no config row; isAgentMedical alone picks the text.
                        s_name = (wk.isAgentMedical) ? CAText.Get("TEXT_WORK_AGENT_MEDICAL") : CAText.Get("TEXT_WORK_COCOON");
                        break;
                    case CaGameLib.CONSTANT.WORKER_TYPE.DOCKYARD:
                        // Dockyard rows may be ship or cannon creations, each with its own upgrade
                        // and new texts; any other row type leaves the name empty.
                        CACFG_Row sh = CACFG.GetConfig(this.work.TargetTid);
                        if (sh != null)
                        {
                            if (sh is CACFG_Create_Ship)
                            {
                                s_name = (sh as CACFG_Create_Ship).isUpgrade ? CAText.Get("SelectorCreate.MODE.ship_upgrade") : CAText.Get("SelectorCreate.MODE.ship_new");
                            }
                            else if (sh is CACFG_Create_Canon)
                            {
                                s_name = (sh as CACFG_Create_Canon).isUpgrade ? CAText.Get("SelectorCreate.MODE.item_cannon_upgrade") : CAText.Get("SelectorCreate.MODE.item_cannon_new");
                            }
                        }
                        break;
                }
            }
            else if (this.acting != null)
            {
                GUnity.ActiveOff(this.go_bg);
                //모드 아이콘을 만듬
                CAActingDisplayer mi = CAActingDisplayer.New(this.acting, this.transform);
                mi.isViewArrow = false;
                mi.SetScales(1.4888889f);
                mi.SetY(-67);
                //모드 설명 표시
                switch (this.acting.ActType)
                {
                    // Only dispatch and hunting have texts; other act types leave the label blank.
                    case CaGameLib.CONSTANT.ACT_TYPE.DISPATCH:
                        s_name = CAText.Get("TEXT_ACTING_DISPATCH");
                        break;
                    case CaGameLib.CONSTANT.ACT_TYPE.HUNTING:
                        s_name = CAText.Get("TEXT_ACTING_HUNT");
                        break;
                }
            }
            else if (this.transport != null)
            {
                GUnity.ActiveOff(this.go_bg);
                //모드 아이콘을 만듬
                CAActingDisplayer mi = CAActingDisplayer.New(this.transport, this.transform);
                mi.isViewArrow = false;
                mi.SetScales(1.4888889f);
                mi.SetY(-67);
                s_name = CAText.Get("TEXT_TRANSPORTING");
            }

            GNGUI.SetText(this.lb_job_name, s_name);
        }
    }

}
