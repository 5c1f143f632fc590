/*
 * View model for a dialog that edits room attributes. It holds a list of RoomAttribute items, the
 * selected one, a new name and colour, and a nullable label-visibility flag, and each setter
 * raises PropertyChanged. Selecting an attribute copies its colour into NewAttributeColor. OK is
 * enabled only when a name has been typed or the label flag differs from IsLabelVisible_prev. OK
 * and Cancel record the outcome in IsOkayClicked and close the window given as the command
 * parameter. ColorBrushConverter maps between System.Drawing colours and WPF brushes for binding.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;
using Grasshopper.Kernel;
using System.Drawing;

namespace SpacePlanner
{
    public class RoomGen_RoomNameViewModel : ViewModelBase
    {
        #region Fileds
        private ObservableCollection<RoomAttribute> _roomAttributeList;
        private RoomAttribute _selectedRoomAttribute;
        private Color _newAttributeColor;

        private string _newAttributeName;
        public bool IsOkayClicked { get; set; }
        private bool? _isLabelVisible;
        /// <summary>
        /// This is the baseline for IsLabelVisChanged. It starts as null while IsLabelVisible
        /// starts as true, so the flag counts as changed until the baseline is assigned.
        /// </summary>
        public bool? IsLabelVisible_prev = null;
        public bool IsLabelVisChanged
        {
            get
            {
                // Uses nullable comparison: null against false counts as a change, while two nulls
                // count as equal.
                return (IsLabelVisible_prev != IsLabelVisible);
            }
        }
        #endregion
        #region Constructor
        public RoomGen_RoomNameViewModel()
        {
            _roomAttributeList = new ObservableCollection<RoomAttribute>();
            IsOkayClicked = false;
            _isLabelVisible = true;

            this.OKCommand = new RelayCommand(new Action<object>(this.ExecuteOKCommand),
                new Predicate<object>(this.CanExecuteOKCommand));
            this.CancelCommand = new RelayCommand(new Action<object>(this.ExecuteCancelCommand), null);
        }
        #endregion
        #region Public Properties
        public bool? IsLabelVisible
        {
            get { return _isLabelVisible; }
            set
            {
                _isLabelVisible = value;
                base.OnPropertyChanged("IsLabelVisible");
            }
        }
        public string NewAttributeName
        {
            get { return _newAttributeName; }
            set
            {
                _newAttributeName = value;
                base.OnPropertyChanged("NewAttributeName");
            }
        }
        public Color NewAttributeColor
        {
            get { return _newAttributeColor; }
            set
            {
                _newAttributeColor = value;
                base.OnPropertyChanged("NewAttributeColor");
            }
        }
        public ObservableCollection<RoomAttribute> RoomAttributeList
        {
            get { return _roomAttributeList; }
            set
            {
                _roomAttributeList = value;
                base.OnPropertyChanged("RoomAttributeList");
            }
        }
        public RoomAttribute SelectedRoomAttribute
        {
            get
            {
                return _selectedRoomAttribute;
            }
            set
            {
                _selectedRoomAttribute = value;
                // A null selection leaves NewAttributeColor unchanged.
                if (_selectedRoomAttribute != null)
                {
                    NewAttributeColor = _selectedRoomAttribute.AttributeColor;
                }
                base.OnPropertyChanged("SelectedRoomAttribute");
            }
        }
        #endregion
        #region Modification Fields
        public ICommand OKCommand { get; }
        public ICommand CancelCommand { get; }
        #endregion
        #region Command Logic
        /// <summary>
        /// The command parameter must be the dialog Window. IsOkayClicked is set before Close, so
        /// code that reads it after the dialog closes sees true.
        /// </summary>
        private void ExecuteOKCommand(object parameter)
        {
            this.IsOkayClicked = true;
            (parameter as Window).Close();
        }
        private bool CanExecuteOKCommand(object parameter)
        {
            // A name made only of spaces still counts as non-empty here.
            if (IsLabelVisChanged || !string.IsNullOrEmpty(NewAttributeName))
                return true;
            else return false;
        }
        private void ExecuteCancelCommand(object parameter)
        {
            this.IsOkayClicked = false;
            (parameter as Window).Close();
        }
        #endregion
    }
    /// <summary>
    /// Convert turns any value that is not a System.Drawing.Color, null included, into a
    /// transparent brush.
    /// </summary>
    public class ColorBrushConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Drawing.Color color)
            {
                // Convert System.Drawing.Color to System.Windows.Media.Color
                System.Windows.Media.Color mediaColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

                // Return a SolidColorBrush that uses the converted color
                return new System.Windows.Media.SolidColorBrush(mediaColor);
            }

            return System.Windows.Media.Brushes.Transparent; // Default to transparent if the value is not a valid color
        }

        /// <summary>
        /// Accepts a System.Windows.Media.Color, not a brush, so a SolidColorBrush passed back
        /// gives Color.Empty.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Windows.Media.Color mediaColor)
            {
                // Return a System.Drawing.Color
                return System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
            }

            return System.Drawing.Color.Empty;
        }
    }
}
