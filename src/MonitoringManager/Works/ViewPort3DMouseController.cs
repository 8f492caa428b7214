/*
 * Turns left-button drags on a WPF Grid into eased camera rotations, and wheel turns into
 * field-of-view zoom. Attach must run before any mouse input or InitializeCameraAngle, because it
 * supplies the grid, camera and two rotations the other methods use. Button down captures the
 * mouse, records the start point and starts a 20 ms timer, and mouse moves update the current
 * point. Each tick turns the angles by a share of the remaining gap and pulls the start point 15%
 * toward the current point, so motion eases out. Once the gap is under 2 pixels the timer stops
 * and MoveCameraComplete is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ZennoTo.MonitoringManager.Works
{
    internal class ViewPort3DMouseController
    {
        private Grid m_Grid;
        private Point m_mouseStart;
        private Point m_mouseNow;

        private PerspectiveCamera m_targetCamera;
        private AxisAngleRotation3D m_targetCameraAngleRotationZ;
        private AxisAngleRotation3D m_targetCameraAngleRotationX;
        
        private Point3D m_defaultCameraPosition;

        /// <summary>
        /// Drives the easing; the constructor sets its 20 ms interval and tick handler.
        /// </summary>
        DispatcherTimer m_intervalTimer = new DispatcherTimer();
        public delegate void MoveCameraCompletedEventHandler(double changedAngle);
        /// <summary>
        /// Raised from the tick that ends a drag's easing, with an angle in degrees taken from the
        /// camera's X position.
        /// </summary>
        public event MoveCameraCompletedEventHandler MoveCameraComplete;

        /// <summary>
        /// These flags gate only which rotation RotateChanged writes; RotateAxisZ and RotateAxisX
        /// still accumulate.
        /// </summary>
        public bool IsMoveZ { get; set; }
        public bool IsMoveX { get; set; }
        public bool IsMoving { get; private set; }
        
        public double RotateAxisZ { get; private set; }
        public double RotateAxisX { get; private set; }

        public ViewPort3DMouseController(Point3D defaultCameraPosition) {
            this.m_defaultCameraPosition = defaultCameraPosition;

            m_intervalTimer.Interval = TimeSpan.FromMilliseconds(20);
            m_intervalTimer.Tick += IntervalTimerTick;

            this.IsMoveZ = true;
            this.IsMoveX = true;
            this.IsMoving = false;
        }

        public void SetDefaultCameraPosition(Point3D defaultCameraPosition) {
            this.m_defaultCameraPosition = defaultCameraPosition;
        }

        private void IntervalTimerTick(object sender, EventArgs e) {
            // Example: with the mouse 100 px right of the start point, the Z angle drops by 100 ×
            // 0.15 / 2.2 ≈ 6.8 degrees this tick. The start point then moves 15 px closer, so the
            // next change is 85% of this one.
            RotateAxisZ -= (m_mouseNow.X - m_mouseStart.X) * 0.15 / 2.2;
            RotateAxisX -= (m_mouseNow.Y - m_mouseStart.Y) * 0.15 / 2.2;

            RotateChanged();

            m_mouseStart.X += (m_mouseNow.X - m_mouseStart.X) * 0.15;
            m_mouseStart.Y += (m_mouseNow.Y - m_mouseStart.Y) * 0.15;
            // Both axes must be within 2 pixels before easing ends; until then each tick keeps
            // IsMoving true.
            if (Math.Abs(m_mouseNow.X - m_mouseStart.X) < 2 && Math.Abs(m_mouseNow.Y - m_mouseStart.Y) < 2)
            {
                StopTimer();

                // Example: camera X of 0.7 gives Acos(0.5), that is 60 degrees after conversion;
                // an X beyond ±1.4 makes Acos return NaN.
                double changedAngle = Math.Acos(this.m_targetCamera.Position.X / 1.4);
                // Equals, unlike ==, returns true for NaN, so an out-of-range position reports 0.
                if (changedAngle.Equals(double.NaN)) changedAngle = 0;
                else changedAngle = changedAngle * (180 / Math.PI);
                MoveCameraComplete(changedAngle);

                this.IsMoving = false;
            }
            else
            {
                this.IsMoving = true;
            }
        }

        private void RotateChanged() {
            if (this.IsMoveZ) m_targetCameraAngleRotationZ.Angle = this.RotateAxisZ;
            if (this.IsMoveX)
            {
                m_targetCameraAngleRotationX.Axis = new Vector3D(1, 0, 0);

                // The clamp is written back into RotateAxisX, so dragging past ±40 does not build
                // up extra angle that would have to be undone.
                if (this.RotateAxisX >= 40)
                {
                    this.RotateAxisX = 40;
                }
                else if (this.RotateAxisX <= -40)
                {
                    this.RotateAxisX = -40;
                }
                // The clamped value is shown too, so a drag past the limit still reaches it.
                m_targetCameraAngleRotationX.Angle = this.RotateAxisX;
            }
        }

        /// <summary>
        /// Sets the Z angle directly; RotateChanged also reapplies the current X angle.
        /// </summary>
        public void SetEditedAngle(double angle) {
            this.RotateAxisZ = angle;
            RotateChanged();
        }

        /// <summary>
        /// Only button and wheel handlers are attached here; MouseMove is added per drag and
        /// removed on button up.
        /// </summary>
        public void Attach(Grid grid, PerspectiveCamera camera, AxisAngleRotation3D rotationZ, AxisAngleRotation3D rotationX)
        {
            this.m_Grid = grid;
            m_Grid.MouseLeftButtonDown += MouseLeftButtonDownHandler;
            m_Grid.MouseLeftButtonUp += MouseLeftButtonUpHandler;
            m_Grid.MouseWheel += MouseWheelHandler;
            this.m_targetCamera = camera;
            this.m_targetCameraAngleRotationZ = rotationZ;
            this.m_targetCameraAngleRotationX = rotationX;
        }

        public void Detach()
        {
            m_Grid.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
            m_Grid.MouseLeftButtonUp -= MouseLeftButtonUpHandler;
            m_Grid.MouseWheel -= MouseWheelHandler;
        }

        private void StartTimer()
        {
            if (!m_intervalTimer.IsEnabled)
            {
                m_intervalTimer.Start();
            }
        }

        private void StopTimer()
        {
            if (m_intervalTimer.IsEnabled)
            {
                m_intervalTimer.Stop();
            }
        }

        public void InitializeCameraAngle(int circleCount)
        {
            InitializeCameraAngle(circleCount, circleCount);
        }

        /// <summary>
        /// Example: 3 circles with target 1 give a field of view of 120 − 2 × 25 − 10 = 60. The
        /// one-argument overload passes the count as target, giving 120 up to 2 circles and 110
        /// from 3.
        /// </summary>
        public void InitializeCameraAngle(int circleCount, int targetCircleNumber)
        {
            this.m_targetCamera.Position = m_defaultCameraPosition;

            double zValue = 0;
            // Zero or negative counts take the first branch, like a single circle.
            if (circleCount <= 1) { zValue = -0.2; }
            else if (circleCount == 2) { zValue = -0.1; }
            else { zValue = -0.05; }
            this.m_targetCamera.LookDirection = new Vector3D(0, 0.3, zValue);

            this.m_targetCamera.FieldOfView = 120 - ((circleCount - targetCircleNumber) * 25) - (circleCount >= 3 ? 10 : 0);
            this.m_targetCameraAngleRotationX.Angle = 0;
            this.m_targetCameraAngleRotationZ.Angle = 0;

            // Clearing both points and angles keeps a tick from applying a gap or angle left over
            // from an earlier drag.
            this.m_mouseNow = new Point(0, 0);
            this.m_mouseStart = new Point(0, 0);
            this.RotateAxisZ = 0;
            this.RotateAxisX = 0;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            // Restarts easing if it stopped while the button is still held and the mouse moves
            // again.
            StartTimer();
            m_mouseNow = e.GetPosition(m_Grid);
        }

        private void MouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            bool isDoubleClick = false;
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                isDoubleClick = true;
            }

            // The second press of a double click does not capture the mouse or restart the drag.
            if (isDoubleClick) return;

            m_Grid.CaptureMouse();
            m_mouseStart = e.GetPosition(m_Grid);
            m_mouseNow = m_mouseStart;

            // Stop then Start restarts the interval, even if the timer was still easing a previous
            // drag.
            m_intervalTimer.Stop();
            m_intervalTimer.Start();

            // Removing first keeps the handler from being attached twice when presses repeat.
            m_Grid.MouseMove -= MouseMoveHandler;
            m_Grid.MouseMove += MouseMoveHandler;
        }

        private void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            m_Grid.ReleaseMouseCapture();
            m_Grid.MouseMove -= MouseMoveHandler;
        }

        private void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            // Example: one wheel notch forward (Delta 120) gives −12 and narrows the view. Integer
            // division turns a Delta under 10 into 0. The result is kept within 40 to 170.
            int deltaValue = e.Delta / 10 * (-1);

            double currentFOV = m_targetCamera.FieldOfView;
            if (currentFOV + deltaValue <= 40)
            {
                m_targetCamera.FieldOfView = 40;
            }
            else if (currentFOV + deltaValue >= 170)
            {
                m_targetCamera.FieldOfView = 170;
            }
            else
            {
                m_targetCamera.FieldOfView = m_targetCamera.FieldOfView + deltaValue;
            }
        }

        private void MouseDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            /* Ignored */
        }
    }
}
