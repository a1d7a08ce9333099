/*
 * Defines the dispatcher contract and the event object passed to listeners. GEvent carries a type
 * string, the dispatching object and a stop flag. GEvent<T> adds a boxed payload that listeners
 * read back with a type check, getting the default value on a mismatch.
 */
using System;

namespace Zenbenia.Unity
{

    public interface IEventDispatcher
    {
        void Dispose(EventManager evtm = null);
        void addEventListener(string type, GEvent.EventFunction func);
        void removeEventListener(string type);
        void removeEventListener(string type, GEvent.EventFunction func);
        bool hasListener();
        void dispatchEvent(string sType);
        void dispatchEvent(GEvent evt);
    }

    public class GEvent
    {
        /// <summary> EVENT TYPE </summary>
        public string type;

        /// <summary> EVENT INVOKE OBJECT </summary>
        public IEventDispatcher currentTarget;

        /// <summary>
        /// Checked by the dispatcher after each listener; setting it true stops delivery to every
        /// listener later in the list.
        /// </summary>
        public bool hasStopPropagation;

        public const string EVENT_DISPOSE = "OnDispose";

        public const string EVENT_CLOSE = "OnClose";


        public delegate void EventFunction(GEvent evt);

        public GEvent(string s_type)
        {
            type = s_type;
        }
        /// <summary>
        /// Returns default, which is null for reference types, when currentTarget is missing or not
        /// of the requested type, rather than throwing.
        /// </summary>
        public TARGET_TYPE GetTarget<TARGET_TYPE>()
        {
            return (currentTarget is TARGET_TYPE) ? (TARGET_TYPE)currentTarget : default(TARGET_TYPE);
        }

        public virtual VALUE_TYPE GetValue<VALUE_TYPE>()
        {
            return default(VALUE_TYPE);

        }

        public virtual void Dispose()
        {
            currentTarget = null;
            type = null;
        }

        /// <summary>
        /// Disposes the object that dispatched the event, then forgets it.
        /// </summary>
        public void DisposeCurrentTarget()
        {
            if (currentTarget != null)
            {

                currentTarget.Dispose(null);

            }
            currentTarget = null;
        }

    }
    public class GEvent<T> : GEvent
    {
        protected System.Object _obj_value;

        public GEvent(string s_type, T v)
            : base(s_type)
        {
            type = s_type;
            value = v;
        }
        public T value
        {
            // Because of the type check, a null payload or one set to a non-T value reads as
            // default(T).
            get { return (_obj_value is T) ? (T)_obj_value : default(T); }

            set { _obj_value = value; }
        }

        /// <summary>
        /// Reads the payload as any type it actually is: a GEvent&lt;Vector2&gt; returns its vector
        /// from GetValue&lt;Vector2&gt;() or GetValue&lt;object&gt;(), but default from
        /// GetValue&lt;string&gt;().
        /// </summary>
        public override VALUE_TYPE GetValue<VALUE_TYPE>()
        {
            return (_obj_value is VALUE_TYPE) ? (VALUE_TYPE)_obj_value : default(VALUE_TYPE);
        }

        public override void Dispose()
        {
            base.Dispose();
            value = default(T);
        }

    }
}
