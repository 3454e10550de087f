/*
 * A text box that shows its Hint in light grey when it loses focus while empty, and clears the
 * hint when it gains focus. The hasText flag records whether Text holds real input or the hint,
 * and PureText reads through that flag so the hint is reported as an empty string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelviVia.cwidget
{
    class KMTextBoxWithHint : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// 提示文本
        /// </summary>
        [Description("提示")]
        [Category("自定义")]
        public string Hint { get; set; }
        /// <summary>
        /// 输入文本
        /// </summary>
        [Description("提示文本")]
        [Category("自定义")]
        public string PureText { get { if (hasText) return Text; else return "";}set { Text = value; hasText = !string.IsNullOrEmpty(value); } }

        /// <summary>
        /// Updated only on Leave or through PureText, so text typed or set through Text counts only
        /// after focus leaves.
        /// </summary>
        bool hasText;
        /// <summary>
        /// 主构造方法
        /// </summary>
        public KMTextBoxWithHint() : base()
        {
            // No hint is shown until the first focus loss, so the box starts blank.
            hasText = false;
            this.Enter += new EventHandler(Textbox_Enter);
            this.Leave += new EventHandler(Textbox_Leave);
        }
        void Textbox_Enter(object sender, EventArgs e)
        {
            // Only the hint is cleared; real input stays for editing.
            if (!hasText) Text = "";
            ForeColor = Color.Black;
        }
        void Textbox_Leave(object sender, EventArgs e)
        {
            if (Text != "")
            {
                hasText = true;
                return;
            }
            Text = Hint;
            ForeColor = Color.LightGray;
            hasText = false;
            
        }
    }
}
