using System.Data;

namespace PelriRio.core
{
    /// <summary>
    /// Short forms of page building and preview evaluation (the current record, or a given one).
    /// </summary>
    public partial class LabelModel
    {
        public PelriRio.Bean.BeanPage BuildPage(bool useCPCL, BuildMode mode)
        {
            return BuildPage(useCPCL, mode, 0, 0, 0, 0);
        }

        public void Eval_preview()
        {
            Eval_preview(GetCurDataRow(), false, 0);
        }

        public void Eval_preview(DataRow dr)
        {
            Eval_preview(dr, false, 0);
        }
    }
}
