/*
 * Reads one usable item's settings from a JSON object: cool time, level requirement, sound,
 * healing amounts, buffs to add, summons and missile frame events; isPotion marks items that heal.
 */
using CA.Act;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
namespace CA.GActData
{
	public class GADUseItem
	{
		public readonly string tid = string.Empty;
		public readonly int coolTime;
		public readonly int underLv;
		public readonly GADSound sound;

		public readonly CA.Act.FRAME_EVENT[] itemMissile;

		public readonly int hp_potion_addValue;
		public readonly int hp_potion_addPercent;

		public readonly GADBuffAdd[] add_buff_each;
		public readonly GADBuffAdd[] add_buff_once;
		public readonly GADSummon[] summon;

		public GADUseItem(string s_tid, JObject jt)
		{
			this.tid = s_tid;
			GJSConvert.To(ref this.coolTime, jt, "coolTime");
			// tid is first set to s_tid; a thumbFileName in the data can overwrite it.
			GJSConvert.To(ref this.tid, jt, "thumbFileName"); // 아이콘 이름은 id 와 같음.
			GJSConvert.To(ref this.underLv, jt, "underLv");
			this.sound = GADSound.Create(jt, "sound");
			{
				var jt_hp_potion = GJSConvert.GetToken(jt, "hp_potion");
				// Without an hp_potion object both amounts stay 0 and isPotion is false.
				if (jt_hp_potion != null)
				{
					GJSConvert.To(ref this.hp_potion_addValue, jt_hp_potion, "addValue");
					GJSConvert.To(ref this.hp_potion_addPercent, jt_hp_potion, "addPercent");
				}
			}

			this.add_buff_each = GADBuffAdd.Create(jt, "add_buff_each");
			this.add_buff_once = GADBuffAdd.Create(jt, "add_buff_once");
			this.summon = GADSummon.Create(jt, "summon");

			GJSConvert.ToObject<CA.Act.FRAME_EVENT[]>(ref this.itemMissile, jt, "itemMissile");
		}

		public bool isPotion
		{
			get
			{
				// Either amount above zero is enough, e.g. addValue 0 with addPercent 10 still
				// counts.
				return this.hp_potion_addValue > 0 || this.hp_potion_addPercent > 0;
			}
		}
	}
}
