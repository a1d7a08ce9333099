/*
 * Pairs an agent with one configured skill and the level given at creation; instances come only
 * from New.
 */
namespace CA
{
    public class CAUO_Agent_Skill
    {
        public readonly CAUO_Agent agent;
        public CACFG_Skill sk;
        public int lv;
        private CAUO_Agent_Skill(CAUO_Agent ag, CACFG_Skill sk, int i_req_lv)
        {
            this.agent = ag;
            this.sk = sk;
            this.lv = i_req_lv;
        }
        public static CAUO_Agent_Skill New(CAUO_Agent ag, CACFG_Skill sk, int i_req_lv)
        {
            // Returns null rather than an object missing its agent or skill, so callers must check
            // the result.
            if(ag == null || sk == null)
            {
                return null;
            }
            return new CAUO_Agent_Skill(ag, sk, i_req_lv);
        }
        public CASkillType sk_type { get { return sk.sk_type; } }
    }
}
