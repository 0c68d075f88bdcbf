/*
 * Builds and drives a WPF trackpad view whose shared state lives mostly in the
 * TrackpadModel.trackpadModel singleton. UserControl_Loaded reads the /IC/Modules/Trackpad node of
 * the current IC document and turns its attributes into availability flags, visibilities, sizes
 * and the custom streaming radio buttons. DrawGrid runs each time the Prism draw event is
 * published. It reads those flags to rebuild the finger panels, the optional circle and a grid of
 * cells, and registers each cell's model in trackpadDict under a "row-col" key, so it depends on
 * Loaded having set the flags. StreamingOptionsChange stops device streaming, rebuilds it, sets
 * what each cell shows and saves the chosen option back into the IC file. The remaining handlers
 * clear, rotate and toggle parts of the view.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Xceed.Wpf.Toolkit;
using System.Xml;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using BackEnd;
using CommonModule;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Windows.Data;
using System.Windows.Media.Media3D;

namespace TrackpadModule
{
    /// <summary>
    /// Interaction logic for TrackpadView.xaml
    /// </summary>
    public partial class TrackpadView : UserControl
    {
        /// <summary>
        /// Both fields are static, so every TrackpadView instance shares one RxTxMapping control
        /// and one window hosting it. The Closing handler below hides the window instead of closing
        /// it, so this same window can be shown again.
        /// </summary>
        public static RxTxMapping RxTxUC = new RxTxMapping();
        public static Window RxTxMappingWindow = new Window { Title = "RxTx Mapping", Content = RxTxUC, Width = 700, Height = 200, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen };
        bool First;
        /// <summary>
        /// The view binds to the shared TrackpadModel singleton rather than owning a model, and it
        /// registers DrawGrid on the Prism event so that any publisher of that event causes the pad
        /// to be rebuilt.
        /// </summary>
        public TrackpadView()
        {
            

            InitializeComponent();
            this.DataContext = TrackpadModel.trackpadModel;
            // DrawGrid marshals its work onto the UI dispatcher itself, so the event may be
            // published from a thread other than the UI thread.
            CommonModule.EventAg.DrawTPEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(DrawGrid);
        }
        /// <summary>
        /// On the first DrawGrid call, TrackpadCanvasGrid is not added to the canvas. On later
        /// calls it is added back, because the canvas children were cleared earlier in that same
        /// call.
        /// </summary>
        private bool firstdraw = true;
        /// <summary>
        /// Reads the Trackpad node of the current IC document and turns its attributes into the
        /// model's flags, visibilities and sizes, which DrawGrid and StreamingOptionsChange use
        /// later. The node must exist, since its Attributes are read with no null check. An absent
        /// attribute either turns its feature off or, for the numeric and Is2D-style settings,
        /// leaves the value the model already held.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Width comes from the pad's column and height from the whole MainGrid. Both are
            // actual sizes, which hold real values once layout has run, as it has by the time
            // Loaded fires.
            TrackpadModel.trackpadModel.TrackpadWidth = TrackpadColumn.ActualWidth;
            TrackpadModel.trackpadModel.TrackpadHeight = MainGrid.ActualHeight;
            // The pad keeps the device's XResolution:YResolution proportions at the largest size
            // that fits in the space measured above.
            double scale = Math.Min(TrackpadModel.trackpadModel.TrackpadWidth / TrackpadModel.trackpadModel.XResolution, TrackpadModel.trackpadModel.TrackpadHeight / TrackpadModel.trackpadModel.YResolution);
            // For example, a 600 x 400 area and a 3000 x 1000 resolution give a scale of min(0.2,
            // 0.4) = 0.2, so the pad is drawn at 600 x 200. DrawGrid's ellipse and the rotation
            // centre both use these scaled sizes.
            TrackpadModel.trackpadModel.XResolutionScaled = TrackpadModel.trackpadModel.XResolution * scale;
            TrackpadModel.trackpadModel.YResolutionScaled = TrackpadModel.trackpadModel.YResolution * scale;
            //the following info must be set for every trackpad in the .IC file under Modules tag
            var findNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            
            //This needs to be set before checking RxTx Channel - if it exists
            if (findNode.Attributes["RxTxMapping"]?.Value != null)
            {
                //tells whether or not to use a mapping from Rx-Tx coordinates to channel number.
                TrackpadModel.trackpadModel.RxTxMappingAvailable = true;
                // The attribute holds the register address that RxTxMapping's Read and Write use.
                TrackpadModel.trackpadModel.RxTxMappingAddress = findNode.Attributes["RxTxMapping"].Value;
            }
            else
            {
                // Without this attribute, DrawGrid's cell tooltips show plain row and column
                // numbers instead of looking up Tx and Rx numbers.
                TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
            }
            // The relative X/Y panel is shown only when the IC names a start address for it.
            // DetailShowButton_Click can change this visibility later.
            if (findNode.Attributes["RelativeXYStartAddress"]?.Value != null)
            {
                //shows if there exists relative x and y.
                RelativeGrid.Visibility = Visibility.Visible;
                TrackpadModel.trackpadModel.RelativeXYAvailable = true;
            }
            else
            {
                RelativeGrid.Visibility = Visibility.Collapsed;
                TrackpadModel.trackpadModel.RelativeXYAvailable = false;
            }
            // FingersXYAvailable decides whether DrawGrid builds the per-finger XYLineControl
            // panels.
            if (findNode.Attributes["FingerStartAddress"]?.Value != null)
            {
                //shows that finger x/y are available
                TrackpadModel.trackpadModel.FingersXYAvailable = true;
            }
            else
            {
                //probably circular display was used
                TrackpadModel.trackpadModel.FingersXYAvailable = false;
            }
            // When FingerIDStartAddress is present, each finger panel in DrawGrid gets an extra
            // FingerID row after its data rows.
            if (findNode.Attributes["FingerIDStartAddress"]?.Value != null)
            {
                //shows that finger ID is available.
                TrackpadModel.trackpadModel.FingersIDAvailable = true;
            }
            else
            {
                TrackpadModel.trackpadModel.FingersIDAvailable = false;
            }
            //streaming options section:
            if ((findNode.Attributes["CountValuesStartAddress"]?.Value ?? findNode.Attributes["TrackpadCountValues"]?.Value) != null)
            {
                //shows if counts is possible for this touchpad
                TrackpadModel.trackpadModel.CountsVisibility = Visibility.Visible;
            }
            else
            {
                TrackpadModel.trackpadModel.CountsVisibility = Visibility.Collapsed;
            }
            // As with counts above, each streaming option is shown when either of its two
            // attribute names is present. The ?? picks the first non-null value, so one of the two
            // is enough.
            if ((findNode.Attributes["ReferenceValuesStartAddress"]?.Value ?? findNode.Attributes["TrackpadReferenceValues"]?.Value) != null)
            {
                //shows if count and ref is possible for this touchpad
                TrackpadModel.trackpadModel.CountsAndRefVisibility = Visibility.Visible;
            }
            else
            {
                TrackpadModel.trackpadModel.CountsAndRefVisibility = Visibility.Collapsed;
            }
            if ((findNode.Attributes["DeltaValuesStartAddress"]?.Value ?? findNode.Attributes["TrackpadDeltaValues"]?.Value) != null)
            {
                //shows if deltas possible for this touchpad
                TrackpadModel.trackpadModel.DeltaVisibility = Visibility.Visible;
            }
            else
            {
                TrackpadModel.trackpadModel.DeltaVisibility = Visibility.Collapsed;
            }
            if ((findNode.Attributes["ATICompensationValuesStartAddress"]?.Value ?? findNode.Attributes["TrackpadATICompensationValues"]?.Value) != null)
            {
                //ATICompensation deltas
                TrackpadModel.trackpadModel.ATICompensationVisibility = Visibility.Visible;
            }
            else
            {
                TrackpadModel.trackpadModel.ATICompensationVisibility = Visibility.Collapsed;
            }
            if ((findNode.Attributes["TouchStatusStartAddress"]?.Value ?? findNode.Attributes["TouchStatusValues"]?.Value) != null)
            {
                //touch bits
                TrackpadModel.trackpadModel.TouchVisibility = Visibility.Visible;
            }
            else
            {
                TrackpadModel.trackpadModel.TouchVisibility = Visibility.Collapsed;
            }
            if ((findNode.Attributes["SnapStatusStartAddress"]?.Value ?? findNode.Attributes["SnapStatusValues"]?.Value) != null)
            {
                //snap bits
                TrackpadModel.trackpadModel.SnapVisibility = Visibility.Visible;
            }
            else
            {
                TrackpadModel.trackpadModel.SnapVisibility = Visibility.Collapsed;
            }
            //tells which finger parameters (if any) are available. The values acceptable would be "x,y,touchstrength,area" or any combination of this.
            TrackpadModel.trackpadModel.FingerDataAvailable = (findNode.Attributes["FingerDataAvailable"]?.Value ?? "x,y,touchstrength,area").Split(',').ToList();
            // The split does not trim, so "x, y" yields " y", which matches no case below and is
            // ignored. The loop only ever sets flags to true, so a flag set by an earlier load
            // stays set even if the list no longer names it.
            foreach (var item in TrackpadModel.trackpadModel.FingerDataAvailable)
            {
                // Items are matched case-sensitively, so "X" or "Area" fall through to default and
                // enable nothing.
                switch (item)
                {
                    case "x":
                        TrackpadModel.trackpadModel.XAvailable = true;
                        break;
                    case "y":
                        TrackpadModel.trackpadModel.YAvailable = true;
                        break;
                    case "touchstrength":
                        TrackpadModel.trackpadModel.TSAvailable = true;
                        break;
                    case "area":
                        TrackpadModel.trackpadModel.AreaAvailable = true;
                        break;
                    default:
                        break;
                }
            }
            // CircularDisplayActive makes DrawGrid draw an outline ellipse and replace the finger
            // panels with CircularDisplayControl panels.
            if (findNode.Attributes["WheelOutputStartAddress"]?.Value != null)
            {
                //circular display is available.
                TrackpadModel.trackpadModel.CircularDisplayActive = true;
            }
            else
            {
                TrackpadModel.trackpadModel.CircularDisplayActive = false;
            }
            // int.Parse throws FormatException on a non-numeric value. When the attribute is
            // absent, MaxRxs keeps whatever value the model already had, and the same holds for
            // the two counts below.
            if (findNode.Attributes["MaxRxs"]?.Value != null)
            {
                //gets the maximum amount of rows or columns.
                TrackpadModel.trackpadModel.MaxRxs = int.Parse(findNode.Attributes["MaxRxs"]?.Value);
            }
            if (findNode.Attributes["AmountOfTouchBytesPerRow_2D"]?.Value != null)
            {
                //gets the amount of touch bytes per row.
                TrackpadModel.trackpadModel.TouchBytesPerRow_2D = int.Parse(findNode.Attributes["AmountOfTouchBytesPerRow_2D"]?.Value);
            }
            if (findNode.Attributes["MaxTxs"]?.Value != null)
            {
                //gets the maximum amount of rows or columns.
                TrackpadModel.trackpadModel.MaxTxs = int.Parse(findNode.Attributes["MaxTxs"]?.Value);
            }
            // The value is lower-cased before comparing, so "True" counts. An absent attribute
            // gives null, which is not "true". Is2D and IsTouch2D are only ever set to true here,
            // never back to false.
            if (findNode.Attributes["Is2D"]?.Value.ToLower() == "true")
            {
                TrackpadModel.trackpadModel.Is2D = true;
            }
            if (findNode.Attributes["IsTouch2D"]?.Value.ToLower() == "true")
            {
                TrackpadModel.trackpadModel.IsTouch2D = true;
            }
            // When Hide is absent, the ?. chain yields null, so HiddenOptions is null rather than
            // an empty list.
            TrackpadModel.trackpadModel.HiddenOptions = findNode.Attributes["Hide"]?.Value.Split(',').ToList();
            // Setting the text to "Show Panel" keeps HideButton_Click in step, since that handler
            // compares the button text with "hide panel" to decide which way to toggle.
            if(findNode.Attributes["IsPanelHiddenAtStartUp"]?.Value.ToLower() == "true")
            {
                PanelColumn.Width = new GridLength(0, GridUnitType.Star);
                HideButton.Content = "Show Panel";
                
            }
            // Each child of CustomStreamingOptions must be an element carrying Name, StartAddress
            // and BitIndex; reading the Value of an absent one throws. Each child becomes the
            // entry at the same index i in the start address, name, bit index, enabled and
            // visibility lists, and also a radio button in the panel.
            if (findNode.SelectSingleNode("CustomStreamingOptions") != null)
            {
                TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses = new ObservableCollection<string>();
                // Loaded runs again when the view comes back: the options are read anew, while the
                // enabled and visibility entries keep the current choice.
                TrackpadModel.trackpadModel.CustomStreamingOptionNames.Clear();
                TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices.Clear();
                // The panel's old radio buttons are removed so that each load shows exactly one
                // button per option.
                CustomStreamingOptionsPanel.Children.Clear();
                //Atleast 1 exists:
                int i = 0;
                // The running index i ties each radio button to CustomStreamingOptionsEnabled[i].
                // It is also the index that StreamingOptionsChange saves as "custom_<index>".
                foreach (XmlNode item in findNode.SelectSingleNode("CustomStreamingOptions").ChildNodes)
                {
                    string textname = "";
                    // The button shows only the text before the first colon, while the full Name
                    // is stored. For example, "Raw:bank" is shown as "Raw".
                    if (item.Attributes["Name"].Value.Contains(":"))
                    {
                        textname = item.Attributes["Name"].Value.Split(':')[0];
                    }
                    else
                    {
                        textname = item.Attributes["Name"].Value;
                    }
                    TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses.Add(item.Attributes["StartAddress"].Value);
                    TrackpadModel.trackpadModel.CustomStreamingOptionNames.Add(item.Attributes["Name"].Value);
                    // BitIndex holds entries separated by ';'. DrawGrid creates one text block per
                    // entry in every cell, so "0;3;5" gives three.
                    TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices.Add(item.Attributes["BitIndex"].Value);
                    // Entries are appended only when the list is exactly i long. Entries from an
                    // earlier load are therefore kept, and a newly seen option starts unchecked
                    // and collapsed. With three options loaded twice, the second load adds
                    // nothing.
                    if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count == i)
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Add(false);
                        TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility.Add(Visibility.Collapsed);
                    }
                    // All these radio buttons share one group name, so WPF unchecks the others in
                    // the group when one of them is checked.
                    RadioButton TempRB = new RadioButton() { Content = textname, HorizontalAlignment = HorizontalAlignment.Left, GroupName = "StreamingOptions", Margin = new Thickness(0, 1, 0, 0) };
                    if (item.Attributes["IsEngineering"]?.Value.ToLower() == "true")
                    {
                        // Options marked as engineering take their visibility from the model's
                        // EngineeringSettingsVisibility.
                        BindData(TrackpadModel.trackpadModel, TempRB, "EngineeringSettingsVisibility", UIElement.VisibilityProperty);
                    }
                    // Clicking any of these options runs the full streaming reconfiguration in
                    // StreamingOptionsChange.
                    TempRB.Click += new RoutedEventHandler(StreamingOptionsChange);
                    // IsChecked binds two-way by default, so checking the button writes true into
                    // CustomStreamingOptionsEnabled[i]. StreamingOptionsChange and DrawGrid both
                    // read that list.
                    BindData(TrackpadModel.trackpadModel, TempRB, "CustomStreamingOptionsEnabled[" + i.ToString() + "]", ToggleButton.IsCheckedProperty);
                    CustomStreamingOptionsPanel.Children.Add(TempRB);
                    i++;
                }
            }
        }
        /// <summary>
        /// Rebuilds everything drawn from the model: the per-finger panels, the optional circle,
        /// the finger-lines layer and one cell per row and column, registering each cell's model in
        /// trackpadDict. The work goes through Dispatcher.Invoke, so a caller on another thread
        /// blocks until the UI thread has finished it. Finally it restarts dt and re-enables the
        /// settings.
        /// </summary>
        public void DrawGrid()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                //Will initially draw an empty grid filled with 0's so xml data pull is not required.
                int MaxElements, l;
                // A grid of 2 columns, or 3 when there are more than 6 fingers, holds one
                // XYLineControl per finger. MaxElements is that column count.
                if (TrackpadModel.trackpadModel.FingersXYAvailable)
                {
                    XYLineGrid.Children.Clear();
                    XYLineGrid.RowDefinitions.Clear();
                    XYLineGrid.ColumnDefinitions.Clear();
                    MaxElements = 0;
                    XYLineGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    XYLineGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    MaxElements += 2;
                    // Above 6 fingers the layout moves to three per row; for example, 10 fingers
                    // fill 4 rows of 3.
                    if (TrackpadModel.trackpadModel.MaxAmountOfFingers > 6)
                    {
                        XYLineGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        MaxElements++;
                    }
                    // The row count is fingers / perRow, rounded up. For example, 5 fingers with 2
                    // per row give 3 rows, and 8 fingers with 3 per row give 3 rows.
                    for (int j = 0; j < (TrackpadModel.trackpadModel.MaxAmountOfFingers + MaxElements - 1) / MaxElements; j++)
                    {
                        XYLineGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    for (int k = 0; k < TrackpadModel.trackpadModel.MaxAmountOfFingers; k++)
                    {
                        XYLineControl UC = new XYLineControl();
                        UC.FingerNumberText.Text = (k + 1).ToString();
                        // Every binding in this loop reads entry k of one of the model's
                        // per-finger collections.
                        BindData(TrackpadModel.trackpadModel, UC.ControlBorder, "FingerActivityColor[" + k.ToString() + "]", Border.BackgroundProperty);
                        BindData(TrackpadModel.trackpadModel, UC.ColorPickerXY, "XYLineColor[" + k.ToString() + "]", ColorPicker.SelectedColorProperty);
                        // Data rows start at row index 2 of the control's MainGrid. Each available
                        // item appends a row and takes the next index, in the order
                        // FingerDataAvailable lists them. For "x,area", X goes to row 2, area to
                        // row 3, and a finger ID would go to row 4.
                        l = 2;
                        foreach (var item in TrackpadModel.trackpadModel.FingerDataAvailable)
                        {
                            //add bindings here depending on which ones are available:
                            //this will be ran every time a new taskpad is chosen. TO make sure the correct ones are done
                            switch (item)
                            {
                                case "x":
                                    BindData(TrackpadModel.trackpadModel, UC.XValue, "FingerX[" + k.ToString() + "]", TextBlock.TextProperty);
                                    UC.MainGrid.RowDefinitions.Add(new RowDefinition());
                                    UC.XValue.SetValue(Grid.RowProperty, l);
                                    UC.XValue.Visibility = Visibility.Visible; // x/y are optional, so by default they are collapsed if the element doest exist.
                                    UC.XValueLabel.SetValue(Grid.RowProperty, l);
                                    UC.XValueLabel.Visibility = Visibility.Visible;
                                    l++;
                                    break;
                                case "y":
                                    BindData(TrackpadModel.trackpadModel, UC.YValue, "FingerY[" + k.ToString() + "]", TextBlock.TextProperty);
                                    UC.MainGrid.RowDefinitions.Add(new RowDefinition());
                                    UC.YValue.SetValue(Grid.RowProperty, l);
                                    UC.YValue.Visibility = Visibility.Visible;// x/y are optional, so by default they are collapsed if the element doest exist.
                                    UC.YValueLabel.SetValue(Grid.RowProperty, l);
                                    UC.YValueLabel.Visibility = Visibility.Visible;
                                    l++;
                                    break;
                                case "touchstrength":
                                    BindData(TrackpadModel.trackpadModel, UC.TouchStrengthValue, "FingerTouchStrength[" + k.ToString() + "]", TextBlock.TextProperty);
                                    UC.MainGrid.RowDefinitions.Add(new RowDefinition());
                                    UC.TouchStrengthValue.SetValue(Grid.RowProperty, l);
                                    UC.TouchStrengthValue.Visibility = Visibility.Visible;
                                    UC.TouchStrengthLabel.SetValue(Grid.RowProperty, l);
                                    UC.TouchStrengthLabel.Visibility = Visibility.Visible;
                                    l++;
                                    break;
                                case "area":
                                    BindData(TrackpadModel.trackpadModel, UC.AreaValue, "FingerArea[" + k.ToString() + "]", TextBlock.TextProperty);
                                    UC.MainGrid.RowDefinitions.Add(new RowDefinition());
                                    UC.AreaValue.SetValue(Grid.RowProperty, l);
                                    UC.AreaValue.Visibility = Visibility.Visible;
                                    UC.AreaValueLabel.SetValue(Grid.RowProperty, l);
                                    UC.AreaValueLabel.Visibility = Visibility.Visible;
                                    l++;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // The ID row takes the current l without advancing it, because nothing is
                        // placed after it.
                        if (TrackpadModel.trackpadModel.FingersIDAvailable)
                        {
                            BindData(TrackpadModel.trackpadModel, UC.FingerID, "FingerID[" + k.ToString() + "]", TextBlock.TextProperty);
                            UC.MainGrid.RowDefinitions.Add(new RowDefinition());
                            UC.FingerID.SetValue(Grid.RowProperty, l);
                            UC.FingerID.Visibility = Visibility.Visible;
                            UC.FingerIDValueLabel.SetValue(Grid.RowProperty, l);
                            UC.FingerIDValueLabel.Visibility = Visibility.Visible;
                        }

                        // Fingers fill the grid left to right, then down. With 7 fingers and 3
                        // columns, finger index 4 lands in column 1, row 1.
                        UC.SetValue(Grid.ColumnProperty, k % MaxElements);
                        UC.SetValue(Grid.RowProperty, k / MaxElements);
                        XYLineGrid.Children.Add(UC);
                    }
                }
                // The previous canvas is emptied before TPCanvas is pointed at TrackpadCanvas. On
                // the very first call TPCanvas can still be null, hence the check.
                if ( TrackpadModel.trackpadModel.TPCanvas != null)
                {
                    TrackpadModel.trackpadModel.TPCanvas.Children.Clear();
                }
                TrackpadCanvasGrid.Children.Clear();
                TrackpadCanvasGrid.ColumnDefinitions.Clear();
                TrackpadCanvasGrid.RowDefinitions.Clear();
                // The dictionary is emptied so the loop below can register fresh cell models under
                // the same "row-col" keys.
                TrackpadModel.trackpadModel.trackpadDict.Clear();
                // From here on TPCanvas refers to this view's TrackpadCanvas, which the next draw
                // empties.
                TrackpadModel.trackpadModel.TPCanvas = TrackpadCanvas;
                if (!firstdraw)
                {
                    TrackpadModel.trackpadModel.TPCanvas.Children.Add(TrackpadCanvasGrid);
                }
                firstdraw = false;
                // This block empties XYLineGrid again, so when both flags are set, the circular
                // panels replace the XYLineControl panels built above.
                if (TrackpadModel.trackpadModel.CircularDisplayActive)
                {
                    //it will draw an outline for a circle
                    Ellipse ell = new Ellipse
                    {
                        Width = TrackpadModel.trackpadModel.XResolutionScaled,
                        Height = TrackpadModel.trackpadModel.YResolutionScaled,
                        Stroke = Brushes.Black,
                        StrokeThickness = 4
                    };
                    // The ellipse takes the scaled resolution computed in UserControl_Loaded as
                    // its width and height.
                    TrackpadCanvas.Children.Add(ell);
                    XYLineGrid.Children.Clear();
                    XYLineGrid.RowDefinitions.Clear();
                    XYLineGrid.ColumnDefinitions.Clear();
                    MaxElements = 0;
                    XYLineGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    XYLineGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    MaxElements += 2;
                    if (TrackpadModel.trackpadModel.MaxAmountOfFingers > 6)
                    {
                        XYLineGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        MaxElements++;
                    }
                    // Same layout as the finger panels: the row count is fingers divided by
                    // columns, rounded up, and each panel sits at column i % columns, row i /
                    // columns.
                    for (int i = 0; i < (TrackpadModel.trackpadModel.MaxAmountOfFingers + MaxElements - 1) / MaxElements; i++)
                    {
                        XYLineGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
                    {
                        CircularDisplayControl UC = new CircularDisplayControl();
                        UC.FingerNumberText.Text = (i + 1).ToString();
                        BindData(TrackpadModel.trackpadModel, UC.ColorPickerXY, "XYLineColor[" + i.ToString() + "]", ColorPicker.SelectedColorProperty);
                        BindData(TrackpadModel.trackpadModel, UC.WheelOutputValue, "WheelOutput[" + i.ToString() + "]", TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, UC.AngleValue, "Angle[" + i.ToString() + "]", TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, UC.TouchStrengthValue, "WheelFingerTouchStrength[" + i.ToString() + "]", TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, UC.AreaValue, "WheelFingerArea[" + i.ToString() + "]", TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, UC.ControlBorder, "WheelFingerActivityColor[" + i.ToString() + "]", Border.BackgroundProperty);
                        UC.SetValue(Grid.ColumnProperty, i % MaxElements);
                        UC.SetValue(Grid.RowProperty, i / MaxElements);
                        XYLineGrid.Children.Add(UC);
                    }
                }
                // FingerLinesCanvas is added after the cell grid and the ellipse, so with equal
                // z-index it is drawn above them.
                TrackpadModel.trackpadModel.TPCanvas.Children.Add(TrackpadModel.trackpadModel.FingerLinesCanvas);
                // SwitchXY transposes the grid. 4 columns and 3 rows normally give 4 grid columns
                // and 3 grid rows; with SwitchXY they give 4 grid rows and 3 grid columns.
                for (int x = 0; x < TrackpadModel.trackpadModel.AmountOfColumns; x++)
                {
                    if (!TrackpadModel.trackpadModel.SwitchXY)
                    {
                        TrackpadCanvasGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                    else
                    {
                        TrackpadCanvasGrid.RowDefinitions.Add(new RowDefinition());
                    }
                }
                for (int y = 0; y < TrackpadModel.trackpadModel.AmountOfRows; y++)
                {
                    if (!TrackpadModel.trackpadModel.SwitchXY)
                    {
                        TrackpadCanvasGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    else
                    {
                        TrackpadCanvasGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }
                //for every row and column, combine them into a border grid
                int ChannelCounter = 0;
                for (int row = 0; row < TrackpadModel.trackpadModel.AmountOfRows; row++)
                {
                    for (int col = 0; col < TrackpadModel.trackpadModel.AmountOfColumns; col++)
                    {
                        TrackpadCellModel tempcellmodel = new TrackpadCellModel();

                        Border bor = new Border();
                        if (!TrackpadModel.trackpadModel.SwitchXY)
                        {
                            bor.SetValue(Grid.RowProperty, row);
                            bor.SetValue(Grid.ColumnProperty, col);
                        }
                        else
                        {
                            // With SwitchXY the cell is placed transposed, matching the swapped
                            // definitions above.
                            bor.SetValue(Grid.RowProperty, col);
                            bor.SetValue(Grid.ColumnProperty, row);
                        }
                        bor.BorderBrush = Brushes.Black;
                        // Each cell's DataContext becomes its own TrackpadCellModel further down,
                        // so the bindings inside the cell read that cell's values.
                        TrackpadSingleCell UC = new TrackpadSingleCell();
                        // For each custom option j, the cell gets a panel with one text block per
                        // ';'-separated entry of CustomStreamingOptionBitIndices[j]. Each block is
                        // bound to CustomStreamingValues[j][i] of this cell's model, and the
                        // panel's visibility follows CustomStreamingOptionsVisibility[j].
                        // CustomStreamingOptionBitIndices therefore needs an entry for every index
                        // of CustomStreamingOptionsEnabled.
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count > 0)
                        {
                            UC.CustomStreamingOptionPane.Children.Clear();
                            tempcellmodel.CustomStreamingValues.Clear();
                            for (int j = 0; j < TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count; j++)
                            {
                                StackPanel TempChildPanel = new StackPanel();
                                tempcellmodel.CustomStreamingValues.Add(new ObservableCollection<string>());
                                for (int i = 0; i < TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices[j].Split(';').Length; i++)
                                {
                                    TextBlock TempTB = new TextBlock();
                                    TempChildPanel.Children.Add(TempTB);
                                    // Each value starts as an empty string so the indexed binding
                                    // has an entry to read.
                                    tempcellmodel.CustomStreamingValues[j].Add("");
                                    BindData(tempcellmodel, TempTB, "CustomStreamingValues[" + j.ToString() + "][" + i.ToString() + "]", TextBlock.TextProperty);
                                }
                                BindData(TrackpadModel.trackpadModel, TempChildPanel, "CustomStreamingOptionsVisibility[" + j.ToString() + "]", UIElement.VisibilityProperty);
                                UC.CustomStreamingOptionPane.Children.Add(TempChildPanel);
                            }

                        }

                        bor.Child = UC;
                        if (!TrackpadModel.trackpadModel.SwitchXY)
                        {
                            // RxTxMapping holds the Rx numbers for the columns first, then the Tx
                            // numbers for the rows. With 5 columns, row 2 reads entry 7 and column
                            // 3 reads entry 3.
                            if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
                            {
                                try
                                {
                                    UC.ToolTip = "Channel " + ChannelCounter.ToString() + Environment.NewLine + "Row " + row.ToString() + " (Tx" + TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + row].ToString() + ")" + Environment.NewLine + "Col " + col.ToString() + " (Rx" + TrackpadModel.trackpadModel.RxTxMapping[col].ToString() + ")";
                                }
                                catch (Exception)
                                {
                                    // If an index falls outside RxTxMapping, the message is
                                    // published and the mapping is turned off. That cell keeps no
                                    // tooltip, and every later cell takes the plain tooltip
                                    // branch, so the message appears once per draw.
                                    CommonModule.MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
                                    TrackpadModel.trackpadModel.RxTxMappingAvailable = false;

                                }
                            }
                            else
                            {
                                UC.ToolTip = "Channel " + ChannelCounter.ToString() + Environment.NewLine + "Row " + row.ToString() + Environment.NewLine + "Col " + col.ToString();
                            }
                        }
                        else
                        {
                            // With SwitchXY the row and column labels are swapped to match the
                            // transposed placement, but the mapping is still indexed by the loop's
                            // row and col.
                            if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
                            {
                                try
                                {
                                    UC.ToolTip = "Channel " + ChannelCounter.ToString() + Environment.NewLine + "Row " + col.ToString() + " (Tx" + TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + row].ToString() + ")" + Environment.NewLine + "Col " + row.ToString() + " (Rx" + TrackpadModel.trackpadModel.RxTxMapping[col].ToString() + ")";
                                }
                                catch (Exception)
                                {
                                    CommonModule.MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
                                    TrackpadModel.trackpadModel.RxTxMappingAvailable = false;

                                }
                            }
                            else
                            {
                                UC.ToolTip = "Channel " + ChannelCounter.ToString() + Environment.NewLine + "Row " + col.ToString() + Environment.NewLine + "Col " + row.ToString();
                            }
                        }
                        // These checks are separate ifs, so when several streaming flags are true,
                        // the last matching block decides. The custom viewbox is only ever made
                        // visible here, never collapsed.
                        if (TrackpadModel.trackpadModel.StreamNoneEnabled)
                        {
                            UC.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            UC.CountsText.Visibility = Visibility.Collapsed;
                            UC.LTAText.Visibility = Visibility.Collapsed;
                            UC.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            UC.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamCountsEnabled)
                        {
                            UC.CountsAndRefViewbox.Visibility = Visibility.Visible;
                            UC.CountsText.Visibility = Visibility.Visible;
                            UC.LTAText.Visibility = Visibility.Collapsed;
                            UC.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            UC.DeltaViewbox.Visibility = Visibility.Collapsed;

                        }
                        if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                        {
                            UC.CountsAndRefViewbox.Visibility = Visibility.Visible;
                            UC.CountsText.Visibility = Visibility.Visible;
                            UC.LTAText.Visibility = Visibility.Visible;
                            UC.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            UC.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                        {
                            UC.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            UC.CountsText.Visibility = Visibility.Collapsed;
                            UC.LTAText.Visibility = Visibility.Collapsed;
                            UC.ATICompensationViewbox.Visibility = Visibility.Visible;
                            UC.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                        {
                            UC.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            UC.CountsText.Visibility = Visibility.Collapsed;
                            UC.LTAText.Visibility = Visibility.Collapsed;
                            UC.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            UC.DeltaViewbox.Visibility = Visibility.Visible;
                        }
                        // Contains(true) holds when any custom option is checked. Being tested
                        // last, it wins over the built-in modes.
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                        {
                            UC.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            UC.CountsText.Visibility = Visibility.Collapsed;
                            UC.LTAText.Visibility = Visibility.Collapsed;
                            UC.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            UC.DeltaViewbox.Visibility = Visibility.Collapsed;
                            UC.CustomStreamingOptionViewbox.Visibility = Visibility.Visible;
                        }
                        //do bindings:
                        UC.DataContext = tempcellmodel;
                        bor.BorderThickness = new Thickness(1, 1, 1, 1);
                        TrackpadCanvasGrid.Children.Add(bor);
                        if (!TrackpadModel.trackpadModel.SwitchXY)
                        {
                            // The key is always "gridRow-gridColumn". With SwitchXY the loop
                            // grid row is col, so col comes first.
                            TrackpadModel.trackpadModel.trackpadDict.Add(row.ToString() + "-" + col.ToString(), tempcellmodel);
                        }
                        else
                        {
                            TrackpadModel.trackpadModel.trackpadDict.Add(col.ToString() + "-" + row.ToString(), tempcellmodel);
                        }
                        ChannelCounter++;
                    }
                }
                // dt is started only after every cell and dictionary entry exists.
                // StreamingOptionsChange stops it while it reconfigures.
                TrackpadModel.trackpadModel.dt.Start();
                TrackpadModel.trackpadModel.TrackpadSettingsEnabled = true;
            });
        }
        /// <summary>
        /// Both overloads build the same binding. Its Source is explicit, so the target's
        /// DataContext is ignored, and its path may carry indexers such as "FingerX[3]". The
        /// binding mode is the target property's default. A Control argument picks this overload;
        /// any other FrameworkElement picks the next one.
        /// </summary>
        public static void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding dataBinding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };
            control.SetBinding(propToBindTo, dataBinding);
        }
        /// <summary>
        /// Serves Borders, TextBlocks and StackPanels, which are FrameworkElements but not
        /// Controls.
        /// </summary>
        public static void BindData(object Source, FrameworkElement control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding dataBinding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };
            control.SetBinding(propToBindTo, dataBinding);
        }

        /// <summary>
        /// Clearing drops the drawn finger lines and wheel ticks but puts the circle markers back;
        /// the next wheel frame adds the ticks again. CircleMarkers must hold at least
        /// MaxAmountOfFingers entries.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Clear();
            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
            {
                TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Add(TrackpadModel.trackpadModel.CircleMarkers[i]);
                TrackpadModel.trackpadModel.tickadded[i] = false;
            }
        }
        /// <summary>
        /// Counts clicks modulo 4 to pick the next absolute angle: 90, 180, 270, then 360, which
        /// looks the same as no rotation.
        /// </summary>
        int rotate_click_counter = 0;
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            // A new RotateTransform replaces the previous one rather than adding to it. It turns
            // about the centre of the scaled pad, for example (300, 100) for a 600 x 200 pad.
            RotateTransform rt = new RotateTransform();
            if (rotate_click_counter == 0)
            {
                rt.Angle = 90;
                rt.CenterX = TrackpadModel.trackpadModel.XResolutionScaled / 2;
                rt.CenterY = TrackpadModel.trackpadModel.YResolutionScaled / 2;
                rotate_click_counter++;

            }
            else if (rotate_click_counter == 1)
            {
                rt.Angle = 180;
                rt.CenterX = TrackpadModel.trackpadModel.XResolutionScaled / 2;
                rt.CenterY = TrackpadModel.trackpadModel.YResolutionScaled / 2;
                rotate_click_counter++;

            }
            else if (rotate_click_counter == 2)
            {
                rt.Angle = 270;
                rt.CenterX = TrackpadModel.trackpadModel.XResolutionScaled / 2;
                rt.CenterY = TrackpadModel.trackpadModel.YResolutionScaled / 2;
                rotate_click_counter++;

            }
            else if (rotate_click_counter == 3)
            {
                rt.Angle = 360;
                rt.CenterX = TrackpadModel.trackpadModel.XResolutionScaled / 2;
                rt.CenterY = TrackpadModel.trackpadModel.YResolutionScaled / 2;
                rotate_click_counter = 0;
            }
            TrackpadCanvas.RenderTransform = rt;
        }

        /// <summary>
        /// The toggle keys on the exact button text "Display...". Any other text is treated as the
        /// shown state, so the click hides both grids.
        /// </summary>
        private void DetailShowButton_Click(object sender, RoutedEventArgs e)
        {
            if ((string)DetailShowButton.Content == "Display...")
            {
                DetailShowButton.Content = "Hide";
                FingerGrid.Visibility = Visibility.Visible;
                RelativeGrid.Visibility = Visibility.Visible;
                
            }
            else
            {
                DetailShowButton.Content = "Display...";
                FingerGrid.Visibility = Visibility.Collapsed;
                RelativeGrid.Visibility = Visibility.Collapsed;
                
            }
        }
        /// <summary>
        /// Only a receiver for the drain loop below; the dequeued lists are discarded.
        /// </summary>
        private List<byte> values;
        /// <summary>
        /// Reconfigures device streaming in a fixed order: lock the settings and stop dt, stop
        /// streaming on device 1, drain queued frames, reset the finger counters, rebuild variable
        /// streaming and logging, wait 500 ms, restart streaming, then unlock and restart dt. It
        /// then updates every cell's visible values, writes the choice into the Trackpad node and
        /// saves the IC file.
        /// </summary>
        private async void StreamingOptionsChange(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.TrackpadSettingsEnabled = false;
            TrackpadModel.trackpadModel.dt.Stop();
            BackEnd.DeviceDictionary.GetDevDict(1).StopStreaming();
            
            // Frames queued under the old option are dropped, so none of them remain once the new
            // streaming starts.
            while (TrackpadModel.trackpadModel.TPCollection.TryDequeue(out values))
            {
            }
            // FingerCounter entries are zeroed in place, keeping the list's length.
            for (int i = 0; i < TrackpadModel.trackpadModel.FingerCounter.Count; i++)
            {
                TrackpadModel.trackpadModel.FingerCounter[i] = 0;
            }
            // VariableStreamingDone stays false from here until streaming has been restarted
            // below.
            TrackpadModel.trackpadModel.VariableStreamingDone = false;
            // Each step is awaited before the next starts, so logging is updated only after
            // variable streaming has been added.
            await AddVariableStreamingClass.AddVariableStreaming();
            await UpdateTrackpadLoggingClass.UpdateTrackpadLogging();
            await Task.Delay(500);
            ReStartStreamingClass.ReStartStreaming();
            TrackpadModel.trackpadModel.VariableStreamingDone = true;
            TrackpadModel.trackpadModel.TrackpadSettingsEnabled = true;
            TrackpadModel.trackpadModel.dt.Start();
            var xmlData = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            // The index of the checked custom option, saved as "custom_<index>".
            int CustomStreamingOptionIndex = TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.IndexOf(true);
            // The XML attributes are rewritten with the same value for every cell. StreamTouch,
            // StreamSnap and StreamingOption must already exist on the node, since their Value is
            // set directly. With no cells nothing is written, but the file is still saved.
            foreach (var item in CommonFunctions.FindVisualChildren<TrackpadSingleCell>(TrackpadCanvasGrid))
            {
                //each item will clear what needs clearing when the btton is made visible again
                if (!TrackpadModel.trackpadModel.StreamTouchBitsEnabled)
                {
                    ((TrackpadCellModel)item.DataContext).CellColor = Brushes.Transparent;
                    // The reset above leaves a cell with no color from earlier touch data once
                    // touch streaming is off. The snap check below does the same for snap data.
                    xmlData.Attributes["StreamTouch"].Value = "false";
                }
                else
                {
                    xmlData.Attributes["StreamTouch"].Value = "true";
                }
                if (!TrackpadModel.trackpadModel.StreamSnapBitsEnabled)
                {
                    ((TrackpadCellModel)item.DataContext).CellColor = Brushes.Transparent;
                    xmlData.Attributes["StreamSnap"].Value = "false";
                }
                else
                {
                    xmlData.Attributes["StreamSnap"].Value = "true";
                }
                //this does the visibilities for each of the cells, along with auto updating the pane list depending on which modes are chosen.
                if (TrackpadModel.trackpadModel.StreamNoneEnabled)
                {
                    // This is an else-if chain, so the first enabled option in this order wins:
                    // none, counts, counts and references, deltas, ATI compensation, custom.
                    // Unlike DrawGrid, every branch here also sets the custom viewbox.
                    item.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    item.CountsText.Visibility = Visibility.Collapsed;
                    item.LTAText.Visibility = Visibility.Collapsed;
                    item.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    item.DeltaViewbox.Visibility = Visibility.Collapsed;
                    xmlData.Attributes["StreamingOption"].Value = "none";
                    item.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                }
                else if (TrackpadModel.trackpadModel.StreamCountsEnabled)
                {
                    item.CountsAndRefViewbox.Visibility = Visibility.Visible;
                    item.CountsText.Visibility = Visibility.Visible;
                    item.LTAText.Visibility = Visibility.Collapsed;
                    item.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    item.DeltaViewbox.Visibility = Visibility.Collapsed;
                    item.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    xmlData.Attributes["StreamingOption"].Value = "counts";
                }
                else if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                {
                    item.CountsAndRefViewbox.Visibility = Visibility.Visible;
                    item.CountsText.Visibility = Visibility.Visible;
                    item.LTAText.Visibility = Visibility.Visible;
                    item.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    item.DeltaViewbox.Visibility = Visibility.Collapsed;
                    item.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    xmlData.Attributes["StreamingOption"].Value = "countsandreferences";
                }
                else if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                {
                    item.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    item.CountsText.Visibility = Visibility.Collapsed;
                    item.LTAText.Visibility = Visibility.Collapsed;
                    item.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    item.DeltaViewbox.Visibility = Visibility.Visible;
                    item.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    xmlData.Attributes["StreamingOption"].Value = "deltas";
                }
                else if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                {
                    item.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    item.CountsText.Visibility = Visibility.Collapsed;
                    item.LTAText.Visibility = Visibility.Collapsed;
                    item.ATICompensationViewbox.Visibility = Visibility.Visible;
                    item.DeltaViewbox.Visibility = Visibility.Collapsed;
                    item.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    xmlData.Attributes["StreamingOption"].Value = "aticompensation";
                }
                else if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                {
                    item.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    item.CountsText.Visibility = Visibility.Collapsed;
                    item.LTAText.Visibility = Visibility.Collapsed;
                    item.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    item.DeltaViewbox.Visibility = Visibility.Collapsed;
                    item.CustomStreamingOptionViewbox.Visibility = Visibility.Visible;
                    xmlData.Attributes["StreamingOption"].Value = "custom_" + CustomStreamingOptionIndex.ToString();
                    // Only the checked custom option's pane is made visible in every cell, through
                    // the bound CustomStreamingOptionsVisibility list. This runs once per cell
                    // with the same result each time.
                    for (int i=0; i< TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility.Count;i++)
                    {
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled[i])
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility[i] = Visibility.Visible;
                        }
                        else
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility[i] = Visibility.Collapsed;
                        }
                    }
                }
            }
            // The save runs even when no branch matched, writing back whatever the loop has set.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
        }

        /// <summary>
        /// A left click on the pad clears the drawn lines the same way the Clear button does.
        /// </summary>
        private void TrackpadCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Clear();
            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
            {
                TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Add(TrackpadModel.trackpadModel.CircleMarkers[i]);
                TrackpadModel.trackpadModel.tickadded[i] = false;
            }
        }

        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            // The text match ignores case, and the Content must be non-null because ToString is
            // called on it directly. Showing the panel restores its column to 0.4 star.
            if (HideButton.Content.ToString().ToLower() == "hide panel")
            {
                PanelColumn.Width = new GridLength(0, GridUnitType.Star);
                HideButton.Content = "Show Panel";

            }
            else
            {
                PanelColumn.Width = new GridLength(.4, GridUnitType.Star);
                HideButton.Content = "Hide Panel";

            }
        }

        /// <summary>
        /// The window is static and outlives each click. Removing the handler before adding it
        /// keeps exactly one Closing handler, however many times the button is clicked.
        /// </summary>
        private void RxTxMappingButton_Click(object sender, RoutedEventArgs e)
        {
            RxTxMappingWindow.Closing -= RxTxMappingWindow_Closing;
            RxTxMappingWindow.Closing += RxTxMappingWindow_Closing;
            RxTxMappingWindow.Show();
        }
        /// <summary>
        /// Cancelling the close keeps the shared window alive, because a WPF window that has been
        /// closed cannot be shown again.
        /// </summary>
        private static void RxTxMappingWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            RxTxMappingWindow.Hide();
        }

        /// <summary>
        /// The thickness is written back only when the LineThickness attribute already exists. The
        /// value comes from the model's XYLineThickness, and the IC file is saved on every change.
        /// </summary>
        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            XmlNode findNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            if (findNode.Attributes["LineThickness"]?.Value != null)
            {
                findNode.Attributes["LineThickness"].Value = TrackpadModel.trackpadModel.XYLineThickness.ToString();
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
            }
        }

        /// <summary>
        /// Line labels take precedence when both flags are set. With neither flag set, the label
        /// visibilities stay as they were.
        /// </summary>
        private void LineCheck_Click(object sender, RoutedEventArgs e)
        {
            if (TrackpadModel.trackpadModel.LineCheckEnabled)
            {
                TrackpadModel.trackpadModel.LineLabelVisibility = Visibility.Visible;
                TrackpadModel.trackpadModel.MarkerLabelVisibility = Visibility.Collapsed;
            }
            else if (TrackpadModel.trackpadModel.MarkerCheckEnabled)
            {
                TrackpadModel.trackpadModel.LineLabelVisibility = Visibility.Collapsed;
                TrackpadModel.trackpadModel.MarkerLabelVisibility = Visibility.Visible;
            }
        }
    }
}
