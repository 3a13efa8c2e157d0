/*
 * Relays values between view models on the UI dispatcher in two ways. Subscribe<T> and Send<T>
 * form a typed publish/subscribe keyed by the static argument type. Register and Subscribe<T,K>
 * form a binding relay keyed by an int lookup key: Register binds a BindingMessage one way from a
 * source property, and each subscriber binds a target property one way to source from a callback
 * holding the message value. A subscriber whose key is not registered yet is queued and attached
 * when that key is registered. Every public method runs its work directly on the dispatcher
 * thread, or posts it there, and Initialize must run once before Instance is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace UI.Core.EventMessenger
{
    public sealed class Messenger
    {
        /// <summary>
        /// Handlers per message argument type, filled by DoSubscribe and walked by DoSend. It is
        /// used without locking and relies on all access going through the dispatcher thread.
        /// </summary>
        private readonly Dictionary<Type, List<RegisteredAction>> _registeredActions = new Dictionary<Type, List<RegisteredAction>>();
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Binding relays by caller-chosen lookup key. A later Register with the same key replaces
        /// the entry.
        /// </summary>
        private readonly Dictionary<int, BindingMessage> _messages = new Dictionary<int, BindingMessage>();
        /// <summary>
        /// Subscriptions whose lookup key had no message yet. DoRegister drains them.
        /// </summary>
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        private static Messenger _messenger;
        /// <summary>
        /// Throws until Initialize has published an instance.
        /// </summary>
        public static Messenger Instance
        {
            get
            {
                Messenger messenger = _messenger;
                if (messenger != null)
                {
                    return messenger;
                }

                throw new InvalidOperationException("The messenger has not been initialzied yet.");
            }
        }

        /// <summary>
        /// CompareExchange lets only the first call publish its instance; any later call throws.
        /// CheckAccess is tested against this dispatcher, so it should be the UI thread's.
        /// </summary>
        public static void Initialize(Dispatcher dispatcher)
        {
            Messenger messenger = new Messenger(dispatcher);
            if (Interlocked.CompareExchange(ref _messenger, messenger, null) != null)
            {
                throw new InvalidOperationException("The messenger has already been initialized");
            }
        }
        
        private Messenger(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// subscriberType is the identity that UnSubscribe&lt;T&gt; later matches. When called off
        /// the UI thread, the handler is only added once the dispatcher runs the posted work.
        /// </summary>
        public void Subscribe<T>(Type subscriberType, Action<T> action)
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoSubscribe(subscriberType, action);
                return;
            }

            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => DoSubscribe(subscriberType, action)));
        }

        /// <summary>
        /// The list is created with capacity 1 on the first handler for T. Duplicates are not
        /// checked, so subscribing the same handler twice makes it run twice per Send.
        /// </summary>
        private void DoSubscribe<T>(Type subscriberType, Action<T> action)
        {
            List<RegisteredAction> registeredActions;
            if (!_registeredActions.TryGetValue(typeof(T), out registeredActions))
            {
                _registeredActions[typeof(T)] = registeredActions = new List<RegisteredAction>(1);
            }
            registeredActions.Add(new RegisteredAction<T>(subscriberType, action));
        }

        public void UnSubscribe<T>(Type subscriberType)
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoUnSubscribe<T>(subscriberType);
                return;
            }

            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UnSubscribe<T>(subscriberType)));
        }

        /// <summary>
        /// Removes every handler for T whose subscriber type matches. An unknown T is a no-op, and
        /// an emptied list stays in the dictionary.
        /// </summary>
        private void DoUnSubscribe<T>(Type subscriberType)
        {
            List<RegisteredAction> registeredActions;
            if (!_registeredActions.TryGetValue(typeof(T), out registeredActions) || registeredActions == null)
            {
                return;
            }
            registeredActions.RemoveAll(x => x.SubscriberType == subscriberType);
        }

        public void Send<T>(T args)
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoSend(args);
                return;
            }

            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => DoSend(args)));
        }

        /// <summary>
        /// Lookup is by typeof(T), not by the runtime type. For example, Send&lt;object&gt;(x)
        /// reaches only Action&lt;object&gt; handlers, even if x is a string. Handlers run
        /// synchronously in subscription order. They must not subscribe or unsubscribe for the same
        /// T while running, because the list is being enumerated.
        /// </summary>
        private void DoSend<T>(T args)
        {
            List<RegisteredAction> registeredActions;
            if (!_registeredActions.TryGetValue(typeof(T), out registeredActions))
            {
                return;
            }
            foreach (RegisteredAction action in registeredActions)
            {
                action.Execute(args);
            }
        }

        /// <summary>
        /// The expression must be a plain property access such as x =&gt; x.Name. lookupKey is the
        /// key that subscribers pass to Subscribe&lt;T,K&gt; to receive this property's value.
        /// </summary>
        public void Register<T, TValue>(T target, System.Linq.Expressions.Expression<Func<T, TValue>> expression, int lookupKey,
            IValueConverter valueConverter = null)
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoRegister(target, expression, lookupKey, valueConverter);
                return;
            }

            _dispatcher.BeginInvoke(new Action(() => DoRegister(target, expression, lookupKey, valueConverter)));
        }

        private void DoRegister<T, TValue>(T target, System.Linq.Expressions.Expression<Func<T, TValue>> propertyExpression,
            int lookupKey, IValueConverter converter)
        {
            BindingMessage bindingMessage = new BindingMessage();
            // The casts require the expression body to be a property member access. Any other
            // expression throws InvalidCastException.
            System.Linq.Expressions.MemberExpression exp = (System.Linq.Expressions.MemberExpression)propertyExpression.Body;
            PropertyInfo propertyInfo = (PropertyInfo)exp.Member;
            // A one-way binding copies the target's property, through the optional converter, into
            // the message's MessageObject whenever the source reports a change.
            Binding binding = new Binding(propertyInfo.Name)
            {
                Mode = BindingMode.OneWay,
                Source = target,
                Converter = converter,
                NotifyOnSourceUpdated = true,
                NotifyOnTargetUpdated = true,
                NotifyOnValidationError = true
            };
            BindingOperations.SetBinding(bindingMessage, Message.MessageObjectProperty, binding);
            _messages[lookupKey] = bindingMessage;

            // Attaches queued subscriptions that were waiting for this key; subscriptions for
            // other keys return false and stay queued. Removal happens after the loop because
            // removing inside foreach would break the enumeration.
            foreach (Subscription subscription in _subscriptions)
            {
                if (!Register(subscription))
                {
                    continue;
                }
                subscription.Subscribed = true;
            }
            _subscriptions.RemoveAll(x => x.Subscribed);
        }

        /// <summary>
        /// Returns false when the subscription's key has no message; otherwise returns SetBinding's
        /// result, which is always true.
        /// </summary>
        bool Register(Subscription subscription)
        {
            BindingMessage message;
            if (!_messages.TryGetValue(subscription.LookupKey, out message))
            {
                return false;
            }

            return SetBinding(message, subscription.Target, subscription.PropertyInfo, subscription.ValueConverter,
                subscription.ValueConverterParameter);
        }

        /// <summary>
        /// Creates a fresh callback object whose CallbackProperty is bound one way to source into
        /// the target's property, so writing Callback pushes a value, through the converter and
        /// parameter, into that property.
        /// </summary>
        private static bool SetBinding(BindingMessage message, object targetProperty, PropertyInfo propertyInfo,
            IValueConverter valueConverter = null, object valueConverterParameter = null)
        {
            Binding binding = new Binding(propertyInfo.Name)
            {
                Mode = BindingMode.OneWayToSource,
                Source = targetProperty,
                Converter = valueConverter,
                ConverterParameter = valueConverterParameter,
                NotifyOnSourceUpdated = true,
                NotifyOnTargetUpdated = true,
                NotifyOnValidationError = true
            };

            MessageBindingCallback callback = new MessageBindingCallback();

            BindingOperations.SetBinding(callback, MessageBindingCallback.CallbackProperty, binding);

            // The callback is recorded on the message. DoUnRegisterAll clears these bindings, and
            // DoUnRegisterUnbinded uses the count to tell bound messages from unbound ones.
            message.Callbacks.Add(callback);

            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(callback, MessageBindingCallback.CallbackProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateTarget();
            }

            // Pushes the message's current value right away, so a subscriber gets the value even
            // when it binds after the source has changed.
            callback.Callback = message.MessageObject;
            return true;
        }

        /// <summary>
        /// Unlike the other entry points, this uses the blocking Invoke, so the relays are already
        /// torn down when the call returns.
        /// </summary>
        public void UnRegisterAll()
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoUnRegisterAll();
                return;
            }

            _dispatcher.Invoke(new Action(DoUnRegisterAll));
        }

        void DoUnRegisterAll()
        {
            // The values are copied before clearing so the loop does not walk a dictionary that
            // has just changed. Clearing each callback's bindings stops values reaching targets,
            // and pending subscriptions are dropped as well.
            BindingMessage[] messages = _messages.Values.ToArray();
            _messages.Clear();
            foreach (BindingMessage bindingMessage in messages)
            {
                foreach (MessageBindingCallback callback in bindingMessage.Callbacks)
                {
                    BindingOperations.ClearAllBindings(callback);
                }
                bindingMessage.Callbacks.Clear();
            }
            _subscriptions.Clear();
        }

        /// <summary>
        /// The target property receives the value registered under lookupKey, after valueConverter
        /// is applied with valueConverterParameter. It works whether Register has run before or
        /// after this call.
        /// </summary>
        public void Subscribe<T, K>(T targetProperty,
            System.Linq.Expressions.Expression<Func<T, K>> propertyName, int lookupKey,
            IValueConverter valueConverter = null, object valueConverterParameter = null)
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoSubscribe(targetProperty, propertyName, lookupKey, valueConverter, valueConverterParameter);
                return;
            }

            _dispatcher.BeginInvoke(new Action(() => DoSubscribe(targetProperty, propertyName, lookupKey, valueConverter, valueConverterParameter)));
        }

        void DoSubscribe<T, K>(T targetProperty, System.Linq.Expressions.Expression<Func<T, K>> propertyName,
            int lookupKey, IValueConverter valueConverter, object valueConverterParameter)
        {
            System.Linq.Expressions.MemberExpression exp = (System.Linq.Expressions.MemberExpression)propertyName.Body;
            PropertyInfo propertyInfo = (PropertyInfo)exp.Member;
            
            BindingMessage message;
            // For example, a Subscribe with key 5 before any Register with key 5 is queued, and
            // the later DoRegister for 5 binds it and removes it from the queue.
            if (_messages.TryGetValue(lookupKey, out message) && message != null)
            {
                SetBinding(message, targetProperty, propertyInfo, valueConverter, valueConverterParameter);
                return;
            }

            _subscriptions.Add(new Subscription(targetProperty, propertyInfo, lookupKey, valueConverter
                , valueConverterParameter));
        }

        /// <summary>
        /// Drops messages that no subscriber is bound to and clears their source bindings.
        /// </summary>
        public void UnRegisterUnbinded()
        {
            if (_dispatcher.CheckAccess()) // check if invoking from UI thread
            {
                DoUnRegisterUnbinded();
                return;
            }

            _dispatcher.BeginInvoke(new Action(DoUnRegisterUnbinded));
        }

        private void DoUnRegisterUnbinded()
        {
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws.
            HashSet<int> lookupKeysToRemove = new HashSet<int>();
            foreach (KeyValuePair<int, BindingMessage> pair in _messages)
            {
                BindingMessage message = pair.Value;
                if (message.Callbacks.Count != 0)
                {
                    continue;
                }

                lookupKeysToRemove.Add(pair.Key);
                BindingOperations.ClearAllBindings(message);
            }
            foreach (int lookupKey in lookupKeysToRemove)
            {
                _messages.Remove(lookupKey);
            }
        }

        /// <summary>
        /// Holds a pending Subscribe&lt;T,K&gt; request until a message with its lookup key is
        /// registered.
        /// </summary>
        sealed class Subscription
        {
            private readonly object _target;
            private readonly PropertyInfo _propertyInfo;
            private readonly int _lookupKey;
            private readonly object _valueConverter; // object: Mono, which runs the tests, has no PresentationFramework to load IValueConverter from
            private readonly object _valueConverterParameter;

            public Subscription(object target, PropertyInfo propertyInfo, int lookupKey, IValueConverter valueConverter
                , object valueConverterParameter)
            {
                _target = target;
                _propertyInfo = propertyInfo;
                _lookupKey = lookupKey;
                _valueConverter = valueConverter;
                _valueConverterParameter = valueConverterParameter;
            }
            
            public object Target
            {
                get { return _target; }
            }
            
            public PropertyInfo PropertyInfo
            {
                get { return _propertyInfo; }
            }
            
            public int LookupKey
            {
                get { return _lookupKey; }
            }
            
            public IValueConverter ValueConverter
            {
                get { return (IValueConverter)_valueConverter; }
            }
            
            public object ValueConverterParameter
            {
                get { return _valueConverterParameter; }
            }
            
            /// <summary>
            /// Set by DoRegister once bound, so the following RemoveAll takes the subscription out
            /// of the queue.
            /// </summary>
            public bool Subscribed { get; set; }
        }
    }
}
