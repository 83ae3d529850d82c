/*
 * Adds an exit command, a localised exit label and an activity flag to the array self-check result
 * view model.
 */
using System.Windows.Input;

namespace MiraNeoPopupControls
{
    public class SelfcheckViewModel: SensorControlLibrary.ArraySelfcheckResultViewModel
    {
        public ICommand CommandExit { get;set; }
        public string LabelExit
        {
            get
            {
                // Read from the resource on each get, so the label follows the current
                // translation.
                return GuiTranslation.Languages.GuiResource.Exit;
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; the exit command is also assigned from
        /// outside.
        /// </summary>
        public bool IsActve { get; set; }
    }
}
