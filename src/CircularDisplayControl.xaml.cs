/*
 * When a color is picked, the handler builds a comma-separated list of "#RRGGBB" strings from the
 * trackpad model's XYLineColor collection. It stores that list in the LineColors attribute of the
 * /IC/Modules/Trackpad node of the current IC document and saves the document to its file. The
 * handler reads the model's list and does not use the new color passed in the event arguments.
 */
using BackEnd;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonModule;
using System.Runtime.Remoting.Messaging;
using Xceed.Wpf.Toolkit;

namespace TrackpadModule
{
    /// <summary>
    /// Interaction logic for CircularDisplayControl.xaml
    /// </summary>
    public partial class CircularDisplayControl : UserControl
    {
        public CircularDisplayControl()
        {
            InitializeComponent();
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (System.Windows.Media.Color color in TrackpadModel.trackpadModel.XYLineColor)
            {
                sb.Append(HexConverter(color) + ",");
            }
            // There must be at least one color in the list.
            sb.Remove(sb.Length - 1, 1); // drop the trailing ','
            ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad").Attributes["LineColors"].Value = sb.ToString();
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
        }

        string HexConverter(System.Windows.Media.Color c)
        {
            // Only R, G and B are written and alpha is dropped, so R=255, G=140, B=0 gives
            // "#FF8C00".
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }
}
