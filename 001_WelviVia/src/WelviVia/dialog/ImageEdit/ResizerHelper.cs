/*
 * Keeps one selection rectangle on a WinForms control in static state shared by all callers,
 * driven through two mouse modes. In drawing mode a left press sets an anchor, moves with the
 * button held stretch the box from it, and the release switches to edit mode. In edit mode,
 * hovering picks a side, corner or middle zone and cursor. A press then snapshots the normalized
 * corners, and moves either drag that side or corner against the fixed opposite one or shift the
 * whole box by the offset stored at the press. Each change is drawn as a red outline after a
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace WelviVia.dialog.ImageEdit
{
    /// <summary>
    /// All state is static, so the constructor only fills the shared range, pen size and control
    /// and switches to drawing mode. Callers then work through the static methods, and constructing
    /// a second instance replaces those shared values.
    /// </summary>
    public class ResizerHelper
    {
        // 起始点
        private static Point startPoint = Point.Empty;
        // 终止点
        private static Point endPoint = Point.Empty;
        
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="maxwidth">最大范围宽度</param>
        /// <param name="maxheight">最大范围高度</param>
        /// <param name="size">绘制的画笔大小</param>
        /// <param name="pic">绘制的载体控件</param>
        public ResizerHelper(int maxwidth, int maxheight, int size, Control pic)
        {
            MaxWidth = maxwidth;
            MaxHeight = maxheight;
            PenSize = size;
            ControlPic = pic;
            IsDrawing = true;
        }

        /// <summary>
        /// Changes only the bounds used by later point assignments; points already stored are not
        /// rechecked against the new range.
        /// </summary>
        public void SetMaxRange(int mw, int mh)
        {
            MaxWidth = mw;
            MaxHeight = mh;
        }
        
        // 允许绘制的最大宽度
        private static int MaxWidth { get; set; }
        // 允许绘制的最大高度
        private static int MaxHeight { get; set; }

        /// <summary>
        /// 起始点
        /// </summary>
        public static Point StartPoint
        {
            get => startPoint;
            set
            {
                // Each axis is accepted only within 0..MaxWidth (or 0..MaxHeight) inclusive, and a
                // rejected axis keeps its old value; with MaxWidth 300, setting (350, 20) on a
                // start of (40, 10) yields (40, 20).
                if (value.X > -1 && value.X < MaxWidth + 1)
                {
                    startPoint.X = value.X;
                }
                
                if (value.Y > -1 && value.Y < MaxHeight + 1)
                {
                    startPoint.Y = value.Y;
                }
            }
        }
        
        /// <summary>
        /// 终止点
        /// </summary>
        public static Point EndPoint
        {
            get => endPoint;
            set
            {
                // Same per-axis rejection as StartPoint, so a drag past the control edge leaves
                // that coordinate at its last accepted position.
                if (value.X > -1 && value.X < MaxWidth + 1)
                {
                    endPoint.X = value.X;
                }
                
                if (value.Y > -1 && value.Y < MaxHeight + 1)
                {
                    endPoint.Y = value.Y;
                }
            }
        }
        
        // 固定起始点
        private static Point FixedStartPoint { get; set; }
        
        // 固定终止点 
        private static Point FixedEndPoint { get; set; }
        
        // 移动距离
        private static Dictionary<int, int> _distance;
        /// <summary>
        /// Holds the pointer offset from the rectangle's top-left, recorded at a whole-box press:
        /// the key is the X offset and the value the Y offset. It is created on first access and
        /// emptied on edit-mode release and on Reset.
        /// </summary>
        private static Dictionary<int, int> Distance
        {
            get
            {
                if (_distance == null)
                {
                    _distance = new Dictionary<int, int>();
                }
                return _distance;
            }
            set => _distance = value;
        }
        
        // 载体控件
        private static Control ControlPic { get; set; }
        
        // 绘制的画笔大小
        private static int PenSize { get; set; }
        
        // 光标样式
        private static CursorStyleEnum CursorStyle { get; set; }
        
        // 是否允许绘制
        private static bool IsDrawing { get; set; }
        
        /// <summary>
        /// Mouse方法->Mouse左键按下时，设置起始/最终点
        /// </summary>
        /// <param name="point"></param>
        public static void MouseDown(Point point)
        {
            // Every entry point returns early until a constructor has supplied the control.
            if (ControlPic == null)
            {
                return;
            }

            if (IsDrawing)
            {
                // Drawing mode: the press position becomes both the visible start and the anchor
                // that PointMoveBySW stretches from while the button is held.
                ControlPic.Cursor = Cursors.Cross;
                StartPoint = point;
                FixedStartPoint = point;
            }else{
                // Edit mode: snapshot the current rectangle as normalized top-left and
                // bottom-right corners, which every move routine treats as the sides that stay
                // put.
                SetFixedPoint();
                if (CursorStyle != CursorStyleEnum.Middle)
                {
                    // A side or corner press applies the move at once, so the outline reflects the
                    // press position before any movement.
                    SetPointByCursor(point);
                    DrawRectangle();
                }else{
                    // Whole-box press: store how far the pointer sits from the top-left so
                    // PointMoveByMiddle can keep that offset; with top-left (10,10) and a press at
                    // (30,20) the entry is 20 → 10.
                    var x = point.X - FixedStartPoint.X;
                    var y = point.Y - FixedStartPoint.Y;
                    Distance.Add(x, y);
                }
            }
        }

        /// <summary>
        /// Mouse方法->Mouse移动时，更新起始/最终点或光标样式
        /// </summary>
        /// <param name="point"></param>
        public static void MouseMove(Point point)
        {
            if (ControlPic == null)
            {
                return;
            }
            
            // Control.MouseButtons is the live button state. With the left button held, drawing
            // mode stretches from the press anchor and edit mode applies the zone chosen while
            // hovering. With no left button only the cursor zone is recomputed, which is how a
            // zone gets picked before the next press.
            if (IsDrawing && Control.MouseButtons == MouseButtons.Left)
            {
                PointMoveBySW(point);
                DrawRectangle();
            }else if (!IsDrawing && Control.MouseButtons == MouseButtons.Left)
            {
                SetPointByCursor(point);
                DrawRectangle();
            }
            else{
                SetCursorStyle(point);
            }
        }

        /// <summary>
        /// Mouse方法->Mouse左键弹起时，完成绘制
        /// </summary>
        public static void MouseUp(Point point)
        {
            if (ControlPic == null)
            {
                return;
            }

            // A release with no end point means no drag happened. StartPoint is set back to Empty,
            // which passes the range check as (0,0), and the mode does not change.
            if (EndPoint.IsEmpty)
            {
                StartPoint = Point.Empty;
                ControlPic.Cursor = Cursors.Arrow;
                return;
            }
            if (IsDrawing)
            {
                // The first completed drag ends drawing mode, so later presses edit this rectangle
                // instead of starting a new one until Reset.
                IsDrawing = false;
                FixedStartPoint = Point.Empty;
            }
            else
            {
                // Ending an edit drops the snapshot and the stored offset so the next press
                // records fresh ones.
                SetFixedPoint(true);
                Distance.Clear();
            }
            
            GC.Collect();
        }

        /// <summary>
        /// 返回矩形的宽度
        /// </summary>
        /// <returns></returns>
        public static int GetRectangleWidth()
        {
            // During a whole-box move the size comes from the press-time snapshot.
            // PointMoveByMiddle sets StartPoint before computing EndPoint, and the live points at
            // that moment would pair the new start with the old end.
            if (!IsDrawing && CursorStyle == CursorStyleEnum.Middle)
            {
                if (!FixedStartPoint.IsEmpty)
                {
                    if (!FixedEndPoint.IsEmpty)
                    {
                        return Math.Abs(FixedEndPoint.X - FixedStartPoint.X);
                    }
                }
            }

            return Math.Abs(EndPoint.X - StartPoint.X);
        }
        
        /// <summary>
        /// 返回矩形的高度
        /// </summary>
        /// <returns></returns>
        public static int GetRectangleHeight()
        {
            // Same snapshot rule as GetRectangleWidth, applied to the Y axis.
            if (!IsDrawing && CursorStyle == CursorStyleEnum.Middle)
            {
                if (!FixedStartPoint.IsEmpty)
                {
                    if (!FixedEndPoint.IsEmpty)
                    {
                        return Math.Abs(FixedEndPoint.Y - FixedStartPoint.Y);
                    }
                }
            }
            
            return Math.Abs(EndPoint.Y - StartPoint.Y);
        }

        /// <summary>
        /// 根据鼠标样式来设置起点、终点的位置
        /// </summary>
        /// <param name="point"></param>
        private static void SetPointByCursor(Point point)
        {
            // Dispatches on the zone chosen by SetCursorStyle; Arrow or any other unlisted value
            // falls through to a whole-box move.
            switch (CursorStyle)
            {
                case CursorStyleEnum.Up:
                    PointMoveByUp(point);
                    break;
                case CursorStyleEnum.Down:
                    PointMoveByDown(point);
                    break;
                case CursorStyleEnum.Left:
                    PointMoveByLeft(point);
                    break;
                case CursorStyleEnum.Right:
                    PointMoveByRight(point);
                    break;
                case CursorStyleEnum.NE:
                    PointMoveByNE(point);
                    break;
                case CursorStyleEnum.NW:
                    PointMoveByNW(point);
                    break;
                case CursorStyleEnum.SW:
                    PointMoveBySW(point);
                    break;
                case CursorStyleEnum.SE:
                    PointMoveBySE(point);
                    break;
                case CursorStyleEnum.Middle:
                default:
                    PointMoveByMiddle(point);
                    break;
            }
        }

        // 以上边为中心移动
        private static void PointMoveByUp(Point point)
        {
            // Dragging the top edge: while above the fixed bottom the pointer's Y becomes the top;
            // below it the box flips so the old bottom becomes the top. With fixed
            // (10,10)-(110,60) and pointer Y 80, the result is (10,60)-(110,80).
            if (point.Y > FixedEndPoint.Y)
            {
                StartPoint = new Point(FixedStartPoint.X, FixedEndPoint.Y);
                EndPoint = new Point(FixedEndPoint.X, point.Y);
            }
            else
            {
                StartPoint = new Point(FixedStartPoint.X, point.Y);
                EndPoint = FixedEndPoint;
            }
        }
        
        // 以下边为中心移动
        private static void PointMoveByDown(Point point)
        {
            // Mirror of the top-edge case: the fixed top stays and the pointer's Y is the bottom,
            // flipping when the pointer rises above the fixed top.
            if (point.Y < FixedStartPoint.Y)
            {
                StartPoint = new Point(FixedStartPoint.X, point.Y);
                EndPoint = new Point(FixedEndPoint.X, FixedStartPoint.Y);
            }
            else
            {
                StartPoint = FixedStartPoint;
                EndPoint = new Point(FixedEndPoint.X, point.Y);
            }
        }
        
        // 以左边为中心移动
        private static void PointMoveByLeft(Point point)
        {
            // Horizontal form of the same rule: the fixed right side stays, and passing it turns
            // the old right side into the left edge.
            if (point.X > FixedEndPoint.X)
            {
                StartPoint = new Point(FixedEndPoint.X, FixedStartPoint.Y);
                EndPoint = new Point(point.X, FixedEndPoint.Y);
            }
            else
            {
                StartPoint = new Point(point.X, FixedStartPoint.Y);
                EndPoint = FixedEndPoint;
            }
        }
        
        // 以右边为中心移动
        private static void PointMoveByRight(Point point)
        {
            // The fixed left side stays; moving left of it makes the pointer X the left edge and
            // the old left the right edge.
            if (point.X < FixedStartPoint.X)
            {
                StartPoint = new Point(point.X, FixedStartPoint.Y);
                EndPoint = new Point(FixedStartPoint.X, FixedEndPoint.Y);
            }else{
                StartPoint = FixedStartPoint;
                EndPoint = new Point(point.X, FixedEndPoint.Y);
            }
        }

        // 以NE正方向为中心移动
        private static void PointMoveByNE(Point point)
        {
            // The fixed bottom-right corner is the anchor and the pointer is the opposite corner.
            // Each branch picks the pointer's quadrant and reorders coordinates so StartPoint
            // stays top-left; with anchor (110,60) and pointer (150,20), the result is
            // (110,20)-(150,60).
            if (point.X < FixedEndPoint.X && point.Y > FixedEndPoint.Y)
            {
                StartPoint = new Point(point.X, FixedEndPoint.Y);
                EndPoint = new Point(FixedEndPoint.X, point.Y);
            }else if (point.X > FixedEndPoint.X && point.Y < FixedEndPoint.Y)
            {
                StartPoint = new Point(FixedEndPoint.X, point.Y);
                EndPoint = new Point(point.X, FixedEndPoint.Y);
            }else if (point.X > FixedEndPoint.X && point.Y > FixedEndPoint.Y)
            {
                StartPoint = FixedEndPoint;
                EndPoint = point;
            }else{
                StartPoint = point;
                EndPoint = FixedEndPoint;
            }
        }
        
        // 以NW正方向为中心移动
        private static void PointMoveByNW(Point point)
        {
            // Anchor is the fixed bottom-left corner (FixedStartPoint.X, FixedEndPoint.Y). The
            // branches cover the pointer's quadrant around it, and the final one is the unflipped
            // case with the pointer above and to the right.
            if (point.X > FixedStartPoint.X && point.Y > FixedEndPoint.Y)
            {
                StartPoint = new Point(FixedStartPoint.X, FixedEndPoint.Y);
                EndPoint = point;
            }else if (point.X < FixedStartPoint.X && point.Y < FixedEndPoint.Y)
            {
                StartPoint = point;
                EndPoint = new Point(FixedStartPoint.X, FixedEndPoint.Y);
            }else if (point.X < FixedStartPoint.X && point.Y > FixedEndPoint.Y)
            {
                StartPoint = new Point(point.X, FixedEndPoint.Y);
                EndPoint = new Point(FixedStartPoint.X, point.Y);
            }else{
                StartPoint = new Point(FixedStartPoint.X, point.Y);
                EndPoint = new Point(point.X, FixedEndPoint.Y);
            }
        }
        
        // 以SW正方向为中心移动
        private static void PointMoveBySW(Point point)
        {
            // Anchor is FixedStartPoint, the top-left, which in drawing mode is the press
            // position. With anchor (50,50) and pointer (20,80) the pointer is left and below,
            // giving (20,50)-(50,80); a pointer on the anchor's row or column falls to the last
            // branch.
            if (point.X > FixedStartPoint.X && point.Y < FixedStartPoint.Y)
            {
                StartPoint = new Point(FixedStartPoint.X, point.Y);
                EndPoint = new Point(point.X, FixedStartPoint.Y);
            }else if (point.X < FixedStartPoint.X && point.Y > FixedStartPoint.Y)
            {
                StartPoint = new Point(point.X, FixedStartPoint.Y);
                EndPoint = new Point(FixedStartPoint.X, point.Y);
            }else if (point.X < FixedStartPoint.X && point.Y < FixedStartPoint.Y)
            {
                StartPoint = point;
                EndPoint = FixedStartPoint;
            }else{
                StartPoint = FixedStartPoint;
                EndPoint = point;
            }
        }
        
        // 以SE正方向为中心移动
        private static void PointMoveBySE(Point point)
        {
            // Anchor is the fixed top-right corner (FixedEndPoint.X, FixedStartPoint.Y), with the
            // same quadrant reordering as the other corner moves.
            if (point.X < FixedEndPoint.X && point.Y < FixedStartPoint.Y)
            {
                StartPoint = point;
                EndPoint = new Point(FixedEndPoint.X, FixedStartPoint.Y);
            }else if (point.X > FixedEndPoint.X && point.Y > FixedStartPoint.Y)
            {
                StartPoint = new Point(FixedEndPoint.X, FixedStartPoint.Y);
                EndPoint = point;
            }else if (point.X > FixedEndPoint.X && point.Y < FixedStartPoint.Y)
            {
                StartPoint = new Point(FixedEndPoint.X, point.Y);
                EndPoint = new Point(point.X, FixedStartPoint.Y);
            }else{
                StartPoint = new Point(point.X, FixedStartPoint.Y);
                EndPoint = new Point(FixedEndPoint.X, point.Y);
            }
        }
        
        // 整体移动
        private static void PointMoveByMiddle(Point point)
        {
            // Reads the offset stored by MouseDown; the dictionary is emptied on each edit-mode
            // release, so its first entry comes from the current press.
            var firstPoint = Distance.FirstOrDefault().Key;// 第一次的X值
            
            int x = point.X - firstPoint;
            int y = point.Y - Distance[firstPoint];
            
            // An axis whose new position would put the box below 0 or past the maximum keeps the
            // current StartPoint coordinate, so the box stops at that edge while the other axis
            // still follows. Example: offset 20 → 10, size 100x50, MaxWidth 300; pointer (80,50)
            // gives top-left (60,40) and end (160,90).
            if (x < 0 || x + GetRectangleWidth() > MaxWidth)
            {
                x = StartPoint.X;
            }

            if (y < 0 || y + GetRectangleHeight() > MaxHeight)
            {
                y = StartPoint.Y;
            }
            
            StartPoint = new Point(x, y);
            EndPoint = new Point(x + GetRectangleWidth(), y + GetRectangleHeight());
        }

        /// <summary>
        /// 设置固定的起始/终止点
        /// </summary>
        /// <param name="isEmpty">是否置空 true->置空 false->设置固定值</param>
        private static void SetFixedPoint(bool isEmpty = false)
        {
            // Normalizing with Min and Max lets the snapshot be taken whichever corners StartPoint
            // and EndPoint currently hold.
            if (isEmpty)
            {
                FixedStartPoint = Point.Empty;
                FixedEndPoint = Point.Empty;
            }
            else
            {
                FixedStartPoint = new Point(Math.Min(StartPoint.X, EndPoint.X), Math.Min(StartPoint.Y, EndPoint.Y));
                FixedEndPoint = new Point(Math.Max(StartPoint.X, EndPoint.X), Math.Max(StartPoint.Y, EndPoint.Y));
            }
        }

        /// <summary>
        /// 绘制矩形
        /// </summary>
        private static void DrawRectangle()
        {
            // Nothing is drawn while a drawing drag has not yet produced an end point.
            if (EndPoint.IsEmpty && IsDrawing)
            {
                return;
            }
            using (var pen = new Pen(Color.Red))
            {
                pen.Width = PenSize;
                using (var graphics = ControlPic.CreateGraphics())
                {
                    // The refresh repaints the control and wipes the previous outline before the
                    // new one is drawn. The outline goes onto a CreateGraphics surface, so any
                    // later repaint of the control erases it as well.
                    DrawRefresh();
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.DrawRectangle(pen, StartPoint.X, StartPoint.Y, GetRectangleWidth(), GetRectangleHeight());
                }
            }
        }

        /// <summary>
        /// 绘制完成后，刷新并清除上一个矩形
        /// </summary>
        private static void DrawRefresh()
        {
            ControlPic.Refresh();
        }

        /// <summary>
        /// 设置鼠标的样式
        /// </summary>
        /// <param name="point"></param>
        private static void SetCursorStyle(Point point)
        {
            if (IsDrawing)
            {
                return;
            }

            // Zones are tested in order. First come the four sides, strictly beyond one edge but
            // within the span of the other axis, then the four corner regions at or beyond both
            // edges. Everything left, including the interior and the border lines, becomes Middle.
            // The top-left region is labelled NE, top-right NW, bottom-right SW and bottom-left
            // SE, matching the anchors the move routines use.
            if (StartPoint.IsEmpty && EndPoint.IsEmpty)
            {
                ControlPic.Cursor = Cursors.Arrow;
                CursorStyle = CursorStyleEnum.Arrow;
            }else if (point.X > StartPoint.X && point.X < EndPoint.X && point.Y < StartPoint.Y)
            {
                ControlPic.Cursor = Cursors.SizeNS;
                CursorStyle = CursorStyleEnum.Up;
            }
            else if (point.X > StartPoint.X && point.X < EndPoint.X &&
                     point.Y > EndPoint.Y)
            {
                ControlPic.Cursor = Cursors.SizeNS;
                CursorStyle = CursorStyleEnum.Down;
            }
            else if (point.Y > StartPoint.Y && point.Y < EndPoint.Y &&
                     point.X < StartPoint.X)
            {
                ControlPic.Cursor = Cursors.SizeWE;
                CursorStyle = CursorStyleEnum.Left;
            }
            else if (point.Y > StartPoint.Y && point.Y < EndPoint.Y &&
                     point.X > EndPoint.X)
            {
                ControlPic.Cursor = Cursors.SizeWE;
                CursorStyle = CursorStyleEnum.Right;
            }//边
            else if (point.X <= StartPoint.X && point.Y <= StartPoint.Y) {
                ControlPic.Cursor = Cursors.SizeNWSE;
                CursorStyle = CursorStyleEnum.NE;
            }
            else if (point.X >= EndPoint.X && point.Y <= StartPoint.Y) {
                ControlPic.Cursor = Cursors.SizeNESW;
                CursorStyle = CursorStyleEnum.NW;
            }
            else if (point.X >= EndPoint.X && point.Y >= EndPoint.Y) {
                ControlPic.Cursor = Cursors.SizeNWSE;
                CursorStyle = CursorStyleEnum.SW;
            }
            else if (point.X <= StartPoint.X && point.Y >= EndPoint.Y) {
                ControlPic.Cursor = Cursors.SizeNESW;
                CursorStyle = CursorStyleEnum.SE;
            }//角
            else{
                ControlPic.Cursor = Cursors.SizeAll;
                CursorStyle = CursorStyleEnum.Middle;
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public static void Reset()
        {
            // Returns to drawing mode with empty points. They pass the range check as (0,0), so
            // EndPoint.IsEmpty holds again and DrawRectangle stays idle until the next drag.
            DrawRefresh();
            IsDrawing = true;
            SetFixedPoint(true);
            Distance.Clear();
            StartPoint = Point.Empty;
            EndPoint = Point.Empty;
            if (ControlPic != null)
            {
                ControlPic.Cursor = Cursors.Arrow;
            }
            CursorStyle = CursorStyleEnum.Arrow;
            GC.Collect();
        }
    }
}
