// Stand-in for Unity's engine API: UnityEngine.WWW (and WWWForm). A real HTTP request made with
// HttpClient on a background task (GET, or POST when there is post data or a form); file:// URLs
// are read from disk. isDone turns true when it has finished, not before the frame after the one it
// was made in (as in Unity, whose requests answer on the main loop); error is null on success and a
// message on failure or a non-2xx status. A coroutine can yield it to wait for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        private readonly string _url;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private volatile bool _isDone;
        private readonly int _frameMade = Time.frameCount;
        private byte[] _bytes = new byte[0];
        private string _error;
        private Texture2D _texture;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _url = url;
            UnityHost.RequestStarted();
            Dictionary<string, string> h = headers == null ? null : new Dictionary<string, string>(headers);
            Task.Run(() => Fetch(url, postData, h));
        }

        public string url { get { return _url; } }

        public bool isDone { get { return _isDone && Time.frameCount > _frameMade; } }

        public override bool keepWaiting { get { return !isDone; } }

        public string error { get { return isDone ? _error : null; } }

        public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// <summary>A texture of the downloaded image's size (blank).</summary>
        public Texture2D texture
        {
            get
            {
                if (!isDone) return null;
                if (_texture == null)
                {
                    _texture = new Texture2D(8, 8);
                    ImageConversion.LoadImage(_texture, _bytes, false);
                }
                return _texture;
            }
        }

        /// <summary>
        /// Returns the same cached texture object as texture in this stub, unlike Unity, where
        /// textureNonReadable gives a texture whose pixel data cannot be read back from script.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }

        /// <summary>A blank, loaded clip (no sound here).</summary>
        public AudioClip GetAudioClipCompressed(bool threeD, AudioType audioType)
        {
            // Returns an empty clip named after the URL's file name and ignores threeD, audioType
            // and the downloaded bytes in this stub, unlike Unity, which decodes the downloaded
            // audio data into the clip.
            AudioClip clip = new AudioClip();
            clip.name = Path.GetFileNameWithoutExtension(_url);
            return clip;
        }

        public void Dispose()
        {
            _cancel.Cancel();
        }

        private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = FilePath(url);
                    if (File.Exists(path)) _bytes = await File.ReadAllBytesAsync(path, _cancel.Token);
                    else _error = "Couldn't open file " + path;
                }
                else
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url))
                    {
                        if (postData != null)
                        {
                            request.Content = new ByteArrayContent(postData);
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }
                        if (headers != null)
                        {
                            foreach (KeyValuePair<string, string> header in headers)
                            {
                                if (request.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                                {
                                    request.Content.Headers.Remove(header.Key);
                                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                                }
                                else
                                {
                                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                                }
                            }
                        }
                        using (HttpResponseMessage response = await _http.SendAsync(request, _cancel.Token))
                        {
                            _bytes = await response.Content.ReadAsByteArrayAsync(_cancel.Token);
                            if (!response.IsSuccessStatusCode)
                            {
                                _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _error = e is OperationCanceledException && _cancel.IsCancellationRequested ? "Request aborted" : e.Message;
            }
            finally
            {
                _isDone = true;
                UnityHost.RequestFinished();
            }
        }

        private static string FilePath(string url)
        {
            try
            {
                return new Uri(url).LocalPath;
            }
            catch (UriFormatException)
            {
                return url.Substring("file://".Length);
            }
        }
    }

    /// <summary>Form fields for a POST (application/x-www-form-urlencoded, or multipart/form-data with binary data).</summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string name, byte[] data, string fileName, string mimeType)> _files = new List<(string, byte[], string, string)>();
        private readonly string _boundary = "----CAFormBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = _files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + _boundary + "\"";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                if (_files.Count == 0)
                {
                    List<string> pairs = new List<string>();
                    foreach (KeyValuePair<string, string> f in _fields)
                    {
                        pairs.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value));
                    }
                    return Encoding.UTF8.GetBytes(string.Join("&", pairs));
                }
                MemoryStream body = new MemoryStream();
                foreach (KeyValuePair<string, string> f in _fields)
                {
                    Write(body, "--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                }
                foreach (var file in _files)
                {
                    Write(body, "--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + file.name + "\"; filename=\"" + file.fileName + "\"\r\nContent-Type: " + file.mimeType + "\r\n\r\n");
                    body.Write(file.data, 0, file.data.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + _boundary + "--\r\n");
                return body.ToArray();
            }
        }

        private static void Write(MemoryStream stream, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            stream.Write(b, 0, b.Length);
        }
    }
}
