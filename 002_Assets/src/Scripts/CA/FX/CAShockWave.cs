/*
 * Starts a screen-space shockwave effect on a camera, centred on a world position. The Transform
 * overload passes the transform's own position to the main overload. That overload picks the wave
 * camera (the given one, else Camera.main) and destroys any ShockWave component already on it. It
 * then converts the position to screen coordinates with the first camera found for the transform,
 * and starts a new wave through ShockWave.Get. It returns without effect when no wave camera or no
 * converting camera is found.
 */
namespace CA.FX
{
    using UnityEngine;
    using Zenbenia.Unity;

    public static class CAShockWave
    {
        public static void Run(Transform t, float Speed, float MaxRadius, float Amplitude, float WaveSize, Camera camera_wave = null)
        {
            // The null check must come before reading t.position, which would otherwise throw.
            if (t == null) return;
            Run(t, t.position, Speed, MaxRadius, Amplitude, WaveSize, camera_wave);
        }

        /// <summary>
        /// 충격파 발생시키기
        /// </summary>
        /// <param name="t">타겟 위치. Transform의 포지션을 사용한다.</param>
        /// <param name="Speed">웨이브 속도</param>
        /// <param name="MaxRadius">퍼져나가는 최고 반경</param>
        /// <param name="Amplitude">웨이브 강도</param>
        /// <param name="WaveSize">웨이브 크기</param>
        /// <param name="camera_wave">충격파 발생시킬 카메라</param>        
        public static void Run(Transform t, Vector3 position, float Speed, float MaxRadius, float Amplitude, float WaveSize, Camera camera_wave = null)
        {
            if (camera_wave == null)
            {
                camera_wave = Camera.main;
            }
            if (camera_wave == null)
            {
                return;
            }

            ShockWave shock = camera_wave.gameObject.GetComponent<ShockWave>();
            if (shock != null)
            {
                GameObject.Destroy(shock);
            }

            // The conversion camera is the one found for t, which can differ from camera_wave; if
            // none is found, the method returns after the old wave has already been destroyed.
            Camera c = GMonoBehaviour.GetFirstCamera(t);
            if (c == null)
            {
                return;
            }

            // Despite its name, world_position holds screen coordinates (pixels, with z as
            // distance from the camera).
            Vector3 world_position = c.WorldToScreenPoint(position);
            ShockWave.Get(camera_wave).StartIt(world_position, true, Speed, MaxRadius, Amplitude, WaveSize);
        }
    }
}
