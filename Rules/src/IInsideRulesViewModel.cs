/*
 * Declares a read-write property that exposes a ViewModelBase instance.
 */
using WPFShared;

namespace Rules
{
    public interface IInsideRulesViewModel
    {
        ViewModelBase InsideRulesViewModel { get; set; }
    }
}
