using System;
using System.Windows.Forms;
using WelviVia.gl;
using WelviVia.pkg;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.form.PkgMng
{
    /// <summary>
    /// 编辑实体的一个前置条件(两组键值)，确定后保存到云端
    /// </summary>
    public class FrmPkgCondition : Form
    {
        private readonly BeanPkgEntityCondition m_condition;
        private readonly TextBox[] m_texts = new TextBox[4];

        public FrmPkgCondition(BeanPkgEntityCondition condition)
        {
            m_condition = condition;
            Text = "前置条件";
            Width = 320;
            Height = 230;
            StartPosition = FormStartPosition.CenterParent;
            string[] titles = { "键1", "值1", "键2", "值2" };
            string[] values = { condition.Key1, condition.Value1, condition.Key2, condition.Value2 };
            for (int i = 0; i < 4; i++)
            {
                Controls.Add(new Label { Text = titles[i], Left = 10, Top = 12 + i * 30, Width = 50 });
                m_texts[i] = new TextBox { Text = values[i], Left = 70, Top = 10 + i * 30, Width = 220 };
                Controls.Add(m_texts[i]);
            }
            Button ok = new Button { Text = "确定", Left = 130, Top = 135, Width = 75 };
            ok.Click += BtnOK_Click;
            Button cancel = new Button { Text = "取消", Left = 215, Top = 135, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            m_condition.Key1 = m_texts[0].Text;
            m_condition.Value1 = m_texts[1].Text;
            m_condition.Key2 = m_texts[2].Text;
            m_condition.Value2 = m_texts[3].Text;
            BRAVATIXHttpArgs httpArgs = new BRAVATIXHttpArgs();
            httpArgs.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            httpArgs.Put("entityId", m_condition.EntityID);
            httpArgs.Put("editType", "1");
            httpArgs.Put("id", m_condition.ID);
            httpArgs.Put("key1", m_condition.Key1);
            httpArgs.Put("value1", m_condition.Value1);
            httpArgs.Put("key2", m_condition.Key2);
            httpArgs.Put("value2", m_condition.Value2);
            if (HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgentity/save", httpArgs) != null)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
