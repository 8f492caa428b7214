/*
 * Draws a copy of a dragged image above an element and moves it by the offsets a caller sets. The
 * constructor builds one rectangle filled with a brush of the image; setting LeftOffset or
 * TopOffset stores the value and asks the adorner layer to update, so WPF calls
 * GetDesiredTransform again and shifts the rectangle. Offsets set before the adorner is in a layer
 * are only stored until it is added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZennoTo.MonitoringManager.Works.Bots
{
    /// <summary>
    /// ドラッグ中のイメージをマウスの位置に描画するアドーナーです.
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        /// <summary>描画する矩形</summary>
        private Rectangle m_child;

        /// <summary>左からの位置</summary>
        private double m_leftOffset;

        /// <summary>上からの位置</summary>
        private double m_topOffset;

        /// <summary>
        /// ドラッグしているイメージを、指定した不透明度で描画します.
        /// </summary>
        /// <param name="adornedElement">ドラッグの範囲</param>
        /// <param name="adornment">ドラッグしているイメージ</param>
        /// <param name="useVisualBrush">true: 見た目どおりに描画、false: イメージのSourceを描画</param>
        /// <param name="opacity">不透明度</param>
        public DragDropAdorner(FrameworkElement adornedElement, Image adornment, bool useVisualBrush, double opacity)
            : base(adornedElement)
        {
            // A VisualBrush paints the image as it is rendered; an ImageBrush paints only its
            // Source.
            Brush brush = useVisualBrush ? (Brush)new VisualBrush(adornment) : new ImageBrush(adornment.Source);
            brush.Opacity = opacity;
            m_child = new Rectangle();
            // The size is taken once here, so an image not yet laid out gives a zero-size
            // rectangle.
            m_child.Width = adornment.ActualWidth;
            m_child.Height = adornment.ActualHeight;
            m_child.Fill = brush;
            m_child.IsHitTestVisible = false;
            // Neither the adorner nor its rectangle takes hit tests, so drag and drop events reach
            // the elements underneath.
            this.IsHitTestVisible = false;
            this.AddVisualChild(m_child);
        }

        /// <summary>
        /// 左からの位置
        /// </summary>
        public double LeftOffset
        {
            set
            {
                m_leftOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// 上からの位置
        /// </summary>
        public double TopOffset
        {
            set
            {
                m_topOffset = value;
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            AdornerLayer layer = this.Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(this.AdornedElement);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is not checked; the single child is returned for any index.
            return m_child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_child.Measure(constraint);
            return m_child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The rectangle always sits at the top-left at its desired size; all movement comes
            // from the transform.
            m_child.Arrange(new Rect(m_child.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(m_leftOffset, m_topOffset));
            return result;
        }
    }
}
