/*
 * Reads a script record from server JSON, made up of a file name and a ClientValue string that is
 * mapped onto the MENU enum.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using CaGameLib;

namespace CA.ServerData
{
    public class CASD_Script : CAServerData
    {
        public string FileName;
        public string ClientValue;
        public MENU Menu;

        /// <summary>
        /// Each member is matched by a ClientValue string with the same spelling in the
        /// constructor's switch, so a new member needs a matching case there before it can ever be
        /// chosen.
        /// </summary>
        public enum MENU
        {
			sim_enter, sim_main,
            haven, build, item, agent, ship, fleet, 
            quest, quest_ship,
            research, trade, store, agent_shop, 
            mail, jobs, 
            gamemenu, orbit, none
        }

        public CASD_Script(JToken tx) : base(tx)
        {
            GJSConvert.To(ref FileName, tx, "FileName", true);
            GJSConvert.To(ref ClientValue, tx, "ClientValue", true);
            // Matching is exact and case-sensitive. A null or unlisted value matches no case and
            // leaves Menu at its default, sim_enter, the first member.
            switch (ClientValue)
            {

				case "sim_enter" : Menu = MENU.sim_enter; break;
                case "sim_main": Menu = MENU.sim_main; break;
                case "haven": Menu = MENU.haven; break;
                case "build": Menu = MENU.build; break;
                case "item": Menu = MENU.item; break;
                case "agent": Menu = MENU.agent; break;
                case "ship": Menu = MENU.ship; break;
                case "fleet": Menu = MENU.fleet; break;
                case "quest": Menu = MENU.quest; break;
                case "quest_ship": Menu = MENU.quest_ship; break;
                case "research": Menu = MENU.research; break;
                case "trade": Menu = MENU.trade; break;
                case "store": Menu = MENU.store; break;
                case "agent_shop": Menu = MENU.agent_shop; break;
                case "mail": Menu = MENU.mail; break;
                case "jobs": Menu = MENU.jobs; break;
                case "gamemenu": Menu = MENU.gamemenu; break;
                case "orbit" : Menu = MENU.orbit; break;
                case "none": Menu = MENU.none; break;

            }

        }
    }

}
