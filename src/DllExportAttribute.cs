using System;
namespace IXVOTEC
{
    /// <summary>
    /// This class is used to export the dll
    /// </summary>
    internal sealed class DllExportAttribute : Attribute
    {
        /// <summary>
        /// The argument is only stored and is never read in this class.
        /// </summary>
        object _p1;
        public DllExportAttribute(object p1)
        {
            _p1 = p1;
        }
    }
}
