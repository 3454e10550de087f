using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WelviVia.cloud;
using PelriRio.net;

namespace WelviVia.view
{
    /// <summary>
    /// 云端模板列表的一项：标题(Tag 为 BeanFile)，点击看详情，下载到本地模板目录
    /// </summary>
    public class ViewItemTemplete : UserControl
    {
        public delegate void OnTemplateCallback();
        public delegate void OnTemplateCallbackWithOneArg(string id);

        public OnTemplateCallback onItemDnlded;
        public OnTemplateCallbackWithOneArg onItemClicked;

        public Label Title = new Label { Left = 4, Top = 8, Width = 260, Cursor = Cursors.Hand };
        public PictureBox picOpen = new PictureBox { Left = 270, Top = 4, Width = 24, Height = 24 };
        public PictureBox picUp = new PictureBox { Left = 298, Top = 4, Width = 24, Height = 24 };
        public Button picDown = new Button { Left = 326, Top = 4, Width = 60, Height = 24, Text = "下载" };

        private readonly Form m_parent;

        public ViewItemTemplete(Form parent)
        {
            m_parent = parent;
            Width = 400;
            Height = 32;
            Controls.AddRange(new Control[] { Title, picOpen, picUp, picDown });
            Title.Click += (s, e) => onItemClicked?.Invoke((Title.Tag as BeanFile)?.FileId);
            picDown.Click += PicDown_Click;
        }

        private void PicDown_Click(object sender, EventArgs e)
        {
            BeanFile bean = Title.Tag as BeanFile;
            if (bean == null || string.IsNullOrEmpty(bean.url))
                return;
            new Thread(() =>
            {
                string localDir = Path.Combine(Application.StartupPath, "templetes", bean.Category ?? "");
                Directory.CreateDirectory(localDir);
                string name = string.IsNullOrEmpty(bean.FilePath) ? bean.FileId : bean.FilePath.Replace('+', '_').Replace('/', '_').Replace('\\', '_');
                if (HttpSyncUtils.DnldFileFromUrl(Path.Combine(localDir, name + ".xlsd"), bean.url))
                {
                    if (onItemDnlded != null)
                        m_parent.Invoke(new MethodInvoker(() => onItemDnlded()));
                }
                else
                {
                    MessageBox.Show("模板文件下载失败...");
                }
            }).Start();
        }
    }

    /// <summary>
    /// 本地模板图片的一项：图片和名称
    /// </summary>
    public class imageView : UserControl
    {
        public PictureBox Image = new PictureBox { Left = 4, Top = 4, Width = 192, Height = 150, SizeMode = PictureBoxSizeMode.Zoom, Cursor = Cursors.Hand };
        public Label Title = new Label { Left = 4, Top = 158, Width = 192, TextAlign = ContentAlignment.MiddleCenter };
        public Action refresh;

        public imageView()
        {
            Width = 200;
            Height = 182;
            Controls.Add(Image);
            Controls.Add(Title);
        }
    }
}
