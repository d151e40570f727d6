/*
 * An exception type for ClipperLib that carries only a message.
 */
using System;

namespace ClipperLib
{
    internal class ClipperException : Exception
    {
        public ClipperException(string description) : base(description)
        {
        }
    }
}
