/*
 * The millimetre ruler beside the label editor's canvas. The editor tells it the view scale and
 * the label position shown at the view's origin (SetZoomPos, SetHomePos) and the pixel span of the
 * current selection (SetSelectPos); the ruler draws a tick per millimetre, a number every ten, and
 * marks the selection span.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.cwidget
{
    public class KMWpfRuler : FrameworkElement
    {
        public LOrientation Orientation { get; set; } = LOrientation.Horizontal_LR;

        float m_scale = 1f;
        float m_home = 0f;
        bool m_showSel = false;
        int m_selPos, m_selLen;

        bool IsVertical => Orientation == LOrientation.Vertical_TB || Orientation == LOrientation.Vertical_BT;

        public void SetZoomPos(float scale, float home)
        {
            m_scale = scale;
            m_home = home;
            InvalidateVisual();
        }

        public void SetHomePos(float home)
        {
            m_home = home;
            InvalidateVisual();
        }

        public void SetSelectPos(bool show, int pos, int len)
        {
            m_showSel = show;
            m_selPos = pos;
            m_selLen = len;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double len = IsVertical ? ActualHeight : ActualWidth;
            double thick = IsVertical ? ActualWidth : ActualHeight;
            dc.DrawRectangle(new SolidColorBrush(BRAVATIXConfig.ToMediaColor(BRAVATIXConfig.kmcolorRulerBkg)), null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (m_showSel)
            {
                Rect sel = IsVertical ? new Rect(0, m_selPos, thick, Math.Max(0, m_selLen)) : new Rect(m_selPos, 0, Math.Max(0, m_selLen), thick);
                dc.DrawRectangle(Brushes.LightSkyBlue, null, sel);
            }

            Brush fore = new SolidColorBrush(BRAVATIXConfig.ToMediaColor(BRAVATIXConfig.kmcolorRuler));
            Pen pen = new Pen(fore, 1);
            double pxmm = UnitConvert.MM2Px(1) * m_scale;
            if (pxmm <= 0)
            {
                return;
            }
            // Every millimetre for a wide enough scale, else every 5 or 10.
            int step = pxmm >= 4 ? 1 : pxmm >= 1 ? 5 : 10;
            int first = (int)Math.Floor(m_home / step) * step;
            for (int mm = first; ; mm += step)
            {
                double p = (mm - m_home) * pxmm;
                if (p > len)
                {
                    break;
                }
                double tick = mm % 10 == 0 ? thick * 0.6 : mm % 5 == 0 ? thick * 0.4 : thick * 0.25;
                if (IsVertical)
                {
                    dc.DrawLine(pen, new Point(thick - tick, p), new Point(thick, p));
                }
                else
                {
                    dc.DrawLine(pen, new Point(p, thick - tick), new Point(p, thick));
                }
                if (mm % 10 == 0)
                {
                    FormattedText ft = new FormattedText(mm.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        new Typeface("Arial"), 9, fore, 1.0);
                    dc.DrawText(ft, IsVertical ? new Point(1, p + 1) : new Point(p + 2, 0));
                }
            }
        }
    }
}
