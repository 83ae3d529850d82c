/*
 * Shows the subnets supplied by SetAvailableSubnets as selectable entries of an access-point
 * subnet parameter. The list starts empty and is replaced on each call, and an entry's action is
 * forwarded to this popup's ActionEvent.
 */
using MiraNeoParameters;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MiraNeoPopupControls
{
    public class SubnetSelectionViewModel : PopupViewModelBase
    {

        protected AccessPointSubnetItem _parameter;

        public ObservableCollection<SubnetValueViewModel> ListValues { get; set; }

        public double WidthControl { get { return 200; } }
        /// <summary>
        /// 70 for the frame plus 40 for each subnet: empty gives 70, and three subnets give 190.
        /// </summary>
        public double HeightControl { get { return 70 + ListValues.Count * 40; } }

        public string LabelTitle { get { return _parameter.Title; } }

        public SubnetSelectionViewModel(AccessPointSubnetItem parameter)
        {
            _parameter = parameter;

            ListValues = new ObservableCollection<SubnetValueViewModel>();
        }

        public void SetAvailableSubnets(List<string> subnets)
        {
            // Replaces all earlier entries; the list passed in must not be null, because its Count
            // is read.
            ListValues.Clear();
            for (int subnetInd = 0; subnetInd < subnets.Count; subnetInd++)
            {
                var item = new SubnetValueViewModel(_parameter, subnets[subnetInd]);
                item.ActionEvent += Item_ActionEvent;

                ListValues.Add(item);
            }

            // HeightControl depends on the entry count, so the change is announced only after the
            // list has been rebuilt.
            OnPropertyChanged("HeightControl");
        }


        private void Item_ActionEvent()
        {
            OnAction();
        }



    }

}
