/*
 * Master implementation for revision R1 on top of MasterBaseIOL. Port mode changes go out as a
 * command on the IO-Link channel, port settings go through MasterR1PortConfiguration, and device
 * power goes through the IQParIOLPower parameter. ReadPortConfiguration must be called before
 * WritePortConfiguration, because writing goes through the object cached by the last read.
 */
using System.Collections.Generic;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.Revisions.R1.PortConfiguration;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    public class MasterR1 : MasterBaseIOL
    {
        #region Constructors

        public MasterR1(GadgetCommunication gadgetCommunication) : base(gadgetCommunication)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the mode command; the next status poll sees the port's new state and raises
        /// IOLStateChanged.
        /// </summary>
        public override void SetPortMode(PortOperatingModeIOL operatingMode)
        {
            ActiveLogger.Trace(ModuleName.IQIOLink, string.Format("Set new mode: {0}", operatingMode));
            // The mode is sent as one payload byte with the SetOperMode command byte.
            _gadgetCommunication.SendRecvCommand(IQCommChannel.IOLink, IQMasterCommand.SetOperMode.GetValue<byte>(), new List<byte>() { operatingMode.GetValue<byte>() });
        }

        public override IMasterPortConfiguration ReadPortConfiguration()
        {
            // Each call builds a new configuration object, whose base constructor loads all
            // settings from the gadget. This replaces the cached one used by
            // WritePortConfiguration.
            _portConfiguration = new MasterR1PortConfiguration(_gadgetCommunication);

            return _portConfiguration;
        }

        public override void WritePortConfiguration(IMasterPortConfiguration portConfiguration)
        {
            // Throws if no configuration has been read yet. The values come from the passed
            // configuration, but they are written through the cached object.
            Require.That(_portConfiguration != null, () => "Read the port configuration before writing it");
            ((_portConfiguration as MasterR1PortConfiguration)).Write(portConfiguration);
        }

        public override void SwitchDevicePower(bool isOn)
        {
            var isonList = new List<byte>();
            isonList.Add(isOn ? (byte)1 : (byte)0);
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParIOLPower, isonList, false);
            // Power is read back after the write, so IsDevicePowered reports what the gadget
            // holds, not the value requested.
            IsDevicePowered = ReadDevicePower();
        }

        protected override bool ReadDevicePower()
        {
            var power = _gadgetCommunication.ReadIQParameter<byte>(IQInterfaceParamValues.IQParIOLPower, false);
            // Only 0 means off; any non-zero byte counts as powered.
            if (power == 0)
            {
                return false;
            }
            return true;
        }
		
        #endregion
    }
}
