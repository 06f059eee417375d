// A small stand-in that replaces the outside library Kajabity.Tools.Java (which is not served
// by any package registry), written from the program's calls.
using System;

namespace Kajabity.Tools.Java
{
    /// <summary>
    /// Thrown when a Java properties stream is malformed.
    /// </summary>
    [Serializable]
    public class ParseException : Exception
    {
        public ParseException()
        {
        }

        public ParseException(string pMessage)
            : base(pMessage)
        {
        }

        public ParseException(string pMessage, Exception pInner)
            : base(pMessage, pInner)
        {
        }
    }
}
