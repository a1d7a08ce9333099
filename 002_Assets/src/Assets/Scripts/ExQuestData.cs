/*
 * Describes a quest as loaded data: injury settings, fixed players, spec and AI lists, and a
 * sequence of stages, each with display settings, a clear condition and spawn entries. Init on the
 * quest initializes every stage. Each stage's Init resolves spawn entries that copy another entry
 * in the same stage, chosen by a fixed id or at random from a list. CAMERA_POINT and FRAME_POINT
 * hold keyframes; their Parse methods expand a keyframe that has an end frame into one entry per
 * frame, interpolating between start and end values through GMotion.GetArray.
 */
using Zenbenia.Unity.Motion;
using System;
using System.Collections.Generic;

namespace CA.Act
{
    /// <summary>
    /// 参照されるExDataのアクション詳細設定
    /// </summary>
    public class ExQuestData : JsonData
    {
        public int stageCount;
        public int armInjury;
        public int legInjury;
        public int eyeInjury;
        public int bodyInjury;
        public int[] injuryPosition = new int[] { 1, 1, 1, 1 };
        public int[] injuryElement = new int[] { 1, 1, 1, 1, 1, 1, 1 };

        public const string CLEAR_TYPE_NORMAL = "NORMAL";
        public const string CLEAR_TYPE_HP_UNDER = "HP_UNDER";
        public const string CLEAR_TYPE_PARTICULAR = "PARTICULAR";
        public const string CLEAR_TYPE_POSITION = "POSITION";
        public const string CLEAR_TYPE_ELIMINATE = "ELI";
        public string actBgm = string.Empty;

        public FixedPlayer[] fixedPlayer;

        public SpecList[] specList;

        public AiPattern[] aiPattern;

        public Stage[] stage;

        /// <summary>
        /// Each stage's Init runs its OnInit at most once, through the JsonData guard.
        /// </summary>
        protected override void OnInit()
        {
            if(stage != null)
            {
                for(int i = 0, i_len = stage.Length; i < i_len; i++)
                {
                    stage[i].Init();
                }
            }
        }

        public class FixedPlayer
        {
            public int slot;

            public string tid;
            public int special_antiPulseLv;
            public bool special_skillGuardBreak;

            public Spec spec;

            public FixedPlayer()
            {
            }
        }

        public class SpecList
        {
            public int id;
            public string tid;
            public int cognition;
            public int difficulty;

            public int summonSpecId;
            public int summonSpecId2;
            public int summonSpecId3;
            public int summonAiId;

            public int summonRandomX;
            public int summonPositionX;

            public Spec spec;
            public float scale = 1F;
            public int fixedSuperArmor = -1;
        }

        public class Stage : JsonData
        {
            public int stageNumber;

            public string actBgm = string.Empty;

            public string[] talkEventType;

            public string[] talkEventFile;

            public string[] backGroundFile;

            public string[] backGroundSkyFile;

            public bool changeEffect;

            public int stageWidth;

            public float zoomOut;

            // プレイヤー位置より前でライトアップしない
            public bool disableLightUp;

            public bool disablePause;

            /// <summary>
            /// Clamps the zoom: zero or negative gives 1.2, 1.75 or more gives 1.75, and anything
            /// in between is returned as is. Example: 0 gives 1.2, 2 gives 1.75, and 1.5 stays 1.5.
            /// </summary>
            public float zoomOutStage
            {
                get
                {
                    if (zoomOut <= 0F) return 1.2F;
                    if (zoomOut >= 1.75) return 1.75F;
                    return zoomOut;
                }
            }

            public string clearType = CLEAR_TYPE_NORMAL;

            public int[] clearValue;

            public bool hasSpawnSomeoneDied
            {
                get;
                private set;
            }

            /// <summary>
            /// Counts the entries whose isNoSpawn is false; recomputed on each read.
            /// </summary>
            public int SpawnCount
            {
                get
                {
                    if (spawn == null) return 0;
                    int cnt = 0;
                    for(int i = spawn.Length-1; i >= 0; i--)
                    {
                        if (spawn[i].isNoSpawn == false)
                        {
                            cnt += 1;
                        }
                    }
                    return cnt;
                }
            }

            public StageSpawn[] spawn;

