using System;
using System.Windows;
using System.Windows.Data;

using System.Collections.Generic;

namespace UI.Core.EventMessenger
{


    /// <summary>
    /// Message model that has the ability to sync the values.
    /// </summary>
    public sealed class BindingMessage : Message {

        /// <summary>
        /// Each entry receives the new MessageObject whenever it changes.
        /// </summary>
        private readonly List<MessageBindingCallback> _callbacks; 

        /// <summary>
        /// Creates a new instance of BindingMessage class.
        /// </summary>
        public BindingMessage()
        {
            _callbacks = new List<MessageBindingCallback>();
        } 

        /// <summary>
        /// Handles messages between the <see cref="BindingMessage"/> and
        /// the call-backs.
        /// </summary>
        /// <param name="e"> Dependency Property Changed Event Args </param>
        protected override void MessageObjectChanged(DependencyPropertyChangedEventArgs e) 
        {
            foreach (var t in Callbacks)
            {
                // Every callback gets the same value in list order. Their two-way bindings then
                // push it to the bound targets.
                t.Callback = e.NewValue;
            }
        }

        /// <summary>
        /// Callbacks container property.
        /// </summary>
        public List<MessageBindingCallback> Callbacks
        {
            get { return _callbacks; }
        }
    }

    /// <summary>
    /// Message call-back model used to sync the values of object with message object.
    /// </summary>
    public sealed class MessageBindingCallback : DependencyObject {

        /// <summary>
        /// The message callback object.
        /// </summary>
        public static readonly DependencyProperty CallbackProperty = DependencyProperty.Register(
            "Callback",
            typeof(Object),
            typeof(MessageBindingCallback),
            new FrameworkPropertyMetadata {
                DefaultValue = null,
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
       
        /// <summary>
        /// Get or set the message call-back object.
        /// </summary>
        public Object Callback {
            get { return (Object)GetValue(CallbackProperty); }
            // Binds two-way and updates on PropertyChanged, so each set from BindingMessage
            // reaches the binding source at once.
            set { SetValue(CallbackProperty, value); }
        }
    }
}
