/*
 * Turns three error flags into a Success state that drops at once on an error and recovers only
 * after one second without new errors. SetNewValue stores the flags and calls Update, which raises
 * a change when Success falls. A one-second System.Timers.Timer, restarted by each further error,
 * raises the change back to true when it elapses.
 */
using System;

using GuiTranslation.Languages;

using System.Timers;

namespace MiraNeoParameters
{
    [Serializable]
    public abstract class DiagnosticErrorItem : ParameterNamedItem
    {
        protected bool _error1;
        protected bool _error2;
        protected bool _error3;

        /// <summary>
        /// Starts true. Only Update sets it false, and only the timer handler sets it back to true.
        /// </summary>
        protected bool _success;

        protected Timer _timer;

        public bool Error1
        {
            get
            {
                return _error1;
            }
        }

        public bool Error2
        {
            get
            {
                return _error2;
            }
        }

        public bool Error3
        {
            get
            {
                return _error3;
            }
        }

        public bool Success
        {
            get
            {
                return _success;
            }
        }

        public DiagnosticErrorItem()
            : base()
        {
            _error1 = false;
            _error2 = false;
            _error3 = false;

            _success = true;
            _timer = new Timer(1000.0);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }

        public override string Name
        {
            get
            {
                return GuiResource.Error;
            }
        }
        public override string Unit
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Any single true flag counts as failure, for example (false, true, false). Storing the
        /// flags raises no change event by itself.
        /// </summary>
        public void SetNewValue(bool error1, bool error2, bool error3)
        {
            _error1 = error1;
            _error2 = error2;
            _error3 = error3;

            bool e = error1 == false && error2 == false && error3 == false;

            Update(e);
        }

        protected void Update(bool success)
        {
            // A success report never ends the failure state directly; recovery is left to the
            // timer, so Success stays false for at least one second after the last error.
            if (success) return;

            if (_success)
            {
                _success = false;
                OnParameterChanged();
                _timer.Start();
            }
            else
            {
                // Stopping and then starting restarts the one-second countdown, so errors less
                // than a second apart keep Success false.
                _timer.Stop();
                _timer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so this change notification does not arrive on the
        /// caller's thread. Stop is needed because the timer repeats by default.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            _success = true;
            OnParameterChanged();
        }
    }
}
