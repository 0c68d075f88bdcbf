using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using CommonModule;

namespace TrackpadModule
{
    /// <summary>
    /// One cell of the trackpad grid. Every setter raises PropertyChanged with the property name,
    /// so bindings refresh on each new sample.
    /// </summary>
    public class TrackpadCellModel : INotifyPropertyChanged
    {
        // This model represents each cell of the Trackpad that's highlighted programmatically
        // to produce a crosshair.

        #region INotifypropertychanged implementation

        // Publish we changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there is at least one subscriber.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region private members

        /// <summary>
        /// Backing fields for the notifying properties below.
        /// </summary>
        private int _counts;
        private int _lta;
        private int _aticompensation;
        private int _delta;
        private System.Windows.Media.Brush _cellcolor;
        private string _celltooltip;

        #endregion

        #region public properties

        /// <summary>
        /// Indicates if the overall Trackpad is being touched (true means a finger is on the Trackpad).
        /// </summary>
        public Boolean TouchActive { get; set; }

        /// <summary>
        /// Indicates if this cell is contributing to a snap (true means this cell is part of a snap).
        /// </summary>
        public Boolean SnapActive { get; set; }

        /// <summary>
        /// This ObservableCollection stores the current value of all streamed variables that the user has selected.
        /// Counts is always tracked and is stored in strCustomStreamingValue[0], LTA is tracked and stored in
        /// strCustomStreamingValue[1], etc. Unselected values are not stored in this collection.
        /// </summary>
        private ObservableCollection<ObservableCollection<string>> _customstreamingvalues = new ObservableCollection<ObservableCollection<string>>();

        /// <summary>
        /// These observable properties are for handling sensor updates specific to this cell.
        /// These are other modifiers enabled by User Options, things like Average and LTA.
        /// </summary>
        
        //Raw Touch Data
        public int Counts
        {
            get { return _counts; }
            set
            {
                _counts = value;
                OnPropertyChanged("Counts");
            }
        }

        //Raw LTA Data
        public int LTA
        {
            get { return _lta; }
            set
            {
                _lta = value;
                OnPropertyChanged("LTA");
            }
        }

        public int ATICompensation
        {
            get { return _aticompensation; }
            set
            {
                _aticompensation = value;
                OnPropertyChanged("ATICompensation");
            }
        }

        public int Delta
        {
            get { return _delta; }
            set
            {
                _delta = value;
                OnPropertyChanged("Delta");
            }
        }

        /// <summary>
        /// Brush used to paint this cell when it is highlighted.
        /// </summary>
        public System.Windows.Media.Brush CellColor
        {
            get { return _cellcolor; }
            set
            {
                _cellcolor = value;
                OnPropertyChanged("CellColor");
            }
        }

        /// <summary>
        /// These are tooltips for showing Raw Cell Counts and Touch Signal
        /// on cell hover
        /// </summary>
        public string CellToolTip
        {
            get { return _celltooltip; }
            set
            {
                _celltooltip = value;
                OnPropertyChanged("CellToolTip");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification; changes inside the nested
        /// collections are reported by those collections.
        /// </summary>
        public ObservableCollection<ObservableCollection<string>> CustomStreamingValues
        {
            get { return _customstreamingvalues; }
            set
            {
                _customstreamingvalues = value;
                OnPropertyChanged("CustomStreamingValues");
            }
        }

        #endregion
    }

    #region Trackpad Fingers Model
    /// <summary>
    /// This model pertains to all of the fingers on the Trackpad.
    /// It is a singleton, so only one public instance lives at any
    /// given time.
    /// </summary>
    class TrackpadFingersModel : INotifyPropertyChanged
    {

        #region INotifypropertychanged implementation

        // Publish we changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there is at least one subscriber.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// One default trace color per finger, indexed by finger number 0-9; this collection has to
        /// hold an entry for every finger that is shown.
        /// </summary>
        private ObservableCollection<Color> _xylinecolor = new ObservableCollection<Color>()
        { Colors.DarkOrange,  //finger 0
          Colors.DarkGreen,   //finger 1
          Colors.DarkBlue,    //finger 2
          Colors.DarkRed,     //finger 3
          Colors.Pink,        //finger 4
          Colors.Purple,      //finger 5
          Colors.Maroon,      //finger 6
          Colors.Aqua,        //finger 7
          Colors.GreenYellow, //finger 8
          Colors.Brown        //finger 9
        };

        /// <summary>
        /// Replacing the collection raises a change notification; editing an entry is reported by
        /// the collection itself.
        /// </summary>
        public ObservableCollection<Color> XYLineColor
        {
            get { return _xylinecolor; }
            set
            {
                _xylinecolor = value;
                OnPropertyChanged("XYLineColor");
            }
        }

        #region singleton implement

        /// <summary>
        /// Shared instance, created once when the class is first used.
        /// </summary>
        public static TrackpadFingersModel tpFingersModel = new TrackpadFingersModel();

        #endregion
    }
}
#endregion
