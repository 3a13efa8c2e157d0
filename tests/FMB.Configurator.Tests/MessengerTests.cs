/*
 * Checks, on the Messenger's dispatcher thread, that a subscriber gets only events of its type and
 * nothing after unsubscribing: of 3, a string and 5, only 3 is added.
 */
using UI.Core.EventMessenger;
using Xunit;

namespace FMB.Configurator.Tests
{
    public class MessengerTests
    {
        private sealed class Ping
        {
            public int Value;
        }

        [Fact]
        public void SentEventReachesItsSubscriberOnly()
        {
            int received = 0;
            MessengerThread.Run(() =>
            {
                Messenger.Instance.Subscribe<Ping>(typeof(MessengerTests), p => received += p.Value);
                Messenger.Instance.Send(new Ping { Value = 3 });
                Messenger.Instance.Send("not a ping");
                Messenger.Instance.UnSubscribe<Ping>(typeof(MessengerTests));
                Messenger.Instance.Send(new Ping { Value = 5 });
            });

            Assert.Equal(3, received);
        }
    }
}
