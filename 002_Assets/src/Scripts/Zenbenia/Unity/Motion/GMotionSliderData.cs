/*
 * Reads one slide-motion node into plain public fields: New builds an instance and init fills in
 * the frame count, target x and y, and easing value from the node's attributes. The three float
 * reads pass 0 as their fallback, and the frame read passes none. TalkPlayer's slider step uses
 * these fields to slide its target to x, y over frame frames, or to jump straight there while
 * skipping.
 */
using System.Xml;

using Zenbenia.Xml;

namespace Zenbenia.Unity.Motion
{
    /// <summary>
    /// スライド移動のデータ (xml の gmotion_slider ノード)
    /// </summary>
    public class GMotionSliderData
    {
        // 移動にかかるフレーム数
        private const string ATTRIB_FRAME = "frame";

        // 移動先
        private const string ATTRIB_X = "x";
        private const string ATTRIB_Y = "y";

        // 補正曲線値
        private const string ATTRIB_EASING = "easing";

        // 移動にかかるフレーム数
        public int frame;

        // 移動先
        public float x;
        public float y;

        // 補正曲線値
        public float easing;

        public static GMotionSliderData New( XmlNode tx )
        {
            GMotionSliderData data = new GMotionSliderData();
            data.init( tx );
            return data;
        }

        private void init( XmlNode tx )
        {
            frame = GXMLConvert.ToInt32( tx , ATTRIB_FRAME );
            x = GXMLConvert.ToFloat( tx , ATTRIB_X , 0f );
            y = GXMLConvert.ToFloat( tx , ATTRIB_Y , 0f );
            easing = GXMLConvert.ToFloat( tx , ATTRIB_EASING , 0f );
        }
    }
}
