using System.Text;

namespace Zenbenia.Unity.IO
{
	/// <summary>
	///텍스트 로더 (UTF-8)
	/// </summary>
	public class GLoaderString : GLoader
	{
		private string _text;

		/// <summary>
		///생성자 
		/// </summary>
		/// <param name="filepath">파일 경로 또는 url</param>
		/// <param name="isAutoStart">바로 로딩 시작</param>
		public GLoaderString(string filepath, bool isAutoStart) : base(filepath, isAutoStart) { }

		/// <summary>
		///읽은 텍스트. 없으면 null 
		/// </summary>
		public string text
		{
			get { return _text; }
		}

		public override void Dispose()
		{
			base.Dispose();
			_text = null;
		}

		/// <summary>
		///로딩완료 : 바이트를 문자열로 (BOM 은 뺀다)
		/// </summary>
		protected override void OnLoad()
		{
			if (_data == null)
			{
				_text = null;
				return;
			}
			int offset = (_data.Length >= 3 && _data[0] == 0xEF && _data[1] == 0xBB && _data[2] == 0xBF) ? 3 : 0;
			_text = Encoding.UTF8.GetString(_data, offset, _data.Length - offset);
		}
	}
}
