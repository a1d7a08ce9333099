/*
 * Writes an empty music file where BGMPlay looks for it, saves a BGM volume, then waits for a
 * looping, playing AudioSource under CAPlay.trans and compares its volume. A second saved value
 * must reach the playing source within two frames, and Load must read the same value back from the
 * prefs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CA.Tests
{
    // J36: music and effects play with the settings' volumes (the clips are blank placeholders).
    public class SoundTests
    {
        [Fact]
        public void MusicPlaysAtTheSettingsVolumeAndFollowsItsChange()
        {
            UnityHost.Reset();
            Directory.CreateDirectory(CAPath.data_path + "Mus");
            File.WriteAllBytes(CAPath.data_path + "Mus/test_bgm.mp3", new byte[0]);
            CAGameSetting.volume_bgm = 0.5f;
            CAGameSetting.Save(true);

            CAPlay.snd.BGMPlay("Mus/test_bgm.mp3");
            AudioSource Music() => CAPlay.trans.GetComponentsInChildren<AudioSource>().FirstOrDefault(a => a.isPlaying && a.loop);
            // RunUntil allows up to 300 frames for the clip to load and start.
            Assert.True(UnityHost.RunUntil(() => Music() != null, 300));
            Assert.Equal(0.5f, Music().volume, 3);

            CAGameSetting.volume_bgm = 0.2f;                   // the settings screen's slider
            CAGameSetting.Save(true);
            UnityHost.Run(2);
            Assert.Equal(0.2f, Music().volume, 3);

            CAGameSetting.Load(true);                          // kept in the prefs
            Assert.Equal(0.2f, CAGameSetting.volume_bgm, 3);
            UnityHost.Reset();
        }
    }
}
