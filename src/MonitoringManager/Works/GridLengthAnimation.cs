/*
 * WPF animation that moves a GridLength, such as a row height or column width, between two values.
 * From falls back to the current value; the end is To, or From plus By when To is unset. The
 * interpolated result is always in pixels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace ZennoTo.MonitoringManager.Works
{
    public class GridLengthAnimation : AnimationTimeline
    {
        /// <summary>
        /// The three properties are dependency properties, so they are copied when WPF clones or
        /// freezes the timeline.
        /// </summary>
        public static readonly DependencyProperty ByProperty =
            DependencyProperty.Register("By", typeof(Nullable<double>), typeof(GridLengthAnimation));

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(Nullable<double>), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Nullable<double>), typeof(GridLengthAnimation));
        

        /// <summary>
        /// WPF calls this on every tick; both default values must be boxed GridLength.
        /// </summary>
        public sealed override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            if (!(defaultOriginValue is GridLength))
            {
                throw new ArgumentException("Parameter must be a GridLength.", "defaultOriginValue");
            }
            if (!(defaultDestinationValue is GridLength))
            {
                throw new ArgumentException("Parameter must be a GridLength.", "defaultDestinationValue");
            }

            return GetCurrentValueCore(
                (GridLength)defaultOriginValue,
                (GridLength)defaultDestinationValue,
                animationClock);
        }

        public sealed override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        /// <summary>
        /// Freezable cloning relies on this to build a fresh instance before copying the registered
        /// properties.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        protected GridLength GetCurrentValueCore(GridLength defaultOriginValue,
            GridLength defaultDestinationValue, AnimationClock animationClock)
        {
            double from;
            // Only the numeric Value of the origin is used, so a star or Auto length such as 2*
            // starts the animation at 2 pixels.
            if (From != null)
                from = From.Value;
            else
                from = defaultOriginValue.Value;

            double to;
            // To takes priority over By. For example, with From unset, an origin of 100 and By 50,
            // the end is 150; at progress 0.4 the result is 100 + 0.4 × 50 = 120 pixels.
            if (To != null)
                to = To.Value;
            else if (By != null)
                to = from + By.Value;
            else
                throw new ApplicationException("Specify either To or By in a GridLengthAnimation.");

            // CurrentProgress is null when the clock is not active, so reading Value then throws
            // InvalidOperationException.
            double progress = animationClock.CurrentProgress.Value;
            return new GridLength(
                from + (progress * (to - from)),
                GridUnitType.Pixel);
        }


        public Nullable<double> By
        {
            get { return (Nullable<double>)GetValue(ByProperty); }
            set { SetValue(ByProperty, value); }
        }

        public Nullable<double> From
        {
            get { return (Nullable<double>)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public Nullable<double> To
        {
            get { return (Nullable<double>)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }
    }
}
