using System.Threading;

namespace PelriRio.Utils
{
	public class BRAVATIXTask
	{
		public static void Sleep(int time)
		{
			Thread.Sleep(time);
		}

	}//BRAVATIXTask
}
