/*
 * The IButton page's model; it adds nothing to ConfigurableModelAbstract.
 */
using UI.Core.Interfaces;

namespace FMB.Configurator.IButton
{
    public class IButtonModel : ConfigurableModelAbstract
    {
        public IButtonModel()
        {
        }
    }
}
