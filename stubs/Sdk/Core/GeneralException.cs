// Stand-in: the SDK's controller/RAPID failure, carrying the controller's return code in HResult.
using System;

namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// A controller or RAPID failure; HResult holds the controller's return code.
    /// </summary>
    public class GeneralException : Exception
    {
        internal GeneralException(string message, int code)
            : base(message)
        {
            HResult = code;
        }
    }
}
