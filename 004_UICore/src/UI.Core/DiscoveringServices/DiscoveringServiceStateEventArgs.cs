/*
 * Carries a requested service state, such as Run or Stop, that starts or halts a discovering
 * service. It is fixed at construction.
 */
using System;

namespace UI.Core.DiscoveringServices
{
    public class DiscoveringServiceStateEventArgs : EventArgs
    {
        public DiscoveringServiceState State { get; private set; }

        public DiscoveringServiceStateEventArgs(DiscoveringServiceState state)
        {
            State = state;
        }
    }
}
