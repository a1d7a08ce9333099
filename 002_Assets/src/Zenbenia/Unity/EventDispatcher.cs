/*
 * Provides string-keyed event dispatch plus bookkeeping for the listeners an object has attached
 * to other dispatchers. EventDispatcher keeps a list of ListenQueue entries. On dispatch it calls
 * every entry whose type equals the event's type, in the order they were added. EventManager
 * records each subscription it makes as an EventListener, so one call can later detach all of them
 * from their targets. EventListener subscribes in its constructor and unsubscribes in Remove, and
 * both manager and dispatcher ignore calls once disposed.
 */
using System;
using System.Collections.Generic;

namespace Zenbenia.Unity
{
    /// <summary>
    /// Single registration held by EventDispatcher: the event type and the callback to run. Dispose
    /// only nulls both fields, and dispatch skips entries left with a null type or function.
    /// </summary>
    public class ListenQueue
    {
        public string type;
        public GEvent.EventFunction func;
        public ListenQueue(string type, GEvent.EventFunction func)
        {
            this.type = type;
            this.func = func;
        }

        public void Dispose()
        {
            type = null;
            func = null;
        }
    }

    public class EventListener
    {
        private IEventDispatcher _target;
        private string _type;
        private GEvent.EventFunction _listener;

        /// <summary>
        /// Subscribes to the target at construction, so creating an EventListener and registering
        /// it are one step; Remove is the matching undo.
        /// </summary>
        public EventListener(IEventDispatcher target, string type, GEvent.EventFunction listener)
        {
            _target = target;
            _type = type;
            _listener = listener;

            _target.addEventListener(_type, _listener);
        }
        public IEventDispatcher target
        {
            get { return _target; }
        }
        public string type
        {
            get { return _type; }
        }
        public GEvent.EventFunction listener
        {
            get { return _listener; }
        }
        /// <summary>
        /// Any exception from the target's removeEventListener is swallowed, and the fields then
        /// keep their values because the nulling comes after that call. After a successful Remove,
        /// a second call does nothing because _target is null.
        /// </summary>
        public void Remove()
        {
            try
            {
                if (_target != null)
                {
                    _target.removeEventListener(_type, _listener);
                }

                _target = null;
                _type = null;
                _listener = null;
            }
            catch
            {
            }
        }
    }

    public class EventManager
    {
        bool _isDisposed;
        List<EventListener> eventListenerList;


        /// <summary>
        /// A null target, type or listener, or a disposed manager, registers nothing. The same
        /// triple may be added more than once, and each copy is a separate subscription.
        /// </summary>
        public void AddEventListener(IEventDispatcher target, string type, GEvent.EventFunction listener)
        {
            if (_isDisposed || target == null || type == null || listener == null) { return; }

            if (eventListenerList == null) { eventListenerList = new List<EventListener>(); }
            eventListenerList.Add(new EventListener(target, type, listener));
        }


        /// <summary>
        /// Null entries in the array are skipped. Each remaining target gets its own EventListener,
        /// so a later removal by target detaches just that one.
        /// </summary>
        public void AddEventListenerToList(IEventDispatcher[] targetList, string type, GEvent.EventFunction listener)
        {
            if (_isDisposed || targetList == null || type == null || listener == null) { return; }

            if (eventListenerList == null) { eventListenerList = new List<EventListener>(); }
            foreach (IEventDispatcher target in targetList)
            {
                if (target == null) { continue; }

                AddEventListener(target, type, listener);
            }
        }

        public void RemoveEventListener(IEventDispatcher target)
        {
            if (!_isDisposed)
            {
                RemoveEventListener(target, null, null);
            }
        }

        public void RemoveEventListener(IEventDispatcher target, string type)
        {
            if (!_isDisposed)
            {
                RemoveEventListener(target, type, null);
            }
        }



        /// <summary>
        /// A null or empty type matches every type and a null listener matches every listener, so
        /// the shorter overloads remove all subscriptions on the target, or all of one type.
        /// Walking from the end lets RemoveAt drop entries without skipping the one that slides
        /// into the freed index. Null entries found along the way are pruned too.
        /// </summary>
        public void RemoveEventListener(IEventDispatcher target, string type, GEvent.EventFunction listener)
        {
            if (_isDisposed || target == null) { return; }
            if (eventListenerList == null) { eventListenerList = new List<EventListener>(); }

            for (int i = eventListenerList.Count - 1; i >= 0; i--)
            {

                var o = eventListenerList[i];

                if (o == null)
                {
                    eventListenerList.RemoveAt(i);
                    continue;
                }

                // Reference comparison of the interface values, so only subscriptions made on this
                // exact target object match.
                if (o.target != target) { continue; }
                if (type != null && type.Length > 0 && o.type != type) { continue; }
                if (listener != null && o.listener != listener) { continue; }

                o.Remove();

                eventListenerList.RemoveAt(i);

            }
        }

