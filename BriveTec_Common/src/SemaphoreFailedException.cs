using System;
using System.Runtime.Serialization;

namespace BriveTec
{
    /// <summary>
    /// Marked serializable so it can be passed through the binary formatter.
    /// </summary>
    [Serializable]
    public class SemaphoreFailedException: Exception
    {
        public SemaphoreFailedException()
        {
        }

        /// <summary>
        /// Constructs an instance read back by the binary formatter.
        /// </summary>
        /// <param name="info">the serialized data</param>
        /// <param name="context">the source of the stream</param>
        protected SemaphoreFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
