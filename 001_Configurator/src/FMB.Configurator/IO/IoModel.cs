/*
 * Holds the name, five display flags and the row list of an I/O settings page as bindable state.
 * Each scalar setter goes through SetProperty from ConfigurableModelAbstract, so bound views see
 * changes. The constructor seeds an empty row collection, so rows can be added at once.
 */
using System.Collections.ObjectModel;
using UI.Core.Interfaces;

namespace FMB.Configurator.IO
{
    public class IoModel : ConfigurableModelAbstract
    {
        #region Private fields

        private string _name;
        private bool _showUnits;
        private bool _showValues;
        private bool _showAvaragingConstant;
        private bool _showPhone;
        private bool _showSmsText;

        #endregion

        #region Public fields

        public IoModel()
        {
            // Starting empty keeps IoTrackItems from being null on a new model.
            IoTrackItems = new ObservableCollection<IoTrackItem>();
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public bool ShowUnits
        {
            get { return _showUnits; }
            set { SetProperty(ref _showUnits, value); }
        }

        public bool ShowValues
        {
            get { return _showValues; }
            set { SetProperty(ref _showValues, value); }
        }

        public bool ShowAvaragingConstant
        {
            get { return _showAvaragingConstant; }
            set { SetProperty(ref _showAvaragingConstant, value); }
        }

        public bool ShowPhone
        {
            get { return _showPhone; }
            set { SetProperty(ref _showPhone, value); }
        }

        public bool ShowSmsText
        {
            get { return _showSmsText; }
            set { SetProperty(ref _showSmsText, value); }
        }

        /// <summary>
        /// Adds and removes on this collection notify observers through ObservableCollection.
        /// Assigning a new collection does not, because this setter skips SetProperty.
        /// </summary>
        public ObservableCollection<IoTrackItem> IoTrackItems { get; set; }

        #endregion
    }
}
