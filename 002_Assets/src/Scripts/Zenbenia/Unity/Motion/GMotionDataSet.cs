/*
 * Parses a gmotion_set XML element into a frame count, dispose and loop flags, and a list of
 * motion lines, then turns that data into a running GMotion. init reads the set's attributes and
 * builds one GMotionDataLine per gmotion child node. CreateMotionFromData attaches a GMotion to a
 * GameObject and replays each line, in order, as a Set call with the line's own start index and
 * count. The data set is only read when creating motions, so one parsed set can drive several
 * objects.
 */
using UnityEngine;



using System.Collections.Generic;

using System.Xml;

using Zenbenia.Xml;

namespace Zenbenia.Unity.Motion
{
    public class GMotionDataSet
    {
        // モーションセットの名前
        public const string NODE_NAME_SET = "gmotion_set";

        // 1セットの再生フレーム数
        private const string ATTRIB_MOTHER_FRAME = "frame";

        // 完了時に直ちに破棄するか
        private const string ATTRIB_MOTHER_IS_DISPOSE = "isDispose";

        // 再生し終わったら再生をループさせるか
        private const string ATTRIB_MOTHER_IS_REPEAT = "isRepeat";

        // モーションラインの名前
        private const string NODE_NAME_LINE = "gmotion";

        // 1セットの再生フレーム数
        public int frame;

        // データ一括破棄するのか
        public bool isDispose;

        // 再生し終わったら再生をループさせるか
        public bool isLoop;

        // モーションラインの配列
        public GMotionDataLine[] lines;

        public static GMotionDataSet New( XmlNode tx_mother )
        {
            GMotionDataSet gmds = new GMotionDataSet();
            gmds.init( tx_mother );
            return gmds;
        }

        public static GMotion CreateMotionFromData(GameObject dp , GMotionDataSet gmds)
        {
            // A null dp gives an unattached motion, so the line calls below have no effect.
            GMotion motion = GMotion.New( dp , gmds.frame , gmds.isDispose );
            int max = ( gmds.lines != null ) ? gmds.lines.Length : 0;
            // Lines are applied in stored order. Lines for the same property build on each other:
            // each later span starts from the value an earlier one left at its start index.
            for ( int i = 0; i < max; i ++ )
            {
                GMotionDataLine data = gmds.lines[i];
                // Lines with no type are skipped, as are types that match no constant; matching is
                // exact and case-sensitive.
                if ( data.type == null || data.type.Length <= 0 )
                {
                    continue;
                }

                if ( data.type.Equals( GMotionDataLine.TYPE_X ) )
                {
                    // A line with count 0 still creates that property's array filled with its
                    // starting value, so the property is held there for the whole motion.
                    motion.SetMotionX( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_Y ) )
                {
                    motion.SetMotionY( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_ALPHA ) )
                {
                    motion.SetMotionAlpha( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_SCALEX ) )
                {
                    motion.SetMotionScaleX( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_SCALEY ) )
                {
                    motion.SetMotionScaleY( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_SCALE ) )
                {
                    // scale drives both axes with the same end value and span.
                    motion.SetMotionScaleX( data.last , data.easing , data.index , data.count );
                    motion.SetMotionScaleY( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_GL_R ) )
                {
                    motion.SetMotionColorR( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_GL_G ) )
                {
                    motion.SetMotionColorG( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_GL_B ) )
                {
                    motion.SetMotionColorB( data.last , data.easing , data.index , data.count );
                }
                else if ( data.type.Equals( GMotionDataLine.TYPE_ROTATE ) )
                {
                    motion.SetMotionRotation( data.last , data.easing , data.index , data.count );
                }
            }
            // Looping is set after the lines; it is only read in Update when a pass completes.
            motion.isLoop = gmds.isLoop;
            return motion;
        }

        private void init( XmlNode tx_mother )
        {
            this.frame = GXMLConvert.ToInt32( tx_mother , ATTRIB_MOTHER_FRAME );
            // Both flags are stored as integers, and any value above 0 counts as true.
            this.isDispose = GXMLConvert.ToInt32( tx_mother , ATTRIB_MOTHER_IS_DISPOSE ) > 0;
            this.isLoop = GXMLConvert.ToInt32( tx_mother , ATTRIB_MOTHER_IS_REPEAT ) > 0;

            // Each child named gmotion becomes one line, kept in the order SelectNodes returns
            // them.
            List<XmlNode> list = GXMLConvert.SelectNodes( tx_mother , NODE_NAME_LINE );
            int max = list.Count;
            lines = new GMotionDataLine[max];
            for ( int i = 0; i < max; i ++ )
            {
                XmlNode txSub = list[i];
                GMotionDataLine lineData = GMotionDataLine.New( txSub );
                lines[i] = lineData;
            }
        }

        public void Dispose()
        {
            // Drops the line data only; motions already created keep their own arrays.
            lines = null;
        }
    }
}
