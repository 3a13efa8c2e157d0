/*
 * Configurable model type that adds no members to ConfigurableModelAbstract.
 */
using UI.Core.Interfaces;

namespace FMB.Configurator.Generated
{
    public class GeneratedModel : ConfigurableModelAbstract
    {
    }
}
