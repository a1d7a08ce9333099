/*
 * Loads a file's bytes from a local path or an http(s) URL on a background thread, then lets
 * subclasses post-process them; GLoaderTexture turns the bytes into a Unity Texture2D. Setting
 * filepath picks the source and Load starts the thread. On completion the bytes go to _data,
 * OnLoad and OnLoadEnd run under _locker, and _isComplete is set. Callers either poll isComplete
 * or use OnLoadEnd. For textures, the texture getter builds the Texture2D lazily on the calling
 * thread. It uses unpacked PNG rows, encoded image bytes or a WWW request, depending on MODE.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

using UnityEngine;

using UText = UnityEngine.UI.Text;
using System.Collections.Generic;

namespace Zenbenia.Unity.IO
{
	/// <summary>
	///
	/// 컨텐츠 로더 
	/// </summary>
	public class GLoader
	{
		public delegate void GLoaderFunction(GLoader loader);
		protected bool _isComplete;

		protected object _locker = new object();

		/// <summary>
		///웹에서 받는지 true, iswebget과 동일한 실 변수  
		/// </summary>
		protected bool _isWeb;

		/// <summary>
		///파일 경로 , url 주소가 포함되면 웹에서 받음 
		/// </summary>
		protected string _filepath;

		/// <summary>
		/// This runs on the loading thread or the WebClient callback thread, after OnLoad, and also
		/// runs on a failed load with data set to null.
		/// </summary>
		public GLoaderFunction OnLoadEnd;

		/// <summary>
		///데이터  데이터 객체 , 배열 
		/// </summary>
		protected byte[] _data;

		protected bool _is_loading;

		public GLoader() { }

		/// <summary>
		///생성자  로더 생성 
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="isAutoStart"></param>
		public GLoader(string filepath, bool isAutoStart)
		{
			this.filepath = filepath;
			if (isAutoStart) Load();
		}
		public bool isDisposed {get;protected set;}

		public virtual bool isComplete { get { return _isComplete; } }

        public byte[] data => _data;

		/// <summary>
		///경로  은 같음  _filepath의 프로퍼티 이것은 web받는지 체크한다. 
		/// </summary>
public string filepath
{
    get
    {
        return _filepath;
    }
    protected set
    {
     // The path cannot change while a load is running.
     if(_is_loading) return;   
     _filepath = value;
    string lower = _filepath.ToLower();
    // Only the http: and https: prefixes, in any letter case, select the web path; everything else
    // is read as a local file.
    _isWeb = lower.StartsWith("http:") || lower.StartsWith("https:");
    }
}
		/// <summary>
		///로딩중인가 
		/// </summary>
public bool is_loading => _is_loading;

		public virtual void Dispose()
		{
			lock (_locker)
			{
				this._data = null;
				// Clearing _isComplete lets Load run again, and Load also resets isDisposed.
				_isComplete = false;
				isDisposed = true;
			}
		}

		/// <summary>
		///시작 로딩시작 
		/// </summary>
		public virtual void Load()
		{
				// A loader that is complete or still loading ignores Load, so call Dispose first
				// to reload.
				if(isComplete){return;}
				if (_is_loading) return;
				lock (_locker)
				{
				  isDisposed = false;
				 _is_loading = true;
				}
				//웹에서 받을때는 쓰레드 에서 받는다. 
				Thread thr = _isWeb ? new Thread(LoadFromWeb) : new Thread(LoadFromLocal);
				// A background thread does not keep the process alive.
				thr.IsBackground = true;
				thr.Start();
		}
		protected static bool _has_init_https = false;

		/// <summary>
		///서버에서 로딩 쓰레드 
		/// </summary>
		private void LoadFromWeb()
		{
				try
				{
						if (this._filepath == null)
						{
								return;
						}
						// The static flag registers the certificate callback once for all GLoader
						// instances, separately from GDownloader's flag.
						if (!_has_init_https && this._filepath.ToLower().StartsWith("https"))
						{
								_has_init_https = true;
								ServicePointManager.ServerCertificateValidationCallback += delegate (object o, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
								System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
								{
												return errors == System.Net.Security.SslPolicyErrors.None;
								};
						}
						WebClient wc = new WebClient();

						wc.DownloadDataCompleted += OnWebClientDownDataCompleted;
						// This returns at once, and the result arrives in
						// OnWebClientDownDataCompleted.
						wc.DownloadDataAsync(new System.Uri(_filepath));
				}
				catch (System.Exception)
				{
						//실패 처리 
				}
		}

		/// <summary>
		///로딩 이벤트 완료 이벤트 
		/// </summary>
		protected void OnWebClientDownDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
				lock (_locker)
				{
						try
						{
								if (e.Error != null)
								{
										this._data = null;
										if (OnLoadEnd != null) OnLoadEnd(this);
								}
								else
								{
										this._data = e.Result;
										this.OnLoad();
										if (OnLoadEnd != null) OnLoadEnd(this);
								}
						}
						catch
						{
						}
						// The completion flags are set after the try block, so a handler that
						// throws still leaves the loader complete.
						this._is_loading = false;
						this._isComplete = true;
						if (sender is WebClient)
						{
								(sender as WebClient).Dispose();
						}
				}
		}

		/// <summary>
		///로컬에서 로딩 쓰레드 
		/// </summary>
		protected void LoadFromLocal()
		{
				lock (_locker)
				{
						try
						{
								// A missing file is not treated as an error: data becomes null and
								// both OnLoad and OnLoadEnd still run.
								if (File.Exists(_filepath))
								{
										this._data = File.ReadAllBytes(_filepath);
								}
								else
								{
										this._data = null;
								}
								this.OnLoad();
								if (OnLoadEnd != null) OnLoadEnd(this);
						}
						catch
						{
								//에러처리 
						}
						this._is_loading = false;
						this._isComplete = true;
				}
		}

		/// <summary>
		///로딩완료  
		/// </summary>
		protected virtual void OnLoad() { }
	}

		/// <summary>
		///텍스쳐 로더 
		/// </summary>
		public class GLoaderTexture : GLoader
		{
				/// <summary>
				/// WWW loads through a Unity WWW request that is polled later. DATA decodes encoded
				/// bytes with ImageConversion.LoadImage. DATA_RAW unpacks PNGs into raw rows in
				/// OnLoad and falls back to DATA otherwise.
				/// </summary>
				public enum MODE
				{
						WWW,
						DATA,
						DATA_RAW
				}

				///<summary>
				///필터모드가 생성되지 않았을때 true
				///</summary>
				private bool _hasFilterMode;

				private FilterMode _filterMode = FilterMode.Bilinear;
				private MODE _mode = MODE.DATA_RAW;
				private TextureFormat _textureFormat = TextureFormat.ARGB32;
				private Texture2D _texture;

				/// <summary>
				/// These are the raw texture dimensions read from the PNG header in OnLoad, and the
				/// DATA_RAW texture is sized from them.
				/// </summary>
				private int _dataWidth;
				private int _dataHeight;

				private WWW _www;

				private byte[] _data_raw;
				/// <summary>
				/// When true, the texture's CPU-side copy is released after upload, so its pixels
				/// cannot be read back.
				/// </summary>
				public bool isNonReadable = true;

				/// <summary>
				///생성자 오토스타트 
				/// </summary>
				/// <param name="filepath"></param>
				/// <param name="isAutoStart"></param>
				public GLoaderTexture(string filepath, bool isAutoStart):base(filepath, isAutoStart) { }

				public GLoaderTexture(string filepath, MODE mode)
				{
						this.filepath = filepath;
						_mode = mode;
				}
				public GLoaderTexture(string filepath, bool isAutoStart, MODE mode)
				{
						this.filepath = filepath;
						_mode = mode;
						if (isAutoStart) Load();
				}


				/// <summary>
				/// The given texture is wrapped as already complete, so Load does nothing.
				/// </summary>
				public GLoaderTexture(string filepath, Texture2D txt)
				{
						this.filepath = filepath;
						this._texture = txt;
						_isComplete = true;
				}
				public  Texture2D texture
				{
						get
						{
								// The texture is created here on first read, so read it from
								// Unity's main thread.
								this.CreateTexture();
								return _texture;
						}
				}

				public bool hasTexture => (this.texture != null);

				/// <summary>
				/// Reading width and height does not create the texture, so they stay 0 until
				/// texture has been read.
				/// </summary>
				public int width => (_texture != null) ? _texture.width : 0;
				public int height => (_texture != null) ? _texture.height : 0;

				/// <summary>
				/// This also destroys the Unity texture object; plain Dispose only drops the
				/// reference.
				/// </summary>
				public void DisposeWithDestroy()
				{
						if (_texture != null)
						{
								try
								{
										GameObject.DestroyImmediate(_texture);
								}
								catch { }
						}
						_texture = null;
						Dispose();
				}

				/// <summary>
				///로더 초기화 
				/// </summary>
				public override void Dispose()
				{
						base.Dispose();
						this._data_raw = null;
						this._texture = null;
						if(_www != null) _www.Dispose();
						_www = null;
				}

				/// <summary>
				///선형필터를 점필터로 
				/// </summary>
				public void SetFilterPoint()
				{
						// Reading texture here may create it. If there is still no texture, the
						// point filter is stored for SetTexture to apply.
						if (this.texture != null)
						{
								texture.filterMode = FilterMode.Point;
						}
						else
						{
								_hasFilterMode = true;
								_filterMode = FilterMode.Point;
						}
				}
				//로드 시작 
				public override void Load()
				{
					switch (_mode)
					{
					case MODE.WWW:
						if (isComplete) return;
						if (_is_loading) return;
						// No thread starts in WWW mode; reading isComplete or texture is what
						// finishes the request.
						_www = new WWW(GUnityPlatform.ConvertPathForWWW(filepath));
						break;
					default:
						base.Load();
						break;
					}
				}
				public override bool isComplete
				{
						get
						{
								if (_mode == MODE.WWW && _www != null)
								{
										this.CreateTexture();
								}
								return base.isComplete;
						}
				}

				private void SetTexture(Texture2D tx)
				{
						// A texture that arrives after Dispose is dropped. In either case the
						// source buffers and the WWW reference are released.
						if (isDisposed){
								_texture = null;
						}else{
									_texture = tx;
									if (tx!=null)
									{
											this._dataWidth = tx.width;
											this._dataHeight = tx.height;

											if (_hasFilterMode)
											{
													_texture.filterMode = _filterMode;
											}
									}
						}
						_data_raw = null;
						_data = null;
						_www = null;
				}
				private void CreateTexture()
				{
						switch (_mode)
						{
						case MODE.WWW:
								if (_www != null && _www.isDone)
								{
									if(isNonReadable){
 										SetTexture(_www.textureNonReadable);
 									}else{
 										SetTexture(_www.texture);
 									}
										this._is_loading = false;
										this._isComplete = true;
								}
									break;
									case MODE.DATA:
											if (this._texture == null && _data != null)
											{
													try
													{
															// LoadImage replaces the 2x2 size with the image's
															// own dimensions.
															Texture2D tex = new Texture2D(2, 2, _textureFormat, false);
															ImageConversion.LoadImage(tex, _data, isNonReadable);
															SetTexture(tex);
													}
												catch
												{
														// On failure the bytes are dropped so later reads do
														// not try again.
														_data = null;
												}
											}
											break;

									case MODE.DATA_RAW:
											if (this._texture == null && _data_raw != null)
											{
													Texture2D tex = null;
													try
													{
															tex = new Texture2D(_dataWidth, _dataHeight, _textureFormat, false);
															tex.LoadRawTextureData(this._data_raw);
															// Apply uploads the texture to the GPU, and with
															// isNonReadable set the CPU copy is then freed.
															tex.Apply(false, isNonReadable);
															SetTexture(tex);
													}
													catch
													{
															if (tex != null) GameObject.DestroyImmediate(tex);
															this._mode = MODE.DATA;
													}
											}
											else
											{
													// With no raw rows, such as for a JPEG that OnLoad
													// left alone, the mode switches to DATA, and the
													// recursive call below decodes _data right away.
													this._mode = MODE.DATA;
											}
											if (_mode == MODE.DATA) CreateTexture();
											break;
					}
				}

				/// <summary>
				///데이터로 구성된 경우 
				/// </summary>
				protected override void OnLoad()
				{
					// OnLoad runs on the loading thread. Only PNGs in DATA_RAW mode are unpacked
					// here; other formats keep their encoded bytes for CreateTexture.
					if (_data == null)
					{
						return;
					}
					if (_mode != MODE.DATA_RAW)
					{
						return;
					}
					Zenbenia.Util.GImageFormat.ImageFormat format = Zenbenia.Util.GImageFormat.GetImageFormat(_data);
					switch (format)
					{
						case Zenbenia.Util.GImageFormat.ImageFormat.png:
							Hjg.Pngcs.PngReader reader = null;
							try
							{
								// 비트 수 검사
								using (MemoryStream fs = new MemoryStream(_data))
								{

									reader = new Hjg.Pngcs.PngReader(fs);
									reader.SetUnpackedMode(true);

									this._dataWidth = reader.ImgInfo.Cols;
									this._dataHeight = reader.ImgInfo.Rows;
									// PNGs at 8 bits per pixel are handed to LoadImage. Other
									// depths are unpacked here into RGBA32 raw bytes.
									if (reader.ImgInfo.BitspPixel == 8)
									{
										this._mode = MODE.DATA;	// Texture2D로 로딩한다.
									}
									else
									{
										this._textureFormat = TextureFormat.RGBA32;
									}
									if (_mode != MODE.DATA)
									{

										Hjg.Pngcs.ImageLines lines = reader.ReadRowsByte();
										List<byte[]> lists = new List<byte[]>();

										for (int n1 = 0; n1 < reader.ImgInfo.Rows; n1++)
										{
											var line = lines.GetImageLineAtMatrixRow(n1);
											byte[] bf = line.GetScanlineByte();
											lists.Add(bf);
										}
										reader.End();
										reader = null;
										int sum = lists.Sum(bf => bf.Length);
										using (MemoryStream fs2 = new MemoryStream(sum))
										{
											// Rows are written last to first because PNG rows
											// start at the top, while Unity's raw texture data
											// starts at the bottom row.
											for (int n1 = lists.Count - 1; n1 >= 0; n1--)
											{
												byte[] bf = lists[n1];
												fs2.Write(bf, 0, bf.Length);
											}
											this._data_raw = fs2.ToArray();
										}
									}
									// End is called once: reader is set to null after each call,
									// so the finally block skips a reader that is already closed.
									if (reader != null)
									{
										reader.End();
										reader = null;
									}
								}
							}
							catch (Exception)
							{
							}
							finally
							{
								if (reader != null)
								{
									reader.End();
									reader = null;
								}
							}
							break;
					}
				}
		}
	
}
