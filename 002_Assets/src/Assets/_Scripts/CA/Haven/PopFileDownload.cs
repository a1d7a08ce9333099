/*
 * A download popup built on GDownloader. New loads the prefab and sets the source URL root and the
 * save root. The NewOnline overloads queue files under the CDN's ca_online folder and start
 * downloading at once with a completion callback. The downloader's OnDownloadStart,
 * OnDownloadProgress and OnUnzipProgress hooks update the message, percentage and gauge. Update
 * advances a shared 0 to 179 frame counter that keeps every dancing dragon on the same animation
 * frame.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.UI
{
    public class PopFileDownload : GDownloader
    {
        public const string PREFAB = "UICommon/Downloading/PopFileDownload";

        public UILabel label_text;
        public UILabel label_per;
        public UISprite sp_gauge;

        public PopFileDownload()
        {
        }

        public static PopFileDownload New(
            string url_download_root,
            string path_save_root,
            Transform parent_transform,
            string name_of_object = null
            )
        {
            // If the prefab was not created, this returns null and skips setting the roots.
            var o = GMonoBehaviour.New<PopFileDownload>(PREFAB, parent_transform, name_of_object);
            if (o != null)
            {
                o.SetUrlDownloadRoot(url_download_root);
                o.SetPathSaveRoot(path_save_root);
            }
            return o;
        }

        /// <summary>
        /// Queues every file with size 0; the dictionary overload passes real sizes instead.
        /// </summary>
        public static PopFileDownload NewOnline(System.Collections.Generic.ICollection<string> files, EmptyFunction func)
        {
            var o = New(CAApp.URL_CDN + "ca_online/", CAPath.data_path, CAPlay.trans);
            if (files != null)
            {
                foreach (var file in files)
                    o.AddFile(file, 0L);
            }
            GDownloader.DownloadNow(o, func);
            return o;
        }

        //
        // file_and_size.Key : file_name, file_and_size.Value : file_size
        //
        public static PopFileDownload NewOnline(System.Collections.Generic.Dictionary<string, long> file_and_size, EmptyFunction func)
        {
            var o = New(CAApp.URL_CDN + "ca_online/", CAPath.data_path, CAPlay.trans);
            if (file_and_size != null)
            {
                foreach (var file in file_and_size.Keys)
                    o.AddFile(file, file_and_size[file]);
            }
            GDownloader.DownloadNow(o, func);
            return o;
        }


        public override void Dispose(EventManager evtm = null)
        {
            // Empties and nulls the list, so AddDragon does nothing after disposal.
            if (_dragons != null)
            {
                _dragons.Clear();
                _dragons = null;
            }
            base.Dispose(evtm);
        }

        public override void OnDownloadStart()
        {
            GNGUI.SetText(label_text, CAText.Get("MSG_DOWNLOAD_NEW_DATA"));
        }

        public override void OnDownloadProgress()
        {
            // P2 prints the rate as a percentage with two decimals, so 0.1234 shows as 12.34
            // percent in the current culture's format.
            label_per.SetText(string.Format("{0:P2}", downloaded_rate));
            if (sp_gauge != null)
            {
                float f_rate = (float)downloaded_rate;
                // The gauge spans at most 725 units. A rate of 0.5 gives (int)362.5 = 362, rates
                // above 1 stay at 725, and the gauge is hidden at 0.
                sp_gauge.width = Mathf.Min(725, (int)(725f * f_rate));
                GUnity.SetActive(sp_gauge, f_rate > 0f);
            }
        }

        System.Collections.Generic.List<CADanceDragon> _dragons = new System.Collections.Generic.List<CADanceDragon>();

        void AddDragon()
        {
            if (_dragons == null) return;
            var d = GMonoBehaviour.New<CADanceDragon>("UICommon/Downloading/CADanceDragon", transform);
            // Dragons line up left to right, 152 units apart, starting at -304. All frames are
            // then reset to the shared counter so the new dragon moves in step with the others.
            d.SetXY(-304 + _dragons.Count * 152, -50);
            d.SetScales(0.5f);
            _dragons.Add(d);
            for (int i = 0, imax = _dragons.Count; i < imax; i++)
                _dragons[i].SetFrame(_count_ani);
        }

        int _count_ani;

        public override void Update()
        {
            base.Update();

            if (_dragons != null)
            {
                for (int i = 0, imax = _dragons.Count; i < imax; i++)
                    _dragons[i].SetFrame(_count_ani);
            }

            // Wraps at 180 so the frame index stays between 0 and 179.
            _count_ani++;
            if (_count_ani >= 180)
                _count_ani = 0;
        }

        public override void OnUnzipProgress()
        {
            // Shows finished files over total: 5 files with 2 still to unzip reads (3/5).
            GNGUI.SetText(label_text, CAText.Get("MSG_UNZIP_NEW_DATA") + "(" + (_count_unzip - _files_unzip.Count) + "/" + _count_unzip + ")");
        }
    }
}
