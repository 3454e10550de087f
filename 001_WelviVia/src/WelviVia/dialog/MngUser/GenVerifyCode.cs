using System;
using System.Drawing;
using PelriRio.Utils;

namespace WelviVia.form.MngUser
{
    /// <summary>
    /// 本地图片验证码: CreateCode 生成 Code, CreateValidateImage 画出验证图
    /// </summary>
    public class GenVerifyCode
    {
        private const string CHARS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly Random m_rd = new Random();

        public string Code { get; private set; }

        public void CreateCode()
        {
            var code = new char[4];
            lock (m_rd)
            {
                for (var i = 0; i < code.Length; i++)
                {
                    code[i] = CHARS[m_rd.Next(CHARS.Length)];
                }
            }
            Code = new string(code);
        }

        public Bitmap CreateValidateImage(string code)
        {
            return BRAVATIXBitmap.BuildRandomPic(code);
        }
    }
}