        /// <summary>
        /// Each EventListener detaches from its target before the list is dropped; the list is
        /// recreated lazily by the next add.
        /// </summary>
        public void RemoveAllEventListener()
        {
            if (_isDisposed) { return; }

            if (eventListenerList != null)
            {
                for (int i = eventListenerList.Count - 1; i >= 0; i--)
                {
                    var o = eventListenerList[i];
                    if (o != null)
                    {
                        o.Remove();
                    }
                }
                eventListenerList.Clear();
                eventListenerList = null;
            }
        }

        public void Dispose()
        {
            // Must run before the flag is set, because RemoveAllEventListener returns early once
            // _isDisposed is true.
            RemoveAllEventListener();
            _isDisposed = true;
        }
    }

    public class EventDispatcher : IEventDispatcher, IDisposable
    {
        /// <summary>
        /// Null until the first addEventListener and again after disposal, which is why every
        /// dispatch path checks it.
        /// </summary>
        List<ListenQueue> _listens;

        protected bool _isDisposed;

        /// <summary>
        /// When set, this is reported to listeners as the event's currentTarget instead of this
        /// dispatcher, so a wrapper can dispatch through this object under its own identity.
        /// </summary>
        public IEventDispatcher invoker;

        public void EnableEventManager()
        {
            if (_isDisposed) { return; }
        }

        /// <summary>
        /// Drops all listeners without announcing it. Dispose calls this after sending
        /// EVENT_DISPOSE, and a wrapper that already sent its own disposal event can call it
        /// directly.
        /// </summary>
        public virtual void DisposeNoEvent()
        {
            _isDisposed = true;


            if (_listens != null)
            {
                for (int i = _listens.Count - 1; i >= 0; i--)
                {
                    _listens[i].Dispose();
                }
                _listens.Clear();
            }
            _listens = null;
        }

        public void Dispose()
        {
            Dispose(null);
        }

        /// <summary>
        /// EVENT_DISPOSE is dispatched before the listener list is cleared, so subscribers still
        /// receive it; a second call returns at once.
        /// </summary>
        public virtual void Dispose(EventManager evtm = null)
        {
            if (_isDisposed)
            {
                return;
            }

            dispatchEvent(GEvent.EVENT_DISPOSE);

            DisposeNoEvent();
        }

        public void addEventListener(string type, GEvent.EventFunction func)
        {
            if (_isDisposed) { return; }

            if (func == null) { return; }

            if (_listens == null)
            {
                _listens = new List<ListenQueue>();
            }

            _listens.Add(new ListenQueue(type, func));
        }

        public void removeEventListener(string type)
        {
            removeEventListener(type, null);
        }

        /// <summary>
        /// A null func removes every entry of that type; otherwise only entries whose delegate
        /// equals func are removed. Reverse order keeps indices valid while removing.
        /// </summary>
        public void removeEventListener(string type, GEvent.EventFunction func)
        {
            if (_isDisposed) { return; }
            if (_listens == null) return;


            for (int i = _listens.Count - 1; i >= 0; i--)
            {
                var o = _listens[i];

                if (o != null && o.type == type)
                {
                    if (func == null || o.func == func)
                    {
                        _listens.RemoveAt(i);
                    }
                }
            }
        }

        public bool hasListener()
        {
            if (_listens == null || _listens.Count <= 0)
            {
                return false;
            }

            return true;
        }

        public void dispatchEvent(string sType)
        {
            if (_listens == null || _listens.Count <= 0)
            {
                return;
            }

            excuteDispatchEvent(new GEvent(sType));
        }

        public void dispatchEvent<T>(string sType, T v)
        {
            if (_listens == null || _listens.Count <= 0)
            {
                return;
            }

            excuteDispatchEvent(new GEvent<T>(sType, v));

        }

        public void dispatchEvent(GEvent evt)
        {

            if (_listens == null || _listens.Count <= 0)
            {
                return;
            }

            excuteDispatchEvent(evt);


        }

        /// <summary>
        /// Runs listeners from a copy of the list, so callbacks may add or remove listeners without
        /// disturbing this loop; such changes apply from the next dispatch. Propagation is checked
        /// after every entry, matching or not, so setting hasStopPropagation skips all later
        /// entries. The event is disposed at the end, clearing its type, target and value,
        /// including an event passed in by the caller, so listeners must copy anything they need
        /// rather than keep the GEvent.
        /// </summary>
        void excuteDispatchEvent(GEvent evt)
        {
            if (evt == null)
            {
                return;
            }

            if (_isDisposed)
            {
                return;
            }


            evt.currentTarget = (this.invoker == null) ? this : this.invoker;

            var ll = _listens.ToArray();
            int l = ll.Length;
            for (int i = 0; i < l; i++)
            {
                var o = ll[i];

                if (o == null || o.type == null || o.func == null) { continue; }

                if (o.type == evt.type)
                {
                    o.func(evt);
                }
                if (evt.hasStopPropagation)
                {
                    break;
                }
            }
            evt.Dispose();
        }
    }
}
