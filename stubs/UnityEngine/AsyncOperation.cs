// Stand-in for the Unity engine: AsyncOperation, completed by the frame loop.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal int dueFrame;

		public bool isDone { get { return m_IsDone; } }

		internal virtual void Complete()
		{
			m_IsDone = true;
		}
	}
}
