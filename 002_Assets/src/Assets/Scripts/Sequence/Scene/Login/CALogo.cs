using UnityEngine;

namespace CA.LogInUI
{
	/// <summary> 로그인 씬의 로고: 로고출력이 끝나면 LogIn.OnLogoDisplay 를 부른다. </summary>
	public class CALogo : MonoBehaviour
	{
		/// <summary> 로고를 보여주는 시간(초) </summary>
		public float time_display = 1.0f;

		System.Collections.IEnumerator Start()
		{
			yield return new WaitForSeconds(time_display);
			SendMessage("OnLogoDisplay");
		}
	}
}
