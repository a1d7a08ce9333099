// Stand-in for Unity's engine API: UnityEngine.MonoBehaviour, the base of scripts. The player
// loop (UnityHost) calls Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy on it;
// it runs coroutines and Invoke'd methods.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        /// <summary>True between OnEnable and OnDisable.</summary>
        internal bool _onEnabled;

        // ---- coroutines ----------------------------------------------------------------

        /// <summary>Starts the routine and runs it at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine logs an error and gives null in this stub, unlike Unity, which throws
            // a NullReferenceException.
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null (" + name + ")");
                return null;
            }
            if ((object)_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return UnityHost.StartCoroutine(this, routine);
        }

        /// <summary>Starts the IEnumerator-returning method of that name (public or not).</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            IEnumerator routine = ScriptMethods.CallForRoutine(this, methodName);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started (" + name + ")");
                return null;
            }
            Coroutine c = StartCoroutine(routine);
            if (c != null) c._methodName = methodName;
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            UnityHost.StopCoroutines(this, c => c == routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            UnityHost.StopCoroutines(this, c => c._routine == routine);
        }

        public void StopCoroutine(string methodName)
        {
            UnityHost.StopCoroutines(this, c => c._methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            UnityHost.StopCoroutines(this, c => true);
        }

        // ---- Invoke --------------------------------------------------------------------

        public void Invoke(string methodName, float time)
        {
            UnityHost.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            UnityHost.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            UnityHost.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            UnityHost.CancelInvokes(this, methodName);
        }

        public bool IsInvoking()
        {
            return UnityHost.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return UnityHost.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
