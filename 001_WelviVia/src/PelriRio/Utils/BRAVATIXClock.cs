using System.Diagnostics;

namespace PelriRio.Utils
{
	/// <summary>
	/// 计时：Step 返回距上次 Step(或开始)的毫秒数
	/// </summary>
	public class BRAVATIXClock
	{
		private readonly Stopwatch m_watch = Stopwatch.StartNew();

		public long Step()
		{
			long ms = m_watch.ElapsedMilliseconds;
			m_watch.Restart();
			return ms;
		}

		public void Restart()
		{
			m_watch.Restart();
		}
	}
}
