/*
 * A UITexture that shows the common icon for an item type. New loads the prefab only once into a
 * static cache, instantiates a copy under the given parent and sets its texture. The static
 * GetTexture maps each listed CAItemType to a resource path and loads it; CAIconPrice also calls
 * it to get the same icons. Types without a case produce a null texture.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
	// アイテム種別ごとの共通アイコン
	public class CACommonIcon : UITexture
	{
		// prefab のファイル名
		public const string PREFAB_ATLAS = "Atlas/UI_Icon/UI_Icon";
		public const string PREFAB = "UICommon/Component/CACommonIcon";

		public const float WIDTH_HEIGHT = 256.0f;

		/// <summary>
		/// Filled by the first New call and shared by all later ones, so Resources.Load runs only
		/// once per session.
		/// </summary>
		private static GameObject __object_original = null;

		// ================================================================================
		public static CACommonIcon New(CAItemType type, Transform parent_transform, string name = null)
		{
			if (__object_original == null)
			{
				// If the prefab is absent, Resources.Load returns null and the cast leaves the
				// cache null, so the next call tries the load again.
				__object_original = (GameObject)Resources.Load(PREFAB);
			}
			CACommonIcon go = GMonoBehaviour.Instantiate<CACommonIcon>(__object_original, parent_transform, name);
			go.SetIcon(type);
			return go;
		}
		// --------------------------------------------------------------------------------
		public void SetIcon(CAItemType type)
		{
			GNGUI.SetTexture(this, GetTexture(type));
		}
		// --------------------------------------------------------------------------------
		public static Texture GetTexture(CAItemType type)
		{
			string path = string.Empty;
			// Types without a case keep the empty path and return null, and SetIcon then applies
			// that null texture.
			switch (type)
			{
			case CAItemType.rscA:
				path = "Image/UI_Icon/rsc_A";
				break;
			case CAItemType.rscB:
				path = "Image/UI_Icon/rsc_B";
				break;
			case CAItemType.rscC:
				path = "Image/UI_Icon/rsc_C";
				break;
			case CAItemType.rscD:
				path = "Image/UI_Icon/rsc_D";
				break;
			case CAItemType.rscA_raw:
				path = "Image/UI_Icon/rsc_A_raw";
				break;
			case CAItemType.rscB_raw:
				path = "Image/UI_Icon/rsc_B_raw";
				break;
			case CAItemType.rscC_raw:
				path = "Image/UI_Icon/rsc_C_raw";
				break;
			case CAItemType.rscD_raw:
				path = "Image/UI_Icon/rsc_D_raw";
				break;
			case CAItemType.nyang:
				path = "Image/UI_Icon/nyang";
				break;
			case CAItemType.sphere:
				path = "Image/UI_Icon/Sphere";
				break;
			case CAItemType.food:
				path = "Image/UI_Icon/food";
				break;
			case CAItemType.point_fame:
				path = "Image/UI_Icon/point_fame";
				break;
			case CAItemType.point_time:
				path = "Image/UI_Icon/point_time";
				break;
			case CAItemType.point_challenge:
				path = "Image/UI_Icon/icon_challenge_point";
				break;
			case CAItemType.quest_clear:
				path = "Image/UI_Icon/icon_quest_clear";
				break;
			case CAItemType.fatigue:
				path = "Image/UI_Icon/heart";
				break;
			}
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			return GUnity.LoadTexture(path);
		}
		// ================================================================================
	}
}
