/*
 * Holds one motion instruction read from an XML element: the property to animate, its end value,
 * the easing, and the start frame and frame count of its span. New reads the five attributes
 * through GXMLConvert. GMotionDataSet matches the type string against the TYPE_ constants and
 * passes the numbers to the matching GMotion Set method.
 */
using UnityEngine;




using System.Xml;

using Zenbenia.Xml;

namespace Zenbenia.Unity.Motion
{
    public class GMotionDataLine
    {
        public const string TYPE_X        = "x";
        public const string TYPE_Y        = "y";
        public const string TYPE_ALPHA    = "alpha";
        public const string TYPE_SCALEX   = "scaleX";
        public const string TYPE_SCALEY   = "scaleY";
        /// <summary>
        /// Animates scaleX and scaleY together with the same values.
        /// </summary>
        public const string TYPE_SCALE    = "scale";
        public const string TYPE_GL_R     = "gl_R";
        public const string TYPE_GL_G     = "gl_G";
        public const string TYPE_GL_B     = "gl_B";
        public const string TYPE_ROTATE   = "rotate";


        // モーション種別
        public const string ATTRIB_TYPE   = "type";

        // 最終値
        public const string ATTRIB_LAST       = "last";

        // 補正曲線値
        public const string ATTRIB_EASING     = "easing";

        // 操作開始インデックス
        public const string ATTRIB_INDEX      = "index";

        // 操作フレーム数
        public const string ATTRIB_COUNT      = "count";


        // type
        public string type;

        // 最終値
        public float last;

        // 補正曲線値
        public float easing;

        // 操作開始インデックス
        public int index;

        // 操作フレーム数
        public int count;

        public static GMotionDataLine New( XmlNode tx )
        {
            GMotionDataLine gmdl = new GMotionDataLine();
            gmdl.init( tx );
            return gmdl;
        }

        private void init( XmlNode tx )
        {
            type = GXMLConvert.ToString( tx , ATTRIB_TYPE );
            // 0f is passed as the fallback for last and easing.
            last = GXMLConvert.ToFloat( tx , ATTRIB_LAST , 0f );
            easing = GXMLConvert.ToFloat( tx , ATTRIB_EASING , 0f );
            // index and count go to the GMotion Set methods unchanged, so a count of 0 leaves the
            // property's values untouched.
            index = GXMLConvert.ToInt32( tx , ATTRIB_INDEX );
            count = GXMLConvert.ToInt32( tx , ATTRIB_COUNT );
        }
    }
}
