/*
 * Backs a popup that offers Ident, Master and Slave choices. Each choice command stores its pick
 * in Result and then invokes the close command assigned by the owner. If the popup closes without
 * a choice, Result keeps its default of Cancel, so the owner reads Result after closing.
 */
using System;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class MasterSlaveSelectionViewModel : ViewModelBase
    {
        public enum ResultEnum
        {
            Ident,
            Master,
            Slave,
            Cancel
        }

        protected bool _IsEnabledSlave;
        public bool IsEnabledSlave
        {
            get => _IsEnabledSlave;
            set => Set(ref _IsEnabledSlave, value);
        }



        public ICommand CommandClose { get; set; }

        public ICommand CommandIdent
        {
            get
            {
                Action action = () =>
                {
                    // Result is set before closing, so whoever handles CommandClose already sees
                    // the choice.
                    Result = ResultEnum.Ident;
                    CommandClose?.Execute(null);
                };
                return new RelayCommand(action);
            }
        }

        public ICommand CommandMaster
        {
            get
            {
                Action action = () =>
                {
                    Result = ResultEnum.Master;
                    CommandClose?.Execute(null);
                };
                return new RelayCommand(action);
            }
        }

        public ICommand CommandSlave
        {
            get
            {
                Action action = () =>
                {
                    Result = ResultEnum.Slave;
                    CommandClose?.Execute(null);
                };

                return new RelayCommand(action);
            }
        }

        /// <summary>
        /// Cancel stays in place unless one of the three choice commands ran.
        /// </summary>
        public ResultEnum Result { get; set; } = ResultEnum.Cancel;
    }
}
