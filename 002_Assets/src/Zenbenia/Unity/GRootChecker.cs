/*
 * Checks a fixed list of filesystem paths and reports true as soon as one exists as a file or a
 * directory. The result comes only from File.Exists and Directory.Exists on those paths.
 */
using System.IO;

namespace Zenbenia.Unity
{
    /// <summary>
    /// ルート化 (root) された端末の検査。
    /// su や Superuser.apk、busybox などが置かれているかを実際のファイルシステムで調べる。
    /// </summary>
    public static class GRootChecker
    {
        // root 化された端末にある代表的なパス
        private static readonly string[] ROOT_PATHS =
        {
            "/system/app/Superuser.apk",
            "/system/app/SuperSU.apk",
            "/system/app/SuperSU",
            "/system/app/Magisk.apk",
            "/sbin/su",
            "/system/bin/su",
            "/system/xbin/su",
            "/system/sbin/su",
            "/vendor/bin/su",
            "/su/bin/su",
            "/su/bin",
            "/data/local/xbin/su",
            "/data/local/bin/su",
            "/data/local/su",
            "/system/sd/xbin/su",
            "/system/bin/failsafe/su",
            "/system/bin/.ext/.su",
            "/system/usr/we-need-root/su-backup",
            "/system/xbin/mu",
            "/system/xbin/daemonsu",
            "/system/etc/init.d/99SuperSUDaemon",
            "/system/bin/busybox",
            "/system/xbin/busybox",
            "/sbin/busybox",
            "/data/local/xbin/busybox",
            "/data/local/bin/busybox",
            "/system/sd/xbin/busybox",
            "/sbin/.magisk",
            "/data/adb/magisk",
            "/cache/.disable_magisk",
        };

        /// <summary>
        /// root 化の痕跡となるパスが一つでもあれば true
        /// </summary>
        public static bool checkRootPaths()
        {
            // The loop returns on the first path that exists, so later paths are not checked.
            for (int i = 0; i < ROOT_PATHS.Length; i++)
            {
                string path = ROOT_PATHS[i];
                // An exception on one path skips only that path, so a path that cannot be checked
                // counts as absent and the scan goes on.
                try
                {
                    // Both checks are needed because some entries, such as the bin folders, are
                    // directories.
                    if (File.Exists(path) || Directory.Exists(path))
                    {
                        return true;
                    }
                }
                catch
                {
                    // 調べられないパスは飛ばす
                }
            }
            // False means no listed path was found or every check failed.
            return false;
        }
    }
}
