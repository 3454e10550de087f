/*
 * Runs a slide-to-verify check. Pressing the slider starts a 100 ms timer and confines the pointer
 * to the background picture. Moving drags the slider and the floating piece together. Releasing
 * stops the timer, frees the pointer, tests alignment with the target, reports the tick-based time
 * and resets positions.
 */
using System;
using System.Windows.Forms;

namespace WelviVia.cwidget
{
    public partial class SlidePluzz : UserControl
    {
        bool isDragging = false;
        int currentX;
        Boolean successor = false; //滑动成功标志
        /// <summary>
        /// Starts at 1 and each tick adds one after formatting, so timetime trails by a tick: after
        /// three ticks, time is 4 and timetime is "0.3".
        /// </summary>
        double time = 1;
        string timetime;

        public SlidePluzz()
        {
            InitializeComponent();
        }

        private void pictureSlider_MouseDown(object sender, MouseEventArgs e)
        {
            timer1.Start();
            timer1.Interval = 100;
            isDragging = true;
            currentX = e.X;

            Cursor.Clip = pictureBkg.RectangleToScreen(pictureBkg.ClientRectangle);
        }

        private void pictureSlider_MouseUp(object sender, MouseEventArgs e)
        {
            timer1.Stop(); //马上取消定时器
            isDragging = false;
            successor = false;
            Screen[] screens = Screen.AllScreens;
            Cursor = new Cursor(Cursor.Current.Handle);
            // Success needs the floating piece within 3 pixels of the target, so a target at Left
            // 344 accepts any Left from 341 to 347.
            Cursor.Clip = SystemInformation.VirtualScreen;
            //判断结果，给出提示
            if (pictureFloat.Left <= pictureTarget.Left + 3 & pictureFloat.Left >= pictureTarget.Left - 3)
            {
                successor = true;  //滑动正确，成功滑过右侧拼图上方
                // A time of 20 or less means at most 19 ticks, about 1.9 seconds.
                if (time <= 20)
                { 
                    if (MessageBox.Show("太棒了！您只用时" + timetime + "秒！") == DialogResult.OK)
                    {  //用time来保存您提供的用时，重新开始
                        pictureSlider.Left = 13;
                        pictureFloat.Left = 11;
                        time = 1;
                    }
                }
                if (time > 20)
                {
                    if (MessageBox.Show("你好慢呀，竟然用了" + timetime + "秒！") == DialogResult.OK)
                    {  //用time来保存您提供的用时，重新开始
                        pictureSlider.Left = 13;
                        pictureFloat.Left = 11;
                        time = 1;
                    }
                }
            }
            if (successor == false)
            {  //滑动不正确，重新开始
                pictureSlider.Left = 13;
                pictureFloat.Left = 11;
                time = 1;
            }
        }

        private void pictureSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {  //由于滑块和上方随动块用了一个关联坐标，需要同时移动
                // e.X is relative to the moving slider, so e.X - currentX is the step since the
                // last event; both pictures take the same step and stay aligned.
                pictureSlider.Left = pictureSlider.Left + (e.X - currentX);
                pictureFloat.Left = pictureFloat.Left + (e.X - currentX);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            timetime = (time * 0.1).ToString(); ;
            time = time + 1;
        }
    }
}
