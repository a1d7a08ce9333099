/*
 * Keeps a static registry of the data files the act needs, keyed by path, each holding its text
 * once that text is supplied. Callers register paths, read the comma-separated list of paths still
 * without data, deliver text through SetFile, and read it back with GetActFile.
 * AddActFileForSummon parses character files to find summoned characters and registers their files
 * too, so summons of summons turn up over repeated rounds of delivery and scanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace CA
{
    namespace Act
    {
        //--------------------------------------------------
        // Annihilation Contactデータ
        //  exdata  : .res.txt   \
        //  actdata : .act.txt   |
        //  bindata : .bin.bytes > ExData
        //  chr     : .chr.json  /
        //
        //  motion  : .acm.json
        //  imgdata : .xls.json  >  ActRecord
        //  jsonpara: .alb.json
        //
        //  visualobj : .mf.bin.bytes
        //--------------------------------------------------
        public class ActDataFile
        {
            /// <summary>
            /// Holds one entry per path for the whole process; entries leave only through Reset.
            /// </summary>
            static Dictionary<string, ActDataFile> __actDataFile = new Dictionary<string, ActDataFile>();

            /// <summary>
            /// An empty string means the file is registered but not yet delivered; GetActFilesNeed
            /// relies on this.
            /// </summary>
            public string data = string.Empty;
            public readonly string path;
            public readonly bool isChr;
            /// <summary>
            /// Set the first time AddActFileForSummon parses this file, so each character file is
            /// scanned once.
            /// </summary>
            private bool _hasCheckedSummon = false;

            /// <summary>
            /// 作成
            /// </summary>
            public ActDataFile(string s_path, bool bIsChr )
            {
                path  = s_path;
                isChr = bIsChr;
            }

            /// <summary>
            /// ActFileを作る
            /// </summary>
            public static void AddActFileForDown(string path, bool bIsChr = false )
            {
                //生成済み
                if (__actDataFile.ContainsKey(path))
                {
                    // Duplicate registrations are ignored, so the isChr value given first is the
                    // one kept.
                    return;
                }
                ActDataFile fileNew = new ActDataFile(path, bIsChr );
                __actDataFile.Add(path, fileNew);
            }

            /// <summary>
            /// 並存の為のキャラクターデータ
            /// </summary>
            public static void AddActFileForDownChr( string s_tid)
            {
                if (string.IsNullOrEmpty(s_tid))
                {
                    return;
                }
                // A character tid maps to the path AgentCache/{tid}.json, and the entry is flagged
                // as a character file.
                string path = string.Format("AgentCache/{0}.json", s_tid);
                AddActFileForDown(path, true);
            }

            /// <summary>
            /// アクションを進めて判明した召喚キャラデータをダウンロード対象にみとめる
            /// </summary>
            public static void AddActFileForSummon()
            {
                // Takes a snapshot of the values, because registering summons below adds to the
                // dictionary, and adding to a Dictionary while enumerating it throws.
                List<ActDataFile> dataFiles = ActDataFile.__actDataFile.Values.ToList();
                foreach (var x in dataFiles)
                {
                    if (!x.isChr)
                    {
                        continue; //chr以外はキー保持しない
                    }
                    if (string.IsNullOrEmpty(x.data))
                    {
                        continue; //データ非保持
                    }
                    if (x._hasCheckedSummon)
                    {
                        continue; //検知済み
                    }
                    // Marked before parsing, so a later call skips this file even when it yields
                    // no summons.
                    x._hasCheckedSummon = true;
                    ExData ex = JsonConvert.DeserializeObject<ExData>(x.data );
                    ex.Init();
                    if (ex.actionDataReal == null)
                    {
                        continue;
                    }
                    foreach (var y in ex.actionDataReal.Values)
                    {
                        if (y.frame_event == null)
                        {
                            continue;
                        }
                        for (int j = 0, jEnd = y.frame_event.Length; j < jEnd; ++j)
                        {
                            FRAME_EVENT fe = y.frame_event[j];
                            if (fe.summon_parsed == null)
                            {
                                continue;
                            }
                            // New summon paths start with empty data, so they are only scanned on
                            // a later call, after SetFile has filled them.
                            AddActFileForSummon(fe.summon_parsed);
                        }
                    }
                }
            }

            public static void AddActFileForSummon(GActData.GADSummon[] summon)
            {
                if (summon == null)
                {
                    return;
                }
                foreach (GActData.GADSummon m in summon)
                {
                    // Null entries are skipped here, and AddActFileForDownChr drops empty tids.
                    if (m == null)
                    {
                        continue;
                    }
                    AddActFileForDownChr(m.tid);
                }
            }

            /// <summary>
            /// keyを削除
            /// </summary>
            public static void Reset()
            {
                // This also forgets which character files were scanned, because the entries that
                // carry that flag are discarded.
                __actDataFile.Clear();
            }

            /// <summary>
            /// ACが必要としているファイル群
            /// </summary>
            public static string GetActFilesNeed()
            {
                StringBuilder stb = new StringBuilder();
                foreach (string key in __actDataFile.Keys)
                {
                    ActDataFile fn = __actDataFile[key];
                    // Only entries still lacking data are listed. With a loaded and b and c empty,
                    // the result is b,c; when nothing is missing the result is empty.
                    if (!String.IsNullOrEmpty(fn.data))
                    {
                        continue;
                    }
                    if (stb.Length > 0)
                    {
                        stb.Append(",");
                    }
                    stb.Append(key);
                }
                return stb.ToString();
            }

            /// <summary>
            /// 必要なファイルデータ
            /// </summary>
            public static string GetActFile(string path)
            {
                //未検知
                if (null == __actDataFile || !__actDataFile.ContainsKey(path))
                {
                    return string.Empty;
                }

                // A path that is registered but not yet delivered also returns an empty string;
                // use HasActFile to tell the two cases apart.
                return __actDataFile[path].data;
            }

            /// <summary>
            /// ファイルを検知しているかどうか
            /// </summary>
            public static bool HasActFile(string path)
            {
                //未検知
                if (null == __actDataFile || !__actDataFile.ContainsKey(path))
                {
                    return false;
                }

                // Registration alone counts here, whether or not data has arrived.
                return true;
            }

            /// <summary>
            /// デバッグ用
            /// </summary>
            public static void TraceActfiles()
            {
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor)
                {
                    return;
                }
            }

            /// <summary>
            /// 外部ファイル取り込み
            /// </summary>
            public static void SetFile(string s_key, string v)
            {
                if (__actDataFile.ContainsKey(s_key))
                {
                    // Surrounding whitespace is trimmed before the text is stored.
                    __actDataFile[s_key].data = v.Trim();
                }
                else
                {
                    // A path delivered without registration is added here. It is treated as a
                    // character file when it contains AgentCache, so later summon scans pick it
                    // up.
                    ActDataFile nFile = new ActDataFile(s_key, s_key.Contains("AgentCache"));
                    nFile.data = v.Trim();
                    __actDataFile.Add(s_key, nFile);
                }
            }
        }
    }
}
