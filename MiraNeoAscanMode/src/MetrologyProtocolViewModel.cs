using WPFShared;

namespace MiraNeoAscanMode
{
    /// <summary>
    /// The protocol panel: the pair rows of the last metrology measurement, none without data.
    /// </summary>
    public class MetrologyProtocolViewModel : ViewModelBase
    {
        protected MetrologyPairItem[] _items;

        public MetrologyPairItem[] Items
        {
            get => _items;
            set => Set(ref _items, value, nameof(Items));
        }
    }
}
