/*
 * Holds the state of the keyword section: the texts the user types for each operation, the flags
 * the device reports, and the outcome of the last operation. The typed texts of the set and change
 * operations each raise a change of the matching validity flag, which is computed on read. Reset
 * clears only the outcome before another operation.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Security
{
    /// <summary>
    /// The keyword part of the security page: what the user types to set, change or remove the keyword, the device's
    /// keyword state and the answer to the last operation.
    /// </summary>
    public class KeywordModel : Model
    {
        private string _setKeywordText;
        private string _setKeywordTextRepeat;
        private string _removeKeyword;
        private string _changeOldKeyword;
        private string _changeNewKeyword;
        private bool _showSuccess;
        private bool _showError;
        private string _message;
        /// <summary>
        /// IsAuthorized, IsLocked and IsSecured are plain settable flags; this model derives none
        /// of them from the others.
        /// </summary>
        private bool _isAuthorized;
        private bool _isLocked;
        private bool _isSecured;
        private int _retryLeft;
        private bool _keywordSupported;

        public string SetKeywordText
        {
            get { return _setKeywordText; }
            set
            {
                SetProperty(ref _setKeywordText, value);
                // Validity is derived rather than stored, so each of the two texts must raise its
                // change itself, or listeners would keep a stale value.
                OnPropertyChanged(nameof(SetKeywordValid));
            }
        }

        public string SetKeywordTextRepeat
        {
            get { return _setKeywordTextRepeat; }
            set
            {
                SetProperty(ref _setKeywordTextRepeat, value);
                OnPropertyChanged(nameof(SetKeywordValid));
            }
        }

        /// <summary>A keyword is typed, and typed the same twice.</summary>
        public bool SetKeywordValid
        {
            // Both texts must match exactly, case included: "Abc" and "abc" give false. An empty
            // or null first text gives false even when the repeat matches it.
            get { return !string.IsNullOrEmpty(SetKeywordText) && string.Equals(SetKeywordText, SetKeywordTextRepeat, System.StringComparison.Ordinal); }
        }

        /// <summary>
        /// The removal text has no validity flag, and setting it raises nothing beyond its own
        /// change.
        /// </summary>
        public string RemoveKeyword
        {
            get { return _removeKeyword; }
            set { SetProperty(ref _removeKeyword, value); }
        }

        public string ChangeOldKeyword
        {
            get { return _changeOldKeyword; }
            set
            {
                SetProperty(ref _changeOldKeyword, value);
                OnPropertyChanged(nameof(ChangeOldKeywordValid));
            }
        }

        public string ChangeNewKeyword
        {
            get { return _changeNewKeyword; }
            set
            {
                SetProperty(ref _changeNewKeyword, value);
                OnPropertyChanged(nameof(ChangeNewKeywordValid));
            }
        }

        /// <summary>
        /// Within this model, the old and new keywords are checked only for being non-empty, never
        /// against each other or against the device's keyword.
        /// </summary>
        public bool ChangeOldKeywordValid
        {
            get { return !string.IsNullOrEmpty(ChangeOldKeyword); }
        }

        public bool ChangeNewKeywordValid
        {
            get { return !string.IsNullOrEmpty(ChangeNewKeyword); }
        }

        public bool ShowSuccess
        {
            get { return _showSuccess; }
            set { SetProperty(ref _showSuccess, value); }
        }

        public bool ShowError
        {
            get { return _showError; }
            set { SetProperty(ref _showError, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set { SetProperty(ref _isAuthorized, value); }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set { SetProperty(ref _isLocked, value); }
        }

        public bool IsSecured
        {
            get { return _isSecured; }
            set { SetProperty(ref _isSecured, value); }
        }

        /// <summary>Wrong keywords left before the device locks.</summary>
        public int RetryLeft
        {
            get { return _retryLeft; }
            set { SetProperty(ref _retryLeft, value); }
        }

        public bool KeywordSupported
        {
            get { return _keywordSupported; }
            set { SetProperty(ref _keywordSupported, value); }
        }

        /// <summary>Clears the answer to the last operation before the next one.</summary>
        public void Reset()
        {
            // Typed keywords and the device flags are left as they are; only the success flag, the
            // error flag and the message go back to empty.
            ShowSuccess = false;
            ShowError = false;
            Message = null;
        }
    }
}
