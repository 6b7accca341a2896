using System;
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;

namespace CommonSL
{
    /// <summary>
    /// The rows a service loaded, or the error that stopped the load.
    /// </summary>
    public class EntityResultsArgs<T> : EventArgs
    {
        public EntityResultsArgs(IEnumerable<T> results) { Results = results; }
        public EntityResultsArgs(Exception error) { Error = error; Results = new T[0]; }

        public IEnumerable<T> Results { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError { get { return Error != null; } }
    }

    /// <summary>
    /// A number a service asked for (a count), or the error.
    /// </summary>
    public class IntResultsArgs : EventArgs
    {
        public IntResultsArgs(int result) { Result = result; }
        public IntResultsArgs(Exception error) { Error = error; }

        public int Result { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError { get { return Error != null; } }
    }

    /// <summary>
    /// The end of a save: the submit with its change set, or its error.
    /// </summary>
    public class SubmitOperationEventArgs : EventArgs
    {
        public SubmitOperationEventArgs(SubmitOperation submitOp) { SubmitOp = submitOp; }

        public SubmitOperation SubmitOp { get; private set; }
        public Exception Error { get { return SubmitOp.Error; } }
        public bool HasError { get { return SubmitOp.HasError; } }
    }
}
