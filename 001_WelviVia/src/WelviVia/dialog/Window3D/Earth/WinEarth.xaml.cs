/*
 * Orbits the XAML camera around the world origin and zooms it along its look direction, driven by
 * mouse input. A left-button press stores a reference point; moves with the button held turn the
 * camera position about its up axis or a sideways axis and re-aim it at the origin. Each wheel
 * notch animates the position three units over 100 ms, and the finished animation is removed so
 * later direct assignments show.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace WelviVia.dialog.Window3D.Earth
{
    public partial class WinEarth : Window
    {
        /// <summary>
        /// Set on left-button press and after every move, so each move measures its distance from
        /// the previous move.
        /// </summary>
        private Point _mouseLastPosition;

        /// <summary>
        /// Number of zoom animations started and not yet completed.
        /// </summary>
        private int _pendingZoomAnimations;

        public WinEarth()
        {
            InitializeComponent();

            MouseMove += MainWindow_MouseMove;
            MouseLeftButtonDown += MainWindow_MouseLeftButtonDown;
            MouseWheel+= MainWindow_MouseWheel;
        }

        void MainWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double dd = 3;
            Point3D p = this.Camera.Position;
            Vector3D v = this.Camera.LookDirection;
            v.Normalize();
            v *= dd;

            // Only exact single-notch deltas move the camera; any other delta animates to the
            // unchanged position.
            if (e.Delta == 120)
            {
                // Zoom-in steps only if X keeps its sign: with p.X = 5 and v.X = −3 the product is
                // 10 and it moves; with p.X = 2 it is −2 and it stops.
                if (((p.X + v.X) * p.X) > 0)
                {
                    p = p + v;
                }
            }
            else if (e.Delta == -120)
            {
                p = p - v;
            }

            var animation = new System.Windows.Media.Animation.Point3DAnimation
            {
                BeginTime = TimeSpan.FromSeconds(0),
                Duration = TimeSpan.FromMilliseconds(100),
                To = p,
                From = Camera.Position,

            };
            animation.Completed += new EventHandler(PositionAnimation_Completed);
            _pendingZoomAnimations++;
            // Compose starts this step from the current animated value instead of cutting the
            // running one short.
            Camera.BeginAnimation(ProjectionCamera.PositionProperty, animation, System.Windows.Media.Animation.HandoffBehavior.Compose);

        }

        /// <summary>
        /// Reads the animated value, detaches the animation, then writes that value as the base
        /// value; otherwise the rotation handlers' assignments would stay hidden under the held
        /// animation.
        /// </summary>
        void PositionAnimation_Completed(object sender, EventArgs e)
        {
            if (--_pendingZoomAnimations > 0)
            {
                return;
            }
            Point3D lastPosition = Camera.Position;
            Camera.BeginAnimation(ProjectionCamera.PositionProperty, null);
            Camera.Position = lastPosition;
        }

        void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseLastPosition = e.GetPosition(this);
        }

        void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point position = e.GetPosition(this);
            if (!_mouseLastPosition.X.Equals(position.X))
            {
                // The angle is in degrees, so 50 pixels gives one degree.
                var angleDelta = 0.02 * Math.Abs(position.X - _mouseLastPosition.X);
                HorizontalTransform(_mouseLastPosition.X < position.X, angleDelta);
            }
            if (!_mouseLastPosition.Y.Equals(position.Y))
            {
                var angleDelta = 0.02 * Math.Abs(position.Y - _mouseLastPosition.Y);
                VerticalTransform(_mouseLastPosition.Y >= position.Y, angleDelta);
            }

            _mouseLastPosition = position;
            return;
        }

        private void VerticalTransform(bool upDown, double angleDeltaFactor)
        {
            // This axis is perpendicular to both the position and the up direction, so turning
            // about it tilts the camera over the globe.
            var x = Vector3D.CrossProduct(new Vector3D(Camera.Position.X, Camera.Position.Y, Camera.Position.Z), Camera.UpDirection);
            var rotater = new RotateTransform3D();
            var rotation = new AxisAngleRotation3D(x, angleDeltaFactor * (upDown ? -1 : 1));
            rotater.Rotation = rotation;
            var m = rotater.Value;
            var p = m.Transform(this.Camera.Position);
            this.Camera.Position = p;
            this.Camera.LookDirection = new Vector3D(-p.X, -p.Y, -p.Z);
            // Rebuilds up from the new look direction so it tilts with the camera.
            var newUpDirection = Vector3D.CrossProduct(this.Camera.LookDirection, x);
            newUpDirection.Normalize();
            this.Camera.UpDirection = newUpDirection;
        }

        private void HorizontalTransform(bool leftRight, double angleDeltaFactor)
        {
            // Up stays valid unchanged because the rotation axis is itself.
            var rotateAxis = this.Camera.UpDirection;
            var rotater = new RotateTransform3D();
            var rotation = new AxisAngleRotation3D(rotateAxis, angleDeltaFactor * (leftRight ? -1 : 1));
            rotater.Rotation = rotation;
            var m = rotater.Value;
            var p = m.Transform(this.Camera.Position);
            this.Camera.Position = p;
            this.Camera.LookDirection = new Vector3D(-p.X, -p.Y, -p.Z);
        }
    }
}
