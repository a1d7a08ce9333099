// Stand-in for NGUI's EventDelegate (NGUI/Scripts/Internal/EventDelegate.cs):
// a callback remembered with its target and method name, executed by NGUI's event lists
// (UIButton.onClick, UITweener.onFinished). As NGUI serializes it, a delegate on a behaviour is its target
// and method name (a copy made by Instantiate calls the copy's method); a raw delegate is not serialized.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	Callback mCachedCallback;
	bool mRawDelegate = false;

	/// <summary>Whether the delegate is removed from its list after it has run once.</summary>
	public bool oneShot = false;

	public MonoBehaviour target { get { return mTarget; } }

	public string methodName { get { return mMethodName; } }

	public EventDelegate () { }

	public EventDelegate (Callback call) { Set(call); }

	public EventDelegate (MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	void Set (Callback call)
	{
		if (call == null) return;
		mCachedCallback = call;
		mTarget = call.Target as MonoBehaviour;

		if (ReferenceEquals(mTarget, null))
		{
			// A static method or a lambda on a non-behaviour: NGUI keeps the raw delegate.
			mRawDelegate = true;
			mMethodName = null;
		}
		else
		{
			mRawDelegate = false;
			mMethodName = call.Method.Name;
		}
	}

	/// <summary>Run the callback. A delegate whose target behaviour was destroyed does nothing.</summary>
	public bool Execute ()
	{
		if (mCachedCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			// As NGUI's Cache(): the target's parameterless method of that name, looked up through the base types.
			System.Reflection.MethodInfo m = null;
			for (System.Type t = mTarget.GetType(); m == null && t != null; t = t.BaseType)
				m = t.GetMethod(mMethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (m != null) mCachedCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, m);
		}
		if (mCachedCallback == null) return false;
		if (!mRawDelegate && mTarget == null) return false;
		mCachedCallback();
		return true;
	}

	/// <summary>Execute every delegate of the list, removing the one-shot ones (as NGUI does).</summary>
	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;

		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];

			if (del != null)
			{
				del.Execute();

				if (i >= list.Count) break;
				if (list[i] != del) continue;

				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public override string ToString ()
	{
		if (mTarget != null) return mTarget.GetType() + "/" + mMethodName;
		return mRawDelegate ? "[delegate]" : null;
	}
}
