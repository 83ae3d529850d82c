/*
 * Exposes the rendering-type choices of the base list view model as one SelectedItem suited to a
 * combo box.
 */
using MiraNeoParameters;
using System.Linq;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class RenderingTypeComboSelectionViewModel : RenderingTypeSelectionViewModel
    {


        public RenderingTypeComboSelectionViewModel(RenderingTypeItem parameter)
            : base(parameter)
        {


            // Changes made to the parameter elsewhere re-raise SelectedItem, so the combo box
            // follows them.
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;

        }

        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("SelectedItem");
        }

        public ParameterStringValueViewModel<RenderingTypeEnum> SelectedItem
        {
            get
            {
                // Derived on each read from the entries' IsSelected flags, so no selection is
                // stored here, and it is null when no entry is selected.
                return ListValues.FirstOrDefault(it => it.IsSelected);
            }
            set
            {
                // A null value is ignored, as is the item that is already selected.
                if (value != null)
                    if (SelectedItem != value)
                    {
                        // Marking the entry selected is what changes the choice; the getter then
                        // finds this entry.
                        value.IsSelected = true;
                        OnPropertyChanged("SelectedItem");
                    }
            }
        }



    }
}
