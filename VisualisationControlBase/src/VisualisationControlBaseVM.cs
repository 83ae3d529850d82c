/*
 * Holds the bindable appearance state of a visualisation control: background and border brushes,
 * border thickness and the current cursor. Each setter raises a change notification under its
 * property's name. The border starts black and one unit thick, while the background and cursor
 * stay null until set.
 */
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;

namespace VisualisationControlBase
{
    public class VisualisationControlBaseVM : ViewModelBase
    {
        private Brush _BackColor;
        private Brush _BorderColor = Brushes.Black;
        private int   _BorderThickness = 1;


        private Cursor _CurrentCursor;


        public Brush BackColor
        {
            get
            {
                return _BackColor;
            }
            set
            {
                _BackColor = value;
                // The name passed must match the property name exactly, or listeners keyed on it
                // miss the change.
                OnPropertyChanged( "BackColor" );
            }
        }

        public Brush BorderColor
        {
            get
            {
                return _BorderColor;
            }
            set
            {
                _BorderColor = value;
                OnPropertyChanged( "BorderColor" );
            }
        }


        public int BorderThickness
        {
            get
            {
                return _BorderThickness;
            }
            set
            {
                _BorderThickness = value;
                OnPropertyChanged( "BorderThickness" );
            }
        }

        public Cursor CurrentCursor
        {
            get
            {
                return _CurrentCursor;
            }
            set
            {
                _CurrentCursor = value;
                OnPropertyChanged( "CurrentCursor" );
            }
        }


        /// <summary>
        /// Unlike the properties above, these raise no change notification when assigned.
        /// </summary>
        public ICommand SizeChangedCommand { get; set; }
        public ICommand SetSizeOnLoadedCommand { get; set; }
    }
}
