/*
 * Creates sim notification buttons from prefabs. New picks one of three prefab paths by the
 * message's category (alert, warning or notify), loads that prefab under the given parent, then
 * records the type and sets the button text. With the constructor private, New is how these
 * buttons are built here, and type can only be assigned inside the class. The two haven message
 * fields are public, and New does not fill them, so callers attach them after creation.
 */
using CA.ServerData;
using UnityEngine;

namespace CA.UI
{
    public class CAUISimNotify : CAButton
    {
        //*----------------------------------------------------------------------------*/
        /// <summary>
        /// 알림창 타입
        /// </summary>
        public enum MsgType
        {
            // ALERT
            ALERT,
            ALERT_NO_FOOD,
            ALERT_ALTITUDE,
            ALERT_WEIGHT,
            ALERT_RSC_MAX,
            ALERT_STORAGE_MAX,
            ALERT_COCOON_MAX,
            ALERT_AGENT_MAX,
            ALERT_GLADIA_MAX,
            ALERT_NYANG_MAX,
            ALERT_FOOD_MAX,
            ALERT_BUILD_DESTORY,
            // WARNING
            WARNING,
            WARNING_WEIGHT,
            WARNING_RSC_MAX,
            WARNING_STORAGE_MAX,
            WARNING_COCOON_MAX,
            WARNING_AGENT_MAX,
            WARNING_NYANG_MAX,
            WARNING_FOOD_MAX,
            WARNING_MEDICAL,
            WARNING_SHIELD_STATUS_OFF,
            // NOTIFY
            NOTIFY,
            NOTIFY_RAID_EXIST,
            NOTIFY_END_HUNT,
            NOTIFY_END_DISPATCH,
            NOTIFY_END_CONSTRUCT,
            NOTIFY_END_PRODUCTION,
            NOTIFY_END_COCOON,
            /// <summary>
            /// NOTIFY_REPORT is the one member not listed in New's switch; it reaches the default
            /// branch, which loads the same notify prefab.
            /// </summary>
            NOTIFY_REPORT,
            NOTIFY_NEW_BUILD_BUILDABE,
            NOTIFY_AGENT_UPGRADEABLE,
        }
        //*----------------------------------------------------------------------------*/
        public MsgType type             { get; private set; }

        //*----------------------------------------------------------------------------*/
        public CASD_HavenMsgServer  haven_msg;
        public CASD_HavenMsgClient  haven_msg_client;

        private CAUISimNotify() { }
        /// <summary>
        /// Returns null when the prefab cannot be loaded, and in that case neither type nor text is
        /// applied. name_of_object is passed to LoadResource unchanged, with an empty string as the
        /// default.
        /// </summary>
        public static CAUISimNotify New(MsgType type, string text, Transform parent_transform, string name_of_object = "")
        {
            string particle_path;
            switch (type)
            {
                case MsgType.ALERT:
                case MsgType.ALERT_NO_FOOD:
                case MsgType.ALERT_ALTITUDE:
                case MsgType.ALERT_WEIGHT:
                case MsgType.ALERT_RSC_MAX:
                case MsgType.ALERT_STORAGE_MAX:
                case MsgType.ALERT_COCOON_MAX:
                case MsgType.ALERT_AGENT_MAX:
                case MsgType.ALERT_GLADIA_MAX:
                case MsgType.ALERT_NYANG_MAX:
                case MsgType.ALERT_FOOD_MAX:
                case MsgType.ALERT_BUILD_DESTORY:
                    particle_path = "Scenes/Sim/menu/SimNotify_Alert";
                    break;
                case MsgType.WARNING:
                case MsgType.WARNING_WEIGHT:
                case MsgType.WARNING_RSC_MAX:
                case MsgType.WARNING_STORAGE_MAX:
                case MsgType.WARNING_COCOON_MAX:
                case MsgType.WARNING_AGENT_MAX:
                case MsgType.WARNING_NYANG_MAX:
                case MsgType.WARNING_FOOD_MAX:
                case MsgType.WARNING_MEDICAL:
                case MsgType.WARNING_SHIELD_STATUS_OFF:
                    particle_path = "Scenes/Sim/menu/SimNotify_Warning";
                    break;
                case MsgType.NOTIFY:
                case MsgType.NOTIFY_RAID_EXIST:
                case MsgType.NOTIFY_END_HUNT:
                case MsgType.NOTIFY_END_DISPATCH:
                case MsgType.NOTIFY_END_CONSTRUCT:
                case MsgType.NOTIFY_END_PRODUCTION:
                case MsgType.NOTIFY_END_COCOON:
                case MsgType.NOTIFY_NEW_BUILD_BUILDABE:
                case MsgType.NOTIFY_AGENT_UPGRADEABLE:
                    particle_path = "Scenes/Sim/menu/SimNotify_Notify";
                    break;
                // Reached by NOTIFY_REPORT and by any value outside the named members, so
                // particle_path is always assigned before the load.
                default:
                    particle_path = "Scenes/Sim/menu/SimNotify_Notify";
                    break;
            }
            // The prefab path is the only thing that varies by type; text and parent are handled
            // the same for every category.
            var m = LoadResource<CAUISimNotify>(particle_path, parent_transform, name_of_object);
            if (m != null)
            {
                m.type = type;
                m.SetButtonText(text);
            }
            return m;
        }
    }
}
