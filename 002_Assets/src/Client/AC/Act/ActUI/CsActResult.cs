/*
 * Drives the end-of-act result panel. Setting looks up the win-reward entry in a web result and
 * stores its fixed and random rewards. It then fills either the win or the lose labels from the
 * first battle user. On a win it also opens a reward popup, finalizes it at once, and moves the
 * reward objects onto layer 9. Both panels are hidden in Awake and Setting does not switch either
 * one on.
 */
using CA.ServerData;
using CaGameLib;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CA.Act
{
	/// <summary>
	/// ACT에서 플레이어 승리 및 패배시의 모듈로 사용됨. 
	/// </summary>
	public class CsActResult : MonoBehaviour
	{
		public GameObject uiLose;
		public UILabel lab_lose_party_name;
		public UILabel lab_lose_score;
		public GameObject uiWin;
		public UILabel lab_win_party_name;
		public UILabel lab_win_score;
		private CASD_ActResult_Reward reward_random;
		private CASD_ActResult_Reward reward_fixed;
        private CASD_ActResult_Reward _reward_total;

		// Use this for initialization
		void Awake()
		{
			this.uiLose.SetActive(false);
			this.uiWin.SetActive(false);
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

        /// <summary>
        /// Combines the fixed and random rewards on its first read, then returns the same combined
        /// object from _reward_total on every later read.
        /// </summary>
        private CASD_ActResult_Reward reward_total
        {
            get
            {
                if (null == _reward_total) _reward_total = CASD_ActResult_Reward.Combine(reward_fixed, reward_random);
                return _reward_total;
            }
        }

		public void Setting(CAWebResult rlt, BOUT_USER[] battleUser, bool gameOver)
		{
            JToken token = GJSConvert.FirstTokenInTree(rlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.WIN_REWARD));
            // With no win-reward token in the result, no label is touched and the stored rewards
            // keep their previous values.
            if (token != null)
            {
				CASD_ActResult result = new CASD_ActResult(token);
                reward_random = result.reward_random;
                reward_fixed = result.reward_fixed;

                if (!gameOver) // 이긴 유저에게 리워드 머신
                {
					// Only battleUser[0] is shown; the party name is wrapped in an inline colour
					// tag that ends with [-].
					lab_win_party_name.text = string.Format("{0} [00f6ff]{1}[-]", battleUser[0].Name, battleUser[0].PartyName);
					// The win score prints AddScore after a literal plus, e.g. Score 1200 and
					// AddScore 15 show as 1200(+15).
					lab_win_score.text = string.Format("{0}(+{1})", result.Score, result.AddScore);
                    CA.UI.PopReward pop_reward = CA.UI.PopReward.New(result, false,
                        GameObject.Find("Controls/CA_ACTResult").transform)
                        .SetFrameForDispose(0);
					pop_reward.FinalizePop(); // 즉시 저장
 
					// go_rewards is found by name. Its y and z are zeroed with x kept, and it and
					// every descendant are put on layer 9; GetComponentsInChildren includes the
					// root itself.
					GameObject land = GameObject.Find("go_rewards");
					land.transform.localPosition = new Vector3(land.transform.localPosition.x, 0.0f, 0.0f);
					land.layer = 9;
					Transform[] goes = land.GetComponentsInChildren<Transform>();
					foreach(Transform _go in goes)
						_go.gameObject.layer = 9;
				}
                else // 패배
                {
					lab_lose_party_name.text = string.Format("{0} [ff0000]{1}[-]", battleUser[0].Name, battleUser[0].PartyName);
					// The lose score prints AddScore with no added sign, so a value of -15 shows
					// as 1200(-15).
					lab_lose_score.text = string.Format("{0}({1})", result.Score, result.AddScore);
                }
            }
        }

		/// <summary>
		/// Both close buttons leave the act in the same way.
		/// </summary>
		public void Click_WinClose()
		{
			AC.ExitAct();
		}

		public void Click_LoseClose()
		{
			AC.ExitAct();
		}
	}
}
