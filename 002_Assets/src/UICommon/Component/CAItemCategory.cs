/*
 * An icon for an item's config category. New caches the prefab once in the static
 * __object_original, declared at the end of the class, instantiates it under the parent and sets
 * the texture on its UITexture component. GetTexture chooses a path by config_type: material and
 * usable items whose IsUser is true get the admin icon, and the other listed types get a fixed
 * icon each. Other types return null.
 */
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI
{
	/// <summary>
	/// アイテムカテゴリに展開できるアイコン
	/// </summary>
	public class CAItemCategory : GMonoBehaviour
	{
		// prefab のファイル名
		public const string PREFAB_ATLAS = "Atlas/UI_Icon/UI_Icon";
		public const string PREFAB = "UICommon/Component/CAItemCategory";

		// パスを直接指定
		public const string ICON_RSC_PATH_ADMIN = "Image/UI_Icon/icon_administrator"; // 運営適当アイテム
		public const string ICON_RSC_PATH_MATERIAL = "Image/UI_Icon/icon_material";
		public const string ICON_RSC_PATH_USE = "Image/UI_Icon/icon_consume";
		public const string ICON_RSC_PATH_EQUIP = "Image/UI_Icon/icon_equipment";
		public const string ICON_RSC_PATH_CANON = "Image/UI_Icon/icon_canon";
		public const string ICON_RSC_PATH_GLADIA = "Image/UI_Icon/icon_gladia";

		// ================================================================================
		public static CAItemCategory New(CACFG_Item item, Transform parent_transform, string name = null)
		{
			// This cache is separate from CACommonIcon's, though it follows the same load-once
			// pattern.
			if (__object_original == null)
			{
				__object_original = (GameObject)Resources.Load(PREFAB);
			}
			CAItemCategory go = GMonoBehaviour.Instantiate<CAItemCategory>(__object_original, parent_transform, name);
			go.SetIcon(item);
			return go;
		}
		// --------------------------------------------------------------------------------
		public void SetIcon(CACFG_Item item)
		{
			// Without a UITexture component the call does nothing.
			UITexture tx = GetComponent<UITexture>();
			if (tx == null)
			{
				return;
			}
			GNGUI.SetTexture(tx, GetTexture(item));
		}
		// --------------------------------------------------------------------------------
		public static Texture GetTexture(CACFG_Item item)
		{
			Texture returnTexture = null;
			string path = string.Empty;
			// item must be non-null, since config_type is read without a check.
			switch (item.config_type)
			{
			case CACFG.Type.item_material:
				// A material item with IsUser true loads icon_administrator; with IsUser false it
				// loads icon_material.
				path = item.IsUser ? ICON_RSC_PATH_ADMIN : ICON_RSC_PATH_MATERIAL;
				break;
			case CACFG.Type.item_equip:
				path = ICON_RSC_PATH_EQUIP;
				break;
			case CACFG.Type.item_use:
				path = item.IsUser ? ICON_RSC_PATH_ADMIN : ICON_RSC_PATH_USE;
				break;
			case CACFG.Type.item_canon:
				path = ICON_RSC_PATH_CANON;
				break;
			case CACFG.Type.gladia:
				path = ICON_RSC_PATH_GLADIA;
				break;
			}
			// Types without a case keep the empty path and return null, and no load is attempted.
			if (!string.IsNullOrEmpty(path))
			{
				returnTexture = GUnity.LoadTexture(path);
			}
			return returnTexture;
		}

		private static GameObject __object_original = null;
		// ================================================================================
	}
}
