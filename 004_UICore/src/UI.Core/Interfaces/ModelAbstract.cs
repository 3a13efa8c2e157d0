using Jalterex.WPF.Base;

namespace UI.Core.Interfaces
{
    /// <summary>
    /// The base of the pages' models.
    /// </summary>
    public abstract class ModelAbstract : Model
    {
    }
}
