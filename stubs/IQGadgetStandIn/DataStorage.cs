using System.Collections.Generic;
using System.Linq;

namespace IQGadgetStandIn
{
    /// <summary>
    /// Data storage of the port (parameters 60 activation, 61 download, 62 upload enable): while
    /// it is enabled (0) with upload enabled (255), a port cycle with a communicating device and
    /// an empty storage backs up the device's writable ISDU parameters. Writing activation
    /// cleared (2) empties the storage.
    /// </summary>
    public sealed partial class GadgetState
    {
        #region Fields and properties

        private const byte DsEnabled = 0, DsCleared = 2, DsFlagEnabled = 255;

        private readonly Dictionary<ushort, byte[]> _dataStorage = new Dictionary<ushort, byte[]>();

        /// <summary>
        /// Number of device parameters held in the data storage.
        /// </summary>
        public int DataStorageCount
        {
            get
            {
                lock (_sync)
                {
                    return _dataStorage.Count;
                }
            }
        }

        #endregion

        #region Methods

        private byte[] SetDataStorageActivation(byte[] value)
        {
            if (value.Length != 1 || value[0] > DsCleared)
            {
                return Reply(StatusBadValue);
            }
            if (value[0] == DsCleared)
            {
                _dataStorage.Clear();
            }
            _parameters[60] = value;
            return Reply(StatusOk);
        }

        private void UploadDataStorage()
        {
            if (Communicating && _dataStorage.Count == 0 && _parameters[60][0] == DsEnabled && _parameters[62][0] == DsFlagEnabled)
            {
                foreach (KeyValuePair<ushort, IsduEntry> entry in _isdu.Where(e => e.Value.Writable))
                {
                    _dataStorage[entry.Key] = entry.Value.Value;
                }
            }
        }

        #endregion
    }
}