            public class StageSpawn
            {
                public int id;
                public int copyFromId;
                public int[] copyFromIdRandom;
                public string how;
                public int distance;
                public int[] who;
                public int when;
                public int value;
                public int randomX;
                public int randomY;
                public int positionX;
                public int positionY;
                public string where = "TOP";
                public int specId;
                public int hpPer;
                public bool positionPlayerLeft;
                public bool positionPlayerRight;
                public bool positionPlayerCenter;
                public string aiInCommon = string.Empty;
                public int aiInStage;
                public bool isBoss;
                public bool isNoSpawn;
                public bool spawnDone;

                /// <summary>
                /// Overwrites how, distance, when, value, where, the player-side position flags,
                /// the AI fields and isBoss from org. who is copied into a new array when org.who
                /// is set, and this entry's own who is kept when it is null. id, isNoSpawn,
                /// spawnDone and copyFromIdRandom stay this entry's own, and copyFromId is reset to
                /// 0.
                /// </summary>
                public void CopyFrom(StageSpawn org)
                {
                    copyFromId = 0;
                    how = org.how;
                    distance = org.distance;
                    if (org.who != null)
                    {
                        int c = org.who.Length;
                        who = new int[c];
                        if (c > 0)
                        {
                            Array.Copy(org.who, who, who.Length);
                        }
                    }
                    when = org.when;
                    value = org.value;
                    where = org.where;

                    // ここから先は、割り当てがなかった場合のみ上書きする
                    if(randomX == 0)
                    {
                        // A value of 0 counts as unassigned. Example: positionX 0 with org
                        // positionX 300 becomes 300, while a nonzero value here is kept.
                        randomX = org.randomX;
                    }
                    if (randomY == 0)
                    {
                        randomY = org.randomY;
                    }
                    if (positionX == 0)
                    {
                        positionX = org.positionX;
                    }
                    if (positionY == 0)
                    {
                        positionY = org.positionY;
                    }
                    if (specId == 0)
                    {
                        specId = org.specId;
                    }
                    if (hpPer == 0)
                    {
                        hpPer = org.hpPer;
                    }
                    positionPlayerLeft = org.positionPlayerLeft;
                    positionPlayerRight = org.positionPlayerRight;
                    positionPlayerCenter = org.positionPlayerCenter;

                    aiInCommon = org.aiInCommon;
                    aiInStage = org.aiInStage;

                    isBoss = org.isBoss;
                }
            }

            /// <summary>
            /// Entries are handled in array order, and each copy reads its source as it is at that
            /// moment. A source earlier in the array has therefore already received its own copy,
            /// while a later one has not. The source is the first entry whose id matches; a missing
            /// id leaves the entry unchanged.
            /// </summary>
            protected override void OnInit()
            {
                if (spawn == null) return;
                for(int i_spawn = 0, i_len_spawn = spawn.Length; i_spawn < i_len_spawn; i_spawn++)
                {
                    StageSpawn ss = spawn[i_spawn];
                    if (ss.how == "SOMEONE_DIED") hasSpawnSomeoneDied = true;
                    // Entries marked isNoSpawn are flagged as already spawned.
                    if (ss.isNoSpawn) ss.spawnDone = true;

                    // copyFromIdが指定されている
                    int i_id_copy = 0;
                    if (ss.copyFromIdRandom != null && ss.copyFromIdRandom.Length > 0)
                    {
                        // copyFromIdRandom takes precedence over copyFromId; the pick indexes the
                        // list with AC.Random(0, length).
                        i_id_copy = ss.copyFromIdRandom[AC.Random(0, ss.copyFromIdRandom.Length)];
                    }
                    else if (ss.copyFromId > 0)
                    {
                        i_id_copy = ss.copyFromId;
                    }
                    else continue;

                    StageSpawn ss_copy = Array.Find(spawn, sp => sp.id == i_id_copy);
                    if (ss_copy == null) continue;

                    ss.CopyFrom(ss_copy);
                }
            }
        }
    }

    public class CAMERA_POINT
    {
        public int no;
        public float x;
        public float y;
        public float z = 1F;
        /// <summary>
        /// -931278 is the default of the to_ fields. Parse treats a field still holding it as not
        /// given and falls back to the start value.
        /// </summary>
        public int to_no = -931278;
        public float to_x = -931278f;
        public float to_y = -931278f;
        public float to_z = -931278f;
        public float to_easing_x;
        public float to_easing_y;
        public float to_easing_z;

        public CAMERA_POINT()
        {

        }

        /// <summary>
        /// Copies only the frame and position, so clones carry default to_ fields and are never
        /// expanded again.
        /// </summary>
        public CAMERA_POINT Clone(int i_no)
        {
            return new CAMERA_POINT()
            {
                no = i_no
                ,x = x
                ,y = y
                ,z = z
            };
        }

