/*
 * A switcher item for showing the volume, off by default and labelled GuiResource.ShowVolume.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class VolumeHelpedViewItem : SwitcherItem
    {
        protected override bool VALUE_DEFAULT => false;

        public override string Name => GuiResource.ShowVolume;
    }
}
