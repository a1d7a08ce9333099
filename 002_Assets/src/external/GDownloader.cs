/*
 * Downloads a queue of files one slot at a time as Update is polled, then extracts any downloaded
 * zip archives on a worker thread and raises a completion event. AddFile queues entries. Prepare
 * drops files already on disk and keeps existing zips flagged as skipped. StartDownload arms the
 * loop. Each Update frees finished slots, retries a failed transfer for up to five attempts, and
 * starts the next queued file in a free slot. It moves to unzipping once nothing is queued or
 * running. Progress adds each file's SizeDownload, and a zero-size file counts as one unit,
 * matching Prepare's total.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

using Ionic.Zip;

using UnityEngine;
using UModel = UnityEngine;

namespace Zenbenia.Unity.IO
{
		/// <summary>
		/// Subclasses supply the three progress hooks, and nothing advances unless Update keeps
		/// being called.
		/// </summary>
		public abstract class GDownloader : GMonoBehaviour
		{
						/// <summary>
						/// One queued transfer. A file_size of 0 means the size is unknown: disk
						/// checks then test existence only, and the file counts as one unit of
						/// progress.
						/// </summary>
						public class DownloadFileInfo
						{	
								public string url;
								public string path;
								public long file_size;
								public bool isPassDownload;
						}

						/// <summary>
						/// Runs a single transfer in one of two ways. Unity's WWW is polled from
						/// isEnd on the main thread. GWebClient runs on a worker thread, and its
						/// callbacks set state under _locker. Start, Reset and isEnd form the retry
						/// cycle that the outer Update drives.
						/// </summary>
						public class DownloadFileThread
						{
								private DownloadFileInfo _info;

								private bool _isEnd = false;
								///<summary>
								///다운로드가 끝났는가?
								///</summary>
								public bool isEnd
								{
										// In WWW mode the getter does the completion work itself.
										// On the first poll after isDone it writes the bytes to
										// disk and sets SizeDownload, or it flags a retry on
										// error. A WWW download is only finished by polling this
										// property.
										get
										{
												if (!_isEnd && this.isUseWWW)
												{
														if (_www != null && _www.isDone)
														{
																_isEnd = true;
																if (string.IsNullOrEmpty(_www.error))
																{
																		try
																		{
																				if(File.Exists(_info.path))
																				{
																						File.Delete(_info.path);
																				}
																		}
																		catch(System.Exception e)
																		{
																				Debug.Log("Error Download : "+ e.ToString());
																		}
																		try
																		{
																				File.WriteAllBytes(_info.path, _www.bytes);
																		}
																		catch (System.Exception e)
																		{
																				Debug.Log("Error Download : " + e.ToString());
																		}
																		// Zero-size entries report 1 so they match the
																		// single unit Prepare counted. For example,
																		// file_size 0 adds 1 to _size_total and later 1 to
																		// _size_total_downloaded.
																		SizeDownload = _info.file_size == 0 ? 1 : _info.file_size;
																}
																else
																{
																		// _isEnd stays true with isNeedRetry set, so Update
																		// calls Reset and Start until countTry reaches 5.
																		this.isNeedRetry = true;
																}
														}
												}
												return _isEnd;
										}
								}

								private GWebClient _webclient = null;

								///<summary>
								///다운로드를 시작시 true
								///</summary>
								private bool _hasStart = false;

								///<summary>
								///다운로드 받은 크기
								///</summary>
								public long SizeDownload {get;private set;}

								///<summary>
								///reset해야할때 true
								///</summary>
								public bool isNeedRetry {get;private set;}

								///<summary>
								///시도횟수
								///</summary>
								public int countTry {get;private set;}

								///<summary>
								///실제 다운로드 방식 WWW방식
								///</summary>
								public bool isUseWWW = false;

								///<summary>
								///WWW방식 인스턴스
								///</summary>
								private WWW _www = null;

								///<summary>
								///잠금객체
								///</summary>
								private object _locker = new object();
								#region public method
								///<summary>
								///DownloadFileThread할당
								///</summary>
								///<param name="dfi">다운로드 정보</param>
								public DownloadFileThread(DownloadFileInfo dfi)
								{
										_info = dfi;
								}

								/// <summary>
								/// Update calls this after counting the slot's result. Clearing
								/// _info sends any late web client callback down its early-return
								/// paths.
								/// </summary>
								public void Dispose()
								{
										_info = null;
										if(_webclient != null) _webclient.Dispose();
										_webclient = null;
										if(_www != null ) _www.Dispose();
										_www = null;
								}

								///<summary>
								///다운로드 초기화
								///</summary>
								public void Reset()
								{
										// Only the flags are cleared. countTry keeps growing
										// across retries, which is what bounds the retry loop.
										_hasStart = false;
										this.isNeedRetry = false;
										_isEnd = false;
								}

								///<summary>
								///다운로드 시작
								///</summary>
								public void Start()
								{
										// Repeated calls are ignored until Reset clears _hasStart.
										if (_hasStart) return;
										_hasStart = true;
										// countTry counts every attempt, including the first, so
										// Update's test of countTry < 5 allows five attempts in
										// total.
										countTry++;
										if (this.isUseWWW)
										{
												// No worker thread is used in WWW mode; completion
												// is found by polling isEnd.
												_www = new WWW(this._info.url);
										}
										else
										{
												try
												{
														System.Threading.Thread thr = new System.Threading.Thread(ThreadDownloadNext);
														thr.Start();
												}
												catch (System.Exception)
												{
														// If the thread cannot start, the slot ends without
														// a retry flag, and Update counts whatever
														// SizeDownload holds.
														_isEnd = true;
												}
										}
								}
										protected void ThreadDownloadNext()
										{
												try
												{
														// The timeout grows at about one second per 3 KB,
														// with a floor of 600 seconds. A 3,072,000-byte file
														// gives 3000 / 3 = 1000 seconds, while any file
														// under 1,843,200 bytes gets 600.
														int iSeconds = (int)(this._info.file_size / 1024 / 3);
														if ( iSeconds < 600) iSeconds = 300 * 2;
														GWebClient wc = new GWebClient(iSeconds);
														// The client is kept in the field so the completion
														// handler and Dispose can cancel and release it.
														_webclient = wc;
														_webclient.DownloadProgressChanged += OnWebClientDownloadProgressChanged;
														_webclient.DownloadFileCompleted += OnWebClientDownloadFileCompleted;
														// The transfer writes straight to _info.path, and
														// progress and completion arrive on WebClient
														// callbacks.
														_webclient.DownloadFileAsync(new System.Uri(this._info.url), this._info.path);
												}
												catch (System.Exception e)
												{
														Debug.Log("Error Download : " + e.ToString());
														// Setup failures mark the slot finished and
														// retryable under the same lock that the callbacks
														// use.
														lock (_locker)
														{
																this.isNeedRetry = true;
																_isEnd = true;
														}
												}
										}
								#endregion

								#region private method
								///<summary>
								///웹다운로드 진행이벤트
								///</summary>
								protected void OnWebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
								{
										// The handler returns if Dispose has already cleared
										// _info.
										if (this._info == null) return;
										// 프로그래스 바를 나타낸다. 
										lock (_locker)
										{
												// SizeDownload is only live for known sizes; an
												// unknown size stays at 0 until completion sets it
												// to 1.
												if (this._info.file_size > 0)
												{
														this.SizeDownload =(e.BytesReceived);
												}
										}
								}

								///<summary>
								///웹다운로드 완료이벤트
								///</summary>
								protected void OnWebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
								{
										// A callback that arrives after Dispose only marks the
										// end.
										if (this._info == null)
										{
												lock (_locker)
												{
														_isEnd = true;
												}
												return;
										}
										lock (_locker)
										{
												string path = this._info.path;
												long fileSize = this._info.file_size;
												// The stored client is released here, and sender is
												// disposed instead when the field was already
												// cleared.
												if (this._webclient != null)
												{
														this._webclient.CancelAsync();
														this._webclient.Dispose();
														this._webclient = null;
												}
												else if (sender != null && sender is WebClient)
												{
														(sender as WebClient).Dispose();
												}

												if (e.Error != null)
												{
														// A failed transfer's partial file is deleted so a
														// retry, or a later PrepareDownload, does not treat
														// it as present.
														if (File.Exists(path)) File.Delete(path);
														this.isNeedRetry = true;
												}
												else
												{
														this.SizeDownload = (fileSize == 0 ? 1 : fileSize );
												}
												_isEnd = true;
										}
								}
								#endregion
						}

						/// <summary>
						/// A WebClient whose requests take their timeout from SecondsTimeout. A
						/// value of 0 or less leaves the framework default.
						/// </summary>
						private class GWebClient : WebClient
						{
							public int SecondsTimeout;

							public GWebClient(int i_seconds_timeout = 0) {
								this.SecondsTimeout = i_seconds_timeout;
							}
				
							protected override WebRequest GetWebRequest(System.Uri address)
							{
								WebRequest w = base.GetWebRequest(address);
								// WebRequest.Timeout is in milliseconds, hence the factor of 1000.
								if (this.SecondsTimeout > 0) w.Timeout = this.SecondsTimeout * 1000;
								return w;
							}
						}

		/// <summary>
		/// Names passed to dispatchEvent: one when extraction begins, one when the whole run ends.
		/// </summary>
		public const string EVENT_START_UNZIP = "OnStartUnzip";
		public const string EVENT_COMPLETE = "OnComplete";

		#region 다운로드 변수
		///<summary>
		///다운 링크주소
		///</summary>
		protected string _url_download_root;
		///<summary>
		///저장할 경로
		///</summary>
		protected string _path_save_root;
		///<summary>
		///다운로드 파일정보
		///</summary>
		protected List<DownloadFileInfo> _files = new List<DownloadFileInfo>();

		///<summary>
		///다운받은 파일정보
		///</summary>
		protected List<string> _files_downloaded = new List<string>();

		///<summary>
		///실행됨?
		///</summary>
		protected bool _is_run_download = false;
		///<summary>
		///전체 다운로드할 크기
		///</summary>
		protected long _size_total = 0;

		/// <summary>
		/// Sizes of the files finished so far in this run, with one unit for each zero-size file.
		/// StartDownload resets it.
		/// </summary>
		protected long _size_total_downloaded = 0;

		///<summary>
		///동시에 다운로드 받을 개수
		///</summary>
		public const int DEFAULT_DOWNLOAD_BUFFER = 1;

		///<summary>
		///동시에 다운로드 받을 array Thread
		///</summary>
		protected DownloadFileThread[] _file_downloading = new DownloadFileThread[DEFAULT_DOWNLOAD_BUFFER];

		///<summary>
		///현재 다운받고 있는 크기
		///</summary>
		protected long _size_download_current = 0;

		///<summary>
		///잠금객체
		///</summary>
		protected object _locker = new object();

		#endregion

		#region 압축풀기 변수
		///<summary>
		///압축푸는중
		///</summary>
		protected bool _is_run_unzip = false;
		///<summary>
		///완료 카운트
		///</summary>
		protected int _count_unzip = 0;

		///<summary>
		///압축해제 파일 목록
		///</summary>
		protected List<string> _files_unzip;

		///<summary>
		///압축 해제하는 파일
		///</summary>
		protected string _filename_unzipping;
		#endregion

		/// <summary>
		/// Holds the paths handed out in this run, including zips that were skipped because they
		/// were already on disk.
		/// </summary>
		public List<string> files_downloaded => _files_downloaded;

		public long size_total => _size_total;

		/// <summary>
		///다운로드 되었는지 진행상황 
		/// </summary>
public long downloaded_total_size => _size_total_downloaded + _size_download_current;

		/// <summary>
		/// The rate is capped at 1 and reported as 1 when the total is 0. For example, 500 of 2000
		/// gives 0.25.
		/// </summary>
		public double downloaded_rate => (_size_total > 0 ) ? Math.Min((double)this.downloaded_total_size /(double)_size_total, 1f) : 1f;
		///<summary>
		///다운받을 경로를 설정
		///</summary>
		///<param name="url_download_root">다운받을 컨텐츠 http가 포함된 루트경로</param>
		public void SetUrlDownloadRoot(string url_download_root){
				// AddFile(path, size) joins this root and the relative path by plain
				// concatenation, so any separator must already be in one of them.
				_url_download_root = url_download_root;
		}

		/// <summary>
		///저장할 경로를 지정 
		/// </summary>
		/// <param name="path_save_root"></param>
		public void SetPathSaveRoot(string path_save_root){
				// The save path uses the same concatenation, and PrepareDownload creates any
				// missing parent folders under it.
				_path_save_root = path_save_root;
		}
		/// <summary>
		///객체를 소멸시키기전에 집합을 초기화한다. 
		/// </summary>
		public override void Dispose(EventManager evtm = null)
		{
				// With the lists set to null, AddFile returns false afterwards.
				base.Dispose(null);
				_files = null;
				_files_downloaded = null;
		}

		/// <summary>
		///다운 로드 목록에 추가 
		/// </summary>
		/// <param name="full_url"></param>
		/// <param name="save_path"></param>
		/// <param name="file_size"></param>
		/// <returns></returns>
		public bool AddFile(string full_url, string save_path, long file_size)
		{
				if(isDisposed) return false;
				// Files cannot be added once a run has started.
				if (_is_run_download || _files == null) return false;

				// An identical url and path pair is rejected as a duplicate.
				if (_files.Find(f => (f.url == full_url && f.path == save_path)) != null) return false;

				DownloadFileInfo dfi = new DownloadFileInfo();
				dfi.url = full_url;
				dfi.path = save_path;
				dfi.file_size = file_size;

				_files.Add(dfi);

				return true;
		}

		/// <summary>
		///다운로드 목록에 추가 
		/// </summary>
		/// <param name="path">주소를 제외한 경로 las only</param>
		/// <param name="file_size"></param>
		/// <returns></returns>
		public bool AddFile(string path, long file_size)
		{
				if(isDisposed) return false;
				// For the path "img/a.png", the entry becomes the url root + "img/a.png" and the
				// save root + "img/a.png".
				return AddFile(this._url_download_root + path, this._path_save_root + path, file_size);
		}


		/// <summary>
		///준비한다 하드디스크 체크 이미 다운받은 파일 체크해서 이미 받았으면 목록에서 제거해준다. 
		/// </summary>
		public static void PrepareDownload(List<DownloadFileInfo> files)
		{
				if (files == null) return;
				DownloadFileInfo dfi;

				FileInfo fi;
				string path_parent;
				bool isPass;

				// The loop walks backwards so RemoveAt does not shift entries that are still to be
				// visited.
				for (int i = files.Count - 1; i >= 0; i--)
				{
						dfi = files[i];
						isPass = false;
						// A known size must match exactly, so a truncated or longer file is
						// downloaded again. A size of 0 accepts any existing file.
						if (dfi.file_size > 0)
						{
								fi = new FileInfo(dfi.path);
								isPass = (fi.Exists && fi.Length == dfi.file_size);
						}
						else
						{
								isPass = File.Exists(dfi.path);
						}
						if (isPass)
						{
								// Existing zips stay queued with isPassDownload set, so they are
								// still recorded and extracted. Other existing files leave the
								// queue entirely.
								if (dfi.path.ToLower().EndsWith(".zip"))
								{
										dfi.isPassDownload = true;
								}
								else
								{
										files.RemoveAt(i);
								}
						}
						else
						{
								//폴더가 없는 경우 체크한다. 
								path_parent = Path.GetDirectoryName(dfi.path);
								// Parent folders are created up front, since File.WriteAllBytes
								// and WebClient file downloads do not create directories.
								if (!Directory.Exists(path_parent))
								{
										Directory.CreateDirectory(path_parent);
								}
								//SSL 통신 초기
								if (!_has_init_https && dfi.url.ToLower().StartsWith("https"))
								{
										// The static flag registers the certificate callback once
										// for all GDownloader instances. The callback accepts a
										// certificate only when SslPolicyErrors is None.
										_has_init_https = true;
										ServicePointManager.ServerCertificateValidationCallback += delegate (object o, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
				   System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
										{
						return errors == System.Net.Security.SslPolicyErrors.None;
										};
								}
						}
				}
		}

		protected static bool _has_init_https = false;

		public void Prepare()
		{
				GDownloader.PrepareDownload(this._files);
				if (this._files == null || this._files.Count <= 0)
				{
						_size_total = 0;
				}
				else
				{
						// Unknown sizes count as 1 each, so files of 1000, 0 and 500 bytes give
						// 1501. Skipped zips still count here, and Update adds them back as they
						// are dequeued.
						_size_total = this._files.Sum(dfi => (dfi.file_size > 0) ? dfi.file_size : 1);
				}
		}

		/// <summary>
		///다운로드를 시작한다. bPrepare실행 이전에 하드디스크에서 체크를 진행한다. 
		/// </summary>
		/// <param name="bPrepare"></param>
		public void StartDownload(bool bPrepare = true)
		{
				if (isDisposed) return;
				if (_is_run_download) return;
				// The list is cleared for each run because it holds the paths this run handles.
				_files_downloaded.Clear();

				// Passing false skips the disk check and uses the queue and _size_total as they
				// stand.
				if(bPrepare){
						this.Prepare();
				}
				//로컬에 모두 파일이 있을때 
				if (this._files == null || this._files.Count <= 0)
				{
						// With an empty queue the run goes straight to extraction or completion
						// without setting _is_run_download.
						OnDownloadFilesAll();
				}
				else
				{
						OnDownloadStart();
						_is_run_download = true;
						this._size_total_downloaded = 0;
				}
		}

		/// <summary>
		/// Unzipping takes priority over downloading. Each frame either waits for the worker,
		/// starts the next archive, or completes once the list is empty.
		/// </summary>
		public  override void Update()
		{
				if (_is_run_unzip)
				{
						// The worker clears _filename_unzipping when it finishes, so archives are
						// extracted strictly one at a time.
						if(_filename_unzipping != null)	
						{

						}
						else if(_files_unzip != null && _files_unzip.Count > 0)
						{
								string filename = _files_unzip[0];
								_files_unzip.RemoveAt(0);
								// The file has already left the list at this point, so
								// _count_unzip minus _files_unzip.Count counts the archives
								// started so far. With 3 archives, the first call sees 3 - 2 = 1.
								OnUnzipProgress();

								try
								{
										lock (_locker)
										{
												_filename_unzipping = filename;
										}
										// ThreadUnzipNext reads the archive name from
										// _filename_unzipping, which is set just above.
										System.Threading.Thread thr = new System.Threading.Thread(ThreadUnzipNext);
										thr.Start();
								}
								catch (System.Exception e)
								{
										Debug.LogWarning(e.ToString());
								}

						}
						else
						{
								CompleteAll();
						}
				}
				else if (_is_run_download)
				{
						// 현재 다운로드된 파일을 찾는다. 
						int iFind = -1;
						DownloadFileThread dft;
						int countDownload = 0;
						// Every slot is scanned. A slot that is empty or has just been freed
						// becomes iFind, while a finished slot is either restarted or has its size
						// added.
						for (int i = 0; i < this._file_downloading.Length; i++)
						{
								dft = this._file_downloading[i];
								if (dft == null)
								{
										iFind = i;
										continue;
								}
								else if (dft.isEnd)
								{
										// After the fifth attempt, a failed file is counted with
										// whatever SizeDownload it reached and then dropped.
										if (dft.isNeedRetry && dft.countTry < 5)
										{
												dft.Reset();	// 다운로드 다시시작해야할때		
												dft.Start();
										}
										else
										{
												this._size_total_downloaded += dft.SizeDownload;
												dft.Dispose();
												this._file_downloading[i] = null;
												dft = null;
												iFind = i;
										}
								}
								// countDownload ends up as the number of slots still busy after
								// this pass.
								if(dft != null) countDownload++;
						}

						//빈자리가 있지 않을때는 무시한다. 
						if (iFind < 0)
						{
						}
						//남은 파일이 있을때는 다운로드를 받는다
						else if (this._files != null && this._files.Count > 0)
						{
								// Only one file is started per frame, into the last free slot that
								// was found.
								DownloadFileInfo dfi = this._files[0];

								this._files.RemoveAt(0);

								this._files_downloaded.Add(dfi.path);

								if (dfi.isPassDownload)
								{
										// A skipped zip counts its full size, or 1, as done at
										// once, mirroring Prepare's total.
										this._size_total_downloaded += (dfi.file_size == 0 ? 1 : dfi.file_size);
								}
								else
								{
										DownloadFileThread dft2 = new DownloadFileThread(dfi);
										// Each transfer copies the downloader's isUseWWW, which
										// defaults to true.
										dft2.isUseWWW = isUseWWW;
										this._file_downloading[iFind] = dft2;
										dft2.Start();
								}
						}
						else if(countDownload  <= 0)
						{
								// This is reached only when the queue is empty and no slot is
								// busy.
								OnDownloadFilesAll();
						}
						// Progress is reported every frame while downloading, including the frame
						// where the download finishes.
						OnDownloadProgress();
				}
		}

		///<summary>
		///전체 파일을 받은 경우 
		///</summary>
		protected void OnDownloadFilesAll()
		{
				//다운로드 완료후 압축파일을 풀어준다. 
				List<string> s_files_zip = null;
				if (_files_downloaded != null)
				{
						// Zips are detected by a case-insensitive .zip suffix. If there are none,
						// the run completes at once.
						s_files_zip = _files_downloaded.FindAll(s => s.ToLower().EndsWith(".zip"));
				}
				if (s_files_zip.Count > 0)
				{
						StartExtractZipFiles(s_files_zip);
				}
				else
				{
						CompleteAll();
				}
		}

		///<summary>
		///압축 풀기 시작 알림 
		///</summary>
		protected virtual void StartExtractZipFiles(List<string> s_files_zip)
		{
				// Update switches to the unzip branch from the next frame, consuming this list in
				// place.
				_is_run_unzip = true;
				
				_files_unzip = s_files_zip;
				// The original archive count is kept here for progress reporting.
				this._count_unzip = s_files_zip.Count;

				this.dispatchEvent(EVENT_START_UNZIP);
		}

		protected void ThreadUnzipNext()
		{
				// This runs on a worker thread. Entries are extracted into the archive's own
				// folder with UTF-8 names, overwriting existing files. Errors are only logged, so
				// a bad archive does not stop the rest.
				Debug.Log("Unzipfile : "+ Path.GetFileName(_filename_unzipping));
				try
				{
						string dir_extract = Path.GetDirectoryName(_filename_unzipping);
						using (ZipFile zip = new ZipFile(_filename_unzipping, Encoding.UTF8))
						{
								foreach (ZipEntry entry in zip)
								{
										// An entry is skipped if its resolved path leaves the
										// extraction folder, such as a name containing "../".
										if (!IsPathInFolder(dir_extract, entry.FileName))
										{
												Debug.Log("Unzip skip entry : " + entry.FileName);
												continue;
										}
										entry.Extract(dir_extract, ExtractExistingFileAction.OverwriteSilently);
								}
						}
				}
				catch (System.Exception e)
				{
						Debug.Log("Unzip error : " + _filename_unzipping);
						Debug.Log(e.ToString());
				}
				// Deletion is attempted even when extraction failed.
				if (isDeleteZipAfterUnzip)
				{
						try
						{
								File.Delete(_filename_unzipping);
						}
						catch (System.Exception e)
						{
								Debug.Log("Delete Unzipfile error : " + _filename_unzipping);
								Debug.Log(e.ToString());
						}
				}
				lock (_locker)
				{
						// Clearing the name last is what lets Update start the next archive.
						_filename_unzipping = null;
				}
		}

		/// <summary>
		/// Both paths are fully resolved, and the target must start with the folder plus a trailing
		/// separator. For folder "/x/data", the entry "../y.txt" resolves to "/x/y.txt" and is
		/// rejected, and "/x/data2" cannot pass either. Any resolution error also rejects the
		/// entry.
		/// </summary>
		private static bool IsPathInFolder(string folder, string entry_name)
		{
				try
				{
						string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
						if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
						string target = Path.GetFullPath(Path.Combine(root, entry_name));
						return target.StartsWith(root, StringComparison.Ordinal);
				}
				catch (Exception)
				{
						return false;
				}
		}

		public bool isDeleteZipAfterUnzip = true;
		public bool isUseWWW = true;
		/// <summary>
		///파일전부 완료 
		/// </summary>
		protected void CompleteAll()
		{
				// Both flags are cleared before the event so listeners can start a new run.
				_is_run_download = false;
				_is_run_unzip = false;

				this.dispatchEvent(EVENT_COMPLETE);
		}

		public abstract void OnDownloadStart();
		public abstract void OnDownloadProgress();

		public abstract void OnUnzipProgress();

		/// <summary>
		///다운받았을때 바로 컨트롤을 넘김
		/// </summary>
		/// <param name="loader"></param>
		/// <param name="func"></param>
		protected static void DownloadNow(GDownloader loader, EmptyFunction func)
		{
				// The handler removes the listener and disposes the downloader before calling
				// func, so func must not rely on this loader's lists.
				loader.addEventListener(EVENT_COMPLETE, (ev) =>
				{
						if (loader != null) loader.removeEventListener(EVENT_COMPLETE);
						if (ev.currentTarget is GDownloader)
						{
								(ev.currentTarget as GDownloader).Dispose(null);
						}
						if (func != null) func();
				});
				loader.StartDownload();
		}

		public static bool CheckFiles(Dictionary<string, long> file_and_size, string path_save_root)
		{
				// A null map counts as all present. A size of 0 checks existence only, and the
				// first missing or mismatched file returns false.
				if (file_and_size == null) return true;
				FileInfo fi;
				long fileSize;
				foreach (string s in file_and_size.Keys)
				{
						fileSize = file_and_size[s];
						fi = new FileInfo(path_save_root + s);
						if (!fi.Exists) return false;
						if (fileSize > 0 && fi.Length != fileSize) return false;
				}
				return true;
		}


		public static bool CheckFiles(ICollection<string> files, string path_save_root)
		{
				// Only existence is checked here; sizes are not compared.
				if (files == null) return true;
				foreach (string s in files)
				{
						if(!File.Exists(path_save_root+s)) return false;
				}
				return true;
		}
}
}
