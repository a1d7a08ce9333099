/*
 * Checks, in process, the framework parts the game builds on: event dispatch and removal,
 * frame-driven motions on GameObjects, stat formula evaluation, string helpers and scroll view
 * layout. Tests that make GameObjects reset the Unity host before and after, so objects and frames
 * from one test do not carry into the next. UnityHost.Run advances the given number of frames.
 */
using System.Collections.Generic;
using CA.Act;
using UnityEngine;
using Xunit;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Zenbenia.Util;

namespace CA.Tests
{
    // J45 and the framework's rules the jobs rest on.
    public class FrameworkTests
    {
        [Fact]
        public void EventsReachTheirListenersUntilRemovedOrDisposed()
        {
            var source = new EventDispatcher();
            var heard = new List<string>();
            GEvent.EventFunction a = e => heard.Add("a:" + e.type + ":" + (e.currentTarget == source));
            GEvent.EventFunction b = e => heard.Add("b:" + e.GetValue<int>());
            source.addEventListener("OnX", a);
            source.addEventListener("OnX", b);
            // OnY has no listeners, so nothing is heard.
            source.dispatchEvent("OnY");
            // Both listeners run in the order added: a sees the source as currentTarget, then b
            // reads the value 7.
            source.dispatchEvent("OnX", 7);
            source.removeEventListener("OnX", a);
            // With a removed, only b hears 8.
            source.dispatchEvent("OnX", 8);
            source.addEventListener(GEvent.EVENT_DISPOSE, e => heard.Add("disposed"));
            // Dispose fires EVENT_DISPOSE to its listener and leaves no listener behind, so
            // nothing hears the dispatch of 9.
            source.Dispose();
            source.dispatchEvent("OnX", 9);
            Assert.Equal(new[] { "a:OnX:True", "b:7", "b:8", "disposed" }, heard);

            // an EventManager drops every listener it added for a target at once
            var other = new EventDispatcher();
            var manager = new EventManager();
            manager.AddEventListener(other, "OnZ", e => heard.Add("z"));
            manager.RemoveEventListener(other);
            other.dispatchEvent("OnZ");
            Assert.DoesNotContain("z", heard);
        }

        [Fact]
        public void MotionTweensToItsEndOverFramesAndGoes()
        {
            UnityHost.Reset();
            var go = new GameObject("moved");
            bool ended = false;
            GMotion motion = GMotion.New(go, 10, true).SetMotionX(100f, 0f);
            motion.OnDispose = () => ended = true;
            // After five of ten frames, x must lie strictly between the ends, so the tween spreads
            // over frames and does not jump.
            UnityHost.Run(5);
            float half = go.transform.localPosition.x;
            Assert.InRange(half, 1f, 99f);
            // Ten more frames pass the motion's end. By then OnDispose has run and the GMotion
            // component is gone from the object.
            UnityHost.Run(10);
            Assert.Equal(100f, go.transform.localPosition.x, 3);
            Assert.True(ended);
            Assert.Null(go.GetComponent<GMotion>());
            UnityHost.Reset();
        }

        [Fact]
        public void MotionFromXmlDataMovesAndScalesOverItsFrames()
        {
            UnityHost.Reset();
            var xml = new System.Xml.XmlDocument();
            // The y line moves to -40 over frames 0-9, then the scale line moves to 2 over frames
            // 10-19. The third line has an empty type but still counts in lines.
            xml.LoadXml("<gmotion_set frame='20' isDispose='1'><gmotion type='y' last='-40' easing='0' index='0' count='10'/>"
                + "<gmotion type='scale' last='2' easing='0' index='10' count='10'/><gmotion type='' last='9'/></gmotion_set>");
            GMotionDataSet data = GMotionDataSet.New(xml.DocumentElement);
            Assert.Equal(20, data.frame);
            Assert.True(data.isDispose);
            Assert.False(data.isLoop);
            Assert.Equal(3, data.lines.Length);
            var go = new GameObject("dancer");
            GMotionDataSet.CreateMotionFromData(go, data);
            // After ten frames the y line is done and the scale line has not started, so the scale
            // is still 1.
            UnityHost.Run(10);
            Assert.Equal(-40f, go.transform.localPosition.y, 3);
            Assert.Equal(1f, go.transform.localScale.x, 3);
            // Thirteen more frames pass the set's 20 frames; with isDispose the motion component
            // is then removed.
            UnityHost.Run(13);
            Assert.Equal(2f, go.transform.localScale.y, 3);
            Assert.Null(go.GetComponent<GMotion>());
            UnityHost.Reset();
        }

