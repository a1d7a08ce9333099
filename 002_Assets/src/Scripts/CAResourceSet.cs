/*
 * Holds four resource amounts in a fixed array and fills them from server JSON or a delimited
 * settings string, with a read-only flag for settings data. A companion type holds per-resource
 * availability flags for the refined and raw forms. Readers use the named accessors, GetAt, sum
 * and rowCount, while SetAt, Add and ParseJson are the writes that the read-only flag turns into
 * no-ops.
 */
using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA
{
    /// <summary>
    /// 자원 네 종류(A,B,C,D)의 양. 서버 JSON 은 {"A":0,"B":0,"C":0,"D":0}, 설정 문자열은 "A&B&C&D".
    /// </summary>
    public class CAResourceSet
    {
        public const int COUNT = 4;

        private readonly long[] _values = new long[COUNT];

        /// <summary> true 면 값을 바꾸지 않는다 (설정 데이타) </summary>
        public bool isReadOnly;

        public long A { get { return _values[0]; } }
        public long B { get { return _values[1]; } }
        public long C { get { return _values[2]; } }
        public long D { get { return _values[3]; } }

        public long GetAt(int idx)
        {
            // An index outside 0 to 3 throws; unlike GetItemType, there is no fallback.
            return _values[idx];
        }

        public void SetAt(int idx, long v)
        {
            if (isReadOnly) return;
            _values[idx] = v;
        }

        public void Add(CAResourceSet src)
        {
            // Adds element by element into this set and leaves src unchanged.
            if (isReadOnly || src == null) return;
            for (int i = 0; i < COUNT; i++)
            {
                _values[i] += src._values[i];
            }
        }

        /// <summary> 합계 </summary>
        public long sum
        {
            get { return _values[0] + _values[1] + _values[2] + _values[3]; }
        }

        /// <summary> 0 이 아닌 자원의 수 (보상 목록의 줄 수) </summary>
        public int rowCount
        {
            get
            {
                int cnt = 0;
                for (int i = 0; i < COUNT; i++)
                {
                    // Negative amounts count as rows too, since only zero is skipped.
                    if (_values[i] != 0) cnt++;
                }
                return cnt;
            }
        }

        public void ParseJson(JToken tx)
        {
            // A null token leaves the current values untouched.
            if (isReadOnly || tx == null) return;
            _values[0] = GJSConvert.ToInt64(tx, "A");
            _values[1] = GJSConvert.ToInt64(tx, "B");
            _values[2] = GJSConvert.ToInt64(tx, "C");
            _values[3] = GJSConvert.ToInt64(tx, "D");
        }

        public static CAResourceSet NewFromJson(JToken tx)
        {
            CAResourceSet rs = new CAResourceSet();
            rs.ParseJson(tx);
            return rs;
        }

        public static CAResourceSet NewFromString(string s, char cDelimeter)
        {
            CAResourceSet rs = new CAResourceSet();
            // Null or empty text yields a set of zeros.
            if (string.IsNullOrEmpty(s)) return rs;

            string[] arr = s.Split(cDelimeter);
            // Extra fields are ignored, and missing ones stay 0.
            for (int i = 0; i < COUNT && i < arr.Length; i++)
            {
                // A field that fails to parse becomes 0. Example: "10&x&30" with '&' gives 10, 0,
                // 30, 0.
                long.TryParse(arr[i], out rs._values[i]);
            }
            return rs;
        }

        /// <summary> idx 번째 자원의 아이템 종류 (isRaw 면 원석) </summary>
        public static CAItemType GetItemType(int idx, bool isRaw)
        {
            // Only 0 to 3 map to resource types; any other index gives none.
            switch (idx)
            {
                case 0: return isRaw ? CAItemType.rscA_raw : CAItemType.rscA;
                case 1: return isRaw ? CAItemType.rscB_raw : CAItemType.rscB;
                case 2: return isRaw ? CAItemType.rscC_raw : CAItemType.rscC;
                case 3: return isRaw ? CAItemType.rscD_raw : CAItemType.rscD;
                default: return CAItemType.none;
            }
        }
    }

    /// <summary>
    /// 자원 네 종류(A,B,C,D)를 줄 수 있는지. 서버 JSON 은 {"Raw":{"A":true,...},"Refined":{"A":true,...}}
    /// </summary>
    public class CAResourceSetBool
    {
        public bool A, B, C, D;
        public bool rawA, rawB, rawC, rawD;

        public static CAResourceSetBool NewFromJson(JObject jo)
        {
            // Returns null rather than an empty set for a null object.
            if (jo == null) return null;

            CAResourceSetBool rs = new CAResourceSetBool();

            // Refined flags fill A to D, and Raw flags fill rawA to rawD.
            JToken tx = GJSConvert.GetToken(jo, "Refined");
            rs.A = GJSConvert.ToBoolean(tx, "A");
            rs.B = GJSConvert.ToBoolean(tx, "B");
            rs.C = GJSConvert.ToBoolean(tx, "C");
            rs.D = GJSConvert.ToBoolean(tx, "D");

            tx = GJSConvert.GetToken(jo, "Raw");
            rs.rawA = GJSConvert.ToBoolean(tx, "A");
            rs.rawB = GJSConvert.ToBoolean(tx, "B");
            rs.rawC = GJSConvert.ToBoolean(tx, "C");
            rs.rawD = GJSConvert.ToBoolean(tx, "D");
            return rs;
        }
    }
}