        /// <summary>
        /// Each input point is kept and directly followed by its generated points, so the output is
        /// in input order, not sorted by no. A point expands only when to_no is given and is later
        /// than no. GetArray is asked for to_no - no + 1 values per axis, and elements from index 1
        /// on become frames no+1, no+2 and so on. Example: no 10 and to_no 14 request 5 values; if
        /// 5 come back, frames 11 to 14 are added. Null input returns null.
        /// </summary>
        public static CAMERA_POINT[] Parse(CAMERA_POINT[] arr_cm)
        {
            if (arr_cm == null) return null;
            List<CAMERA_POINT> li_cm = new List<CAMERA_POINT>();
            for (int i = 0, ii_len = arr_cm.Length; i < ii_len; i++)
            {
                CAMERA_POINT cm = arr_cm[i];
                li_cm.Add(cm);
                if (cm.to_no != -931278// 指定がある
                    && cm.no < cm.to_no)
                {
                    int i_next = cm.to_no - cm.no;
                    float[] arr_x = GMotion.GetArray(cm.x, cm.to_x != -931278f ? cm.to_x : cm.x, cm.to_easing_x, i_next + 1);
                    float[] arr_y = GMotion.GetArray(cm.y, cm.to_y != -931278f ? cm.to_y : cm.y, cm.to_easing_y, i_next + 1);
                    float[] arr_z = GMotion.GetArray(cm.z, cm.to_z != -931278f ? cm.to_z : cm.z, cm.to_easing_z, i_next + 1);

                    // The count comes from the x array, and the y and z arrays are read with the
                    // same j.
                    int ii_jj = arr_x.Length;
                    for (int j = 1; j < ii_jj; j++)
                    {
                        int i_jj_no = cm.no + j;
                        CAMERA_POINT cm2 = cm.Clone(i_jj_no);
                        cm2.x = arr_x[j];
                        cm2.y = arr_y[j];
                        cm2.z = arr_z[j];
                        li_cm.Add(cm2);
                    }
                }
            }

            return li_cm.ToArray();
        }
    }

    public class FRAME_POINT
    {
        public int no;
        public float x;
        public float y;
        public float xa;
        public float ya;
        public int to_no = -931278;
        public float to_x = -931278f;
        public float to_y = -931278f;
        public float to_easing_x;
        public float to_easing_y;

        public float addX
        {
            get;
            set;
        }

        public float addY
        {
            get;
            set;
        }

        public FRAME_POINT()
        {

        }

        /// <summary>
        /// Copies frame, position and the xa and ya offsets but not the to_ fields, so clones are
        /// not expanded.
        /// </summary>
        public FRAME_POINT Clone(int i_no)
        {
            return new FRAME_POINT()
            {
                no = i_no
                ,x = x
                ,y = y
                ,xa = xa
                ,ya = ya
            };
        }

        /// <summary>
        /// Works like CAMERA_POINT.Parse with x and y only; the xa and ya of a keyframe are carried
        /// into every generated point through Clone.
        /// </summary>
        public static FRAME_POINT[] Parse(FRAME_POINT[] arr_fp)
        {
            if (arr_fp == null) return null;
            List<FRAME_POINT> li_fp = new List<FRAME_POINT>();
            for (int i = 0, ii_len = arr_fp.Length; i < ii_len; i++)
            {
                FRAME_POINT fp = arr_fp[i];
                li_fp.Add(fp);
                if (fp.to_no != -931278// 指定がある
                    && fp.no < fp.to_no)
                {
                    int i_next = fp.to_no - fp.no;
                    float[] arr_x = GMotion.GetArray(fp.x, fp.to_x != -931278f ? fp.to_x : fp.x, fp.to_easing_x, i_next + 1);
                    float[] arr_y = GMotion.GetArray(fp.y, fp.to_y != -931278f ? fp.to_y : fp.y, fp.to_easing_y, i_next + 1);

                    int ii_jj = arr_x.Length;
                    for (int j = 1; j < ii_jj; j++)
                    {
                        int i_jj_no = fp.no + j;
                        FRAME_POINT fp2 = fp.Clone(i_jj_no);
                        fp2.x = arr_x[j];
                        fp2.y = arr_y[j];
                        li_fp.Add(fp2);
                    }
                }
            }

            return li_fp.ToArray();
        }
    }
}
