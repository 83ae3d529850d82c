/*
 * Drives an LED test popup. Five check boxes are packed into a bool mask that a command assigned
 * from outside applies. Each button press increments a shown counter and sets a press flag that a
 * one-second timer clears again. The level labels are fixed text, while the button, apply and exit
 * labels come from the translated GUI resources.
 */
using GuiTranslation.Languages;
using System;
using System.Timers;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class LedTestViewModel : ViewModelBase
    {
        protected int _counter = 0;

        public ICommand CommandExit { get; set; }
        public ICommand CommandApplyMask { get; set; }
        /// <summary>
        /// Every get builds a new RelayCommand, and the check box values are read when the command
        /// runs, not when it is fetched.
        /// </summary>
        public ICommand CommandApply
        {
            get
            {
                System.Action action = new System.Action(() =>
                {
                    // Index 0 is Error and index 4 is On, the reverse of the property declaration
                    // order; handlers of CommandApplyMask receive this layout.
                    bool[] mask = new bool[] { IsCheckedError, IsCheckedUpdate, IsCheckedMaster, IsCheckedConnect, IsCheckedOn };
                    CommandApplyMask?.Execute(mask);
                });

                return new RelayCommand(action);
            }
        }

        public bool IsCheckedOn { get; set; }
        public bool IsCheckedConnect { get; set; }
        public bool IsCheckedMaster { get; set; }
        public bool IsCheckedUpdate { get; set; }
        public bool IsCheckedError { get; set; }


        public string LabelOn { get => "100% | ON"; }
        public string LabelConnect { get => "75% | CONNECT"; }
        public string LabelMaster { get => "50% | MASTER";  }
        public string LabelUpdate { get => "25% | UPDATE"; }
        public string LabelError { get => "10% | ERROR"; }
        public string LabelButton { get => GuiResource.Button + ":"; }
        public string LabelApply { get => GuiResource.Apply; }
        public string LabelExit { get => GuiResource.Exit; }
        public string LabelCounter { get => _counter.ToString(); }

        public bool TriggerPress { get; set; }

        /// <summary>
        /// The counter and the flag are notified by name so bound views refresh; the flag stays
        /// true until Timer_Elapsed clears it.
        /// </summary>
        public void ShowButtonAction()
        {
            ++_counter;
            OnPropertyChanged("LabelCounter");


            TriggerPress = true;
            OnPropertyChanged("TriggerPress");

            // The handler is attached on the press and removed again inside Timer_Elapsed.
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }


        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
        /// is set, so this runs off the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            _timer.Elapsed -= Timer_Elapsed;
            TriggerPress = false;
            OnPropertyChanged("TriggerPress");
        }

        /// <summary>
        /// Interval of 1000 ms keeps the press flag set for about one second.
        /// </summary>
        protected Timer _timer = new Timer(1000);
    }
}
