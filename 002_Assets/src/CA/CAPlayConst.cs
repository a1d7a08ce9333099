/*
 * Holds app settings as string key/value pairs, loaded from the "app_setting" array of a JSON
 * root, and exposes them as strings, ints, int lists, random picks and feature gates. InitClass
 * must run first; until then every lookup sees an empty table and falls back to string.Empty, 0 or
 * null. The Tid properties read raw setting values, and the isEnable properties compare them with
 * the current user's research through CAPlay.user. CheckFlag and GetRandomString also depend on
 * CAPlay state.
 */
using UnityEngine;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CA {
	public class CAPlayConst {
		/// <summary>
		/// Shared table filled only by InitClass; every getter reads from it.
		/// </summary>
		private static Dic<string, string> __dic = new Dic<string, string>();
		public const string KEY_TidQuestOpening = "TidQuestOpening";
		public const string KEY_MUS_HAVEN = "mus_haven_tier";
		public const string KEY_MUS_PUB = "mus_pub";
		public const string KEY_MUS_TRADE = "mus_trade";
		/// <summary>
		/// Cache for TidQuestMainEnd; null means not yet read.
		/// </summary>
		private static string _TidQuestMainEnd = null;

		public CAPlayConst() {

		}

		/// <summary>
		/// Missing keys give string.Empty, never null, so callers can use IsNullOrEmpty checks.
		/// </summary>
		public static string Get(string key) {
			return __dic.ContainsKey (key) ? __dic[key] : string.Empty;
		}

		/// <summary>
		/// An unparsable or missing value gives 0, because TryParse sets the out value to 0 on
		/// failure; for example "12" gives 12 and "" gives 0.
		/// </summary>
		public static int GetInt(string key) {
			int ret = 0;
			int.TryParse (Get (key), out ret);
			return ret;
		}

		public static int[] GetInts(string key) {
			return Zenbenia.Util.GString.StringToInt32Array (Get (key), ',');
		}

		/// <summary>
		/// True when the user's QuestFlag appears in the comma-separated list; for example "3,5,7"
		/// with flag 5 gives true.
		/// </summary>
		public static bool CheckFlag(string key) {
			return Array.IndexOf (GetInts(key), CAPlay.user.QuestFlag) >= 0;
		}

		/// <summary>
		/// The Tid properties return an empty string when the key is absent, which the matching
		/// isEnable property treats as having no research requirement.
		/// </summary>
		public static string TidResearchWarEnable {
			get {
				return Get ("TidResearchWarEnable");
			}
		}

		public static string TidResearchHunt {
			get {
				return Get ("TidResearchHunt");
			}
		}
		public static string TidResearchGladia {
			get {
				return Get ("TidResearchGladia");
			}
		}
		public static string TidResearchFriendSend {
			get {
				return Get ("TidResearchFriendSend");
			}
		}
		public static string TidResearchDispatch {
			get {
				return Get ("TidResearchDispatch");
			}
		}
		public static string TidResearchOrbit {
			get {
				return Get ("TidResearchOrbit");
			}
		}
		public static string TidQuestDailyGift {
			get {
				return Get ("TidQuestDailyGift");
			}
		}
		public static string TidResearchFindEnemy {
			get {
				return Get ("TidResearchFindEnemy");
			}
		}
		public static string TidResearchBout {
			get {
				return Get ("TidResearchBout");
			}
		}
		public static string TidResearchHouse {
			get {
				return Get ("TidResearchHouse");
			}
		}
		public static string TidResearchStorage {
			get {
				return Get ("TidResearchStorage");
			}
		}
		public static string TidResearchHangar {
			get {
				return Get ("TidResearchHangar");
			}
		}
		public static string TidItemRefreshAgentShop {
			get {
				return Get ("TidItemRefreshAgentShop");
			}
		}
		public static string TidItemRefreshTrader {
			get {
				return Get ("TidItemRefreshTrader");
			}
		}

		/// <summary>
		/// 메인스토리 진행 가능한 레벨 체크.
		/// </summary>
		public static string TidQuestMainEnd {
			get {
				// After the first read the value stays cached, even if it is string.Empty, because
				// Get never returns null.
				if( _TidQuestMainEnd==null ) {
					_TidQuestMainEnd = Get ("TidQuestMainEnd");
				}
				return _TidQuestMainEnd;
			}
		}

		/// <summary>
		/// Rebuilds the table from scratch, so calling it again replaces every earlier setting.
		/// </summary>
		public static void InitClass(JToken root) {
			__dic.Clear();
			JArray jsonarray = GJSConvert.GetArray (root, "app_setting");
			// With no "app_setting" array, the table stays empty after the Clear above.
			if( jsonarray == null ) return;
			for (int i = 0; i < jsonarray.Count; i++) {
				// Entries that are null or not JSON objects are skipped rather than failing the
				// load.
				if( jsonarray[i] == null || jsonarray[i].Type != JTokenType.Object ) continue;
				JObject jsondata = (JObject)jsonarray [i];
				string key = GJSConvert.To<string> (jsondata, "Key", ' ');
				string value = GJSConvert.To<string> (jsondata, "Value", ' ');
				__dic.Add (key, value);
			}
		}

		public static string GetMusPub() {
			return __dic.ContainsKey(KEY_MUS_PUB) ? __dic[KEY_MUS_PUB] : string.Empty;
		}
		public static string GetMusTrade() {
			return __dic.ContainsKey(KEY_MUS_TRADE) ? __dic[KEY_MUS_TRADE] : string.Empty;
		}

		/// <summary>
		/// 주점 배경 음악 스트링 반환
		/// iTier 에 해당하는 값이 없으면 iTier - 1 값으로 재검색됨.
		/// </summary>
		/// <returns>The mus haven.</returns>
		/// <param name="iTier">I tier.</param>
		public static string GetMusHaven(int iTier) {
			// Ends the downward search; tier 0 or below has no music.
			if (iTier <= 0) {
				return string.Empty;
			}
			// Tier keys are the prefix plus the number, for example "mus_haven_tier3".
			string key = KEY_MUS_HAVEN + iTier;
			if( __dic.ContainsKey(key) ) {
				return GetRandomString (key);
			} else {
				// Falls back one tier at a time; with only mus_haven_tier1 present, a request for
				// 3 checks 3, then 2, then picks from tier 1.
				return GetMusHaven (iTier - 1);
			}
		}

		/// <summary>
		/// 기본은 , 로 분리 된 것에서 한개 반환.
		/// </summary>
		/// <returns>The random string.</returns>
		/// <param name="s_key">S key.</param>
		/// <param name="cDelimeter">C delimeter.</param>
		public static string GetRandomString(string s_key, char cDelimeter = ',') {
			if( !__dic.ContainsKey(s_key) ) {
				return string.Empty;
			}
			string values = __dic [s_key];
			// Empty pieces are kept, so "a,,b" can return an empty string.
			string[] splits = values.Split (new char[]{ cDelimeter });
			if( splits != null && splits.Length > 0 ) {
				// The index comes from CAPlay.random.Next over the number of pieces.
				return splits[CAPlay.random.Next(splits.Length)];
			} else {
				return string.Empty;
			}
		}

		/// <summary>
		/// 분리 된 스트링 배열 반환.
		/// </summary>
		/// <returns>The strings.</returns>
		/// <param name="s_key">S key.</param>
		/// <param name="cDelimeter">C delimeter.</param>
		public static string[] GetStrings(string s_key, char cDelimeter = ',') {
			// Unlike Get, a missing key gives null here, so callers must check for null.
			if (!__dic.ContainsKey(s_key)) {
				return null;
			}
			string values = __dic [s_key];
			return values.Split (new char[]{ cDelimeter });
		}

		/// <summary>
		/// Each isEnable property returns true when its Tid setting is empty, and otherwise
		/// requires the user to have that research.
		/// </summary>
		public static bool isEnableGladia {
			get {
				if( string.IsNullOrEmpty(TidResearchGladia) ) { return true; }
				return CAPlay.user.HasResearch(TidResearchGladia);
			}
		}
		public static bool isEnableFriendSend {
			get {
				if( string.IsNullOrEmpty(TidResearchFriendSend) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchFriendSend);
			}
		}

		public static bool isEnableWar {
			get {
				if( string.IsNullOrEmpty(TidResearchWarEnable) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchWarEnable);
			}
		}
		public static bool isEnableHunt {
			get {
				if( string.IsNullOrEmpty(TidResearchHunt) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchHunt);
			}
		}
		public static bool isEnableDispatch {
			get {
				if( string.IsNullOrEmpty(TidResearchDispatch) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchDispatch);
			}
		}
		public static bool isEnableBout {
			get {
				if( string.IsNullOrEmpty(TidResearchBout) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchBout);
			}
		}
		public static bool isEnableOrbit {
			get {
				if( string.IsNullOrEmpty(TidResearchOrbit) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchOrbit);
			}
		}
		public static bool isEnableFindEnemy {
			get {
				if( string.IsNullOrEmpty(TidResearchFindEnemy) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchFindEnemy);
			}
		}

		public static bool isEnableBuildHouse {
			get {
				if( string.IsNullOrEmpty(TidResearchHouse) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchHouse);
			}
		}
		public static bool isEnableBuildStorage {
			get {
				if( string.IsNullOrEmpty(TidResearchStorage) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchStorage);
			}
		}
		/// <summary>
		/// This gate reads TidResearchStorage, the same setting as isEnableBuildStorage, so the two
		/// always return the same result.
		/// </summary>
		public static bool isEnableBuildBank {
			get {
				if( string.IsNullOrEmpty(TidResearchStorage) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchStorage);
			}
		}
		public static bool isEnableBuildHangar {
			get {
				if( string.IsNullOrEmpty(TidResearchHangar) ) { return true; }
				return CAPlay.user.HasResearch (TidResearchHangar);
			}
		}
	}
}
