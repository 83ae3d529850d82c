/*
 * Represents one offered subnet as an entry that compares itself with the parameter's current
 * subnet and tries to apply itself when selected.
 */
using MiraNeoParameters;
using System;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class SubnetValueViewModel : ViewModelBase
    {
        protected AccessPointSubnetItem _parameter;

        protected string _subnet;
        public event Action ActionEvent;

        public SubnetValueViewModel(AccessPointSubnetItem parameter, string subnet)
        {
            _parameter = parameter;
            _subnet = subnet;
        }

        public string LabelValue
        {
            get
            {
                return _subnet;
            }
        }

        public bool IsSelected
        {
            get
            {
                // Case-sensitive ordinal string comparison with the parameter's current subnet.
                return _parameter.Subnet.Equals(_subnet);
            }
            set
            {
                if (value == true)
                {
                    // The outcome of the attempt is not checked, so ActionEvent fires whether or
                    // not the subnet was accepted; clearing the selection does nothing.
                    _parameter.TryToSetNewValue(_subnet);
                    ActionEvent?.Invoke();
                }
            }
        }

    }

}
