using System;

namespace MIROLIX.Core.Entities.Helpers
{
    /// <summary>
    /// Outcome of the last operation of a business object: a failure sets HasError and the
    /// exception instead of throwing.
    /// </summary>
    public class Result
    {
        public bool HasError { get; set; }
        public Exception Exception { get; set; }
    }
}
