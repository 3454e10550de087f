namespace PelriRio.draws
{
    /// <summary>
    /// 文本排版：自动调整字号(m_adjust)，以及单行文本的行信息
    /// </summary>
    internal partial class DrawsText
    {
        /// <summary>
        /// m_adjust=1 时缩小字号直到文字放进 width x height；m_adjust=2 时横向拉伸各行充满宽度
        /// </summary>
        private void JustifyFontSize(float width, float height, float fsize, float space)
        {
            int ret = CalcTextSize(width, height, fsize, space, textMode);
            if (m_adjust == 1)
            {
                while ((ret == 2 || m_realWidth > width || m_realHeight > height) && fsize > MINPERMITFONTSIZE)
                {
                    fsize = fsize > MINPERMITFONTSIZE + 1 ? fsize - 1 : MINPERMITFONTSIZE;
                    ret = CalcTextSize(width, height, fsize, space, textMode);
                }
            }
            else if (m_adjust == 2 && !vertical)
            {
                foreach (LineInfo li in m_lineinfos)
                {
                    if (li.linewidth > 0)
                    {
                        li.horzScale *= width / li.linewidth;
                        li.linewidth = width;
                    }
                }
                m_realWidth = width;
            }
        }

        /// <summary>
        /// 从 start 起的所有词排成一行, 按 align(0左 1中 2右 3分散 4充满) 定位
        /// </summary>
        private LineInfo GetSingleLineData(int start, int maxw, float dist, int align)
        {
            var li = new LineInfo();
            var italicAdd = (vertical || fontItalic == 0) ? 0 : GetTextWidth(m_paint) * 3f / 15f;
            float tw = 0;
            int charnum = 0, drawn = 0;
            for (int i = start; i < m_textarr.Count; i++)
            {
                var w = m_textarr[i];
                charnum++;
                if (w.type == Utils.WordType.NEWLINE) continue;
                float awidth = w.type == Utils.WordType.SPACE ? GetTextWidth(m_paint) / 2 : m_paint.MeasureText(w.wstr);
                if (align != 4) awidth *= cellScale;
                tw += (drawn == 0 ? 0 : dist) + awidth;
                drawn++;
            }
            tw += italicAdd;
            li.charstart = start;
            li.charnum = charnum;
            li.realnum = charnum;
            li.gapChar = dist;
            li.horzScale = cellScale;
            li.vertScale = 1f;
            li.linewidth = tw;
            if (m_autoWidth) return li;
            if (align == 4)
            {
                if (tw > 0) li.horzScale = maxw / tw;
                li.linewidth = maxw;
            }
            else if (tw < maxw)
            {
                switch (align)
                {
                    case 1: li.posX = (maxw - tw) / 2; break;
                    case 2: li.posX = maxw - tw; break;
                    case 3: if (drawn > 1) li.gapChar = dist + (maxw - tw) / (drawn - 1); break;
                }
                li.linewidth = align == 3 ? maxw : li.posX + tw;
            }
            return li;
        }
    }
}
