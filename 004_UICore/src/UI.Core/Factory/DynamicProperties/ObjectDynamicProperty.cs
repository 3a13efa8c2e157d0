namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// A parameter of ParameterType "object": its value is kept as given.
    /// </summary>
    public sealed class ObjectDynamicProperty : DynamicProperty<object>
    {
    }
}
