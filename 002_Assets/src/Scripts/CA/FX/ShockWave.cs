/*
 * Drives a shock-wave effect on a camera: Get finds or adds the component, StartIt resets the
 * parameters, and Update grows the radius and fades the strength each frame until the wave reaches
 * maxRadius, then removes the component. radius and amplitudeNow are exposed for reading while it
 * runs.
 */
namespace CA.FX
{
    using UnityEngine;

    /// <summary>
    /// 카메라에 붙는 충격파 효과. 화면 위치에서 원이 MaxRadius 까지 퍼져 나가며 약해진다.
    /// </summary>
    public class ShockWave : MonoBehaviour
    {
        public Vector3 center;
        public bool isScreenPosition;
        public float speed;
        public float maxRadius;
        public float amplitude;
        public float waveSize;

        public float radius { get; private set; }

        public float amplitudeNow { get; private set; }

        public bool isRunning { get; private set; }

        public static ShockWave Get(Camera camera_wave)
        {
            // Reuses the component already on the camera, so calling StartIt again restarts that
            // wave.
            ShockWave sw = camera_wave.gameObject.GetComponent<ShockWave>();
            if (sw == null)
            {
                sw = camera_wave.gameObject.AddComponent<ShockWave>();
            }
            return sw;
        }

        /// <summary>
        /// 충격파 시작
        /// </summary>
        /// <param name="position">중심 위치</param>
        /// <param name="b_screen_position">position 이 화면 좌표인가</param>
        /// <param name="f_speed">웨이브 속도</param>
        /// <param name="f_max_radius">퍼져나가는 최고 반경</param>
        /// <param name="f_amplitude">웨이브 강도</param>
        /// <param name="f_wave_size">웨이브 크기</param>
        public void StartIt(Vector3 position, bool b_screen_position, float f_speed, float f_max_radius, float f_amplitude, float f_wave_size)
        {
            center = position;
            isScreenPosition = b_screen_position;
            speed = f_speed;
            maxRadius = f_max_radius;
            amplitude = f_amplitude;
            waveSize = f_wave_size;
            radius = 0f;
            amplitudeNow = f_amplitude;
            isRunning = true;
            // Re-enables the component so Update runs even if it had been disabled.
            enabled = true;
        }

        void Update()
        {
            if (!isRunning)
            {
                return;
            }
            // speed is the fraction of maxRadius covered per second. Example: speed 2 and
            // maxRadius 100 add 200 per second, reaching the edge in half a second.
            radius += speed * Time.deltaTime * maxRadius;
            // Strength falls linearly to zero, so halfway out it is half of amplitude; a maxRadius
            // of 0 or below gives 0 and ends the wave on the first Update.
            amplitudeNow = maxRadius > 0f ? amplitude * (1f - Mathf.Clamp01(radius / maxRadius)) : 0f;
            if (radius >= maxRadius)
            {
                isRunning = false;
                // The component is destroyed, so the next Get adds a new one.
                Destroy(this);
            }
        }
    }
}
