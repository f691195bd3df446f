/*
 * Defines the portal's exception types, each deriving directly from PortalException, so one catch
 * of that type handles every one of them. No subclass adds data or behaviour: each only forwards
 * its message to the base. Handlers therefore tell them apart by type alone.
 */
using System;

namespace Melrovio.DallaTra.CustomException
{
    /// <summary>
    /// Base of the portal's own exceptions; each carries a user-facing message, usually built by
    /// MessageException.
    /// </summary>
    public class PortalException : Exception
    {
        /// <summary>
        /// Only a message is taken, and it becomes Exception.Message unchanged. No constructor here
        /// accepts an inner exception.
        /// </summary>
        public PortalException(string message) : base(message) { }
    }

    public class ExistingEntityByIdException : PortalException
    {
        public ExistingEntityByIdException(string message) : base(message) { }
    }

    public class InvalidDateException : PortalException
    {
        public InvalidDateException(string message) : base(message) { }
    }

    public class ItemNotFoundException : PortalException
    {
        public ItemNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// NotFoundException and ItemNotFoundException are siblings rather than one deriving from the
    /// other, so a catch for one does not take the other.
    /// </summary>
    public class NotFoundException : PortalException
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class UnauthorizedException : PortalException
    {
        public UnauthorizedException(string message) : base(message) { }
    }

    public class ExistingEventException : PortalException
    {
        public ExistingEventException(string message) : base(message) { }
    }

    public class NumberUnselectedMinimumEventsException : PortalException
    {
        public NumberUnselectedMinimumEventsException(string message) : base(message) { }
    }

    public class NoCopiedEventException : PortalException
    {
        public NoCopiedEventException(string message) : base(message) { }
    }

    public class StopExceedMaxIntervalUnifyException : PortalException
    {
        public StopExceedMaxIntervalUnifyException(string message) : base(message) { }
    }

    public class NumberUnselectedMinimumStopsException : PortalException
    {
        public NumberUnselectedMinimumStopsException(string message) : base(message) { }
    }

    /// <summary>
    /// Nothing in this type compares times; the code that throws it decides when it applies and
    /// writes the whole message.
    /// </summary>
    public class StartTimeIsGreaterThanEndTimeException : PortalException
    {
        public StartTimeIsGreaterThanEndTimeException(string message) : base(message) { }
    }

    public class StopWithoutEndTimeException : PortalException
    {
        public StopWithoutEndTimeException(string message) : base(message) { }
    }

    public class NewStartTimeIsGreaterThanEndTimeSplitException : PortalException
    {
        public NewStartTimeIsGreaterThanEndTimeSplitException(string message) : base(message) { }
    }
}
