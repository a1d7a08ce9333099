/*
 * Small download progress widget built on GDownloader. New loads its prefab and sets the download
 * root (a CDN URL plus "ca_online/") and the local save root. The NewOnline overloads queue files
 * and start the download with a completion callback. The overridden hooks show start, percentage
 * and unzip progress. SetTexture shows a local file if it exists, otherwise downloads it first and
 * then applies it.
 */
namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;
    using Zenbenia.Unity.IO;
    using System.IO;
    using System.Collections.Generic;
    
    public class DisplayFileDownloadMini : GDownloader
    {
        public const string PREFAB = "UICommon/Downloading/DisplayFileDownloadMini";

        public UILabel label_text;

        public UILabel label_per;

        public static DisplayFileDownloadMini New(Transform parent = null)
        {
            if (parent == null) parent = CAPlay.trans;
            // With no parent given, the widget is placed under CAPlay.trans.
            return DisplayFileDownloadMini.New(CAApp.URL_CDN + "ca_online/", CAPath.data_path, parent);
        }

        /// <summary> 
        /// url_download_root가 해당 파일들이 있는 루트 HTTP 디렉토리.
        /// path_save_root가 파일이 저장될 로컬 경로의 루트. (ie, 상대경로: data/filedownloaded/, 절대경로: C:/user/hello/)
        /// </summary>
        public static DisplayFileDownloadMini New(string url_download_root, string path_save_root, Transform parent = null, string name_of_object = null)
        {
            if (parent == null) parent = CAPlay.trans;
            // LoadResource can return null; the NewOnline overloads call AddFile on the result
            // directly, so the prefab must load.
            DisplayFileDownloadMini d = LoadResource<DisplayFileDownloadMini>(PREFAB, parent, name_of_object);
            if (d != null)
            {
                d.SetUrlDownloadRoot(url_download_root);
                d.SetPathSaveRoot(path_save_root);
            }
            return d;
        }

        public static void SetTexture(UITexture tx_img, string s_file_name)
        {
            if (tx_img == null) return;
            if (string.IsNullOrEmpty(s_file_name)) return;
            string s_full_path_local = CAPath.data_path + s_file_name;
            // Any exception from File.Exists leaves b false, so the file is treated as missing and
            // downloaded.
            bool b = false;
            try
            {
                b = File.Exists(s_full_path_local);
            }
            catch { }

            if (b)
            {
                CAPlay.rsc.SetTextureFullPath(tx_img, s_full_path_local);
            }
            else
            {
                DisplayFileDownloadMini.NewOnline(s_file_name, () =>
                {
                    // The texture may be destroyed while the download runs, so the callback checks
                    // it again before applying the file.
                    if (tx_img == null) return;
                    CAPlay.rsc.SetTextureFullPath(tx_img, s_full_path_local);
                });
            }            
        }

        public static DisplayFileDownloadMini NewOnline(string s_file, EmptyFunction func)
        {
            DisplayFileDownloadMini d = DisplayFileDownloadMini.New(CAApp.URL_CDN + "ca_online/", CAPath.data_path);            	
            // A size of 0 is passed when the file size is not known.
            d.AddFile(s_file, 0);
            GDownloader.DownloadNow(d, func);
            return d;
        }

        /// <summary>
        /// files - (dlc/ca_ad_banner_list.zip, ...)        
        /// </summary>
        public static DisplayFileDownloadMini NewOnline(ICollection<string> files, EmptyFunction func)
        {
            DisplayFileDownloadMini d = DisplayFileDownloadMini.New(CAApp.URL_CDN + "ca_online/", CAPath.data_path);
            // A null collection still starts a download with no files queued, and func is still
            // handed to DownloadNow.
            if (files != null)
            {
                foreach (string file in files)
                {
                    d.AddFile(file, 0);
                }
            }            
            GDownloader.DownloadNow(d, func);
            return d;
        }

        /// <summary>
        /// file_and_size - (dlc/ca_ad_banner_list.zip, 278, ...)        
        /// </summary>
        public static DisplayFileDownloadMini NewOnline(Dictionary<string, long> file_and_size, EmptyFunction func)
        {
            DisplayFileDownloadMini d = DisplayFileDownloadMini.New(CAApp.URL_CDN + "ca_online/", CAPath.data_path);
            if (file_and_size != null)
            {
                foreach (string key in file_and_size.Keys)
                {
                    // Each key's value is passed as the expected size of that file.
                    d.AddFile(key, file_and_size[key]);
                }
            }            
            GDownloader.DownloadNow(d, func);
            return d;
        }

        /// <summary>
        /// The empty override replaces the base Awake, and base.Awake is not called.
        /// </summary>
        public override void Awake()
        {
        }

        public override void OnDownloadStart()
        {
            GNGUI.SetText(label_text, CAText.Get("MSG_DOWNLOAD_NEW_DATA"));
        }

        public override void OnDownloadProgress()
        {
            // "P2" formats the rate as a percentage with two decimals, e.g. 0.4567 becomes 45.67%
            // (spacing and symbol depend on the current culture).
            GNGUI.SetText(label_per, string.Format("{0:P2}", this.downloaded_rate));
        }

        public override void OnUnzipProgress()
        {
            // Shows finished out of total unzips: with _count_unzip 5 and 2 files still queued,
            // the text ends with "(3/5)", the "(" coming from the second argument.
            GNGUI.SetText(this.label_text, string.Format("{0}{1}{2}/{3})", CAText.Get("MSG_UNZIP_NEW_DATA"), "(", this._count_unzip - this._files_unzip.Count, this._count_unzip));
        }

    }
}
