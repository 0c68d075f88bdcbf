/*
 * Keeps the shared state of a trackpad view and turns raw byte frames from a queue into per-cell
 * values, finger positions, trails and wheel ticks that WPF bindings and canvases show. The
 * constructor of the static instance reads the Trackpad node of the current IC document for the
 * streaming mode and drawing options. StartTrackpad then reads the pad dimensions, sizes every
 * per-finger list, builds a fresh finger canvas and starts a 30 ms DispatcherTimer. On each tick,
 * Dt_Tick drains the frames present in TPCollection, works out from the enabled streams where each
 * data block sits, and decodes only frames whose length matches that layout exactly. Cell words
 * pass through CalculateValue, whose bit-selecting overload uses GetInteger and
 * CreateCompositeInt, into trackpadDict entries that must already exist for every decoded key.
 * StopTrackpad halts the timer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using CommonModule;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Windows.Threading;
using Controls = System.Windows.Controls;
using System;

namespace TrackpadModule
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand: each bindable property stores into a private
    /// field and raises PropertyChanged with its own name, while plain public fields and lists such
    /// as FingerCounter or PrevFingerX raise nothing when changed.
    /// </summary>
    public class TrackpadModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created when the type is first used, so the constructor's read of ICModel.CurrentIC
        /// needs an IC document loaded by then. Dt_Tick reads several layout settings through this
        /// field rather than through this, so the two sources agree only when the running instance
        /// is this one.
        /// </summary>
        public static TrackpadModel trackpadModel = new TrackpadModel();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Degrees added to the decoded wheel angle only when placing the tick on the canvas; the
        /// Angle values shown to bindings leave it out. Set from the WheelAngleOffset attribute
        /// when present, otherwise 0.
        /// </summary>
        public int WheelAngleOffset;
        /// <summary>
        /// When true, Dt_Tick stores cell values under the key "column-row" instead of
        /// "row-column", so the grid appears transposed.
        /// </summary>
        public bool SwitchXY;
        /// <summary>
        /// Byte offset of the finger block within the current frame; Dt_Tick rewrites it for each
        /// frame before reading from it.
        /// </summary>
        public int fingerstreamingindex;
        /// <summary>
        /// Byte offset of the wheel block within the current frame, rewritten by Dt_Tick for each
        /// frame in the same way.
        /// </summary>
        public int circularfingerstreamingindex;

        //Dictionaries used during script writing
        public List<string> HiddenOptions = new List<string>();
        /// <summary>
        /// MaxRxs and MaxTxs give the full stride of a 2D frame: each word block holds MaxRxs ×
        /// MaxTxs words, and each row carries MaxRxs words of which only AmountOfColumns are shown.
        /// </summary>
        public int MaxRxs { get; set; }
        /// <summary>
        /// Bytes that each row of touch or snap bits occupies in 2D bit layouts; a row's bits fill
        /// whole bytes and the padding up to this width is skipped.
        /// </summary>
        public int TouchBytesPerRow_2D { get; set; }
        public int MaxTxs { get; set; }

        /// <summary>
        /// Is2D switches the word blocks and the cell loop to the MaxRxs/MaxTxs stride and the bit
        /// blocks to per-row bytes; IsTouch2D alone switches only the touch and snap bit blocks to
        /// the per-row byte layout.
        /// </summary>
        public bool Is2D { get; set; }
        public bool IsTouch2D { get; set; }

        public bool RxTxMappingAvailable { get; set; }
        private ObservableCollection<int> _rxtxmapping = new ObservableCollection<int>();

        public ObservableCollection<int> RxTxMapping
        {
            get { return _rxtxmapping; }
            set
            {
                _rxtxmapping = value;
                OnPropertyChanged("RxTxMapping");
            }
        }

        public List<IntegerUpDown> RxTxMappingUpDowns { get; set; }
        public string RxTxMappingAddress { get; set; }

        /// <summary>
        /// Full-scale range of the raw X coordinate: a raw value becomes pixels as raw /
        /// XResolution × XResolutionScaled, and for the wheel it counts as one full turn. Dt_Tick
        /// raises a zero to 1 before drawing trails.
        /// </summary>
        public int XResolution
        {
            get { return _xresolution; }
            set
            {
                _xresolution = value;
                OnPropertyChanged("XResolution");
            }
        }
        private int _xresolution;

        public int YResolution
        {
            get { return _yresolution; }
            set
            {
                _yresolution = value;
                OnPropertyChanged("YResolution");
            }
        }
        private int _yresolution;


        /// <summary>
        /// Width in pixels of the area finger coordinates are drawn into; the wheel ring uses half
        /// of it as its horizontal radius, and YResolutionScaled plays the same parts vertically.
        /// </summary>
        public double XResolutionScaled
        {
            get { return _xresolutionscaled; }
            set
            {
                _xresolutionscaled = value;
                OnPropertyChanged("XResolutionScaled");
            }
        }
        private double _xresolutionscaled;

        public double YResolutionScaled
        {
            get { return _yresolutionscaled; }
            set
            {
                _yresolutionscaled = value;
                OnPropertyChanged("YResolutionScaled");
            }
        }
        private double _yresolutionscaled;

        public double TrackpadHeight
        {
            get { return _trackpadheight; }
            set
            {
                _trackpadheight = value;
                OnPropertyChanged("TrackpadHeight");
            }
        }
        private double _trackpadheight;

        public double TrackpadWidth
        {
            get { return _trackpadwidth; }
            set
            {
                _trackpadwidth = value;
                OnPropertyChanged("TrackpadWidth");
            }
        }
        private double _trackpadwidth;

        /// <summary>
        /// Signed 16-bit values from the relative XY block, taken only from the last matching frame
        /// of each tick.
        /// </summary>
        public int RelativeX
        {
            get { return _relativex; }
            set
            {
                _relativex = value;
                OnPropertyChanged("RelativeX");
            }
        }
        private int _relativex;

        public int RelativeY
        {
            get { return _relativey; }
            set
            {
                _relativey = value;
                OnPropertyChanged("RelativeY");
            }
        }
        private int _relativey;

        public ObservableCollection<string> CustomStreamingOptionsStartAddresses
        {
            get { return _customstreamingoptionstartaddresses; }
            set
            {
                _customstreamingoptionstartaddresses = value;
                OnPropertyChanged("CustomStreamingOptionsStartAddresses");
            }
        }
        private ObservableCollection<string> _customstreamingoptionstartaddresses;


        /// <summary>
        /// CustomStreamingOptionNames, CustomStreamingOptionBitIndices,
        /// CustomStreamingOptionsEnabled and CustomStreamingOptionsStartAddresses are parallel: one
        /// index names the same option in each.
        /// </summary>
        public List<string> CustomStreamingOptionNames = new List<string>();
        /// <summary>
        /// Each entry is a ';'-separated list of bit specs, one per sub-value a cell keeps for that
        /// option; the second CalculateValue overload parses each spec.
        /// </summary>
        public List<string> CustomStreamingOptionBitIndices = new List<string>();

        /// <summary>
        /// While this is false, Dt_Tick dequeues nothing, so frames wait in TPCollection; each
        /// decoded block also checks it again.
        /// </summary>
        public bool VariableStreamingDone = true;
        /// <summary>
        /// Mode flags that the constructor sets from StreamingOption; every enabled block adds its
        /// bytes to the frame layout Dt_Tick expects.
        /// </summary>
        public bool StreamNoneEnabled
        {
            get { return _streamnoneenabled; }
            set
            {
                _streamnoneenabled = value;
                OnPropertyChanged("StreamNoneEnabled");
            }
        }
        private bool _streamnoneenabled;

        public bool StreamCountsEnabled
        {
            get { return _streamcountsenabled; }
            set
            {
                _streamcountsenabled = value;
                OnPropertyChanged("StreamCountsEnabled");
            }
        }
        private bool _streamcountsenabled;

        /// <summary>
        /// Counts-and-references mode also streams the counts block, followed by a block of
        /// references that Dt_Tick stores in each cell's LTA.
        /// </summary>
        public bool StreamCountsAndRefEnabled
        {
            get { return _streamcountandrefsenabled; }
            set
            {
                _streamcountandrefsenabled = value;
                OnPropertyChanged("StreamCountsAndRefEnabled");
            }
        }
        private bool _streamcountandrefsenabled;

        public bool StreamDeltasEnabled
        {
            get { return _streamdeltasenabled; }
            set
            {
                _streamdeltasenabled = value;
                OnPropertyChanged("StreamDeltasEnabled");
            }
        }
        private bool _streamdeltasenabled;

        public bool StreamATICompensationEnabled
        {
            get { return _streamaticompensationenabled; }
            set
            {
                _streamaticompensationenabled = value;
                OnPropertyChanged("StreamATICompensationEnabled");
            }
        }
        private bool _streamaticompensationenabled;

        public bool StreamTouchBitsEnabled
        {
            get { return _streamtouchbitsenabled; }
            set
            {
                _streamtouchbitsenabled = value;
                OnPropertyChanged("StreamTouchBitsEnabled");
            }
        }
        private bool _streamtouchbitsenabled;

        public bool StreamSnapBitsEnabled
        {
            get { return _streamsnapbitsenabled; }
            set
            {
                _streamsnapbitsenabled = value;
                OnPropertyChanged("StreamSnapBitsEnabled");
            }
        }
        private bool _streamsnapbitsenabled;

        /// <summary>
        /// If any entry is true, one block of words is expected per frame, and only the first
        /// enabled option's index is decoded from it.
        /// </summary>
        public ObservableCollection<bool> CustomStreamingOptionsEnabled
        {
            get { return _customstreamingoptionsenabled; }
            set
            {
                _customstreamingoptionsenabled = value;
                OnPropertyChanged("CustomStreamingOptionsEnabled");
            }
        }
        private ObservableCollection<bool> _customstreamingoptionsenabled = new ObservableCollection<bool>();

        public bool TrackpadSettingsEnabled
        {
            get { return _trackpadsettingsenabled; }
            set
            {
                _trackpadsettingsenabled = value;
                OnPropertyChanged("TrackpadSettingsEnabled");
            }
        }
        private bool _trackpadsettingsenabled;

        public int XYLineThickness
        {
            get { return _xylinethickness; }
            set
            {
                _xylinethickness = value;
                OnPropertyChanged("XYLineThickness");
            }
        }
        private int _xylinethickness = 3;

        public int XYMarkerSize
        {
            get { return _xymarkersize; }
            set
            {
                _xymarkersize = value;
                OnPropertyChanged("XYMarkerSize");
            }
        }
        private int _xymarkersize;

        public ObservableCollection<Color> XYLineColor
        {
            get { return _xylinecolor; }
            set
            {
                _xylinecolor = value;
                OnPropertyChanged("XYLineColor");
            }
        }
        /// <summary>
        /// Entry k colours finger k's trail, marker and wheel tick, so the list needs one entry per
        /// finger; the constructor replaces these defaults with LineColors from the IC document.
        /// </summary>
        private ObservableCollection<Color> _xylinecolor = new ObservableCollection<Color>()
        {
            Colors.DarkOrange, Colors.DarkGreen, Colors.DarkBlue,
            Colors.DarkRed, Colors.Pink, Colors.Purple, Colors.Maroon, Colors.Aqua, Colors.GreenYellow, Colors.Brown
        };

        /// <summary>
        /// One ellipse per finger, made by StartTrackpad and kept on FingerLinesCanvas; Dt_Tick
        /// resizes, moves, shows or collapses them rather than creating new ones.
        /// </summary>
        public ObservableCollection<Ellipse> CircleMarkers
        {
            get { return _circlemarkers; }
            set
            {
                _circlemarkers = value;
                OnPropertyChanged("CircleMarkers");
            }
        }
        private ObservableCollection<Ellipse> _circlemarkers = new ObservableCollection<Ellipse>();

        /// <summary>
        /// Per-finger values with one entry per finger index from StartTrackpad; Dt_Tick overwrites
        /// entry k in place, so the collections must already hold MaxAmountOfFingers entries.
        /// </summary>
        public ObservableCollection<int> FingerX
        {
            get { return _fingerx; }
            set
            {
                _fingerx = value;
                OnPropertyChanged("FingerX");
            }
        }
        private ObservableCollection<int> _fingerx = new ObservableCollection<int>();

        public ObservableCollection<int> FingerY
        {
            get { return _fingery; }
            set
            {
                _fingery = value;
                OnPropertyChanged("FingerY");
            }
        }
        private ObservableCollection<int> _fingery = new ObservableCollection<int>();

        public ObservableCollection<int> FingerTouchStrength
        {
            get { return _fingertouchstrength; }
            set
            {
                _fingertouchstrength = value;
                OnPropertyChanged("FingerTouchStrength");
            }
        }
        private ObservableCollection<int> _fingertouchstrength = new ObservableCollection<int>();

        public ObservableCollection<int> FingerArea
        {
            get { return _fingerarea; }
            set
            {
                _fingerarea = value;
                OnPropertyChanged("FingerArea");
            }
        }
        private ObservableCollection<int> _fingerarea = new ObservableCollection<int>();

        /// <summary>
        /// LightGreen while finger k reports a position, Transparent once its X word reads 65535.
        /// </summary>
        public ObservableCollection<Brush> FingerActivityColor
        {
            get { return _fingeractivitycolor; }
            set
            {
                _fingeractivitycolor = value;
                OnPropertyChanged("FingerActivityColor");
            }
        }
        private ObservableCollection<Brush> _fingeractivitycolor = new ObservableCollection<Brush>();

        public ObservableCollection<int> FingerID
        {
            get { return _fingerid; }
            set
            {
                _fingerid = value;
                OnPropertyChanged("FingerID");
            }
        }
        private ObservableCollection<int> _fingerid = new ObservableCollection<int>();

        public List<int> FingerStartIndices { get; set; } = new List<int>();
        /// <summary>
        /// Only its Count is used here: each finger takes Count × 2 bytes in the finger block,
        /// while X, Y, strength and area are read at the fixed offsets 0, 2, 4 and 6 within that
        /// stride.
        /// </summary>
        public List<string> FingerDataAvailable = new List<string>();
        public List<Brush> FingerBrushes = new List<Brush>() { Brushes.Green, Brushes.Orange };

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so Dt_Tick can change canvases and bound
        /// collections directly.
        /// </summary>
        public DispatcherTimer dt = new DispatcherTimer();
        private DispatcherTimer dt_finger1 = new DispatcherTimer();

        /// <summary>
        /// Keys are strings such as "2-5" for row 2, column 5, swapped when SwitchXY is set;
        /// Dt_Tick indexes without checking, so an entry must exist for every key the layout
        /// reaches.
        /// </summary>
        public Dictionary<string, TrackpadCellModel> trackpadDict = new Dictionary<string, TrackpadCellModel>();

        /// <summary>
        /// Each element is one complete frame; the concurrent queue lets producers enqueue from
        /// another thread while Dt_Tick dequeues on the UI thread.
        /// </summary>
        public ConcurrentQueue<List<byte>> TPCollection = new ConcurrentQueue<List<byte>>();

        /// <summary>
        /// Last raw X and Y of each finger, the start of its next trail segment; FingerCounter[k]
        /// is 0 until finger k's first point is stored and goes back to 0 when the finger lifts.
        /// </summary>
        public List<double> PrevFingerX { get; set; } = new List<double>();
        public List<double> PrevFingerY { get; set; } = new List<double>();
        public List<int> FingerCounter { get; set; } = new List<int>();

        public List<int> CurrentTouchStrengths = new List<int>();
        public List<int> PrevTouchStrengths = new List<int>();

        public ObservableCollection<Color> WheelXYLineColor
        {
            get { return _wheelxylinecolor; }
            set
            {
                _wheelxylinecolor = value;
                OnPropertyChanged("WheelXYLineColor");
            }
        }
        private ObservableCollection<Color> _wheelxylinecolor = new ObservableCollection<Color>()
        {
            Colors.DarkOrange, Colors.DarkGreen, Colors.DarkBlue,
            Colors.DarkRed, Colors.Pink, Colors.Purple, Colors.Maroon, Colors.Aqua, Colors.GreenYellow, Colors.Brown
        };

        /// <summary>
        /// Raw wheel word per finger; 65535 marks no finger on the wheel.
        /// </summary>
        public ObservableCollection<int> WheelOutput
        {
            get { return _wheeloutput; }
            set
            {
                _wheeloutput = value;
                OnPropertyChanged("WheelOutput");
            }
        }
        private ObservableCollection<int> _wheeloutput = new ObservableCollection<int>();

        /// <summary>
        /// Wheel position in degrees to one decimal, taken as a share of XResolution, without
        /// WheelAngleOffset.
        /// </summary>
        public ObservableCollection<double> Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                OnPropertyChanged("Angle");
            }
        }
        private ObservableCollection<double> _angle = new ObservableCollection<double>();

        public ObservableCollection<int> WheelFingerTouchStrength
        {
            get { return _wheelfingertouchstrength; }
            set
            {
                _wheelfingertouchstrength = value;
                OnPropertyChanged("WheelFingerTouchStrength");
            }
        }
        private ObservableCollection<int> _wheelfingertouchstrength = new ObservableCollection<int>();

        public ObservableCollection<int> WheelFingerArea
        {
            get { return _wheelfingerarea; }
            set
            {
                _wheelfingerarea = value;
                OnPropertyChanged("WheelFingerArea");
            }
        }
        private ObservableCollection<int> _wheelfingerarea = new ObservableCollection<int>();

        public ObservableCollection<Brush> WheelFingerActivityColor
        {
            get { return _wheelfingeractivitycolor; }
            set
            {
                _wheelfingeractivitycolor = value;
                OnPropertyChanged("WheelFingerActivityColor");
            }
        }
        private ObservableCollection<Brush> _wheelfingeractivitycolor = new ObservableCollection<Brush>();


        /// <summary>
        /// When true, Dt_Tick adds one Line per touching finger for each matching frame after that
        /// finger's first point, so trails grow on FingerLinesCanvas until something removes them.
        /// </summary>
        public bool LineCheckEnabled
        {
            get { return _linecheckenabled; }
            set
            {
                _linecheckenabled = value;
                OnPropertyChanged("LineCheckEnabled");
            }
        }
        private bool _linecheckenabled;

        /// <summary>
        /// When true, each touching finger's CircleMarkers entry is styled, shown and moved to its
        /// latest point.
        /// </summary>
        public bool MarkerCheckEnabled
        {
            get { return _markercheckenabled; }
            set
            {
                _markercheckenabled = value;
                OnPropertyChanged("MarkerCheckEnabled");
            }
        }
        private bool _markercheckenabled;

        public Visibility LineLabelVisibility
        {
            get { return _linelabelvisibility; }
            set
            {
                _linelabelvisibility = value;
                OnPropertyChanged("LineLabelVisibility");
            }
        }
        private Visibility _linelabelvisibility;

        public Visibility MarkerLabelVisibility
        {
            get { return _markerlabelvisibility; }
            set
            {
                _markerlabelvisibility = value;
                OnPropertyChanged("MarkerLabelVisibility");
            }
        }
        private Visibility _markerlabelvisibility;

        public Visibility CountsVisibility
        {
            get { return _countsvisibility; }
            set
            {
                _countsvisibility = value;
                OnPropertyChanged("CountsVisibility");
            }
        }
        private Visibility _countsvisibility;

        public Visibility CountsAndRefVisibility
        {
            get { return _countsandrefvisibility; }
            set
            {
                _countsandrefvisibility = value;
                OnPropertyChanged("CountsAndRefVisibility");
            }
        }
        private Visibility _countsandrefvisibility;

        public Visibility DeltaVisibility
        {
            get { return _deltavisibility; }
            set
            {
                _deltavisibility = value;
                OnPropertyChanged("DeltaVisibility");
            }
        }
        private Visibility _deltavisibility;

        public Visibility ATICompensationVisibility
        {
            get { return _aticompensationvisibility; }
            set
            {
                _aticompensationvisibility = value;
                OnPropertyChanged("ATICompensationVisibility");
            }
        }
        private Visibility _aticompensationvisibility;

        public Visibility TouchVisibility
        {
            get { return _touchvisibility; }
            set
            {
                _touchvisibility = value;
                OnPropertyChanged("TouchVisibility");
            }
        }
        private Visibility _touchvisibility;

        public Visibility SnapVisibility
        {
            get { return _snapvisibility; }
            set
            {
                _snapvisibility = value;
                OnPropertyChanged("SnapVisibility");
            }
        }
        private Visibility _snapvisibility;

        public ObservableCollection<Visibility> CustomStreamingOptionsVisibility
        {
            get { return _customstreamingoptionsvisibility; }
            set
            {
                _customstreamingoptionsvisibility = value;
                OnPropertyChanged("CustomStreamingOptionsVisibility");
            }
        }
        private ObservableCollection<Visibility> _customstreamingoptionsvisibility = new ObservableCollection<Visibility>();

        public Visibility EngineeringSettingsVisibility
        {
            get { return _engineeringsettingsvisibility; }
            set
            {
                _engineeringsettingsvisibility = value;
                OnPropertyChanged("EngineeringSettingsVisibility");
            }
        }
        private Visibility _engineeringsettingsvisibility = Visibility.Collapsed;
        public int AmountOfCells { get; set; }
        public int AmountOfColumns { get; set; }

        /// <summary>
        /// Number of finger slots in each frame; it sizes every per-finger list and the finger ID,
        /// finger and wheel blocks.
        /// </summary>
        public int MaxAmountOfFingers { get; set; }
        /// <summary>
        /// XAvailable, YAvailable, TSAvailable and AreaAvailable choose which of a finger's four
        /// words are copied into the bound lists; trails, markers and the touch check read X and Y
        /// from the frame whatever these say.
        /// </summary>
        public bool XAvailable { get; set; }
        public bool YAvailable { get; set; }
        public bool TSAvailable { get; set; }
        public bool AreaAvailable { get; set; }
        public int AmountOfRows { get; set; }

        public int CountsStartIndex { get; set; }
        public int LTAStartIndex { get; set; }
        public int WheelOutputStartIndex { get; set; }
        public int TouchStatusStartIndex { get; set; }
        /// <summary>
        /// CircularDisplayActive adds 8 bytes per finger of wheel data at the end of each frame and
        /// RelativeXYAvailable 4 bytes of relative XY; FingersXYAvailable and FingersIDAvailable
        /// add the finger and ID blocks.
        /// </summary>
        public bool CircularDisplayActive { get; set; }
        public bool RelativeXYAvailable { get; set; }
        public bool FingersXYAvailable { get; set; }
        public bool FingersIDAvailable { get; set; }

        #region Functions
        /// <summary>
        /// Reads the pad's sizes from the .ic file, gives every per-finger list one entry per finger
        /// and replaces the finger canvas with a new one that holds only the finger markers. Views
        /// must read FingerLinesCanvas again to show the new canvas.
        /// </summary>
        public void StartTrackpad()
        {
            // The Trackpad node must exist, as its attributes are read directly.
            var tpmodule = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            FingerLinesCanvas?.Children.Clear();

            // A fresh canvas on each start, so old trails and wheel ticks don't carry over.
            FingerLinesCanvas = new Controls.Canvas()
            {
                Background = Brushes.Transparent
            };
            // Missing attributes count as 0, while a non-numeric value makes int.Parse throw. With
            // MaxAmountOfFingers at 0 every per-finger list stays empty and the finger and wheel
            // loops of Dt_Tick run no times.
            WheelOutputStartIndex = int.Parse(tpmodule.Attributes["WheelOutputStartIndex"]?.Value ?? "0");
            AmountOfRows = int.Parse(tpmodule.Attributes["AmountOfRows"]?.Value ?? "0");
            AmountOfColumns = int.Parse(tpmodule.Attributes["AmountOfColumns"]?.Value ?? "0");
            MaxAmountOfFingers = int.Parse(tpmodule.Attributes["MaxAmountOfFingers"]?.Value ?? "0");
            XResolution = int.Parse(tpmodule.Attributes["XResolution"]?.Value ?? "0");
            YResolution = int.Parse(tpmodule.Attributes["YResolution"]?.Value ?? "0");

            // Every list that Dt_Tick and the Clear handlers index by finger gets one entry per
            // finger, emptied first so that a second start doesn't grow them.
            FingerX.Clear();
            FingerY.Clear();
            FingerTouchStrength.Clear();
            FingerArea.Clear();
            FingerActivityColor.Clear();
            FingerID.Clear();
            FingerCounter.Clear();
            PrevFingerX.Clear();
            PrevFingerY.Clear();
            CircleMarkers.Clear();
            WheelOutput.Clear();
            Angle.Clear();
            WheelFingerTouchStrength.Clear();
            WheelFingerArea.Clear();
            WheelFingerActivityColor.Clear();
            CircleTick.Clear();
            tickadded.Clear();
            for (int k = 0; k < MaxAmountOfFingers; k++)
            {
                FingerX.Add(0);
                FingerY.Add(0);
                FingerTouchStrength.Add(0);
                FingerArea.Add(0);
                FingerActivityColor.Add(Brushes.Transparent);
                FingerID.Add(0);
                FingerCounter.Add(0);
                PrevFingerX.Add(0);
                PrevFingerY.Add(0);
                // The markers live on the finger canvas from the start; the Clear handlers put
                // them back after a clear.
                CircleMarkers.Add(new Ellipse() { Visibility = Visibility.Collapsed });
                FingerLinesCanvas.Children.Add(CircleMarkers[k]);
                WheelOutput.Add(0);
                Angle.Add(0);
                WheelFingerTouchStrength.Add(0);
                WheelFingerArea.Add(0);
                WheelFingerActivityColor.Add(Brushes.Transparent);
                // Wheel ticks are made here but join the canvas only on a finger's first wheel
                // touch, which tickadded records.
                CircleTick.Add(new Ellipse());
                tickadded.Add(false);
            }
            // Columns first, then rows, as RxTxMapping's spinners and DrawGrid's tooltips read it.
            RxTxMapping.Clear();
            for (int i = 0; i < AmountOfColumns + AmountOfRows; i++)
            {
                RxTxMapping.Add(0);
            }

            // The handler is attached once however often the trackpad is started, and a 30 ms
            // interval sets the decode and redraw rate.
            dt.Tick -= Dt_Tick;
            dt.Tick += Dt_Tick;
            dt.Interval = new System.TimeSpan(0, 0, 0, 0, 30);
            dt.Start();

            dt_finger1.Tick -= Dt_finger1_Tick;
            dt_finger1.Tick += Dt_finger1_Tick;
            // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so
            // TrackpadRefreshRate is taken as milliseconds.
            dt_finger1.Interval = new System.TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TrackpadRefreshRate);
        }

        public Controls.Canvas FingerLinesCanvas { get; set; }

        private void Dt_finger1_Tick(object sender, System.EventArgs e)
        {
        }

        private bool firsttouch = true;
        private bool FirstMarkerDraw = true;

        public List<Ellipse> CircleTick = new List<Ellipse>();
        public List<bool> tickadded = new List<bool>();

        /// <summary>
        /// Takes a snapshot of the queue length, so frames added during the tick wait for the next
        /// one, then for each of those frames rebuilds the block offsets from the current flags and
        /// decodes the frame only if its length matches. The cell grid, relative XY and finger IDs
        /// come from the last frame of the batch alone, while finger trails, markers and the wheel
        /// are updated from every matching frame, so trails keep all their points.
        /// </summary>
        private void Dt_Tick(object sender, System.EventArgs e)
        {
            int queuecount = TPCollection.Count;
            if (VariableStreamingDone)
            {
                for (int index = 0; index < queuecount; index++)
                {
                    // The frame leaves the queue even if it is rejected below, so a frame of the
                    // wrong length is dropped, not retried.
                    TPCollection.TryDequeue(out List<byte> tempdata);
                    if (tempdata.Count == 0)
                    {
                        continue;
                    }

                    // W_ variables hold the start byte of each block in the frame and L_sum the
                    // running total, so the order of the if blocks below is the order of blocks in
                    // a frame.
                    int W_cnt = 0;
                    int W_ref = 0;
                    int W_delta = 0;
                    int W_touch = 0;
                    int W_snap = 0;
                    int W_aticompensation = 0;
                    int W_custom = 0;
                    int W_bit_snap = 0;
                    int W_bit_touch = 0;
                    // Bit cursors for the touch and snap blocks: the byte offset within the block,
                    // the bit within that byte, and for 2D bit layouts the number of bits read in
                    // the current row.
                    int touchbitindex = 0;
                    int snapbitindex = 0;
                    int L_sum = 0;
                    int touchbitsinrow = 0;
                    int snapbitsinrow = 0;

                    int rxydatastartindex = 0;
                    int ridstartindex = 0;

                    int cellbyteindex = 0;
                    {
                        // Worked layout, not 2D, 4 rows by 6 columns, counts with touch bits:
                        // counts start at 0 and take 4 × 6 × 2 = 48 bytes, touch bits start at 48
                        // and take 48 / 8 = 6 bytes, so a frame must be 54 bytes long.
                        if (StreamCountsEnabled || StreamCountsAndRefEnabled)
                        {
                            W_cnt = L_sum;
                            if (!Is2D)
                            {
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                            }
                            else
                            {
                                // In 2D each word block is sized for the full MaxRxs × MaxTxs
                                // array, even though only AmountOfRows × AmountOfColumns cells are
                                // shown.
                                L_sum = L_sum + trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                            }
                        }

                        if (StreamCountsAndRefEnabled)
                        {
                            W_ref = L_sum;
                            if (!Is2D)
                            {
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                            }
                            else
                            {
                                L_sum = L_sum + trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                            }
                        }

                        if (StreamDeltasEnabled)
                        {
                            W_delta = L_sum;
                            if (!Is2D)
                            {
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                            }
                            else
                            {
                                L_sum = L_sum + trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                            }
                        }

                        if (StreamATICompensationEnabled)
                        {
                            W_aticompensation = L_sum;
                            if (!Is2D)
                            {
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                            }
                            else
                            {
                                L_sum = L_sum + trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                            }
                        }

                        // One block only, however many options are enabled.
                        if (CustomStreamingOptionsEnabled.Contains(true))
                        {
                            W_custom = L_sum;
                            if (!Is2D)
                            {
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                            }
                            else
                            {
                                L_sum = L_sum + trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                            }
                        }


                        if (StreamTouchBitsEnabled)
                        {
                            W_touch = L_sum;

                            if (!Is2D && !IsTouch2D)
                            {
                                // The division is integer division done before the Ceiling; for 5
                                // × 5 cells it gives 50 / 8 = 6 bytes.
                                L_sum = L_sum + (int)System.Math.Ceiling(System.Convert.ToDecimal(trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2 / 8));
                            }
                            else
                            {
                                // 2D bit blocks take whole bytes per row: 4 rows with
                                // TouchBytesPerRow_2D of 2 give 8 bytes.
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.TouchBytesPerRow_2D;
                            }

                        }


                        if (StreamSnapBitsEnabled)
                        {
                            W_snap = L_sum;
                            if (!Is2D && !IsTouch2D)
                            {
                                L_sum = L_sum + (int)System.Math.Ceiling(System.Convert.ToDecimal(trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2 / 8));
                            }
                            else
                            {
                                L_sum = L_sum + trackpadModel.AmountOfRows * trackpadModel.TouchBytesPerRow_2D;
                            }
                        }
                        if (RelativeXYAvailable)
                        {
                            rxydatastartindex = L_sum;
                            // Two little-endian 16-bit words, X then Y.
                            L_sum = L_sum + 4;
                        }

                        if (FingersIDAvailable)
                        {
                            ridstartindex = L_sum;
                            L_sum = L_sum + MaxAmountOfFingers;
                        }
                        if (FingersXYAvailable)
                        {
                            fingerstreamingindex = L_sum;
                            // Example: 2 fingers with four entries in FingerDataAvailable take 2 ×
                            // 4 × 2 = 16 bytes.
                            L_sum = L_sum + MaxAmountOfFingers * FingerDataAvailable.Count * 2;
                        }

                        if (CircularDisplayActive)
                        {
                            circularfingerstreamingindex = L_sum;
                            L_sum = L_sum + MaxAmountOfFingers * 8;
                        }

                        // Frames of any other length are skipped silently, so a layout that
                        // doesn't match the incoming frames shows as a view that never updates.
                        if (L_sum == tempdata.Count)
                        {
                            int jend = 0;
                            int iend = 0;

                            // Only the newest frame of the batch refreshes the grid; if that frame
                            // was rejected above, the grid keeps its old values for this tick.
                            if (index == queuecount - 1)
                            {
                                if (Is2D)
                                {
                                    // In 2D the loops are bounded by the full array, but the
                                    // breaks further down stop after AmountOfColumns cells per row
                                    // and AmountOfRows rows.
                                    iend = MaxRxs;
                                    jend = MaxTxs;
                                }
                                else
                                {
                                    iend = trackpadModel.AmountOfColumns;
                                    jend = trackpadModel.AmountOfRows;
                                }

                                // cellbyteindex walks the word blocks two bytes per cell and is
                                // shared by every block, each adding its own W_ offset to it.
                                for (int j = 0; j < jend; j++)
                                {
                                    for (int i = 0; i < iend; i++)
                                    {
                                        if (trackpadModel.StreamCountsAndRefEnabled || trackpadModel.StreamCountsEnabled)
                                        {
                                            if (VariableStreamingDone)
                                            {
                                                if (!SwitchXY)
                                                {
                                                    // Counts are unsigned little-endian 16-bit words, so
                                                    // bytes 0x34 0x12 give 4660.
                                                    trackpadDict[$"{j}-{i}"].Counts = CalculateValue(tempdata, $"{cellbyteindex + W_cnt}-{cellbyteindex + 1 + W_cnt}", "false", "little");
                                                }
                                                else
                                                {
                                                    trackpadDict[$"{i}-{j}"].Counts = CalculateValue(tempdata, $"{cellbyteindex + W_cnt}-{cellbyteindex + 1 + W_cnt}", "false", "little");
                                                }
                                            }
                                        }

                                        if (trackpadModel.StreamCountsAndRefEnabled && VariableStreamingDone)
                                        {
                                            if (!SwitchXY)
                                            {
                                                trackpadDict[$"{j}-{i}"].LTA = CalculateValue(tempdata, $"{cellbyteindex + W_ref}-{cellbyteindex + W_ref + 1}", "false", "little");
                                            }
                                            else
                                            {
                                                trackpadDict[$"{i}-{j}"].LTA = CalculateValue(tempdata, $"{cellbyteindex + W_ref}-{cellbyteindex + W_ref + 1}", "false", "little");
                                            }
                                        }

                                        if (trackpadModel.StreamDeltasEnabled && VariableStreamingDone)
                                        {
                                            if (!SwitchXY)
                                            {
                                                // Deltas are signed: bytes 0xFE 0xFF decode to -2,
                                                // not 65534.
                                                trackpadDict[$"{j}-{i}"].Delta = CalculateValue(tempdata, $"{cellbyteindex + W_delta}-{cellbyteindex + 1 + W_delta}", "true", "little");
                                            }
                                            else
                                            {
                                                trackpadDict[$"{i}-{j}"].Delta = CalculateValue(tempdata, $"{cellbyteindex + W_delta}-{cellbyteindex + 1 + W_delta}", "true", "little");
                                            }
                                        }

                                        if (trackpadModel.StreamATICompensationEnabled && VariableStreamingDone)
                                        {
                                            if (!SwitchXY)
                                            {
                                                trackpadDict[$"{j}-{i}"].ATICompensation = CalculateValue(tempdata, $"{cellbyteindex + W_aticompensation}-{cellbyteindex + 1 + W_aticompensation}", "false", "little");
                                            }
                                            else
                                            {
                                                trackpadDict[$"{i}-{j}"].ATICompensation = CalculateValue(tempdata, $"{cellbyteindex + W_aticompensation}-{cellbyteindex + 1 + W_aticompensation}", "false", "little");
                                            }
                                        }

                                        if (trackpadModel.StreamTouchBitsEnabled && VariableStreamingDone)
                                        {
                                            // W_bit_touch is the byte offset within the touch block.
                                            // One bit is read per cell in loop order.
                                            if (CommonFunctions.IsBitSet(tempdata[W_touch + W_bit_touch], touchbitindex))
                                            {
                                                if (!SwitchXY)
                                                {
                                                    trackpadDict[$"{j}-{i}"].CellColor = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#92a8d2");
                                                    trackpadDict[$"{j}-{i}"].TouchActive = true;
                                                }
                                                else
                                                {
                                                    trackpadDict[$"{i}-{j}"].CellColor = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#92a8d2");
                                                    trackpadDict[$"{i}-{j}"].TouchActive = true;
                                                }
                                            }
                                            else
                                            {
                                                if (!SwitchXY)
                                                {
                                                    trackpadDict[$"{j}-{i}"].CellColor = Brushes.Transparent;
                                                    trackpadDict[$"{j}-{i}"].TouchActive = false;
                                                }
                                                else
                                                {
                                                    trackpadDict[$"{i}-{j}"].CellColor = Brushes.Transparent;
                                                    trackpadDict[$"{i}-{j}"].TouchActive = false;
                                                }
                                            }

                                            // 2D example, 10 columns with TouchBytesPerRow_2D of
                                            // 2: the first 8 bits use byte 0, the next 2 use byte
                                            // 1, and at the tenth bit W_bit_touch gains ceil((16 −
                                            // 10) / 8) = 1, so the next row starts at byte 2.
                                            touchbitindex = touchbitindex + 1;
                                            touchbitsinrow = touchbitsinrow + 1;

                                            if (Is2D || IsTouch2D)
                                            {
                                                if (touchbitindex == 8)
                                                {
                                                    W_bit_touch = W_bit_touch + 1;
                                                    touchbitindex = 0;
                                                }
                                                if (touchbitsinrow == AmountOfColumns)
                                                {
                                                    W_bit_touch = W_bit_touch + (int)System.Math.Ceiling(System.Convert.ToDecimal((TouchBytesPerRow_2D * 8) - AmountOfColumns) / 8);
                                                    touchbitsinrow = 0;
                                                    touchbitindex = 0;
                                                }
                                            }
                                            else
                                            {
                                                // Outside 2D bit layouts the bits run on across row
                                                // boundaries with no padding.
                                                if (touchbitindex == 8)
                                                {
                                                    W_bit_touch = W_bit_touch + 1;
                                                    touchbitindex = 0;
                                                }
                                            }
                                        }

                                        if (trackpadModel.StreamSnapBitsEnabled && VariableStreamingDone)
                                        {
                                            // Runs after the touch bits, so when both streams are
                                            // on, the snap result sets CellColor last and replaces
                                            // the touch colour.
                                            if (CommonFunctions.IsBitSet(tempdata[W_snap + W_bit_snap], snapbitindex))
                                            {
                                                if (!SwitchXY)
                                                {
                                                    trackpadDict[$"{j}-{i}"].CellColor = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#EA4958");
                                                    trackpadDict[$"{j}-{i}"].SnapActive = true;
                                                }
                                                else
                                                {
                                                    trackpadDict[$"{i}-{j}"].CellColor = (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#EA4958");
                                                    trackpadDict[$"{i}-{j}"].SnapActive = true;
                                                }
                                            }
                                            else
                                            {
                                                if (!SwitchXY)
                                                {
                                                    trackpadDict[$"{j}-{i}"].CellColor = Brushes.Transparent;
                                                    trackpadDict[$"{j}-{i}"].SnapActive = false;
                                                }
                                                else
                                                {
                                                    trackpadDict[$"{i}-{j}"].CellColor = Brushes.Transparent;
                                                    trackpadDict[$"{i}-{j}"].SnapActive = false;
                                                }
                                            }
                                            snapbitindex = snapbitindex + 1;
                                            snapbitsinrow = snapbitsinrow + 1;

                                            if (Is2D || IsTouch2D)
                                            {
                                                if (snapbitindex == 8)
                                                {
                                                    W_bit_snap = W_bit_snap + 1;
                                                    snapbitindex = 0;
                                                }
                                                if (snapbitsinrow == AmountOfColumns)
                                                {
                                                    W_bit_snap = W_bit_snap + (int)System.Math.Ceiling(System.Convert.ToDecimal((TouchBytesPerRow_2D * 8) - AmountOfColumns) / 8);
                                                    snapbitsinrow = 0;
                                                    snapbitindex = 0;
                                                }
                                            }
                                            else
                                            {

                                                if (snapbitindex == 8)
                                                {
                                                    W_bit_snap = W_bit_snap + 1;
                                                    snapbitindex = 0;
                                                }
                                            }
                                        }

                                        if (trackpadModel.CustomStreamingOptionsEnabled.Contains(true) && VariableStreamingDone)
                                        {
                                            // Each sub-value k of the cell reads the same two-byte
                                            // word with its own bit spec, the k-th ';'-separated
                                            // entry of that option's bit indices, so the cell's
                                            // list must not be longer than that spec list.
                                            var customoptionindex = CustomStreamingOptionsEnabled.IndexOf(true);
                                            if (!SwitchXY)
                                            {
                                                for (int k = 0; k < trackpadDict[$"{j}-{i}"].CustomStreamingValues[customoptionindex].Count; k++)
                                                {
                                                    trackpadDict[$"{j}-{i}"].CustomStreamingValues[customoptionindex][k] = CalculateValue(tempdata, $"{cellbyteindex + W_custom}-{cellbyteindex + 1 + W_custom}", "false", "little", CustomStreamingOptionBitIndices[customoptionindex].Split(';')[k]).ToString();
                                                }
                                            }
                                            else
                                            {
                                                for (int k = 0; k < trackpadDict[$"{i}-{j}"].CustomStreamingValues[customoptionindex].Count; k++)
                                                {
                                                    trackpadDict[$"{i}-{j}"].CustomStreamingValues[customoptionindex][k] = CalculateValue(tempdata, $"{cellbyteindex + W_custom}-{cellbyteindex + 1 + W_custom}", "false", "little", CustomStreamingOptionBitIndices[customoptionindex].Split(';')[k]).ToString();
                                                }
                                            }
                                        }


                                        if (Is2D)
                                        {
                                            // At a 2D row end, besides this cell's 2 bytes the
                                            // words of the unshown receivers are skipped: with
                                            // MaxRxs 10 and 8 columns the row takes 7 × 2 + 2 × 2
                                            // + 2 = 20 bytes, the full 2 × MaxRxs stride.
                                            if (i == AmountOfColumns - 1)
                                            {
                                                cellbyteindex = cellbyteindex + (2 * (MaxRxs - AmountOfColumns)) + 2;
                                                break;
                                            }
                                            else
                                            {

                                                cellbyteindex = cellbyteindex + 2;
                                            }
                                        }
                                        else
                                        {
                                            cellbyteindex = cellbyteindex + 2;
                                        }
                                    }
                                    if (Is2D && j == AmountOfRows - 1)
                                    {
                                        break;
                                    }
                                }



                                if (RelativeXYAvailable && VariableStreamingDone)
                                {
                                    // The short cast makes each word signed: bytes 0x10 0xFF give
                                    // -240.
                                    RelativeX = (short)(tempdata[rxydatastartindex]
                                        + (tempdata[rxydatastartindex + 1] << 8));
                                    RelativeY = (short)(tempdata[rxydatastartindex + 2]
                                        + (tempdata[rxydatastartindex + 3] << 8));
                                }
                                if (FingersIDAvailable && VariableStreamingDone)
                                {
                                    int ii = 0;
                                    // One byte per finger ID, in finger order.
                                    for (int j = ridstartindex; j < ridstartindex + MaxAmountOfFingers; j ++)
                                    {
                                        FingerID[ii] = tempdata[j];
                                        ii++;
                                    }
                                }
                            }
                            // Outside the last-frame check, so every matching frame adds its trail
                            // segments and moves the markers.
                            if (FingersXYAvailable && VariableStreamingDone)
                            {
                                int k = 0;
                                // j steps by one finger's stride of FingerDataAvailable.Count × 2
                                // bytes, and k counts fingers.
                                for (int j = fingerstreamingindex; j < fingerstreamingindex + MaxAmountOfFingers * (FingerDataAvailable.Count * 2); j = j + (FingerDataAvailable.Count * 2))
                                {
                                    if (XAvailable)
                                    {
                                        FingerX[k] = tempdata[j] + (tempdata[j + 1] << 8);
                                    }
                                    if (YAvailable)
                                    {
                                        FingerY[k] = tempdata[j + 2] + (tempdata[j + 3] << 8);
                                    }
                                    if (TSAvailable)
                                    {
                                        FingerTouchStrength[k] = tempdata[j + 4] + (tempdata[j + 5] << 8);
                                    }
                                    if (AreaAvailable)
                                    {
                                        FingerArea[k] = tempdata[j + 6] + (tempdata[j + 7] << 8);
                                    }

                                    // An X word of 65535 means the slot holds no finger; this
                                    // check reads the raw X even when XAvailable is false.
                                    if ((tempdata[j] + (tempdata[j + 1] << 8)) != 65535)
                                    {
                                        FingerActivityColor[k] = Brushes.LightGreen;

                                        if (LineCheckEnabled == true)
                                        {
                                            var line = new Line
                                            {
                                                Stroke = new SolidColorBrush(trackpadModel.XYLineColor[k]),
                                                StrokeThickness = trackpadModel.XYLineThickness,
                                                StrokeStartLineCap = PenLineCap.Round,
                                                StrokeEndLineCap = PenLineCap.Round
                                            };

                                            // A finger's first point after a lift only seeds
                                            // PrevFingerX and PrevFingerY, so a new trail never
                                            // joins the old one.
                                            if (FingerCounter[k] == 0)
                                            {
                                                PrevFingerX[k] = tempdata[j] + (tempdata[j + 1] << 8);
                                                PrevFingerY[k] = tempdata[j + 2] + (tempdata[j + 1 + 2] << 8);
                                                FingerCounter[k]++;

                                            }
                                            else
                                            {
                                                // Raising a zero resolution to 1 avoids dividing by
                                                // zero here and, since the bound property stays
                                                // changed, in later marker and wheel placements.
                                                if (XResolution == 0)
                                                {
                                                    XResolution = 1;
                                                }
                                                if (YResolution == 0)
                                                {
                                                    YResolution = 1;
                                                }
                                                // Raw to pixels: X of 512 with XResolution 1024 and
                                                // XResolutionScaled 300 gives 512 / 1024 × 300 =
                                                // 150.
                                                line.X1 = PrevFingerX[k] / XResolution * XResolutionScaled;
                                                line.Y1 = PrevFingerY[k] / YResolution * YResolutionScaled;
                                                line.X2 = (tempdata[j] + (tempdata[j + 1] << 8)) / (double)XResolution * XResolutionScaled;
                                                line.Y2 = (tempdata[j + 2] + (tempdata[j + 1 + 2] << 8)) / (double)YResolution * YResolutionScaled;

                                                PrevFingerX[k] = tempdata[j] + (tempdata[j + 1] << 8);
                                                PrevFingerY[k] = tempdata[j + 2] + (tempdata[j + 1 + 2] << 8);

                                                // Each segment is a new child of FingerLinesCanvas;
                                                // nothing in this method removes them.
                                                FingerLinesCanvas.Children.Add(line);
                                            }
                                        }
                                        if (MarkerCheckEnabled == true)
                                        {
                                            CircleMarkers[k].Stroke = new SolidColorBrush(trackpadModel.XYLineColor[k]);
                                            CircleMarkers[k].StrokeThickness = trackpadModel.XYMarkerSize;
                                            // The diameter is five times XYMarkerSize, and the
                                            // offsets below centre it on the point: with size 5
                                            // the ellipse is 25 wide and moves back by 25 / 2 =
                                            // 12, integer division.
                                            CircleMarkers[k].Width = trackpadModel.XYMarkerSize * 5;
                                            CircleMarkers[k].Height = trackpadModel.XYMarkerSize * 5;
                                            CircleMarkers[k].Fill = Brushes.Transparent;
                                            CircleMarkers[k].Visibility = Visibility.Visible;

                                            double x = ((tempdata[j] + (tempdata[j + 1] << 8)) / (double)XResolution * XResolutionScaled);
                                            double y = ((tempdata[j + 2] + (tempdata[j + 1 + 2] << 8)) / (double)YResolution * YResolutionScaled);

                                            Controls.Canvas.SetTop(CircleMarkers[k], y - (trackpadModel.XYMarkerSize * 5) / 2);
                                            Controls.Canvas.SetLeft(CircleMarkers[k], x - (trackpadModel.XYMarkerSize * 5) / 2);
                                        }
                                    }
                                    else
                                    {
                                        // A lift resets the counter so the next touch starts a new
                                        // trail, and hides the marker; lines already drawn stay.
                                        FingerActivityColor[k] = Brushes.Transparent;
                                        FingerCounter[k] = 0;
                                        CircleMarkers[k].Visibility = Visibility.Collapsed;
                                    }
                                    k++;
                                }
                            }
                            if (CircularDisplayActive)
                            {
                                int k = 0;
                                // Each wheel finger has 8 bytes: the position word at 0, strength
                                // at 4 and area at 6; bytes 2 and 3 are not read.
                                for (int j = circularfingerstreamingindex; j < circularfingerstreamingindex + MaxAmountOfFingers * 8; j = j + 8)
                                {
                                    WheelOutput[k] = tempdata[j] + (tempdata[j + 1] << 8);
                                    // Position as a share of a full turn: 256 of an XResolution of
                                    // 1024 is 90.0 degrees.
                                    Angle[k] = System.Math.Round(((tempdata[j] + (tempdata[j + 1] << 8)) / (double)XResolution) * 360, 1);
                                    WheelFingerTouchStrength[k] = tempdata[j + 4] + (tempdata[j + 5] << 8);
                                    WheelFingerArea[k] = tempdata[j + 6] + (tempdata[j + 7] << 8);

                                    if (WheelOutput[k] != 65535)
                                    {
                                        WheelFingerActivityColor[k] = Brushes.LightGreen;

                                        CircleTick[k].Height = 20;
                                        CircleTick[k].Width = 20;
                                        CircleTick[k].Fill = new SolidColorBrush(XYLineColor[k]);
                                        // Negative margins of half the 20-pixel size centre the
                                        // tick on the Left and Top point set below.
                                        CircleTick[k].Margin = new Thickness((-10), (-10), 0, 0);
                                        // A WPF element can have only one parent, so each tick
                                        // joins the canvas once and is only moved afterwards.
                                        if (!tickadded[k])
                                        {
                                            FingerLinesCanvas.Children.Add(CircleTick[k]);
                                            tickadded[k] = true;
                                        }
                                        // The tick runs on an ellipse inscribed in the scaled
                                        // area, with radii of half XResolutionScaled and half
                                        // YResolutionScaled around its centre. WheelAngleOffset
                                        // rotates it, 0 degrees lies at the right, and since
                                        // canvas Y grows downward, larger angles turn clockwise on
                                        // screen.
                                        var angledeg = (((tempdata[j] + (tempdata[j + 1] << 8)) / (double)XResolution) * 360) + WheelAngleOffset;
                                        var left = ((XResolutionScaled / 2) * System.Math.Cos(angledeg * System.Math.PI / 180));
                                        var top = ((YResolutionScaled / 2) * System.Math.Sin(angledeg * System.Math.PI / 180));
                                        CircleTick[k].SetValue(Controls.Canvas.LeftProperty, left + XResolutionScaled / 2);
                                        CircleTick[k].SetValue(Controls.Canvas.TopProperty, top + YResolutionScaled / 2);

                                    }
                                    else
                                    {
                                        // The tick stays on the canvas but turns invisible while
                                        // the finger is off the wheel.
                                        CircleTick[k].Fill = Brushes.Transparent;
                                        WheelFingerActivityColor[k] = Brushes.Transparent;
                                    }


                                    k++;
                                }


                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Decodes an integer from the inclusive byte range "start-end" of values, or from one
        /// index. Little endian puts values[start] in the lowest byte, big endian in the highest.
        /// Signed input narrows only 1- and 2-byte ranges, to sbyte or short. Any exception, such
        /// as an index past the list or a bad number, is swallowed and the value built so far is
        /// returned, which may be 0 or partial; an endian other than little or big yields 0.
        /// </summary>
        public int CalculateValue(List<byte> values, string streamingindex, string signedvalue, string endian)
        {
            var amountdata = 0;
            try
            {
                int startindex;
                int endindex;
                if (streamingindex.Contains('-'))
                {
                    startindex = int.Parse(streamingindex.Split('-')[0]);
                    endindex = int.Parse(streamingindex.Split('-')[1]);
                }
                else
                {
                    startindex = int.Parse(streamingindex);
                    endindex = int.Parse(streamingindex);
                }

                var exponent = 0;
                // divisor starts at the highest byte position for big endian: for "0-1", values[0]
                // is shifted by 8 and values[1] by 0.
                var divisor = endindex - startindex;
                if (endian.ToLower() == "little")
                {
                    for (int i = startindex; i <= endindex; i++)
                    {
                        amountdata = amountdata + (values[i] << (8 * exponent));
                        exponent++;
                    }
                }
                else if (endian.ToLower() == "big")
                {
                    for (int i = startindex; i <= endindex; i++)
                    {
                        amountdata = amountdata + (values[i] << (8 * divisor));
                        divisor--;
                    }
                }

                var range = endindex - startindex + 1;
                // Example: one byte 0xF0 read as signed gives -16.
                if (signedvalue.ToLower() == "true")
                {
                    if (range == 1)
                    {
                        amountdata = (sbyte)amountdata;
                    }
                    if (range == 2)
                    {
                        amountdata = (short)amountdata;
                    }
                }
            }
            catch
            {

            }
            return amountdata;
        }

        /// <summary>
        /// Decodes the byte range in the same way as the overload above, then picks bits from it.
        /// "s-e" takes bits s..e of the decoded value, "s" bit s alone. "s1-e1,s2-e2" joins bits
        /// from the range's first and last bytes.
        /// </summary>
        public int CalculateValue(List<byte> values, string streamingindex, string signedvalue, string endian, string bitindices)
        {
            var amountdata = 0;
            // Declared outside the try because the bit selection after it still needs them.
            int startindex = 0;
            int endindex = 0;
            try
            {

                if (streamingindex.Contains('-'))
                {
                    startindex = int.Parse(streamingindex.Split('-')[0]);
                    endindex = int.Parse(streamingindex.Split('-')[1]);
                }
                else
                {
                    startindex = int.Parse(streamingindex);
                    endindex = int.Parse(streamingindex);
                }

                var exponent = 0;
                var divisor = endindex - startindex;
                if (endian.ToLower() == "little")
                {
                    for (int i = startindex; i <= endindex; i++)
                    {
                        amountdata = amountdata + (values[i] << (8 * exponent));
                        exponent++;
                    }
                }
                else if (endian.ToLower() == "big")
                {
                    for (int i = startindex; i <= endindex; i++)
                    {
                        amountdata = amountdata + (values[i] << (8 * divisor));
                        divisor--;
                    }
                }

                var range = endindex - startindex + 1;
                if (signedvalue.ToLower() == "true")
                {
                    if (range == 1)
                    {
                        amountdata = (sbyte)amountdata;
                    }
                    if (range == 2)
                    {
                        amountdata = (short)amountdata;
                    }
                }
            }
            catch
            {

            }
            // The comma form takes bits from the raw first and last bytes of the range, not from
            // the decoded value, so signedness and endian don't apply to it. This part is outside
            // the try, so a malformed spec throws to the caller.
            if (bitindices.Contains(','))
            {
                amountdata = CreateCompositeInt(new int[] { values[startindex], values[endindex] },
                new int[] { int.Parse(bitindices.Split(',')[0].Split('-')[0]), int.Parse(bitindices.Split(',')[1].Split('-')[0]) },
                new int[] { int.Parse(bitindices.Split(',')[0].Split('-')[1]), int.Parse(bitindices.Split(',')[1].Split('-')[1]) });    //THIS IS THE FINAL EQUATION FOR BIT MAPPING
            }
            else
            {
                // A spec without '-' is a single bit, so its start and end are the same.
                amountdata = GetInteger(amountdata, int.Parse(bitindices.Split('-')[0]), int.Parse(bitindices.Split('-').Last()));
            }
            return amountdata;
        }



        /// <summary>
        /// Copies bits startindex through endindex of value into a result filled from bit 0 upward.
        /// Example: value 0xB4 with bits 2-4 reads 1, 0, 1 and returns 5. The span can cover at
        /// most 16 bits, and the indices must lie in 0 to 31.
        /// </summary>
        private int GetInteger(int value, int startindex, int endindex)
        {
            var IntArray = new int[1] { 0 };
            // A BitArray built from an int orders bits least significant first, so index 0 is the
            // lowest bit.
            var ValueBits = new System.Collections.BitArray(new int[] { value });
            var tempindex = 0;
            var ResultBits = new System.Collections.BitArray(16);
            for (int i = startindex; i <= endindex; i++)
            {
                ResultBits[tempindex] = ValueBits[i];
                tempindex++;
            }
            // CopyTo packs the 16 bits into the low half of the int and leaves the upper half 0,
            // so the result is never negative.
            ResultBits.CopyTo(IntArray, 0);
            return IntArray[0];
        }

        /// <summary>
        /// Joins bit spans into one int, filling from bit 0 in the order given. ValueBits holds
        /// values[0] in bits 0 to 31 and values[1] in bits 32 to 63, and the indices address that
        /// 64-bit array directly. Example: values 0x05 and 0x03 with spans 0-2 and 32-33 give bits
        /// 1, 0, 1 and then 1, 1, which is 29.
        /// </summary>
        public int CreateCompositeInt(int[] values, int[] startindices, int[] endindices)
        {
            var ResultBits = new System.Collections.BitArray(32);
            var IntArray = new int[1] {0};
            var MainIndex = 0;
            var ValueBits = new System.Collections.BitArray(new int[] { values[0], values[1] });
            // At most 32 result bits fit; spans that add up to more make the BitArray indexer
            // throw.
            for (int i = 0; i < startindices.Count(); i++)
            {
                for (int j = startindices[i]; j <= endindices[i]; j++)
                {
                    ResultBits[MainIndex] = ValueBits[j];
                    MainIndex++;
                }
            }
            ResultBits.CopyTo(IntArray, 0);
            return IntArray[0];
        }

        /// <summary>
        /// Halts decoding by stopping dt; frames already queued stay in TPCollection for the next
        /// Dt_Tick after a restart. It clears TPCanvas, not FingerLinesCanvas.
        /// </summary>
        public static void StopTrackpad()
        {
            trackpadModel.TrackpadSettingsEnabled = false;
            trackpadModel.dt.Stop();
            trackpadModel.TPCanvas?.Children.Clear();
        }
        /// <summary>
        /// Accepts any text WPF's ColorConverter parses, such as "#FF8800" or a colour name; text
        /// it can't parse makes it throw.
        /// </summary>
        public Color ConvertHexToColor(string hex)
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        /// <summary>
        /// The name must match the property's name exactly for bindings to refresh; with no
        /// subscribers nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Controls.Canvas TPCanvas { get; set; }

        /// <summary>
        /// Reads streaming and drawing defaults from the Trackpad node of the current IC; with no
        /// such node every flag stays false and the built-in colour list is kept.
        /// </summary>
        public TrackpadModel()
        {
            XmlNode trackpadstreaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            if (trackpadstreaming != null)
            {
                // Case is ignored, one mode flag is set, and a missing or unknown option falls
                // back to counts.
                string streamingoption = trackpadstreaming.Attributes["StreamingOption"]?.Value.ToLower() ?? "counts";
                switch (streamingoption)
                {
                    case "counts":
                        {
                            StreamCountsEnabled = true;
                            break;
                        }
                    case "countsandreferences":
                        {
                            StreamCountsAndRefEnabled = true;
                            break;
                        }
                    case "none":
                        {
                            StreamNoneEnabled = true;
                            break;
                        }
                    case "deltas":
                        {
                            StreamDeltasEnabled = true;
                            break;
                        }
                    case "aticompensation":
                        {
                            StreamATICompensationEnabled = true;
                            break;
                        }
                    // Both compensation spellings set the same flag.
                    case "asccompensation":
                        {
                            StreamATICompensationEnabled = true;
                            break;
                        }
                    default:
                        {
                            StreamCountsEnabled = true;
                            break;
                        }
                }

                // Only the text "true", in any case, turns touch bits on, and a missing attribute
                // counts as true; the snap setting below works the same way.
                string streamingtouch = trackpadstreaming.Attributes["StreamTouch"]?.Value.ToLower() ?? "true";
                if (streamingtouch == "true")
                {
                    StreamTouchBitsEnabled = true;
                }
                else
                {
                    StreamTouchBitsEnabled = false;
                }

                string streamingsnap = trackpadstreaming.Attributes["StreamSnap"]?.Value.ToLower() ?? "true";
                if (streamingsnap == "true")
                {
                    StreamSnapBitsEnabled = true;
                }
                else
                {
                    StreamSnapBitsEnabled = false;
                }

                XYLineColor.Clear();
                // LineColors must be present; its comma-separated entries replace the built-in
                // list, one colour per finger index.
                foreach (string color in trackpadstreaming.Attributes["LineColors"].Value.Split(','))
                {
                    XYLineColor.Add(ConvertHexToColor(color));
                }
                // Thickness defaults to 3 and marker size to 5 when the attributes are absent.
                XYLineThickness = int.Parse(trackpadstreaming.Attributes["LineThickness"]?.Value ?? "3");
                XYMarkerSize = int.Parse(trackpadstreaming.Attributes["MarkerSize"]?.Value ?? "5");

                // These two flags are only ever set to true here; any other value leaves them at
                // their false default.
                string markerchecked = trackpadstreaming.Attributes["MarkerChecked"]?.Value.ToLower() ?? "true";
                if (markerchecked == "true")
                {
                    MarkerCheckEnabled = true;
                }

                string linechecked = trackpadstreaming.Attributes["LineChecked"]?.Value.ToLower() ?? "true";
                if (linechecked == "true")
                {
                    LineCheckEnabled = true;
                }

                // Without the attribute the offset stays 0, and a non-numeric value makes
                // int.Parse throw.
                if (trackpadstreaming.Attributes["WheelAngleOffset"]?.Value != null)
                {
                    WheelAngleOffset = int.Parse(trackpadstreaming.Attributes["WheelAngleOffset"]?.Value );
                }
            }
        }
    }
}
