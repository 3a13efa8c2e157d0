/*
 * Wizard view identifiers; Home is 0, the default of an unset value.
 */
namespace UI.Core.Conventions
{
    public enum ConfiguratorWizardViewEnum
    {
        Home = 0,

        Offline,

        OfflineGroup
    }
}
