using ControlAdornerLayer;
using GuiTranslation.Languages;
using WPFShared;
using Xunit;

namespace MiraNeo.Tests
{
    public class BaseUiTests
    {
        [Fact]
        public void GuiResourceReadsTheEmbeddedStrings()
        {
            Assert.Equal("Yes", GuiResource.Yes);
            // BatteryInfoViewModel formats this one with the charging time.
            Assert.Equal("Approx. 2h until fully charged", string.Format(GuiResource.ApproxUntilFullyCharged, "2h"));
        }

        /// <summary>
        /// As AdornerPopupWindowHelper.ShowConfirmationWindow: an outside click runs the callback,
        /// which sets the answer, then closes the popup and ends the wait on it.
        /// </summary>
        [Fact]
        public void OutsideClickRunsTheCallbackThenClosesTheAwaitedPopup()
        {
            var adorner = new AdornerLayerController();
            var popup = new ViewModelBase();
            bool? answer = null;
            var shown = adorner.ShowMessagePopupAsync(popup);
            adorner.MouseOutsideCallback = () =>
            {
                adorner.MouseOutsideCallback = null;
                answer = shown.IsCompleted;
            };

            Assert.Same(popup, adorner.ViewModel.MessagePopupVM);
            Assert.False(shown.IsCompleted);

            adorner.ViewModel.CommandMouseOutside.Execute(null);

            Assert.False(answer);
            Assert.True(shown.IsCompleted);
            Assert.False(adorner.ViewModel.IsVisible);
        }

        /// <summary>
        /// As LausViewModel: with outside clicks off, the popup closes only through its own buttons.
        /// </summary>
        [Fact]
        public void WithOutsideClickOffOnlyCloseEndsThePopup()
        {
            var adorner = new AdornerLayerController { CloseOnOutsideClick = false };
            var shown = adorner.ShowMessagePopupAsync(new ViewModelBase());

            adorner.ViewModel.CommandMouseOutside.Execute(null);
            Assert.True(adorner.ViewModel.IsVisible);
            Assert.False(shown.IsCompleted);

            adorner.Close();
            Assert.False(adorner.ViewModel.IsVisible);
            Assert.True(shown.IsCompleted);
        }
    }
}
