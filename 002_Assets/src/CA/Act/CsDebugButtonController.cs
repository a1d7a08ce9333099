/*
 * Handles the debug buttons. A single ClickButton method dispatches on the clicked GameObject's
 * name and acts on the AC component found on "ActCore" in Start. Most buttons call
 * con_action.DebugButton(code, a, b), where a is 1 for names ending in "(enemy)" and b is 1 for
 * names ending in "2". Other buttons leave the act, step or resume pause, fire a bomb through
 * ProcDamage, toggle modes, or edit character stats directly. Names that match no case do nothing.
 */
using UnityEngine;

namespace CA.Act
{
    public class CsDebugButtonController : MonoBehaviour
    {
        /// <summary>
        /// Cached once in Start. Clicks are ignored while it is null.
        /// </summary>
        private AC _ac;

        void Start()
        {
            _ac = GameObject.Find("ActCore").GetComponent<AC>();
        }

        public void ClickButton()
        {
            if (_ac == null)
            {
                return;
            }
            // Exact name match, checked before the switch; it leaves the act just like "Button
            // (backtolobby)". Renaming a button in the scene silently unhooks it.
            if (base.name.Equals("Button (23)"))
            {
                AC.ExitAct();
                return;
            }
            switch (base.name)
            {
                // Movement codes: 1 for left and 2 for right; the enemy variants pass 1 as the
                // second argument.
                case "Button (moveLeft)":
                    _ac.con_action.DebugButton(1,0,0);
                    break;
                case "Button (moveRight)":
                    _ac.con_action.DebugButton(2,0,0);
                    break;
                case "Button (moveLeft)(enemy)":
                    _ac.con_action.DebugButton(1, 1,0);
                    break;
                case "Button (moveRight)(enemy)":
                    _ac.con_action.DebugButton(2, 1,0);
                    break;
                case "Button (3)":
                    _ac.con_action.DebugButton(3,0,0);
                    break;
                case "Button (7)":
                    _ac.con_action.DebugButton(7, 0,0);
                    break;
                case "Button (8)":
                    _ac.con_action.DebugButton(8, 0,0);
                    break;
                case "Button (9)":
                    _ac.con_action.DebugButton(9, 0,0);
                    break;
                case "Button (10)":
                    _ac.con_action.DebugButton(10, 0, 0);
                    break;
                case "Button (11)":
                    _ac.con_action.DebugButton(11, 0, 0);
                    break;
                case "Button (12)":
                    _ac.con_action.DebugButton(12, 0, 0);
                    break;
                case "Button (13)":
                    _ac.con_action.DebugButton(13, 0, 0);
                    break;
                case "Button (16)":
                    _ac.con_action.DebugButton(16, 0, 0);
                    break;

                // Attack codes 4, 5 and 6. The "2"-suffixed names pass the same codes with 1 as
                // the third argument.
                case "Button (atk1)":
                    _ac.con_action.DebugButton(4, 0, 0);
                    break;
                case "Button (atk2)":
                    _ac.con_action.DebugButton(5, 0, 0);
                    break;
                case "Button (atk3)":
                    _ac.con_action.DebugButton(6, 0, 0);
                    break;

                case "Button (atk1)2":
                    _ac.con_action.DebugButton(4, 0, 1);
                    break;
                case "Button (atk2)2":
                    _ac.con_action.DebugButton(5, 0, 1);
                    break;
                case "Button (atk3)2":
                    _ac.con_action.DebugButton(6, 0, 1);
                    break;


                case "Button (atk1)(enemy)":
                    _ac.con_action.DebugButton(4, 1,0);
                    break;
                case "Button (atk2)(enemy)":
                    _ac.con_action.DebugButton(5, 1,0);
                    break;
                case "Button (atk3)(enemy)":
                    _ac.con_action.DebugButton(6, 1,0);
                    break;

                // Skill codes run from 21; the player side uses 21–23 and the enemy side 21–28.
                case "Button (sk1)":
                    _ac.con_action.DebugButton(21,0,0);
                    break;
                case "Button (sk2)":
                    _ac.con_action.DebugButton(22,0,0);
                    break;                
                case "Button (sk3)":
                    _ac.con_action.DebugButton(23,0,0);
                    break;
                case "Button (sk1)2":
                    _ac.con_action.DebugButton(21, 0,1);
                    break;
                case "Button (sk2)2":
                    _ac.con_action.DebugButton(22, 0,1);
                    break;
                case "Button (sk3)2":
                    _ac.con_action.DebugButton(23, 0, 1);
                    break;
                
                
                
                
                
                case "Button (sk1)(enemy)":
                    _ac.con_action.DebugButton(21,1,0);
                    break;
                case "Button (sk2)(enemy)":
                    _ac.con_action.DebugButton(22,1,0);
                    break;                
                case "Button (sk3)(enemy)":
                    _ac.con_action.DebugButton(23, 1, 0);
                    break;
                case "Button (sk4)(enemy)":
                    _ac.con_action.DebugButton(24, 1, 0);
                    break;
                case "Button (sk5)(enemy)":
                    _ac.con_action.DebugButton(25, 1, 0);
                    break;
                case "Button (sk6)(enemy)":
                    _ac.con_action.DebugButton(26, 1, 0);
                    break;
                case "Button (sk7)(enemy)":
                    _ac.con_action.DebugButton(27, 1, 0);
                    break;
                case "Button (sk8)(enemy)":
                    _ac.con_action.DebugButton(28, 1, 0);
                    break;
                case "Button (backtolobby)":
                    {
                        AC.ExitAct();
                        break;
                    }
                // Calls Func_BackDashAll with false.
                case "Button (27)":
                    _ac.Func_BackDashAll(false);
                    break;

                // Forwards to the environment manager's debug mode toggle.
                case "Button (53)":
                    _ac.mng_env.Click_DebugModeOnOff();
                    break;
                // Sets both debug flags plus ACStatus.nowPause. "Button (Play)" clears debug pause
                // and nowPause and calls SetOutOfGameProcess(false), but leaves debug_nextFrame as
                // it is.
                case "Button (OneFrame)":
                    ACDebug.debug_nowDebugPause = true;
                    ACDebug.debug_nextFrame = true;
                    ACStatus.nowPause = true;
                    break;
                case "Button (Play)":
                    ACDebug.debug_nowDebugPause = false;

                    ACStatus.nowPause = false;
                    ACStatus.SetOutOfGameProcess(false);
                    break;

                // Buttons 60 and 61 switch guard on and off through Click_GuardOn.
                case "Button (60)":
                    _ac.con_action.Click_GuardOn( true);
                    break;
                case "Button (61)":
                    _ac.con_action.Click_GuardOn(false);
                    break;
                // Starts the game-over effect through the environment manager.
                case "Button (gameover)":
                    _ac.mng_env.StartGameOverEffect();
                    break;
                case "Button (Bomb)":
                    // Builds one damage record from the origin, with null for both object
                    // arguments and 99999999 as the last constructor value. It has a 10000000 by
                    // 5000 range, Fly impact, pushes of 300, fire effect and element type 3, and
                    // gets a fresh id from GetNextDID. It is then passed to ProcDamage with a null
                    // first argument.
                    SetDamageInfo info = new SetDamageInfo(new Vector2(0, 0), null, null, 99999999);
                    info.range = new Vector2(10000000, 5000);
                    info.Pull = false;
                    info.pulse = 50;
                    info.impactType = IMPACT_TYPE.Fly;
                    info.pushX = 300;
                    info.pushY = 300;
                    info.headAche = 0;
                    info.pauseTime = 0;
                    info.hitRotate = 0;
                    info.hitRotateRandom = 0;
                    info.hitPositionRandom = 0;
                    info.effect = EFFECT.FIRE;
                    info.skillNum = 0;
                    info.Id_damage = SetDamageInfo.GetNextDID();
                    info.action = 28;
                    info.stiffTime = 0;
                    info.superArmorBreak = 0;
                    info.con_missile = null;
                    info.el_type = 3;
                    info.pgEffectSize = 1f;
                    info.hitAllPause = 0;
                    info.pgEffectNum = 1;
                    info.dmFontSize = 1f;
                    info.absolutePulseLv = 0;
                    info.absolutePushLv = 0;
                    info.specialSkAdd = 0;
                    info.absoluteStiffLv = 0;
                    info.skillNum = 0;
                    _ac.ProcDamage(null, info);
                    break;
                case "Button (Set1)":
                    // Skips null or empty player slots and sets each remaining player's current HP
                    // to 1.
                    for (int a = 0; a < _ac.chr_set.CountPlayer; a++)
                    {
                        ChrState t2 = _ac.chr_set.GetPlayer(a);
                        if(t2 == null)
                        {
                            continue;
                        }
                        if(t2.empty == true)
                        {
                            continue;
                        }
                        t2.hpNow = 1;
                    }
                    break;
                case "Button (Set2)":
                    // Raises max HP by 1,000,000 and refills it. Repeated clicks keep adding.
                    for (int a = 0; a < _ac.chr_set.CountPlayer; a++)
                    {
                        ChrState t2 = _ac.chr_set.GetPlayer(a);
                        if (t2 == null)
                        {
                            continue;
                        }
                        if (t2.empty == true)
                        {
                            continue;
                        }
                        t2.hpMax += 1000000;
                        t2.hpNow = t2.hpMax;
                    }
                    break;
                case "Button (Set3)":
                    // Multiplies dps and tech by 7 on every click, so two clicks give ×49.
                    for (int a = 0; a < _ac.chr_set.CountPlayer; a++)
                    {
                        ChrState t2 = _ac.chr_set.GetPlayer(a);
                        if (t2 == null)
                        {
                            continue;
                        }
                        if (t2.empty == true)
                        {
                            continue;
                        }
                        t2.dps *= 7;
                        t2.tech *= 7;
                    }
                    break;
                case "Button (Set4)":
                    // Same HP boost as Set2, applied to non-empty enemy slots.
                    for (int a = 0; a < _ac.chr_set.CountEnemy; a++)
                    {
                        ChrState t2 = _ac.chr_set.GetEnemy(a);
                        if (t2 == null)
                        {
                            continue;
                        }
                        if (t2.empty == true)
                        {
                            continue;
                        }
                        t2.hpMax += 1000000;
                        t2.hpNow = t2.hpMax;
                    }
                    break;
                case "Button (x2)":
                    // Flips ACOption.MODEx2 on each click.
                    ACOption.MODEx2 = ACOption.MODEx2 ? false : true;
                    break;

            }
        }
    }
}
