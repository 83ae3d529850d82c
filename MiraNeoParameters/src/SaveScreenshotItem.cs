/*
 * On/off switch for saving a screenshot, off by default, with a translated name.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class SaveScreenshotItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT { get => false; }

        public override string Name { get { return GuiResource.SaveScreenshot; } }
    }
}
