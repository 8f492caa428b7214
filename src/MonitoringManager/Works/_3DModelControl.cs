/*
 * A 3D element that wraps one model for a server. The model is either a connection mesh with its
 * own gradient material, or a Model3DGroup taken from the window resources. Move, Scale and Rotate
 * append transforms to a private Transform3DGroup. That group becomes the element's Transform only
 * when ApplyTransform runs, while ClearTransform swaps in an empty group and applies it.
 * Connection models are also registered under the element's Name in the window so they can be
 * found by that name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace ZennoTo.MonitoringManager.Works
{
    internal class _3DModelControl : UIElement3D
    {
        private Window m_window;

        public string Name { get; private set; }
        /// <summary>
        /// Set only for connection models; other models keep 0.
        /// </summary>
        public int ServerID { get; private set; }

        /// <summary>
        /// Children are added in call order, and the group composes them in that order, so Move
        /// then Rotate differs from Rotate then Move.
        /// </summary>
        private Transform3DGroup m_transform = new Transform3DGroup();
        public Storyboard MovingStoryboard { get; set; }

        public enum RotateAxisType { x, y, z};

        public _3DModelControl(Window window, string resourceKey, int serverID)
        {
            this.m_window = window;

            this.MovingStoryboard = null;

            #region Connection
            // Example: server 5 with "ActiveConnection" takes this branch and is named
            // "Server5ActiveConnection".
            if (resourceKey.EndsWith("Connection"))
            {
                this.Name = string.Format("Server{0}{1}", serverID, resourceKey);
                this.ServerID = serverID;

                LinearGradientBrush brush = new LinearGradientBrush();
                // The active connection's gradient runs top to bottom; every other connection key
                // runs bottom to top.
                if (resourceKey == "ActiveConnection")
                {
                    brush.StartPoint = new Point(0, 0);
                    brush.EndPoint = new Point(0, 1);
                }
                else
                {
                    brush.StartPoint = new Point(0, 1);
                    brush.EndPoint = new Point(0, 0);
                }
                brush.Opacity = 1;
                // All five stops are transparent, so the mesh renders invisible as built; only
                // changing the stop colors makes it show.
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.00));
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.25));
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.50));
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.75));
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.00));

                // The as cast yields null if the resource is not a MeshGeometry3D.
                MeshGeometry3D mesh = window.Resources["connectionMesh"] as MeshGeometry3D;
                DiffuseMaterial material = new DiffuseMaterial();
                material.Brush = brush;

                GeometryModel3D model = new GeometryModel3D(mesh, material);

                this.Visual3DModel = model;

                // RegisterName throws if the name is already registered, so building a control
                // again for the same server and key first drops the old registration.
                if (window.FindName(this.Name) != null)
                {
                    window.UnregisterName(this.Name);
                }
                window.RegisterName(this.Name, model);
            }
            #endregion
            #region Others
            else
            {
                this.Name = string.Format("Server{0}{1}", serverID, resourceKey);
                // These models are neither registered by name nor given a ServerID.
                this.Visual3DModel = window.Resources[resourceKey] as Model3DGroup;
            }
            #endregion
        }

        public void Move(double offsetX, double offsetY, double offsetZ)
        {
            TranslateTransform3D trans3D = new TranslateTransform3D(offsetX, offsetY, offsetZ);
            m_transform.Children.Add(trans3D);
        }

        public void Move(Vector3D vector)
        {
            TranslateTransform3D trans3D = new TranslateTransform3D(vector);
            m_transform.Children.Add(trans3D);
        }

        public void Scale(double offsetX, double offsetY, double offsetZ)
        {
            ScaleTransform3D scale3D = new ScaleTransform3D(offsetX, offsetY, offsetZ);
            m_transform.Children.Add(scale3D);
        }

        public void Scale(Vector3D vector)
        {
            ScaleTransform3D scale3D = new ScaleTransform3D(vector);
            m_transform.Children.Add(scale3D);
        }

        public void Rotate(RotateAxisType rotateAxis, double angle)
        {
            RotateTransform3D rotate3D = new RotateTransform3D();

            // The switch covers all three enum values; the initial x axis only holds for a value
            // outside them.
            Vector3D axis = new Vector3D(1, 0, 0);
            switch (rotateAxis)
            {
                case RotateAxisType.x:
                    axis = new Vector3D(1, 0, 0);
                    break;

                case RotateAxisType.y:
                    axis = new Vector3D(0, 1, 0);
                    break;

                case RotateAxisType.z:
                    axis = new Vector3D(0, 0, 1);
                    break;
            }
            // AxisAngleRotation3D takes the angle in degrees.
            rotate3D.Rotation = new AxisAngleRotation3D(axis, angle);

            m_transform.Children.Add(rotate3D);
        }

        public void ApplyTransform()
        {
            this.Transform = m_transform;
        }

        public void ClearTransform()
        {
            // A new group is created and assigned rather than cleared, so transforms added
            // afterwards start from none.
            m_transform = new Transform3DGroup();
            ApplyTransform();
        }

        public Model3D GetVisualModel()
        {
            return this.Visual3DModel;
        }
    }
}
