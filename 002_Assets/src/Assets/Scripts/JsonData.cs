/*
 * Base class for loaded data whose OnInit runs at most once, through the guard in Init.
 */
namespace CA.Act
{
    public abstract class JsonData
    {
        private bool _hasInited;

        protected JsonData()
        {

        }

        protected abstract void OnInit();
        public void Init()
        {
            if (_hasInited) return;
            _hasInited = true;

            OnInit();
        }
    }
}
