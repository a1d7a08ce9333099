/*
 * Pairs a Spine track entry with an event raised on it, so both can be passed on as a single
 * object.
 */
using Spine;

namespace Zenbenia.Unity.SpineUtil
{
    public class TrackEntryEvent
    {
        public TrackEntry           trackEntry;
        public Spine.Event          e;
        
        public TrackEntryEvent(TrackEntry te, Event ev)
        {
            trackEntry = te;
            e = ev;
        }
    }
}
