// Stand-in for the Unity engine: AsyncOperation, completed by the frame loop.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		internal int dueFrame;

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		internal virtual void Complete()
		{
			m_Progress = 1f;
			m_IsDone = true;
		}
	}
}
