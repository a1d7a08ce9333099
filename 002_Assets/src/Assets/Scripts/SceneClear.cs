using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenbenia.Unity;

namespace CA
{
    /// <summary>
    /// 씬 90_Clear 의 루트. 이전 씬을 비운 뒤 CAScene.LoadScene 이 정한 다음 씬을 불러온다.
    /// </summary>
    public class SceneClear : GMonoBehaviour
    {
        /// <summary> 다음에 불러올 씬 </summary>
        public static string scene_next;

        public override void Start()
        {
            base.Start();
            StartCoroutine(LoadNextScene());
        }

        private IEnumerator LoadNextScene()
        {
            // 이전 씬의 오브젝트가 모두 사라질 때까지 한 프레임
            yield return null;

            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            yield return null;

            SceneManager.LoadScene(scene_next);
        }
    }
}
