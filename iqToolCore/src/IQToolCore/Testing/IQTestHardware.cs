using System;

namespace iqToolCore.Testing
{
    /// <summary>
    /// Serice mode action exception
    /// </summary>
    public class IQServiceModeException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IQServiceModeException ()
        {
        }

        /// <summary>
        /// Constructor with Exception message parameter
        /// </summary>
        /// <param name="message">Exception message</param>
        public IQServiceModeException (string message)
            : base (message)
        {
        }
    }

    /// <summary>
    /// iqLogCore test hardware class
    /// </summary>
    public class IQTestHardware
    {
        #region Constructor

        /// <summary>
        /// The class holds no fields and its constructor does nothing, so creating an instance
        /// needs no arguments and has no side effects.
        /// </summary>
        public IQTestHardware ()
        {
        }
        #endregion // Constructor
    }
}
