/*
 * Builds one IntegerUpDown per trackpad column and row and binds each one to the matching
 * RxTxMapping entry on the shared TrackpadModel. The controls are also kept in the model's
 * RxTxMappingUpDowns list. Because of these bindings, edits in the controls change the model's
 * values. The Write button sends the model's values to device 1 as bytes. The Read button first
 * rebuilds the controls, then reads bytes from the device into the model, and the bindings show
 * those values in the controls.
 */
using BackEnd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using Xceed.Wpf.Toolkit;

namespace TrackpadModule
{
    /// <summary>
    /// Interaction logic for RxTxMapping.xaml
    /// </summary>
    public partial class RxTxMapping : UserControl
    {
        public RxTxMapping()
        {
            InitializeComponent();
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadRxTxUpDown();
        }

        public void ReloadRxTxUpDown()
        {
            // Invoke runs the rebuild on the UI thread and waits for it to finish, so this method
            // can be called from any thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (TrackpadModel.trackpadModel.RxTxMappingUpDowns == null)
                {
                    TrackpadModel.trackpadModel.RxTxMappingUpDowns = new List<IntegerUpDown>();
                }
                // Clearing both the list and the panel before rebuilding keeps a reload from
                // adding a second set of controls.
                TrackpadModel.trackpadModel.RxTxMappingUpDowns.Clear();
                RxTxPanel.Children.Clear();
                // Columns take the first indices and rows follow, so 3 columns and 2 rows give
                // blue controls at 0 to 2 and green controls at 3 and 4.
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows; i++)
                {
                    IntegerUpDown upDown;
                    if (TrackpadModel.trackpadModel.AmountOfColumns > i) // Column
                    {
                        upDown = new IntegerUpDown()
                        {
                            Margin = new Thickness(1),
                            Foreground = Brushes.Blue,
                            Background = Brushes.LightBlue,
                            FontWeight = FontWeights.Bold,
                        };
                    }
                    else if (TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows > i) // Row
                    {
                        upDown = new IntegerUpDown()
                        {
                            Margin = new Thickness(1),
                            Foreground = Brushes.Green,
                            Background = Brushes.LightGreen,
                            FontWeight = FontWeights.Bold,
                        };
                    }
                    else // Empty
                    {
                        upDown = new IntegerUpDown()
                        {
                            Margin = new Thickness(1),
                            Foreground = Brushes.Black,
                            Background = Brushes.LightGray,
                            FontWeight = FontWeights.Bold,
                        };
                    }
                    // Each entry is written as one byte, so the value stays within 0 to 255.
                    upDown.Minimum = 0;
                    upDown.Maximum = byte.MaxValue;
                    // The path includes the index, for example "RxTxMapping[3]", so each control
                    // edits its own entry.
                    BindData(TrackpadModel.trackpadModel, upDown, "RxTxMapping[" + i + "]", IntegerUpDown.ValueProperty);
                    TrackpadModel.trackpadModel.RxTxMappingUpDowns.Add(upDown);
                    RxTxPanel.Children.Add(upDown);
                }
            }));
        }

        private void WriteRxTxButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            List<byte> collection = new List<byte>();
            foreach (int val in TrackpadModel.trackpadModel.RxTxMapping)
            {
                // The cast keeps only the low byte of each value, and the up-down limits hold
                // edits within 0 to 255.
                collection.Add((byte)val);
            }
            device.CommsWrite(TrackpadModel.trackpadModel.RxTxMappingAddress, collection.ToArray());
        }

        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            // The binding uses the default mode of the target property.
            Binding dataBinding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };
            control.SetBinding(propToBindTo, dataBinding);
        }

        private void ReadRxTxButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            // Rebuilding first makes the number of controls match the current column and row
            // counts before the model is overwritten.
            ReloadRxTxUpDown();
            byte[] retVal = device.I2CRead(TrackpadModel.trackpadModel.RxTxMappingAddress, TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows);
            for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows; i++)
            {
                // Entries are taken from index 4 of the reply onward, so retVal[4] becomes entry
                // 0, and the first four returned bytes are not used.
                TrackpadModel.trackpadModel.RxTxMapping[i] = retVal[4 + i];
            }
        }
    }
}
