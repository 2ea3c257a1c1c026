/*
 * Turns a traced ISDU request into display text: a one-line Header and a multi-line ToolTip, both
 * built by Interpret from the request's fields. Interpret sends index 0x03 to the data storage
 * formatter and every other index to the default formatter. The data storage formatter names the
 * subindex through a lookup table and decodes the command or state byte for subindexes 1 and 2. A
 * subindex missing from that table falls back to the default formatter.
 */
using com.galnoria.jaltelix.IoLink.Model;
using System.Collections.Generic;
using System;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    /// <summary>
    /// Интерпретатор исду - из бинарного формата в текстовое описание
    /// </summary>
    public class ISDUInterpreter
    {
        /// <summary>
        /// Holds the one-line summary; it is overwritten on each Interpret call that gets a
        /// non-null request.
        /// </summary>
        private string _Header;

        public string Header
        {
            get { return _Header; }
            private set { }
        }

        /// <summary>
        /// Holds the multi-line description, written by the same formatter that writes the header.
        /// </summary>
        private string _ToolTip;

        public string ToolTip
        {
            get { return _ToolTip; }
            private set { }
        }

        /// <summary>
        /// Only DataStorage changes the output; the other names are not used by the switch in
        /// Interpret.
        /// </summary>
        private enum ISDUIndexes
        {
            DirectParameterPage1 = 0x00,
            DiractParameterPage2 = 0x01,
            SystemCommand = 0x02,
            DataStorage = 0x03,
            DeviceAccessLocks = 0x0C,
            ProfileCharacteristic = 0x0D,
            PDInputDescriptor = 0x0E,
            PDOutputDescriptor = 0x0F,
            VendorName = 0x10,
            VendorText = 0x11,
            ProductName = 0x12,
            ProductID = 0x13,
            ProductText = 0x14,
            SerialNumber = 0x15,
            HardwareRevision = 0x16,
            FirmwareRevision = 0x17,
            ApplicationSpecificTag = 0x18,
            ErrorCount = 0x20,
            DeviceStatus = 0x24,
            DetailedDeviceStatus = 0x25,
            ProcessDataInput = 0x28,
            PRocessDataOutput = 0x29,
            OffsetTime = 0x30
        }

        private enum DS_Subindex
        {
            DSCommand = 1,
            StateProperty = 2,
            DSSize = 3,
            ParameterChecksum = 4,
            IndexList = 5
        }

        /// <summary>
        /// Serves both as the source of display names and as the check that decides whether a data
        /// storage request gets the detailed layout.
        /// </summary>
        private Dictionary<DS_Subindex, string> DS_SubindexNames = new Dictionary<DS_Subindex, string>
        {
            {DS_Subindex.DSCommand, "Data Storage Command" },
            {DS_Subindex.StateProperty, "State Property" },
            {DS_Subindex.DSSize, "Data Storage Size" },
            {DS_Subindex.ParameterChecksum, "Parameters Checksum" },
            {DS_Subindex.IndexList, "Index List" }
        };

        private enum DS_Command
        {
            Reserved = 0,
            UploadStart = 1,
            UploadEnd = 2,
            DownloadStart = 3,
            DownloadEnd = 4,
            Break = 5
        }

        /// <summary>
        /// Covers command values 0 to 5, looked up from the first request data byte.
        /// </summary>
        private Dictionary<DS_Command, string> DS_CommandsNames = new Dictionary<DS_Command, string>
        {
            {DS_Command.Reserved, "Reserved" },
            {DS_Command.UploadStart, "Upload start" },
            {DS_Command.UploadEnd, "Upload end" },
            {DS_Command.DownloadStart, "Download start" },
            {DS_Command.DownloadEnd, "Download end" },
            {DS_Command.Break, "Break" }
        };

        /// <summary>
        /// Decodes one data storage state byte into two display strings.
        /// </summary>
        private class DS_StateProperty
        {
            private enum DS_State
            {
                Inactive = 0,
                Upload = 1,
                Download = 2,
                DSLocked = 3
            }

            /// <summary>
            /// The state is masked to two bits, so it is always 0 to 3 and every value has an entry
            /// here.
            /// </summary>
            private Dictionary<DS_State, string> DS_StateNames = new Dictionary<DS_State, string>
            {
                { DS_State.Inactive, "Incative" },
                { DS_State.Upload, "Upload" },
                { DS_State.Download, "Download" },
                { DS_State.DSLocked, "Locked" }
            };

            private DS_State _State;
            private bool _UploadFlag;

            public string State
            {
                get { return DS_StateNames[_State];  }
                private set { }
            }

            public string UploadFlag
            {
                get { return _UploadFlag ? "Request pending" : "No upload request"; }
                private set { }
            }

            public DS_StateProperty (byte data)
            {
                Parse(data);
            }

            /// <summary>
            /// Can be called again to decode a new byte; both properties read the fields decoded
            /// last.
            /// </summary>
            public void Parse (byte data)
            {
                // Bit 7 is the upload flag and bits 2..1 the state, so 0x84 gives upload pending
                // with state Download.
                _UploadFlag = ((data & 0x80) == 0x80);
                _State = (DS_State)((data >> 1) & 3);
            }
        }

        /// <summary>
        /// Header and tooltip start empty and stay empty when a null request is given.
        /// </summary>
        public ISDUInterpreter (TraceISDU isdu)
        {
            _Header = "";
            _ToolTip = "";
            Interpret(isdu);
        }

        /// <summary>
        /// A null request returns early and leaves the header and tooltip from any earlier call
        /// unchanged.
        /// </summary>
        public void Interpret (TraceISDU isdu)
        {
            if (isdu == null)
                return;

            // An index with no named value still casts without error and is handled by the default
            // branch.
            ISDUIndexes index = (ISDUIndexes)isdu.index;

            switch (index)
            {
                case ISDUIndexes.DataStorage:
                    InterpretAsDsISDU(isdu);
                    break;

                default:
                    InterpretAsDefaultISDU(isdu);
                        break;
            }

        }

        private void InterpretAsDefaultISDU (TraceISDU isdu)
        {
            // The error part is added only when ErrorCode is not null, e.g. "ISDU Read index 16
            // subindex 0" without an error.
            _Header = "ISDU " + isdu.ReqType + 
                " index " + isdu.Index + 
                " subindex " + isdu.SubIndex +
                (isdu.ErrorCode != null ? " error " + isdu.ErrorCode : "");

            // Lines are joined with "\n" in a fixed order; only the error code line is optional.
            _ToolTip = "ISDU Request\n" +
                "Type: " + isdu.ReqType + "\n" +
                "Index: " + isdu.Index + "\n" +
                "Subindex: " + isdu.SubIndex + "\n" +
                "Master service: " + isdu.MstSrv + "\n" +
                "Master request: " + isdu.MasterRequest + " (length " + isdu.ReqLength + ")\n" +
                "Request checksum: " + isdu.ReqCks + "\n" +
                "Device service: " + isdu.DevSrv + "\n" +
                "Device response: " + isdu.DeviceResponse + " (length " + isdu.RspLength + ")\n" +
                "Response checksum: " + isdu.RspCks + "\n" +
                "Data: " + isdu.Data + " (" + isdu.DataLength + " bytes)\n" +
                (isdu.ErrorCode != null ? "Error code: " + isdu.ErrorCode + "\n" : "");
        }

        private void InterpretAsDsISDU (TraceISDU isdu)
        {

            // Both strings start empty, so the interpretation sections appear in the tooltip only
            // when a subindex case fills them. For Data Storage Size, checksum and index list
            // subindexes both stay empty.
            String interpr = "";
            String rspInterpr = "";
            // A subindex without a name (0 or above 5) is shown as a plain ISDU.
            string subindexName;
            if (!DS_SubindexNames.TryGetValue((DS_Subindex)isdu.subIndex, out subindexName))
            {
                InterpretAsDefaultISDU(isdu);
                return;
            }

            // Unlike the default header, this one leaves out the index and uses the subindex name
            // instead of its number.
            _Header = "DS " + isdu.ReqType + " " +
                subindexName +
                (isdu.ErrorCode != null ? " error " + isdu.ErrorCode : "");

            switch ((DS_Subindex)isdu.subIndex)
            {
                case DS_Subindex.DSCommand:
                    // The command is the first data byte of the request, and the state below is
                    // taken from response byte 1.
                    interpr = "Data Storage Command: " + DS_CommandsNames[(DS_Command)isdu.data[0]];
                    break;

                case DS_Subindex.StateProperty:
                    DS_StateProperty stateProperty = new DS_StateProperty(isdu.RspBytes[1]);
                    rspInterpr = "Data Storage state: " + stateProperty.State + "\n" +
                        "Upload Request: " + stateProperty.UploadFlag;
                    break;
            }

            // Same layout as the default tooltip, except that the index line is dropped, the
            // subindex name is added, and the request and response interpretations are placed
            // after their raw data.
            _ToolTip = "Data Storage request\n" +
                "Type: " + isdu.ReqType + "\n" +
                "Subindex: " + isdu.SubIndex + " (" + subindexName + ")\n" +
                "Master service: " + isdu.MstSrv + "\n" +
                "Master request: " + isdu.MasterRequest + " (length " + isdu.ReqLength + ")\n" +
                (interpr.Length > 0 ? "Request interpretation:\n" + interpr + "\n" : "") +
                "Request checksum: " + isdu.ReqCks + "\n" + 
                "Device service: " + isdu.DevSrv + "\n" +
                "Device response: " + isdu.DeviceResponse + " (length " + isdu.RspLength + ")\n" +
                (rspInterpr.Length > 0 ? "Response interpretation:\n" + rspInterpr +"\n" : "") +
                "Response checksum: " + isdu.RspCks + "\n" +
                "Data: " + isdu.Data + " (" + isdu.DataLength + " bytes)\n" +
                (isdu.ErrorCode != null ? "Error code: " + isdu.ErrorCode + "\n" : "");
        }


    }
}
