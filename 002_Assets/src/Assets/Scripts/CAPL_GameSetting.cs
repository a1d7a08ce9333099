/*
 * Keeps sound volumes and push-notification switches in static fields, persists them in
 * PlayerPrefs and passes the volumes to the sound player. Load and Save both end in OnChange
 * unless bApply is false, so fields can be loaded or stored without touching playback.
 */
using UnityEngine;

namespace CA
{
    public static class CAGameSetting
    {
        const string KEY_VOLUME_SFX = "game_setting_volume_sfx";
        const string KEY_VOLUME_BGM = "game_setting_volume_bgm";

        const string KEY_IS_USE_PUSH = "game_setting_isUsePush";
        const string KEY_IS_USE_PUSH_NIGHT = "game_setting_isUsePushNight";
        const string KEY_IS_USE_PUSH_RAID = "game_setting_isUsePushRaid";

        public static void Load(bool bApply = true)
        {
            // Missing keys fall back to fixed defaults rather than to the field's current value:
            // full SFX volume, 0.25 BGM volume, push and night push on, and raid push off.
            volume_sfx = PlayerPrefs.HasKey(KEY_VOLUME_SFX) ? PlayerPrefs.GetFloat(KEY_VOLUME_SFX, volume_sfx) : 1f;
            volume_bgm = PlayerPrefs.HasKey(KEY_VOLUME_BGM) ? PlayerPrefs.GetFloat(KEY_VOLUME_BGM, volume_sfx) : 0.25f;
            // Booleans are stored as the strings "1" and "0"; any other stored text reads as
            // false.
            isUsePush = PlayerPrefs.HasKey(KEY_IS_USE_PUSH) ? PlayerPrefs.GetString(KEY_IS_USE_PUSH) == "1" : true;
            isUsePushNight = PlayerPrefs.HasKey(KEY_IS_USE_PUSH_NIGHT) ? PlayerPrefs.GetString(KEY_IS_USE_PUSH_NIGHT) == "1" : true;
            isUsePushRaid = PlayerPrefs.HasKey(KEY_IS_USE_PUSH_RAID) ? PlayerPrefs.GetString(KEY_IS_USE_PUSH_RAID) == "1" : false;

            if (bApply)
            {
                OnChange();
            }
        }

        public static void Save(bool bApply = true)
        {
            PlayerPrefs.SetFloat(KEY_VOLUME_SFX, volume_sfx);
            PlayerPrefs.SetFloat(KEY_VOLUME_BGM, volume_bgm);
            PlayerPrefs.SetString(KEY_IS_USE_PUSH, isUsePush ? "1" : "0");
            PlayerPrefs.SetString(KEY_IS_USE_PUSH_NIGHT, isUsePushNight ? "1" : "0");
            PlayerPrefs.SetString(KEY_IS_USE_PUSH_RAID, isUsePushRaid ? "1" : "0");
            // Writes the five values to storage immediately instead of waiting for the application
            // to quit.
            PlayerPrefs.Save();

            if (bApply)
            {
                OnChange();
            }
        }

        /// <summary>
        /// 볼륨을 적용한다.
        /// </summary>
        public static void OnChange()
        {
            CAPlay.snd.base_volume_sfx = volume_sfx;
            CAPlay.snd.base_volume_bgm = volume_bgm;
        }

        public static float volume_sfx = 1f;
        public static float volume_bgm = 1f;
        public static bool isUsePush = true;
        public static bool isUsePushNight = true;
        public static bool isUsePushRaid = true;
    }

}
