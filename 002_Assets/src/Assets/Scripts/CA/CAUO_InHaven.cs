/*
 * Base for user objects placed in a haven, tracked by Id_Haven.
 */
namespace CA
{
    public abstract class CAUO_InHaven : CAUO
    {

        public long Id_Haven;
        protected CAUO_InHaven(CACFG_Row con) : base(con)
        {

        }
    }
}
