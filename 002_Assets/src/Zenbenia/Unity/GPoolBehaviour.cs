/*
 * Pool of MonoBehaviours that hides each GameObject while it is pooled, shows it again when it is
 * handed out, and destroys the whole GameObject when the pool is cleared.
 */
using Zenbenia.Util;
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// MonoBehaviour のプール。預けている間は GameObject を非表示にしておく。
    /// </summary>
    public class GPoolBehaviour<T> : GPool<T> where T : MonoBehaviour
    {
        protected override void OnAdd(T o)
        {
            base.OnAdd(o);
            // The active state is checked first so SetActive is called only when the state
            // actually changes.
            if (o.gameObject.activeSelf)
            {
                o.gameObject.SetActive(false);
            }
        }

        protected override void OnGet(T o)
        {
            base.OnGet(o);
            if (!o.gameObject.activeSelf)
            {
                o.gameObject.SetActive(true);
            }
        }

        protected override void OnClear(T t)
        {
            base.OnClear(t);
            // Unity's overloaded null check is also true for already destroyed objects, so those
            // are not destroyed again.
            if (t != null)
            {
                // The whole GameObject is destroyed, not just the component.
                GameObject.Destroy(t.gameObject);
            }
        }
    }
}
