/*
 * Abstract callback set through which a print flow reports printer state, progress, flow-control
 * results, finished pages, errors and printer responses; each method receives the BRAVATIXPrintFlow
 * that raised the event, and OnProgressFinishAll returns a bool to it.
 */
using PelriRio.Print.Flow;

namespace PelriRio.Print
{
	public abstract class CPrintCallback
	{
		//update the overall status of the printer
		public abstract void OnPrinterStatus(BRAVATIXPrintFlow pBase, PrinterState status, object obj);

		//progress
		public abstract void OnPrintProgress(BRAVATIXPrintFlow pBase, PrintProgress progress, object obj);

		//运行平滑状态fwd backwd 
		// rate是实时回调，pause/forward是操作结果暂停向前
		public abstract void OnPrintFlowctrl(BRAVATIXPrintFlow pBase, PrintFlowctrl flowctrl, object obj);

		//只有一页都打印好的时候调用
		public abstract bool OnProgressFinishAll(BRAVATIXPrintFlow pBase, bool bForce);

		public abstract void OnProgressFinishPage(BRAVATIXPrintFlow pBase, int pageid);


		//printerr, connectFailed
		public abstract void OnPrintError(BRAVATIXPrintFlow pBase, string msg);

		public abstract void OnPrintRespond(BRAVATIXPrintFlow pBase, int rid, string msg);
	}
}
