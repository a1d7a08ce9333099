namespace Zenbenia.Unity
{
    /// <summary>
    /// GScrollView に並べる行 (1 項目)。
    /// 表示範囲に初めて入った時に OnViewArea → SetContents で中身を作る。
    /// </summary>
    public class GScrollItem : GMonoBehaviour, IGScrollItem
    {
        // 表示範囲に入って中身を作ったか
        protected bool _hasView = false;

        public GScrollItem()
        {
        }

        /// <summary>
        /// 表示範囲に入った
        /// </summary>
        public virtual void OnViewArea()
        {
            // Only the first entry builds the contents. Leaving the view area does not clear
            // _hasView, so later entries skip SetContents.
            if (_hasView)
            {
                return;
            }
            // This is set before SetContents, so an OnViewArea call made from inside SetContents
            // returns early.
            _hasView = true;
            SetContents();
        }

        /// <summary>
        /// 表示範囲から出た
        /// </summary>
        public virtual void OnViewAreaOut()
        {
        }

        /// <summary>
        /// 中身を作る
        /// </summary>
        public virtual void SetContents()
        {
        }

        /// <summary>
        /// GScrollView が決めた位置に置く
        /// </summary>
        public virtual void SetPos(float x, float y)
        {
            SetXY(x, y);
        }
    }
}
