/*
 * Reads one vibration node into the frame count, amplitude and attenuation flag that
 * GMotionVibrate.New takes; New builds the instance and init fills it from the node's attributes.
 * The attenuation flag is stored as an integer attribute, so any value above 0 turns it on, and 0
 * or a negative value leaves it off.
 */
using System.Xml;

using Zenbenia.Xml;

namespace Zenbenia.Unity.Motion
{
    /// <summary>
    /// GMotionVibrate のデータ (xml の gmotion_vibrate ノード)
    /// </summary>
    public class GMotionVibrateData
    {
        // 揺らすフレーム数
        private const string ATTRIB_FRAME = "frame";

        // 揺れ幅
        private const string ATTRIB_POWER = "power";

        // 揺れが段々小さくなるか
        private const string ATTRIB_IS_ATTENUATE = "isAttenuate";

        // 揺らすフレーム数
        public int frame;

        // 揺れ幅
        public int power;

        // 揺れが段々小さくなるか
        public bool isAttenuate;

        public static GMotionVibrateData New( XmlNode tx )
        {
            GMotionVibrateData data = new GMotionVibrateData();
            data.init( tx );
            return data;
        }

        private void init( XmlNode tx )
        {
            frame = GXMLConvert.ToInt32( tx , ATTRIB_FRAME );
            power = GXMLConvert.ToInt32( tx , ATTRIB_POWER );
            isAttenuate = GXMLConvert.ToInt32( tx , ATTRIB_IS_ATTENUATE ) > 0;
        }
    }
}
