/*
 * Places a server's 2D visual in a 3D scene by drawing a CustomVieport2DVisual onto a small square
 * Viewport2DVisual3D. Clicks, double clicks and drops on the visual are re-raised as this class's
 * own events, with the model as sender. Most other public methods pass settings, results, colours
 * and edit state through to the visual. Move and Rotate only append to a Transform3DGroup and keep
 * a running position; ApplyTransform assigns that group to the 3D visual, and ClearTransform
 * starts a fresh group at the origin.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using ZennoTo.MonitoringManager._3DObjects;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using System.Collections;

namespace ZennoTo.MonitoringManager.Works
{
    /// <summary>
    /// 2Dモデルを管理するクラスです.
    /// </summary>
    class _2DModelControl
    {
        #region Const

        /// <summary>
        /// 座標軸の種類を定義しています.
        /// </summary>
        public enum RotateAxisType
        {
            /// <summary>X軸</summary>
            x,

            /// <summary>Y軸</summary>
            y,

            /// <summary>Z軸</summary>
            z
        }

        #endregion // 定数

        #region メンバ変数
        /// <summary>
        /// this.Visual : CustomVieport2DVisual
        /// </summary>
        private CustomVieport2DVisual m_customVieport2DVisual;

        /// <summary>
        /// 設定を開いた際の初期値設定状態を定義しています.
        /// </summary>
        private bool m_isEditedStatus;

        /// <summary>
        /// this.m_viewport2DVisual3D : Viewport2DVisual3D.
        /// </summary>
        private Viewport2DVisual3D m_viewport2DVisual3D = new Viewport2DVisual3D();

        /// <summary>
        /// this.m_transform : Transform3DGroup.
        /// </summary>
        private Transform3DGroup m_transform = new Transform3DGroup();

        /// <summary>
        /// m_point : Point3D.
        /// </summary>
        private Point3D m_point = new Point3D(0, 0, 0);

        #endregion

        #region プロパティ

        /// <summary>
        /// this.Name : string.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// this.ServerID : int.
        /// </summary>
        public int ServerID
        {
            get;
            set;
        }

        /// <summary>
        /// this.CircleNumber : int.
        /// </summary>
        public int CircleNumber
        {
            get;
            set;
        }

        /// <summary>
        /// this.Point : Point3D.
        /// </summary>
        public Point3D Point
        {
            // Point3D is a struct, so callers get a copy of the running position and cannot move
            // the model by changing it.
            get { return m_point; }
        }

        #endregion // プロパティ

        #region イベント

        /// <summary>
        /// モデルクリックイベントハンドラ定義.
        /// </summary>
        public delegate void ModelClickEventHandler(_2DModelControl model, MouseButtonEventArgs e);

        /// <summary>
        /// モデルクリックイベント.
        /// </summary>
        public event ModelClickEventHandler ModelClick;

        /// <summary>
        /// モデルダブルクリックイベントハンドラ定義.
        /// </summary>
        public delegate void ModelDoubleClickEventHandler(_2DModelControl model, MouseButtonEventArgs e);

        /// <summary>
        /// モデルダブルクリックイベント.
        /// </summary>
        public event ModelDoubleClickEventHandler ModelDoubleClick;

        /// <summary>
        /// SettindDropEventHandler.
        /// </summary>
        public delegate void SettindDropEventHandler(object sender, DragEventArgs e);

        /// <summary>
        /// ActionSettingDropped.
        /// </summary>
        public event SettindDropEventHandler ActionSettingDropped;

        #endregion

        /// <summary>
        /// 2Dモデルコントロールのインスタンスの初期化を行います。
        /// </summary>
        public _2DModelControl(MMTargetServer targetServer, MManagerServerPicture serverPicture)
        {
            //CustomVieport2DVisual Set.
            m_customVieport2DVisual = new CustomVieport2DVisual(targetServer, serverPicture);
            m_customVieport2DVisual.HorizontalAlignment = HorizontalAlignment.Left;
            m_customVieport2DVisual.VerticalAlignment = VerticalAlignment.Top;
            m_customVieport2DVisual.MouseLeftButtonDown += new MouseButtonEventHandler(visual_MouseLeftButtonDown);
            // Clicks on settingsContainer are wired to the same handler, so they also raise
            // ModelClick.
            m_customVieport2DVisual.settingsContainer.MouseLeftButtonDown += new MouseButtonEventHandler(visual_MouseLeftButtonDown);
            // Right-button presses also go to the left-button handler, so ModelClick fires for
            // either button; subscribers can tell them apart through e.ChangedButton.
            m_customVieport2DVisual.MouseRightButtonDown += new MouseButtonEventHandler(visual_MouseLeftButtonDown);
            m_customVieport2DVisual.MouseDoubleClick += new MouseButtonEventHandler(visual_MouseDoubleClick);
            m_customVieport2DVisual.Drop += new DragEventHandler(visual_Drop);
            m_viewport2DVisual3D.Visual = m_customVieport2DVisual;

            //CustomVieport2DVisual's Name Set.
            Name = targetServer.Name;
            // Name and ServerID are copied once here; UpdateProperty reloads the visual but does
            // not refresh them.
            ServerID = targetServer.ServerID;

            //サーバモデルのテクスチャのポジション設定.
            MeshGeometry3D mesh = new MeshGeometry3D();
            // Half-width of the quad: corners at plus or minus 0.12 give a square 0.24 units wide,
            // centred on the origin in the z = 0 plane.
            double size = 0.12;
            mesh.Positions.Add(new Point3D(-size, size, 0));
            mesh.Positions.Add(new Point3D(-size, -size, 0));
            mesh.Positions.Add(new Point3D(size, -size, 0));
            mesh.Positions.Add(new Point3D(size, size, 0));

            // Each texture coordinate pairs with the position at the same index, so the visual's
            // top-left (0,0) lands on the corner (-0.12, 0.12) and the image appears upright, not
            // mirrored.
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(1, 0));

            //ポジション情報を生成.
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);
            m_viewport2DVisual3D.Geometry = mesh;

            //カスタムビジュアルをセット.
            DiffuseMaterial m = new DiffuseMaterial();
            m.Brush = new SolidColorBrush(Colors.White);
            // Marking the material as the visual host makes the 2D visual its brush, so the white
            // brush is not what appears on the quad.
            Viewport2DVisual3D.SetIsVisualHostMaterial(m, true);
            m_viewport2DVisual3D.Material = m;

        }

        #region public

        /// <summary>
        /// サーバープロパティ画面のアイコンを更新する.
        /// </summary>
        public void UpdateServerImage(MManagerServerPicture serverPicture)
        {
            m_customVieport2DVisual.UpdatePictureInfo(serverPicture);
        }

        /// <summary>
        /// 2Dビジュアルの名前を設定する.
        /// </summary>
        public void Set2DVisualName(string name)
        {
            m_customVieport2DVisual.SetViewName(name);
        }

        /// <summary>
        /// カスタムビジュアルのプロパティを更新.
        /// </summary>
        public void UpdateProperty(MMTargetServer targetServer)
        {
            m_customVieport2DVisual.ReloadSettings(targetServer);
        }

        #endregion //public

        #region private

        #region イベント

        /// <summary>
        /// Drop.
        /// </summary>
        private void visual_Drop(object sender, DragEventArgs e)
        {
            // Passes this model as sender, not the element that received the drop, so subscribers
            // know which server was the target.
            if (this.ActionSettingDropped != null)
            {
                this.ActionSettingDropped.Invoke(this, e);
            }
        }

        /// <summary>
        /// モデルクリックイベント.
        /// </summary>
        private void visual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (this.ModelClick != null)
            {
                this.ModelClick.Invoke(this, e);
            }
        }

        /// <summary>
        /// モデルダブルクリックイベント.
        /// </summary>
        private void visual_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ModelDoubleClick != null)
            {
                this.ModelDoubleClick.Invoke(this, e);
            }
        }

        #endregion


        #region 3Dモデル移動

        #region 変形
        /// <summary>
        /// モデルを移動する.
        /// </summary>
        public void Move(double offsetX, double offsetY, double offsetZ)
        {
            // Translations accumulate: Move(1, 0, 0) then Move(0, 2, 0) adds two transforms and
            // leaves m_point at (1, 2, 0). The model moves on screen only once the group has been
            // assigned by ApplyTransform.
            TranslateTransform3D tForm = new TranslateTransform3D(offsetX, offsetY, offsetZ);
            m_transform.Children.Add(tForm);
            m_point.X += offsetX;
            m_point.Y += offsetY;
            m_point.Z += offsetZ;
        }

        /// <summary>
        /// モデルを移動する.
        /// </summary>
        public void Move(Vector3D vector)
        {
            // Works like the three-offset overload, taking the offsets from a vector.
            TranslateTransform3D tForm = new TranslateTransform3D(vector);
            m_transform.Children.Add(tForm);
            m_point.X += vector.X;
            m_point.Y += vector.Y;
            m_point.Z += vector.Z;
        }

        /// <summary>
        /// モデルを回転する.
        /// </summary>
        public void Rotate(RotateAxisType rotateAxis, double angle)
        {
            // The x axis is the fallback, so a value outside the three enum members rotates about
            // x.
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
            Rotate(axis, angle);
        }

        /// <summary>
        /// モデルを回転する.
        /// </summary>
        public void Rotate(Vector3D axis, double angle)
        {
            // Without a fixed centre, the rotation turns about the origin, so a model that has
            // already been moved swings around the origin instead of turning in place. No rotation
            // ever changes m_point.
            Rotate(axis, angle, false);
        }

        /// <summary>
        /// モデルを回転する.
        /// </summary>
        public void Rotate(Vector3D axis, double angle, bool isFixingCenter)
        {
            RotateTransform3D rotation = new RotateTransform3D();
            rotation.Rotation = new AxisAngleRotation3D(axis, angle);

            // 指定軸を中心に回転する場合、CenterX：0，CenterY：0，CenterZ：0 が指定され
            // 回転中心座標がずれてしまうので中心を考慮して回転させる
            if (isFixingCenter)
            {
                // Example: after Move(1, 0, 0), a 90 degree turn about y spins the quad in place
                // at (1, 0, 0); without these centres it would swing to (0, 0, -1).
                rotation.CenterX = m_point.X;
                rotation.CenterY = m_point.Y;
                rotation.CenterZ = m_point.Z;
            }

            // Children apply in the order they were added, so a rotation placed before a Move
            // gives a different result from one placed after it.
            m_transform.Children.Add(rotation);
        }

        /// <summary>
        /// 変形を実行する.
        /// </summary>
        public void ApplyTransform()
        {
            // Assigns the group object itself, so Move and Rotate calls made later on the same
            // group also reach the displayed model.
            m_viewport2DVisual3D.Transform = m_transform;
        }

        /// <summary>
        /// 変形をクリアする.
        /// </summary>
        public void ClearTransform()
        {
            // A new group replaces the old one and is assigned at once, dropping every earlier
            // move and rotation. m_point is reset so Point and fixed-centre rotations start again
            // from the origin.
            m_transform = new Transform3DGroup();
            ApplyTransform();

            m_point.X = 0;
            m_point.Y = 0;
            m_point.Z = 0;
        }

        #endregion // 変形

        /// <summary>
        /// アイコンを設定する.
        /// </summary>
        public void SetIcon()
        {
        }

        /// <summary>
        /// 指定のプロパティにアニメーションを登録する.
        /// </summary>
        public void Begin2DAnimation(DependencyProperty dp, System.Windows.Media.Animation.AnimationTimeline animation)
        {
            // The animation runs on the 3D visual, not on the 2D content, so dp must belong to
            // Viewport2DVisual3D. Passing null for animation removes an existing animation of dp.
            m_viewport2DVisual3D.BeginAnimation(dp, animation);
        }

        #endregion // 3Dモデル移動


        /// <summary>
        /// Viewportを返す.
        /// </summary>
        public Viewport2DVisual3D GetViewport2DVisual3D()
        {
            // Returns the single instance built in the constructor, which already holds the
            // visual, mesh, material and any applied transform.
            return m_viewport2DVisual3D;
        }

        /// <summary>
        /// ActionSettingControlsを追加する.
        /// </summary>
        public void AddNewSetting(MMAction action)
        {
            // AddNewSetting, DeleteActionSetting, UpdateResult, StopAnimation and
            // SetBackgroundColor pass their arguments straight to the custom visual.
            m_customVieport2DVisual.AddNewSetting(action);
        }

        /// <summary>
        /// ActionSettingControlsを除去する.
        /// </summary>
        public void DeleteActionSetting(MMAction action)
        {
            m_customVieport2DVisual.DeleteSetting(action);
        }

        /// <summary>
        /// 動作の結果をサーバに反映する.
        /// </summary>
        public void UpdateResult(ArrayList resultList, ResultGeneral updateResult)
        {
            m_customVieport2DVisual.UpdateActionResult(resultList, updateResult);
        }

        /// <summary>
        /// アニメーションを停止する.
        /// </summary>
        public void StopAnimation()
        {
            m_customVieport2DVisual.StopOutBorderAnimation();
        }

        /// <summary>
        /// サーバの背景色を指定する.
        /// </summary>
        public void SetBackgroundColor(int colorNumber)
        {
            m_customVieport2DVisual.SetBackgroundColor(colorNumber);
        }

        /// <summary>
        /// 返却された設定に値があるか.
        /// </summary>
        public bool GetIsEditedProperty()
        {
            // Returns false until SetEditedStatus is called, since that is the only place the flag
            // is written.
            return m_isEditedStatus;
        }

        /// <summary>
        /// 返却された設定に値を入れる.
        /// </summary>
        public void SetEditedStatus(bool isEdited)
        {
            m_isEditedStatus = isEdited;
            // Stores the flag here and also passes it to the visual, so GetIsEditedProperty and
            // the visual stay in agreement.
            m_customVieport2DVisual.SetEditedStatus(isEdited);
        }
        #endregion // private
    }
}
