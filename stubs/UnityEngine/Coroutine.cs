// Stand-in for the Unity engine (UnityEngine): Coroutine and the yield instructions a coroutine waits on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal MonoBehaviour m_Owner;
		internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal bool m_WaitInEnd;
		internal float m_WaitUntil;
		internal bool m_Done;
		internal Coroutine() { }
	}

	/// <summary>
	/// Unlike Unity's, these yield classes do not derive from YieldInstruction.
	/// </summary>
	public sealed class WaitForSeconds
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }

	public class AsyncOperation
	{
		internal bool m_Done;
		public bool isDone { get { return m_Done; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}
}
