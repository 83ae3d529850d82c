using ControlAdornerLayer;
using GuiTranslation.Languages;
using MiraNeoParameters;
using System.Globalization;
using System.Threading;
using WPFShared;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// The language switch: MainController.SetCurrentLanguageToCulture (WPF, so not run here) sets
    /// the thread cultures and GuiResource's culture for the chosen language. That culture is the
    /// whole program's, so the test runs alone and puts it back.
    /// </summary>
    [Collection("GUI culture")]
    public class GuiLanguageTests
    {
        [Fact]
        public void RussianShowsTheRussianStringsAndEnglishTheEnglishOnes()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            var resourceCulture = GuiResource.Culture;
            var language = new LanguageItem();
            try
            {
                SetCurrentLanguageToCulture("ru-RU");
                Assert.Equal(("Язык", "Русский"), (language.Name, language.ToString(LanguageEnum.RUSSIAN)));
                // BatteryInfoViewModel formats this one with the charging time.
                Assert.Equal("Около 2ч до полной зарядки", string.Format(GuiResource.ApproxUntilFullyCharged, 2 + GuiResource.hour_short));

                SetCurrentLanguageToCulture("en-GB");
                Assert.Equal(("Language", "Russian"), (language.Name, language.ToString(LanguageEnum.RUSSIAN)));
                Assert.Equal("Approx. 2h until fully charged", string.Format(GuiResource.ApproxUntilFullyCharged, 2 + GuiResource.hour_short));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                GuiResource.Culture = resourceCulture;
            }
        }

        private static void SetCurrentLanguageToCulture(string name)
        {
            var culture = new CultureInfo(name);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            GuiResource.Culture = culture;
        }
    }

    [CollectionDefinition("GUI culture", DisableParallelization = true)]
    public class GuiCultureCollection
    {
    }

    public class BaseUiTests
    {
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
