// Stand-in for the maker's Jalterex.WPF.Base: raises a command's CanExecuteChanged without WPF's CommandManager
// (PresentationCore, which Mono lacks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Jalterex.WPF.Base
{
    /// <summary>
    /// Holds the CanExecuteChanged handlers of one command. The callers' can-execute delegates read view model state
    /// and never raise anything themselves, so, as CommandManager would, every command is asked again when a command
    /// starts or ends and when a Model or ViewModel reports a changed property. A handler runs on the synchronization
    /// context it subscribed from (a WPF control subscribes on the UI thread), at most one pending call per command;
    /// a handler that subscribed without a context runs at once.
    /// </summary>
    internal sealed class CanExecuteNotifier
    {
        private static readonly List<WeakReference<CanExecuteNotifier>> Notifiers = new List<WeakReference<CanExecuteNotifier>>();

        private readonly object _sender;
        private readonly List<KeyValuePair<EventHandler, SynchronizationContext>> _subscriptions = new List<KeyValuePair<EventHandler, SynchronizationContext>>();
        private int _pending;

        public CanExecuteNotifier(object sender)
        {
            _sender = sender;
            lock (Notifiers)
            {
                Notifiers.Add(new WeakReference<CanExecuteNotifier>(this));
            }
        }

        public static void RaiseAll()
        {
            var alive = new List<CanExecuteNotifier>();
            lock (Notifiers)
            {
                Notifiers.RemoveAll(reference =>
                {
                    CanExecuteNotifier notifier;
                    if (!reference.TryGetTarget(out notifier))
                    {
                        return true;
                    }

                    alive.Add(notifier);
                    return false;
                });
            }

            foreach (var notifier in alive)
            {
                notifier.Raise();
            }
        }

        public void Add(EventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<EventHandler, SynchronizationContext>(handler, SynchronizationContext.Current));
            }
        }

        public void Remove(EventHandler handler)
        {
            lock (_subscriptions)
            {
                var index = _subscriptions.FindLastIndex(subscription => subscription.Key == handler);
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        public void Raise()
        {
            var subscriptions = Snapshot(null);
            foreach (var subscription in subscriptions)
            {
                if (subscription.Value == null)
                {
                    subscription.Key(_sender, EventArgs.Empty);
                }
            }

            var contexts = subscriptions.Where(subscription => subscription.Value != null).Select(subscription => subscription.Value).Distinct().ToList();
            if (contexts.Count == 0 || Interlocked.Exchange(ref _pending, 1) == 1)
            {
                return;
            }

            foreach (var context in contexts)
            {
                context.Post(state =>
                {
                    Interlocked.Exchange(ref _pending, 0);
                    foreach (var subscription in Snapshot((SynchronizationContext)state))
                    {
                        subscription.Key(_sender, EventArgs.Empty);
                    }
                }, context);
            }
        }

        private List<KeyValuePair<EventHandler, SynchronizationContext>> Snapshot(SynchronizationContext context)
        {
            lock (_subscriptions)
            {
                return context == null
                    ? _subscriptions.ToList()
                    : _subscriptions.Where(subscription => subscription.Value == context).ToList();
            }
        }
    }
}
