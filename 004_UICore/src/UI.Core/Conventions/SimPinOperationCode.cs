/*
 * SIM PIN operation codes taken by IConnectionManager.SimPinOperation; DisablePinProtection is 0.
 */
namespace UI.Core.Conventions
{
    public enum SimPinOperationCode
    {
        DisablePinProtection = 0,

        EnablePinProtection,

        ChangePin,

        EnterPin,

        ToggleActiveSim
    }
}
