using ControlAdornerLayer;
using System.Collections.ObjectModel;
using WPFShared;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// A panel listing parameter rows; the adorner layer and language refreshes are handed on to
    /// every row.
    /// </summary>
    public class PanelParametersViewModel : ViewModelBase
    {
        public ObservableCollection<ParameterItemViewModel> ListParameters { get; set; }

        public void SetAdornerLayer(AdornerLayerController adorner)
        {
            foreach (var item in ListParameters)
                item.SetAdornerLayer(adorner);
        }

        public override void RefreshDataBindings()
        {
            base.RefreshDataBindings();
            foreach (var item in ListParameters)
                item.RefreshDataBindings();
        }
    }
}
