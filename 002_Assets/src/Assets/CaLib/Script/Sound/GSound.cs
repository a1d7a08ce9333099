/*
 * GSound plays through one AudioSource that it adds in Awake. It can load its clip from a path
 * with a WWW coroutine, and it moves its volume one step per Update toward a fade target,
 * optionally disposing itself once silent. Loaded clips are shared through a static pool keyed by
 * path. A path enters the pool only when GSoundManager.Prepare adds it with a null clip, and the
 * loader later fills that slot. GSoundManager plays SFX as one-shots on its own AudioSource, with
 * a short repeat block per path, and plays music on a separate looping child GSound that fades out
 * when replaced. Requests for clips that are still loading are queued and replayed from
 * OnLoadSound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenbenia.Unity.Sound
{
    public class GSound : GMonoBehaviour
    {
        /// <summary>
        /// Maps a path to its clip. A null value marks a load started by Prepare that has not
        /// finished yet.
        /// </summary>
        protected static Dic<string, AudioClip>     __pool = new Dic<string, AudioClip>();
        /// <summary>
        /// When true, every file is decoded as DEFAULT_AUDIO_TYPE; when false, the type is chosen
        /// from the path's ending.
        /// </summary>
        public static bool                          IS_USE_DEFAULT_AUDIO_TYPE = true;
        public static AudioType                     DEFAULT_AUDIO_TYPE = AudioType.MPEG;
        /// <summary>
        /// Unloads the audio data of every pooled clip and empties the pool. Loads still in
        /// progress for cleared paths will not be stored, because the loader writes only keys that
        /// already exist.
        /// </summary>
        public static void ClearPool()
        {
            if (__pool != null)
            {
                foreach(var clip in __pool.Values)
                {
                    if(clip!=null)
                    {
                        clip.UnloadAudioData();
                    }
                }
                __pool.Clear();
            }
            return;
        }
        /// <summary>
        /// Returns null for unknown keys, for slots still loading and for clips whose data is
        /// Unloaded. Unloaded entries are also removed from the pool.
        /// </summary>
        public static AudioClip GetFromPool(string key)
        {
            if(__pool == null)
            {
                return null;
            }
            AudioClip clip = __pool.ContainsKey(key) ? __pool[key] : null;
            if (clip == null)
            {
                return null;
            }
            else if (clip.loadState == AudioDataLoadState.Unloaded)   //로딩 실패
            {
                __pool.Remove(key);
                return null;
            }
            return clip;
        }


        /// <summary>
        /// Creates a child object with a GSound and starts loading s_path. With isPlayAtLoad true,
        /// it plays as soon as the clip is ready. parent is dereferenced, so it must be non-null.
        /// </summary>
        public static GSound NewFromFile(string s_path, Transform parent)
        {
            GameObject go   = new GameObject();
            GUnity.AddChildTo(go, parent.gameObject);
            GSound sound    = go.AddComponent<GSound>();
            sound.Load(s_path);
            return sound;            
        }

        /// <summary>
        /// Wraps an already loaded clip without starting it; the caller plays it.
        /// </summary>
        public static GSound New(AudioClip ac, Transform parent)
        {
            GameObject go   = new GameObject(GetNextName("GSound"));
            GUnity.AddChildTo(go, parent.gameObject);
            GSound sound    = go.AddComponent<GSound>();
            sound.SetSound(ac);

            return sound;
        }
        /// <summary>
        /// Volume change per Update call, not per second. At the default 0.005, a fade from 1 to 0
        /// takes 200 frames.
        /// </summary>
        private        float        _fadeSpeed;
        /// <summary>
        /// Target volume that OnUpdateFade moves the player toward. Setting volume also sets it,
        /// which ends any running fade.
        /// </summary>
        private        float        _fadeLastVolume = 1.0f;
        /// <summary>
        /// Set by DisposeWithFadeOut so that reaching silence ends in Dispose.
        /// </summary>
        private bool                _isPrepareDispose = false;

        /// <summary>
        /// Last volume set directly or as a fade-in target; BGMStart fades back up to it.
        /// </summary>
        public  float volumeLast { get { return _volumeLast; } }

        public bool isPlayAtLoad = true;

        public string       defaultPath;

        /// <summary>
        /// The getter returns 0 without an AudioSource. The setter also moves the fade target to
        /// the same value, so a fade in progress stops.
        /// </summary>
        public float volume
        {
            get
            {
                return _player != null ? _player.volume : 0f;
            }
            set
            {
                if(_player!=null)
                {
                    _player.volume = value;
                }
                _fadeLastVolume = value;
                _volumeLast = value;
            }
        }
        private float       _volumeLast = 1f;

        public bool loop
        {
            get
            {
                return _player != null ? _player.loop : false;
            }
            set
            {
                if (_player != null)
                {
                    _player.loop = value;
                }
            }
        }

        protected AudioSource _player;
        public AudioSource player { get { return _player; } }

        /// <summary>
        /// Clears the clip and stops playback before the base dispose. Because _player becomes
        /// null, later Play and Stop calls do nothing.
        /// </summary>
        public override void Dispose(EventManager evtm = null)
        {
            if(_player!=null)
            {
                _player.clip = null;
                _player.Stop();
            }
            _player = null;
            base.Dispose(evtm);
        }

        public override void Awake()
        {
            base.Awake();
            if (string.IsNullOrEmpty(name))
            {
                name = "GSound";
            }
            // Every GSound, including the manager, owns the AudioSource added here.
            _player = AddComponent<AudioSource>();
            _player.volume = 1f;
        }

        /// <summary>
        /// A null clip leaves the current clip in place.
        /// </summary>
        private void SetSound(AudioClip ac)
        {
            if (ac == null)
                return;
            _player.clip = ac;
        }

        /// <summary>
        /// Only sets the target to 0; the volume actually falls in OnUpdateFade.
        /// </summary>
        public void StartFadeout(float f_speed = 0.005f)
        {
            _fadeSpeed = f_speed;
            _fadeLastVolume = 0f;
        }

        /// <summary>
        /// Moves the volume toward f_last_volume from wherever it currently is. BGMStart sets the
        /// volume to 0 first, which makes this a fade up.
        /// </summary>
        public void StartFadeIn(float f_last_volume, float f_speed = 0.005f)
        {
            _fadeSpeed = f_speed;
            _fadeLastVolume = f_last_volume;
            _volumeLast = f_last_volume;
        }

        public void Play()
        {
            if(_player!=null)
            {
                _player.Play();
            }
        }

        public void Stop()
        {
            if (_player != null)
            {
                _player.Stop();
            }
        }

        /// <summary>
        /// The sound keeps playing while it fades and disposes itself once the volume reaches 0.
        /// </summary>
        public void DisposeWithFadeOut(float f_speed = 0.005f)
        {
            StartFadeout(f_speed);
            _isPrepareDispose = true;
        }

        public override void Update()
        {
            base.Update();
            OnUpdateFade();
        }

        private void OnUpdateFade()
        {
            // With no AudioSource there is nothing to fade; a pending disposal is carried out
            // here.
            if(_player == null)
            {
                if(_isPrepareDispose)
                {
                    Dispose();
                }

                return;
            }
            else
            {
                float now = _player.volume;
                // Example: volume 0.5, target 0, speed 0.005. Each frame lowers the volume by
                // 0.005, and Math.Max clamps it at 0 after 100 frames. If disposal was requested,
                // Dispose runs at that point instead of writing the volume.
                if (now != _fadeLastVolume)
                {
                    if (now < _fadeLastVolume)
                    {
                        // Math.Min keeps a rising volume from overshooting its target.
                        now = System.Math.Min(now + _fadeSpeed, _fadeLastVolume);
                    }
                    else
                    {
                        now = System.Math.Max(now - _fadeSpeed, _fadeLastVolume);
                        if (now <= 0f && _isPrepareDispose)
                        {
                            Dispose();
                            return;
                        }
                    }
                    _player.volume = now;
                }
            }

        }

        /// <summary>
        /// Loads asynchronously and always offers the result to the pool, which accepts it only for
        /// keys that already exist.
        /// </summary>
        public void Load( string s_path)
        {
            StartCoroutine(CoroutineLoadSound(s_path, true));
        }

		/// <summary>
		/// Each failure ends the coroutine silently: a bad path, a WWW error, no clip, or a Failed
		/// decode. OnLoadSound is called only after a clip reaches Loaded.
		/// </summary>
		protected IEnumerator CoroutineLoadSound(string s_path, bool b_add_to_pool = true)
        {
            // Example: defaultPath "Sound/" with s_path "click.mp3" loads "Sound/click.mp3". The
            // pool key and OnLoadSound still use the unprefixed s_path.
            string s_path_real = string.IsNullOrEmpty(defaultPath) ? s_path : defaultPath + s_path;

            WWW w = null;
            string      s_path_for_www  = string.Empty;
            try
            {
                // Any exception during path conversion or WWW construction leaves w null, which
                // ends the coroutine below.
                s_path_for_www      = GUnityPlatform.ConvertPathForWWW(s_path_real);
                w = new WWW(s_path_for_www);
            }
            catch(System.Exception)
            {
            }

            if(w == null)
            {
                yield break;
            }

            // Polls once per frame until the download finishes.
            while (!w.isDone)
                yield return null;
            if (!string.IsNullOrEmpty(w.error))
            {
                yield break;
            }
            AudioClip ac = new AudioClip();
			try
            {
				AudioType at = DEFAULT_AUDIO_TYPE;
				if (!IS_USE_DEFAULT_AUDIO_TYPE)
				{
					// The ending is taken from s_path, not the prefixed path. Endings other than
					// ogg or mp3 keep DEFAULT_AUDIO_TYPE.
					string extension_name = s_path.ToLower();
					if (extension_name.ToLower().EndsWith("ogg"))
					{
						at = AudioType.OGGVORBIS;
					}
					else if (extension_name.ToLower().EndsWith("mp3"))
					{
						at = AudioType.MPEG;
					}
				}
                // Requests a non-3D clip of the chosen type, kept compressed in memory.
                ac = w.GetAudioClipCompressed(false, at);
            } catch(System.Exception)
            {
            }
            if (ac == null)
            {
                yield break;
            }
            if (ac.loadState == AudioDataLoadState.Failed)   //로딩 실패
            {
                yield break;
            }

            // Waits one frame at a time until the clip's data is decoded.
            while (ac.loadState != AudioDataLoadState.Loaded)
                yield return null;

            // The pool is updated only for keys already reserved by Prepare, so Load on a plain
            // GSound never adds entries.
            if(b_add_to_pool)
            {
                if(__pool != null && __pool.ContainsKey(s_path))
                {
                    __pool[s_path] = ac;
                }
            }

			OnLoadSound(s_path, ac);
            yield break;
        }

        /// <summary>
        /// The base version plays the clip on this object's own AudioSource. GSoundManager
        /// overrides it to serve its reserve list instead.
        /// </summary>
        protected virtual void OnLoadSound(string s_path, AudioClip ac)
        {
            if (isPlayAtLoad == true)
            {
                SetSound(ac);
                Play();
            }
        }
    }

    public class GSoundManager : GSound
    {
        public bool                         isMuteSFX = false;
        private float                       _base_volume_bgm = 1.0f;
        private float                       _base_volume_sfx = 1.0f;

        private bool                        _isMuteBGM = false;
        /// <summary>
        /// Muting stops the music without a fade but keeps the child and _bgmLast. Unmuting fades
        /// the existing child back up to its volumeLast, or, when there is no child, requests the
        /// last track again by path.
        /// </summary>
        public bool isMuteBGM 
        { 
            get
            {
                return _isMuteBGM;
            }
            set
            {
                _isMuteBGM = value;
                if(_isMuteBGM)
                {
                    BGMStop(false, false);
                }
                else
                {
                    if (_bgm != null)
                    {
                        BGMStart(true);
                        // BGMStart(true) only sets the volume to 0 and starts the fade; this Play
                        // call restarts the stopped AudioSource.
                        _bgm.Play();
                    }
                    else if(_bgmLast != null)
                    {
                        BGMPlay(_bgmLast.path, _bgmLast.volume);
                    }
                }
            }
        }
        /// <summary>
        /// A value of zero or below mutes the music. A positive value rescales the current track
        /// and unmutes it: for example, a last volume of 0.8 with a base of 0.5 gives a player
        /// volume of 0.4.
        /// </summary>
        public float        base_volume_bgm
        {
            get
            {
                return _base_volume_bgm;
            }
            set
            {
                _base_volume_bgm = value;
                if(_base_volume_bgm<=0f)
                {
                    if(isMuteBGM == false)
                    {
                        isMuteBGM = true;
                    }
                }
                else
                {
                    if (_bgm != null && _bgmLast != null)
                    {
                        _bgm.volume = _bgmLast.volume * _base_volume_bgm;
                    }
                    if (isMuteBGM == true)
                    {
                        isMuteBGM = false;
                    }
                }
            }
        }

        /// <summary>
        /// Multiplied into each one-shot's volume when it plays; sounds already playing are not
        /// changed.
        /// </summary>
        public float        base_volume_sfx
        {
            get
            {
                return _base_volume_sfx;
            }
            set
            {
                _base_volume_sfx = value;
            }
        }

        private GSound     _bgm;
        /// <summary>
        /// Per-frame step used for every music fade.
        /// </summary>
        public float        fadeSpeed = 0.005f;
        /// <summary>
        /// Requests waiting for their clip to load; OnLoadSound removes and plays them.
        /// </summary>
        private List<ReservePlay> _list_reserved   = new List<ReservePlay>();
        /// <summary>
        /// Holds one queued request and is also used to remember the last music request.
        /// </summary>
        public class ReservePlay
        {
            public string   path;
            public bool     isMusic;
            public float    volume = 1.0f;

            public ReservePlay(string s_path, bool b_is_music = false, float f_vol = 1f)
            {
                path = s_path;
                isMusic = b_is_music;
                volume = f_vol;
            }
        }

        /// <summary>
        /// Path and unscaled volume of the last requested track. It is kept while muted so that
        /// unmuting or a base volume change can use it, and it is cleared only by BGMStop with
        /// bClear.
        /// </summary>
        private ReservePlay _bgmLast;
        public ReservePlay  bgmLast { get { return _bgmLast; } }

        /// <summary>
        /// Paths played recently; each entry lives for countFrameBlockSameSFX Update calls.
        /// </summary>
        private List<LogPlaySFX>     _list_play_sfx_current_frame = new List<LogPlaySFX>();
        /// <summary>
        /// With 3, a repeat of the same path is dropped until three Update calls have passed. With
        /// 0, only repeats within the same frame are dropped. A negative value turns the check off.
        /// </summary>
        public short                countFrameBlockSameSFX = 3;

        private class LogPlaySFX
        {
            public int count;
            public string path;
            public LogPlaySFX(int i_cnt, string s_path)
            {
                count = i_cnt;
                path = s_path;
            }
        }
		public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// With b_add_to_pool, a path already in the pool, whether loaded or loading, is not loaded
        /// again. The null placeholder marks the path as loading and lets the loader store the
        /// clip. Without it, the clip serves only this load and is never pooled.
        /// </summary>
        public void Prepare(string s_path, bool b_add_to_pool = true)
        {
            if(b_add_to_pool)
            {
                if(__pool.ContainsKey(s_path))
                {
                    return;
                }
                else
                {
                    __pool.Add(s_path, null);
                }
            }   
            StartCoroutine(CoroutineLoadSound(s_path, b_add_to_pool));
        }

        /// <summary>
        /// The path is logged before its clip is known to exist, so a sound that is still loading
        /// also blocks repeats.
        /// </summary>
        public void SFXPlay(string s_path, float f_volume = 1f)
        {
            if (isMuteSFX)
                return;

            if (countFrameBlockSameSFX >= 0)
            {
                if (_list_play_sfx_current_frame.FindIndex(log => log.path == s_path) >= 0)
                {
                    return;
                }
            }

            _list_play_sfx_current_frame.Add(new LogPlaySFX(countFrameBlockSameSFX, s_path));
            
            Play(s_path, false, f_volume);
            return;
        }

        /// <summary>
        /// For the current track's path, only the volume is updated, and a stopped player is
        /// restarted unless music is muted; there is no reload and no fade. Any other path is
        /// recorded in _bgmLast even while muted, so unmuting starts it later.
        /// </summary>
        public void BGMPlay(string s_path, float f_volume = 1f)
        {
            if (_bgm != null && _bgmLast!=null && _bgmLast.path == s_path)
            {
                _bgmLast.volume = f_volume;
                _bgm.volume = f_volume * base_volume_bgm;

                if (this.isMuteBGM == false)
                {
                    if (!_bgm.player.isPlaying)
                    {
                        _bgm.player.Play();
                    }
                }

                return;
            }
            
            _bgmLast = new ReservePlay(s_path, true, f_volume);

            if (this.isMuteBGM == true)
                return;

            Play(s_path, true, f_volume);

            return;
        }

        /// <summary>
        /// Without bClear, the music stops or fades to 0 but the child and _bgmLast stay, so it can
        /// be resumed. With bClear, the child is disposed at once or after a fade, and the last
        /// track is forgotten.
        /// </summary>
        public void BGMStop(bool bFadeOut, bool bClear = false)
        {
            if (_bgm == null)
            {
                return;
            }

            if(bClear)
            {
                if (bFadeOut)
                {
                    _bgm.DisposeWithFadeOut(fadeSpeed);
                }
                else
                {
                    _bgm.Dispose();
                }

                _bgm = null;

                _bgmLast = null;
            }
            else
            {
                if (bFadeOut)
                {
                    // A fade without clearing leaves the AudioSource playing at volume 0.
                    _bgm.StartFadeout(fadeSpeed);
                }
                else
                {
                    _bgm.player.Stop();
                }
            }

        }

        /// <summary>
        /// With bFadeIn, only the volume changes and the AudioSource is not started; the unmute
        /// path calls Play itself.
        /// </summary>
        public void BGMStart(bool bFadeIn)
        {
            if (_bgm == null)
            {
                return;
            }

            if (bFadeIn)
            {
                float lastVol = _bgm.volumeLast;
                _bgm.volume = 0f;
                _bgm.StartFadeIn(lastVol, fadeSpeed);
            }
            else
            {
                _bgm.player.Play();
            }
        }

        /// <summary>
        /// A pooled, loaded clip plays at once. Otherwise the request is queued and, if the path is
        /// not in the pool, a load starts. Music loads with b_add_to_pool false, so music clips
        /// never enter the pool.
        /// </summary>
        public void Play(string s_path, bool isMusic, float f_volume = 1f)
        {
            bool hasPool = __pool.ContainsKey(s_path);
            if (hasPool)
            {
                AudioClip ac = GetFromPool(s_path);
                if (ac != null)
                {
                    Play(ac, isMusic, f_volume);
                    return;
                }
            }

            _list_reserved.Add(new ReservePlay(s_path, isMusic, f_volume));
            // When the path is pooled but its clip is still null, only the reservation is added,
            // and the load already in progress serves it.
            if(!hasPool)
            {
                Prepare(s_path, !isMusic);
            }

        }

        public void Play(AudioClip ac, bool isMusic, float f_volume = 1f)
        {
            if (isMusic)
            {
                BGMPlay(ac, f_volume);
            }
            else
            {
                SFXPlay(ac, f_volume);
            }
        }

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries not yet visited. Every reservation
		/// for the path is played, and these bypass the repeat block in SFXPlay(string).
		/// </summary>
		protected override void OnLoadSound(string s_path, AudioClip ac)
        {
            for (int i = _list_reserved.Count - 1; i >= 0; i--)
            {
                ReservePlay r = _list_reserved[i];
                if (r.path != s_path)
                    continue;

                _list_reserved.RemoveAt(i);
                Play(ac, r.isMusic, r.volume);
            }
        }

        private void SFXPlay(AudioClip ac, float volume)
        {
            if (ac != null)
            {
   
                // One-shots layer on the manager's AudioSource, so several can overlap. The scale
                // is the requested volume times the SFX base: for example, 0.5 × 0.8 gives 0.4.
                _player.PlayOneShot(ac, volume * _base_volume_sfx);

            }
        }

        private void BGMPlay(AudioClip ac, float volume)
        {
            // The old track fades out and disposes itself while the new track starts at once at
            // full volume.
            if (_bgm != null)
            {
                _bgm.DisposeWithFadeOut(fadeSpeed);
            }

            _bgm = null;
            if (ac != null)
            {
                //BGM은 별도의 사운드로 플레이
                GSound g = GSound.New(ac, this.transform);
                g.player.loop = true;
                g.volume = volume* base_volume_bgm;
                g.player.Play();
                _bgm = g;
            }
        }

        /// <summary>
        /// Counts each SFX log entry down once per frame and removes it at 0, which lifts the
        /// repeat block for that path.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if(_list_play_sfx_current_frame!=null)
            {
                for(int i=_list_play_sfx_current_frame.Count-1; i>=0; i--)
                {
                    LogPlaySFX log = _list_play_sfx_current_frame[i];
                    log.count--;
                    if (log.count <= 0)
                        _list_play_sfx_current_frame.RemoveAt(i);
                }
            }
        }
    }

}
