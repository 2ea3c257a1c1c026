using System;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage
{
    /// <summary>
    /// Represents the state of the data storage.
    /// Corresponds to the device specific enum 
    /// IOLDSActivationState 
    /// </summary>
    public enum DataStorageIoLinkStates
    {
        /// <summary>
        /// These are not the same numbers as IOLDSActivationState, where 1 means Disabled. Map the
        /// two explicitly rather than by casting.
        /// </summary>
        Disabled = 0,
        Backup = 1,
        Restore = 2
    }

    /// <summary>
    /// Cloneable, so a port configuration can copy its data storage together with the rest of its
    /// settings.
    /// </summary>
    public interface IDataStorageIoLink : ICloneable
    {
        #region methods
        DataStorageIoLinkStates DSState { get; }
        /// <summary>
        /// Clears all stored data.
        /// </summary>
        void Clear();

        /// <summary>
        /// DSState changes only through this method. Clear() removes the stored data and leaves the
        /// state as it is.
        /// </summary>
        void UpdateState(DataStorageIoLinkStates dsState);

        #endregion

    }
}
