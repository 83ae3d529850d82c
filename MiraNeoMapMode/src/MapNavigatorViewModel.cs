using System.Windows.Input;
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoMapMode
{
    /// <summary>
    /// The map navigator panel: the grid, the position table, the arrow commands and the shot
    /// delete command, which is enabled only while a shot exists at the cursor.
    /// </summary>
    public class MapNavigatorViewModel : ViewModelBase
    {
        protected MapScanDirectionItem _direction;
        protected bool _isEnabledDelete;

        public MapNavigatorViewModel(MapScanDirectionItem direction)
        {
            _direction = direction;
        }

        public ScanDirectionEnum ScanDirection => _direction.ScanDirection;

        public ViewModelBase MapTableVM { get; set; }
        public ViewModelBase MapGridVM { get; set; }

        public ICommand CommandLeft { get; set; }
        public ICommand CommandRight { get; set; }
        public ICommand CommandUp { get; set; }
        public ICommand CommandDown { get; set; }
        public ICommand CommandDelete { get; set; }

        public bool IsEnabledDelete
        {
            get => _isEnabledDelete;
            set => Set(ref _isEnabledDelete, value, nameof(IsEnabledDelete));
        }
    }
}
