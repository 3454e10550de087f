using System.Data;

namespace PelriRio.core
{
    /// <summary>
    /// Short forms of page building and preview evaluation that the print preview calls.
    /// </summary>
    public partial class LabelModel
    {
        public PelriRio.Bean.BeanPage BuildPage(bool useCPCL, BuildMode mode)
        {
            return BuildPage(useCPCL, mode, 0, 0, 0, 0);
        }

        public void Eval_preview(DataRow dr)
        {
            Eval_preview(dr, false, 0);
        }
    }
}
