// Replacement for the InSim client library: the failures of InSimHandler.Initialize.
using System;

namespace FullMotion.LiveForSpeed.InSim.Exceptions
{
    public class InSimHandlerException : Exception
    {
        public InSimHandlerException(string message) : base(message)
        {
        }

        public class ConnectionFailed : InSimHandlerException
        {
            public ConnectionFailed(string message) : base(message)
            {
            }
        }

        public class NoVersion : InSimHandlerException
        {
            public NoVersion() : base("The sim did not send its version.")
            {
            }
        }

        public class NoInitialState : InSimHandlerException
        {
            public NoInitialState() : base("The sim did not send its state.")
            {
            }
        }
    }
}
