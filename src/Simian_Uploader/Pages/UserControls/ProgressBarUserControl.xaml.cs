using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Simian_Uploader.Pages.UserControls
{
    /// <summary>
    /// A bar filled in the control's Foreground; the rest stays transparent (or shows the
    /// Background), so several bars can be stacked in one cell.
    /// </summary>
    public partial class ProgressBarUserControl : UserControl
    {
        private double percent;

        public ProgressBarUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 0..100: the fill grows or shrinks to that share of the width.
        /// </summary>
        public double PercentWithAnimation
        {
            get { return percent; }
            set
            {
                percent = value;
                DoubleAnimation animation = new DoubleAnimation(ActualWidth * percent / 100, TimeSpan.FromMilliseconds(300));
                FillRectangle.BeginAnimation(WidthProperty, animation);
            }
        }
    }
}
