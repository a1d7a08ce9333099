/*
 * Keeps objects for reuse as a stack: Add stores an object only if it is not already held, Get
 * hands back the most recently added one, and ClearPool drops everything. The OnAdd, OnGet and
 * OnClear hooks let a subclass act at each step.
 */
using System.Collections.Generic;

namespace Zenbenia.Util
{
    /// <summary>
    /// 使い回すオブジェクトのプール
    /// Add で預けて、Get で取り出す。ClearPool で中身を全部捨てる。
    /// </summary>
    public class GPool<T>
    {
        protected List<T> _list = new List<T>();

        /// <summary>
        /// 取り出せるものがあるか
        /// </summary>
        public bool has
        {
            get
            {
                return _list.Count > 0;
            }
        }

        /// <summary>
        /// プールに預ける。既に入っているものは入れない。
        /// </summary>
        public virtual bool Add(T o)
        {
            // IndexOf compares with the type's default equality and scans the whole list, so each
            // Add costs time linear in the pool size.
            if (_list.IndexOf(o) >= 0)
            {
                return false;
            }

            _list.Add(o);
            OnAdd(o);
            return true;
        }

        /// <summary>
        /// 最後に預けたものを取り出す。空なら default。
        /// </summary>
        public T Get()
        {
            if (_list.Count <= 0)
            {
                return default(T);
            }

            int last = _list.Count - 1;
            T o = _list[last];
            // Removing from the end keeps Get constant-time and makes the pool last in, first out.
            _list.RemoveAt(last);
            OnGet(o);
            return o;
        }

        /// <summary>
        /// 預けてあるものを全部捨てる
        /// </summary>
        public void ClearPool()
        {
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                OnClear(_list[i]);
            }
            _list.Clear();
        }

        protected virtual void OnAdd(T o)
        {
        }

        protected virtual void OnGet(T o)
        {
        }

        protected virtual void OnClear(T t)
        {
        }
    }
}
