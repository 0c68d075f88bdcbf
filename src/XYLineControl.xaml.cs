/*
 * Persists the trackpad XY line colors whenever the picker changes: each XYLineColor entry is
 * formatted as #RRGGBB, joined with commas, written to the Trackpad node's LineColors attribute in
 * the current IC document, and the document is saved to its file.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using CommonModule;

namespace TrackpadModule
{
    /// <summary>
    /// XYLineControl.xaml 的互動邏輯
    /// </summary>
    public partial class XYLineControl
    {
        public XYLineControl()
        {
            InitializeComponent();
        }

        private void ColorPicker_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Nullable<System.Windows.Media.Color>> e)
        {
            var colorPickerString = new StringBuilder();
            foreach (var value in TrackpadModel.trackpadModel.XYLineColor)
                colorPickerString.Append(HexConverter(value) + ",");
            // Drops the trailing comma; an empty color list makes the start index -1, which
            // throws.
            colorPickerString.Remove(colorPickerString.Length - 1, 1);
            ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad").Attributes["LineColors"].Value = colorPickerString.ToString();
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
        }

        private string HexConverter(Color c)
        {
            // Alpha is dropped; R=255, G=128, B=0 gives "#FF8000".
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }
}
