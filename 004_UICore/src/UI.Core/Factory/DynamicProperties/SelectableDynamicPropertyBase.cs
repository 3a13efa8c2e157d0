namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// One choice of a collection control (combo box, state switch): its text and the value it stands for.
    /// </summary>
    public class SelectableDynamicPropertyBase<T> : DynamicProperty<T>
    {
        private bool _isSelected;

        public SelectableDynamicPropertyBase(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public string Key { get; set; }

        public string CollectionName { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
