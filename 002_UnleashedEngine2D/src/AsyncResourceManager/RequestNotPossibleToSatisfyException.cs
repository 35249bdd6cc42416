namespace AsyncResourceManager
{
    using System;

    /// <summary>
    /// This exception will be thrown when the request cannot be satisfied
    /// because the list of resource names contains resource names not present in the group
    /// </summary>
    public class RequestNotPossibleToSatisfyException : Exception
    {
        /// <summary>
        /// Carries no message; callers see the default Exception text.
        /// </summary>
        public RequestNotPossibleToSatisfyException()
            : base()
        {
        }
    }

    /// <summary>
    /// Exception thrown when the user issues a new request command with a group
    /// the sub-group dependencies of it not yet loaded
    /// </summary>
    public class GroupNotYetLoadedException : Exception
    {
        /// <summary>
        /// The message is the only detail kept, so it should name the group involved.
        /// </summary>
        public GroupNotYetLoadedException(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// The exception thrown when the user issues a new request command with a group for which
    /// some resource name does not exist within that group.
    /// </summary>
    public class ResourceNameNotPresentInGroupException : Exception
    {
        public ResourceNameNotPresentInGroupException(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// The exception thrown the group has circular group load dependencies
    /// </summary>
    public class InvalidResourceGroupTree : Exception
    {
        /// <summary>
        /// Signals circular load dependencies between groups.
        /// </summary>
        public InvalidResourceGroupTree(string msg)
            : base(msg)
        {
        }
    }
}
