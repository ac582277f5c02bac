/*
 * Exception that carries only a message, passed unchanged to Exception.
 */
using System;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    class NoModulesFoundException : Exception
    {
        public NoModulesFoundException(string msg)
            : base(msg)
        {

        }
    }
}
