/*
 * Base for popup view models, offering a parameterless ActionEvent that subclasses raise through
 * OnAction.
 */
using System;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class PopupViewModelBase: ViewModelBase
    {
        public event Action ActionEvent;
        protected void OnAction()
        {
            // Does nothing when no handler is attached.
            ActionEvent?.Invoke();
        }
    }
}
