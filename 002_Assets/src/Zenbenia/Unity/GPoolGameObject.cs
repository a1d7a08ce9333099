/*
 * Pool of GameObjects that keeps stored objects inactive, reactivates them when they are taken
 * out, and destroys them when the pool is cleared; each hook runs the base behavior first.
 */
using Zenbenia.Util;
using UnityEngine;

namespace Zenbenia.Unity
{
    public class GPoolGameObject : GPool<GameObject>
    {
        protected override void OnAdd(GameObject o)
        {
            base.OnAdd(o);
            if (o.activeSelf)
            {
                o.SetActive(false);
            }
        }

        protected override void OnGet(GameObject o)
        {
            base.OnGet(o);


            if (!o.activeSelf)
            {
                o.SetActive(true);
            }
        }

        protected override void OnClear(GameObject t)
        {
            base.OnClear(t);
            GameObject.Destroy(t);
        }
    }
}
