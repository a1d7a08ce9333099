/*
 * Builds file paths under one cached data folder: the persistent data path on most platforms, or a
 * Cache folder beside the game's data folder on the Windows player. The other methods place
 * thumbnails, big images, Gladia images and buff icons in fixed subfolders, using a name and a
 * file extension.
 */
using System.IO;

namespace CA
{
    public class CAPath
    {
        public const string EXTENSION_JPG = "jpg";
        public const string EXTENSION_PNG = "png";


        private static string __data_path = null;
        public static string data_path
        {
            get
            {
                // Resolved once and then reused; the trailing slash lets callers append relative
                // paths directly.
                if (__data_path == null)
                {
                    __data_path = UnityEngine.Application.persistentDataPath + @"/";
                    if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer)
                    {
                        // FullName resolves the "/../" step, so the cache sits next to the data
                        // folder rather than inside it.
                        __data_path = new DirectoryInfo(UnityEngine.Application.dataPath + @"/../Cache/").FullName;
                    }
                }
                return __data_path;
            }
        }

        public static string GetPathFile(string filepath_in_game)
        {
            return string.Format("{0}{1}", data_path, filepath_in_game);
        }

        /// <summary>
        /// 썸네일 파일 위치
        /// </summary>
        /// <param name="Tid"></param>
        /// <param name="s_file_format"></param>
        /// <returns></returns>
        public static string GetPathFullThumb(string Tid, string s_file_format = EXTENSION_JPG)
        {
            // Tid "a1" gives data_path + "ThumbNail/a1.jpg"; GetPathFullThumbAct uses the same
            // folder with an "_act" suffix and PNG by default.
            return string.Format("{0}ThumbNail/{1}.{2}", data_path, Tid, s_file_format);
        }

        /// <summary>
        /// 액트용 캐릭터 썸네일
        /// </summary>
        /// <param name="Tid"></param>
        /// <param name="s_file_format"></param>
        /// <returns></returns>
        public static string GetPathFullThumbAct(string Tid, string s_file_format = EXTENSION_PNG)
        {
            return string.Format("{0}ThumbNail/{1}_act.{2}", data_path, Tid, s_file_format);
        }

        /// <summary>
        /// 우주함선 이미지 위치
        /// </summary>
        /// <param name="Tid"></param>
        /// <param name="s_file_format"></param>
        /// <returns></returns>
        public static string GetPathFullBigImage(string Tid, string s_file_format = EXTENSION_PNG)
        {
            return string.Format("{0}BigImage/{1}.{2}", data_path, Tid, s_file_format);
        }

        public static string GetPathGladia(string Tid, string s_file_format = EXTENSION_PNG)
        {
            // Returns a relative path with no data_path, so Tid "g01" gives "Gladia/g01.png";
            // GetPathFullGladia adds the data folder in front.
            return string.Format("Gladia/{0}.{1}", Tid, s_file_format);
        }

        public static string GetPathFullGladia(string Tid, string s_file_format = EXTENSION_PNG)
        {
            return string.Format("{0}{1}", data_path, GetPathGladia(Tid, EXTENSION_PNG));
        }

        public static string GetPathFullBuffIcon(string Name, string s_file_format = EXTENSION_PNG)
        {
            return string.Format("{0}BuffIcon/{1}.{2}", data_path, Name, s_file_format);
        }
    }
}
