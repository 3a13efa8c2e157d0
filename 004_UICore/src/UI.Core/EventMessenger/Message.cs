using System;
using System.Windows;
using System.Windows.Data;

namespace UI.Core.EventMessenger {
    /// <summary>
    /// Message model that has the ability to sync the values.
    /// </summary>
    public abstract class Message: DependencyObject {

        /// <summary>
        /// The message object.
        /// </summary>
        public static readonly DependencyProperty MessageObjectProperty = DependencyProperty.Register(
            "MessageObject", 
            typeof(Object),
            typeof(BindingMessage),
            new FrameworkPropertyMetadata {
                DefaultValue = null,
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = OnMessageObjectChanged });

        /// <summary>
        /// Handles a change to the MessageObject property on the provided
        /// DependencyObject.
        /// </summary>
        ///
        /// <param name="d">
        /// MessageObject property changed handler.
        /// </param>
        /// <param name="e">
        /// Event data that contains information about what property 
        /// values changed, and their old and new values.
        /// </param>
        private static void OnMessageObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // The callback is shared by all instances, so it forwards only when the changed object
            // is a Message.
            var message = d as Message;
            if (message != null)
                message.MessageObjectChanged(e);
        }

        /// <summary>
        /// Get or set the message object.
        /// </summary>
        public Object MessageObject {
            get { return (Object)GetValue(MessageObjectProperty); }
            // WPF raises the change callback only when the value actually differs. Setting an
            // equal value does not reach MessageObjectChanged.
            set { SetValue(MessageObjectProperty, value); }
        }

        /// <summary>
        /// Message object changed handler.
        /// </summary>
        /// <param name="e">
        /// Event data that contains information about what property 
        /// values changed, and their old and new values.
        /// </param>
        ///
        protected abstract void MessageObjectChanged(DependencyPropertyChangedEventArgs e);

    }

}
