/*
 * Code-behind for a user control that loads its markup-defined content through InitializeComponent
 * and declares a click handler for tipNextHint.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace C3dKaleidoscope
{
    public partial class TipControl : UserControl
    {
        public TipControl()
        {
            InitializeComponent();
        }

        private void tipNextHint_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
