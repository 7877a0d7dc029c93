using System;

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
    }
}
