/*
 * Tracks and changes the gadget's IO-Link data-storage mode. It maps three gadget parameters
 * (activation state, upload enable, download enable) onto one of Disabled, Backup or Restore. The
 * constructor reads the gadget at once into DSState, and an Active gadget with both enables off is
 * rewritten to Disabled during construction. UpdateState writes the parameters for a target state
 * and only then records it. Clear pulses the activation state and leaves DSState unchanged.
 */
using System;
using System.Collections.Generic;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.Init.Logger;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage
{
    /// <summary>
    /// This class implements base logic for DataStorage.
    /// </summary>
    public class DataStorageBase : IDataStorageIoLink, ICloneable
    {
        #region Fields

        private const ModuleName _currentModule = Init.Logger.ModuleName.IQIOLinkDataStorage;
        protected GadgetCommunication _gadgetCommunication;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataStorageBase"/> class.
        /// </summary>
        public DataStorageBase(GadgetCommunication gadgetCommunication)
        {
            _gadgetCommunication = gadgetCommunication;
            // Must run in the constructor so that DSState reflects the gadget before any
            // UpdateState call compares against it.
            readCurrentState();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the state.
        /// </summary>
        public DataStorageIoLinkStates DSState { get; protected set; }

        #endregion

        #region Public Methods

        public void UpdateState(DataStorageIoLinkStates dsState)
        {
            // Requesting the current state writes nothing to the gadget and only logs a warning.
            if (dsState == DSState)
            {
                ActiveLogger.Warning(_currentModule, string.Format("Trying to change data state which already enabled:{0}", dsState));
                return;
            }

            switch (dsState)
            {
                case DataStorageIoLinkStates.Disabled:
                    // Each case writes in the same order: activation state, then upload enable,
                    // then download enable.
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSActivState, (byte)(IOLDSActivationState.Inactive), false);
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSUploadEnable, (byte)(0), false);
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSDownloadEnable, (byte)(0), false);
                    break;
                case DataStorageIoLinkStates.Backup:
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSActivState, (byte)(IOLDSActivationState.Active), false);
                    // 255 enables and 0 disables. readCurrentState treats only exactly 255 as
                    // enabled.
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSUploadEnable, (byte)(255), false);
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSDownloadEnable, (byte)(0), false);
                    break;
                case DataStorageIoLinkStates.Restore:
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSActivState, (byte)(IOLDSActivationState.Active), false);
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSUploadEnable, (byte)(255), false);
                    _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDSDownloadEnable, (byte)(255), false);
                    break;
                default:
                    // Unknown states throw before DSState is touched, so the recorded state stays
                    // consistent with what was written.
                    throw new NotImplementedException(String.Format("Unsupported data storage state: {0}", dsState));
            }
            // DSState is set only after all writes; if a write throws, the old state remains
            // recorded.
            DSState = dsState;
        }

        public void Clear()
        {

            // The current activation state is cached so it can be restored after Clear.
            IList<Byte> activeState = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDSActivState));
            IOLDSActivationState cachedState =((IOLDSActivationState)(activeState)[0]);

            activeState = new List<byte>();
            activeState.Add(((byte)IOLDSActivationState.Clear));
            // Clear is written and then immediately replaced by the cached state, so the gadget
            // ends in its prior activation state.
            _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDSActivState), activeState);

            activeState = new List<byte>();
            activeState.Add(((byte)cachedState));
            _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDSActivState), activeState);

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Is used for reading state.
        /// </summary>
        private void readCurrentState()
        {
            IOLDSActivationState activationState = (IOLDSActivationState)_gadgetCommunication.ReadIQParameter<Byte>(IQInterfaceParamValues.IQParDSActivState, false);

            Byte upload = _gadgetCommunication.ReadIQParameter<Byte>(IQInterfaceParamValues.IQParDSUploadEnable, false);
            Byte download = _gadgetCommunication.ReadIQParameter<Byte>(IQInterfaceParamValues.IQParDSDownloadEnable, false);
            // Any other value, including 1 or 254, counts as not enabled.
            bool isUpload = upload == 255;
            bool isDownload = download == 255;
            ActiveLogger.Debug(_currentModule, string.Format("Data storage state. state:{0}, upload={1}, download={2}", activationState, isUpload, isDownload));

            switch (activationState)
            {
                case IOLDSActivationState.Inactive:
                case IOLDSActivationState.Clear:
                    // Clear is treated as Disabled as well.
                    DSState = DataStorageIoLinkStates.Disabled;
                    break;
                case IOLDSActivationState.Active:
                    {
                        if (!isDownload && !isUpload)
                        {
                            ActiveLogger.Error(_currentModule, "Data storage configured incorrectly and will be cleared");
                            // DSState still holds its default, Disabled, for which UpdateState
                            // writes nothing; the gadget is active, so that is not its state.
                            DSState = DataStorageIoLinkStates.Backup;
                            UpdateState(DataStorageIoLinkStates.Disabled);
                        }
                        else
                        {
                            // Download wins over upload: upload 255 with download 255 gives
                            // Restore, as does download 255 with upload 0. Only upload 255 alone
                            // gives Backup.
                            if (isDownload)
                            {
                                DSState = DataStorageIoLinkStates.Restore;
                            }
                            else
                            {
                                DSState = DataStorageIoLinkStates.Backup;
                            }
                        };
                    }
                    break;
                default:
                    // Any other activation value makes construction fail.
                    throw new Exception(String.Format("Invalid Data Storage mode : {0}", activationState));
            }
        }

        #endregion

        public object Clone()
        {
            // Shallow copy: the clone shares the same GadgetCommunication object and copies
            // DSState as it stands.
            return this.MemberwiseClone();
        }
    }
}
