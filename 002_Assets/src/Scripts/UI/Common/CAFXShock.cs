/*
 * Short-lived effect object loaded from the PREFAB resource under a parent; it counts its own
 * Update calls and disposes itself on the 24th.
 */
namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;

    public class CAFXShock : GMonoBehaviour
    {
        public const string PREFAB = "UICommon/Common/CAFXShock";

        private int _count = 0;

        public static CAFXShock New(Transform parent_transform, string name_of_object = null)
        {
            return GMonoBehaviour.New<CAFXShock>(PREFAB, parent_transform);
        }

        public override void Update()
        {
            base.Update();
            // One step per Update call, so the lifetime is measured in frames, not seconds.
            _count++;
            if (_count >= 24)
            {
                Dispose();
            }
        }
    }
}
