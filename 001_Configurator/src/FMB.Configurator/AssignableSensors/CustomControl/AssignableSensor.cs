/*
 * Holds one sensor entry's display name, identifier and selectable and visible flags as bindable
 * properties. Each setter routes the new value through the base Model's SetProperty with the
 * property's name, and both constructors assign through those setters.
 */
namespace FMB.Configurator.AssignableSensors.CustomControl
{
    using System.Globalization;

    using Jalterex.WPF.Base;

    public class AssignableSensor : Model
    {
        private string _name;
        private string _id;
        private bool _isSelectable;
        private bool _isVisible;

        public AssignableSensor(string name, string id, bool isSelectable, bool isVisible)
        {
            Name = name;
            Id = id;
            IsSelectable = isSelectable;
            IsVisible = isVisible;

        }

        /// <summary>
        /// Uses the id text as the name as well, because ToString on a string returns the same
        /// text. A null id fails here, before the other constructor runs.
        /// </summary>
        public AssignableSensor(string id, bool isSelectable, bool isVisible)
            :this(id.ToString(CultureInfo.InvariantCulture), id, isSelectable, isVisible)
        {
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, "Name");
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value, "Id");
        }

        public bool IsSelectable
        {
            get => _isSelectable;
            set => SetProperty(ref _isSelectable, value, "IsSelectable");
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value, "IsVisible");
        }
    }
}