        [Fact]
        public void StatFormulasFollowOperatorOrderAndParentheses()
        {
            var values = new ACCalculator.CalcTarget();
            values.option.v1 = 3;
            values.option.v2 = 5;
            values.option.v3 = 8;
            // Multiplication binds first: 3+5*8 = 3+40 = 43.
            Assert.Equal(43, new ACCalculator.CsChrFomula("v1+v2*v3").CaculateChr(values));
            // (3+5)*2 - 8/4 = 16 - 2 = 14.
            Assert.Equal(14, new ACCalculator.CsChrFomula("(v1+v2)*2-v3/4").CaculateChr(values));
            // A unary minus can apply to a group: -(3+2*5) = -13.
            Assert.Equal(-13, new ACCalculator.CsChrFomula("-(v1+2*v2)").CaculateChr(values));
            // Spaces are allowed, and results keep fractions: 5*(3-0.5) = 12.5.
            Assert.Equal(12.5, new ACCalculator.CsChrFomula("v2 * (v1 - 0.5)").CaculateChr(values));
        }

        [Fact]
        public void StringsPadOrderAndSplit()
        {
            // Pads "5" to length 2 with "0", on the left when true and on the right when false. A
            // longer string such as "123" is returned unchanged.
            Assert.Equal("05", GString.AddString("5", "0", 2, true));
            Assert.Equal("50", GString.AddString("5", "0", 2, false));
            Assert.Equal("123", GString.AddString("123", "0", 2, true));
            // 11 and 12 take th though they end in 1 and 2, while 21 takes st.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "21st" },
                System.Array.ConvertAll(new[] { 1, 2, 3, 4, 11, 12, 21 }, GString.OrderString));
            // A part that is not a number becomes 0 in the array.
            Assert.Equal(new[] { 3, 0, 7 }, "3&x&7".StringToInt32Array('&'));
            Assert.Equal(CaGameLib.CONSTANT.ACT_TYPE.HUNTING, GString.StringToEnum<CaGameLib.CONSTANT.ACT_TYPE>("HUNTING"));
        }

        [Fact]
        public void ScrollViewLaysItemsInRowsAndFreeSizedLinesBelow()
        {
            UnityHost.Reset();
            var view = new GameObject("view").AddComponent<GScrollView>();
            view.CellWidth = 100;
            view.CellHeight = 50;
            view.ColumnPerRow = 2;
            var items = new List<GScrollItem>();
            // With two columns of 100 by 50, items go left to right, then wrap to the next row at
            // y -50.
            for (int i = 0; i < 3; i++) items.Add((GScrollItem)view.AddLine(new GameObject("item" + i).AddComponent<GScrollItemEmpty>()));
            var label = new GameObject("text");
            // The free-size line goes below the last row, and with rows at 0 and -50 it lands at y
            // -100.
            view.AddLineFreeSize(label, 80f);
            Assert.Equal(new Vector2(0, 0), (Vector2)items[0].transform.localPosition);
            Assert.Equal(new Vector2(100, 0), (Vector2)items[1].transform.localPosition);
            Assert.Equal(new Vector2(0, -50), (Vector2)items[2].transform.localPosition);
            Assert.Equal(-100f, label.transform.localPosition.y);
            // Three items plus the free-size line make four lines.
            Assert.Equal(4, view.CountLine);
            view.RemoveLine(items[0]);
            // Removing the first item moves the next one up into its cell.
            Assert.Equal(new Vector2(0, 0), (Vector2)items[1].transform.localPosition);
            UnityHost.Reset();
        }
    }
}
