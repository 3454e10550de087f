using System.Windows.Forms;

namespace WelviVia.form
{
    /// <summary>
    /// 以 XML 文本编辑标签的数据集: 上方为数据名称, 下方为 XML 内容, 确定/取消
    /// </summary>
    public class FrmEditXml : Form
    {
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox txtXml = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, WordWrap = false };

        public FrmEditXml()
        {
            Text = "XML";
            Width = 640;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            Button btnOk = new Button { Text = "确定", DialogResult = DialogResult.OK };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOk);
            Controls.Add(txtXml);
            Controls.Add(txtName);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public string xmlName => txtName.Text.Trim();

        public string xmlData
        {
            get => txtXml.Text;
            set => txtXml.Text = value;
        }
    }
}
