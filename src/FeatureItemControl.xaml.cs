/*
 * Code-behind for a user control whose tap handler toggles the itemDetail element between visible
 * and collapsed, so each tap shows or hides that detail.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace C3dKaleidoscope
{
    public partial class FeatureItemControl : UserControl
    {
        public FeatureItemControl()
        {
            InitializeComponent();
        }

        private void featureItem_Tap(object sender, GestureEventArgs e)
        {
            itemDetail.Visibility = itemDetail.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
    }
}
