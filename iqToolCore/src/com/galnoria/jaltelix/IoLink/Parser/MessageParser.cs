/*
 * Decodes one traced IO-Link cycle, a master frame plus the device reply, in two passes and stores
 * the results on the TraceMessage. PreParse reads header fields and 6-bit checksums from the raw
 * bytes and checks the sequence type against the communication mode. PostParse takes mode
 * parameters with known lengths, checks both frame sizes, cuts out process data and on-request
 * data, and sets the message type that ISDUParser.GetOD switches on. Problems are appended to
 * message.Errors, and both passes report success as the absence of errors. Configured length
 * overrides are read from the global system configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.IoLink.Model;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    class MessageParser
    {
        /// <summary>
        /// Returns early unless both frames of this cycle exist and the next cycle has a master
        /// frame whose timestamp is not UInt32.MaxValue.
        /// </summary>
        public void ParseAndCheckCycleTiming(TraceMessage message, TraceMessage nextMessage, double cycleTimeOper)
        {
            if (message.MasterMessage == null || message.DeviceMessage == null)
                return;

            CheckDeviceResponseTimeout(message);

            if (nextMessage.MasterMessage == null || nextMessage.MasterMessage.TimestampMicroSec == UInt32.MaxValue)
                return;

            var deviceMessageTimeStamp = message.DeviceMessage.TimestampMicroSec;
        }

        private void CheckDeviceResponseTimeout(TraceMessage message)
        {

        }

        /// <summary>
        /// The first pass needs no frame layout and decodes header bits and checksums. A mode of
        /// Unknown keeps the message's own mode.
        /// </summary>
        public bool PreParse(TraceMessage message, TraceModeParameters modePars)
        {
            if (modePars.Name != IOLinkMode.Unknown)
                message.mode = modePars.Name;
            // The master header must be decoded first, because the device check reads message.dir
            // and only the master header sets it.
            ParseAndCheckMasterMessage(message);
            ParseAndCheckDeviceMessage(message);
            CheckMseqType(message, modePars);
            return !message.IsError;
        }

        public bool PostParse(TraceMessage message, TraceModeParameters modePars)
        {
            // Unlike PreParse, the mode is taken as given, Unknown included.
            message.mode = modePars.Name;
            if (message.MasterMessage == null || message.DeviceMessage == null)
                return false;
            // Frames shorter than their headers return false without adding errors; the pre-pass
            // header checks cover those cases.
            if (message.MasterMessage.DataBytes.Count < 2 || message.DeviceMessage.DataBytes.Count < 1)
                return false;
            // Extraction runs only when both frame lengths match the expected layout, which keeps
            // the GetRange calls in bounds.
            if (CheckMessageLength(message, modePars, out int odLength, out int pdOutLength, out int pdInLength))
            {
                ExtractPDbytes(message, modePars, pdOutLength, pdInLength);
                ExtractODbytes(message, odLength);
            }
            // Classification runs even when the lengths failed. OD then keeps whatever it held,
            // and an ISDU start frame without OD falls through to the control-code checks.
            ParseMessageType(message);
            return !message.IsError;
        }

        private void ParseAndCheckMasterMessage(TraceMessage message)
        {
            if (message.MasterMessage == null)
                return;

            List<byte> data = message.MasterMessage.DataBytes;
            if (data.Count < 2)
            {
                message.Errors.Add("Master write message is too short, should be at least 2 bytes");
                return;
            }
            // First master byte: bit 7 is the direction, bits 6-5 the channel and bits 4-0 the
            // address or control code. Each is cast from masked, unshifted bits.
            message.dir = (MessageDirection)(data[0] & 0x80);
            message.ch = (MessageChannel)(data[0] & 0x60);
            message.addressCtrl = (byte)(data[0] & 0x1F);
            // Second byte: bits 7-6 are the sequence type and bits 5-0 the checksum; for example,
            // 0x8A gives type bits 0x80 and checksum 0x0A.
            message.mseqType = (MSeqType)(data[1] & 0xC0);
            message.mstcks = (byte)(data[1] & 0x3F);
            // The checksum is computed with its own six bits cleared. The byte is then restored so
            // DataBytes stays as captured for later passes.
            data[1] = (byte)(data[1] & 0xC0);
            if (CalcChecksum6(data) != message.mstcks)
                message.Errors.Add("Master message has wrong checksum");
            data[1] = (byte)(data[1] | message.mstcks);
            if (message.dir == MessageDirection.Write && data.Count < 3)
                message.Errors.Add("Master write message is too short, should be more than 2 bytes");

        }

        private void ParseAndCheckDeviceMessage(TraceMessage message)
        {
            if (message.DeviceMessage == null)
                return;
            List<byte> data = message.DeviceMessage.DataBytes;
            if (data.Count < 1)
            {
                message.Errors.Add("Master write message is too short, should be at least 1 bytes");
                return;
            }
            // The last device byte holds the event flag in bit 7, PD invalid in bit 6 and a 6-bit
            // checksum; the checksum is cleared and restored around the check like the master one.
            message.eventFlag = (data[data.Count - 1] & 0x80) == 0x80;
            message.pdInvalid = (data[data.Count - 1] & 0x40) == 0x40;
            message.devcks = (byte)(data[data.Count - 1] & 0x3F);
            data[data.Count - 1] = (byte)(data[data.Count - 1] & 0xC0);
            if (CalcChecksum6(data) != message.devcks)
                message.Errors.Add("Device message has wrong checksum");
            data[data.Count - 1] = (byte)(data[data.Count - 1] | message.devcks);
            // This relies on message.dir from the master header: a read reply needs at least one
            // byte before the status byte.
            if (message.dir == MessageDirection.Read && data.Count < 2)
                message.Errors.Add("Device read response message is too short, should be more than 1 byte");

        }

        private void CheckMseqType(TraceMessage message, TraceModeParameters modePars)
        {
            if (message.MasterMessage == null || message.MasterMessage.DataBytes.Count < 2)
                return;   
            // Type 0 messages pass in any mode. Unknown in the mode parameters means there is no
            // fixed type to compare against.
            if (message.mseqType == MSeqType.Reserved)
                message.Errors.Add("Sequence type 3 is reserved");
            else
                if (modePars.MSeqType != MSeqType.Unknown && message.mseqType != MSeqType.Type0 && modePars.MSeqType != message.mseqType)
                message.Errors.Add("Sequence type can not be changed during current communication mode");

            if (modePars.Name == IOLinkMode.Startup && message.mseqType != MSeqType.Type0)
                message.Errors.Add("Startup can have only messages with type 0");
            if (modePars.Name == IOLinkMode.Preoperate && message.mseqType == MSeqType.Type2)
                message.Errors.Add("Preoperate can not have messages with type 2");
        }

        /// <summary>
        /// Gives the checked lengths, which are the ones extraction takes.
        /// </summary>
        private bool CheckMessageLength(TraceMessage message, TraceModeParameters modePars, out int odLength, out int pdOutLength, out int pdInLength)
        {
            List<byte> masterBytes = message.MasterMessage.DataBytes;
            List<byte> deviceBytes = message.DeviceMessage.DataBytes;
            odLength = pdOutLength = pdInLength = 0;

            // A length of -1 means it is not known yet; all lengths stay 0, and returning false
            // skips extraction.
            if (modePars.ODLength == -1 || modePars.PDInLength == -1 || modePars.PDOutLength == -1)
                return false;

            // Process-channel (interleave) cycles carry no OD. In interleave mode a cycle carries
            // PD only on the process channel and only in its own direction.
            odLength = message.ch == MessageChannel.PD ? 0 : modePars.ODLength;
            // For example, an interleave PD-channel write keeps the mode's PD out length and sets
            // PD in to 0, while a non-PD cycle in interleave gets 0 for both.
            pdOutLength = modePars.IsInterleave &&
                          !(message.ch == MessageChannel.PD && message.dir == MessageDirection.Write) ? 0 :
                          modePars.PDOutLength;
            pdInLength = modePars.IsInterleave &&
                         !(message.ch == MessageChannel.PD && message.dir == MessageDirection.Read) ? 0 :
                         modePars.PDInLength;

            // Startup and Preoperate carry no PD. Configured OD lengths apply only when positive,
            // and configured PD lengths when zero or more, so 0 can force PD off in Operate. These
            // overrides replace the values set above regardless of channel.
            switch (modePars.Name)
            {
                case IOLinkMode.Startup:
                    pdOutLength = 0;
                    pdInLength = 0;
                    break;
                case IOLinkMode.Preoperate:
                    if (com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.ODLengthPreoper > 0)
                        odLength = (int)com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.ODLengthPreoper;
                    pdOutLength = 0;
                    pdInLength = 0;
                    break;
                case IOLinkMode.Operate:
                    if (com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.ODLengthOper > 0)
                        odLength = (int)com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.ODLengthOper;
                    if (com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.PDInLength >= 0)
                        pdInLength = com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.PDInLength;
                    if (com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.PDOutLength >= 0)
                        pdOutLength = com.galnoria.jaltelix.Core.Initializator.SystemConfig.MonitorParserConfiguration.PDOutLength;
                    break;
            }

            // The master frame is two header bytes, then PD out, then OD on writes; the device
            // frame is OD on reads, then PD in, then one status byte. An Operate write with OD 2,
            // PD out 2 and PD in 1 expects a 6-byte master frame and a 2-byte device frame, and
            // the read counterpart expects 4 and 4.
            int mCompLength = 2 + pdOutLength;//master composit bytes

            int dCompLength =
                            1 + pdInLength; //device composit bytes
            if (MessageDirection.Write == message.dir)
                mCompLength += odLength;
            else
                dCompLength += odLength;

            bool isCorrect = true;

            // Both sides are checked, so each mismatch gets its own error.
            if (masterBytes.Count != mCompLength)
            {
                message.Errors.Add(String.Format("Wrong length of master message. Expected: {0}.", mCompLength));
                isCorrect = false;
            }


            if (deviceBytes.Count != dCompLength)
            {
                message.Errors.Add(String.Format("Wrong length of device message response. Expected: {0}.", dCompLength));
                isCorrect = false;
            }


            return isCorrect;
        }

        private void ExtractPDbytes(TraceMessage message, TraceModeParameters modePars, int pdOutLength, int pdInLength)
        {
            List<byte> masterBytes = message.MasterMessage.DataBytes;
            List<byte> deviceBytes = message.DeviceMessage.DataBytes;
            if (modePars.IsInterleave && message.ch != MessageChannel.PD)
                return;

            // Without interleave both PD directions are taken; with interleave, only the direction
            // of this cycle.
            if (!modePars.IsInterleave || message.dir == MessageDirection.Write)
            {
                if (pdOutLength != 0)
                {
                    message.PDOut = new List<byte>();
                    // PD out follows the two header bytes.
                    message.PDOut.AddRange(masterBytes.GetRange(2, pdOutLength));
                }
            }

            if (!modePars.IsInterleave || message.dir == MessageDirection.Read)
            {
                if (pdInLength != 0)
                {
                    message.PDIn = new List<byte>();
                    // PD in ends just before the status byte, so 4 device bytes with pdInLength 1
                    // start at index 2. With a length of 0 the list is left untouched.
                    message.PDIn.AddRange(deviceBytes.GetRange(deviceBytes.Count - pdInLength - 1, pdInLength));
                }
            }
        }

        private void ExtractODbytes(TraceMessage message, int odLength)
        {
            List<byte> masterBytes = message.MasterMessage.DataBytes;
            List<byte> deviceBytes = message.DeviceMessage.DataBytes;
            // PD-channel cycles carry no OD, so message.OD is left as it was.
            if (message.ch == MessageChannel.PD)
                return;
            if (message.dir == MessageDirection.Write)
            {
                message.OD = new List<byte>();
                // Write OD is at the master frame tail, read OD at the device frame head.
                message.OD.AddRange(masterBytes.GetRange(masterBytes.Count - odLength, odLength));
            }
            else
            {
                message.OD = new List<byte>();
                message.OD.AddRange(deviceBytes.GetRange(0, odLength));
            }
        }

        private void ParseMessageType(TraceMessage message)
        {
            message.type = MesType.Unknown;
            switch (message.ch)
            {
                case MessageChannel.PAGE:
                    // On the page channel, a write to address 0 is a command, and a read of any
                    // address is a parameter read.
                    if (message.addressCtrl == 0x00)
                        message.type = (message.dir == MessageDirection.Read ? MesType.ParRead : MesType.CMD);
                    else
                        message.type = (message.dir == MessageDirection.Read ? MesType.ParRead : MesType.ParWrite);
                    break;

                    case MessageChannel.ISDU:
                    // Control code 0x10 marks a start frame. A write starts a request; on a read
                    // the first OD byte selects no-service (0x00), busy (0x01) or the start of a
                    // response.
                    if (message.addressCtrl == 0x10 && message.OD!=null)
                    {
                        if (message.dir == MessageDirection.Write)
                            message.type = MesType.ISDUStartWrite;
                        else
                            if (message.OD[0] == 0x00) message.type = MesType.ISDUNoService;
                        else
                            if (message.OD[0] == 0x01) message.type = MesType.ISDUBusy;
                        else
                            message.type = MesType.ISDUStartRead;
                    }
                    else
                        if (message.addressCtrl <= 0x0F)
                        message.type = (message.dir == MessageDirection.Read ? MesType.ISDUCountRead : MesType.ISDUCountWrite);
                    else
                        if (message.addressCtrl == 0x1F)
                        message.type = MesType.ISDUAbort;
                    else
                        if (message.addressCtrl == 0x11)
                        message.type = MesType.ISDUIdle;
                    else
                        message.type = MesType.ISDUCtrlReserved;
                    break;
                case MessageChannel.PD:
                    message.type = (message.dir == MessageDirection.Read ? MesType.PDInRead : MesType.PDOutWrite);
                    break;

                case MessageChannel.EVENT:
                    // Address 0 reads or resets the event status. Reads of other addresses are
                    // buffer reads, while a write to them stays Unknown.
                    if (message.addressCtrl == 0x00)
                        message.type = (message.dir == MessageDirection.Read ? MesType.EventReadStatus : MesType.EventResetStatus);
                    else
                    if (message.dir == MessageDirection.Read)
                        message.type = MesType.EventReadBuffer;

                    break;

                default:
                    // Unrecognised channels keep the Unknown type and are only logged.
                    com.galnoria.jaltelix.Init.Logger.ActiveLogger.Warning(com.galnoria.jaltelix.Init.Logger.ModuleName.DataInterpretation, "Unknown trace message");
                    break;


            }
        }



        /// <summary>
        /// Seeds with 0x52, XORs in every byte and maps the 8-bit result through PackCKS8To6.
        /// Callers compare the result with the six checksum bits of the frame.
        /// </summary>
        private byte CalcChecksum6(List<byte> data)
        {
            byte cks = 0x52;
            for (int i = 0; i < data.Count; i++)
                cks ^= data[i];
            cks = PackCKS8To6[cks];
            return cks;
        }

        /// <summary>
        /// CalcChecksum6 indexes this table with its XOR byte; 16 rows of 16 entries cover all 256
        /// byte values.
        /// </summary>
        static private byte[] PackCKS8To6 = { 0x00, 0x11, 0x21, 0x30, 0x12, 0x03, 0x33, 0x22, 0x22, 0x33, 0x03, 0x12, 0x30, 0x21, 0x11, 0x00,
                                             0x14, 0x05, 0x35, 0x24, 0x06, 0x17, 0x27, 0x36, 0x36, 0x27, 0x17, 0x06, 0x24, 0x35, 0x05, 0x14,
                                             0x24, 0x35, 0x05, 0x14, 0x36, 0x27, 0x17, 0x06, 0x06, 0x17, 0x27, 0x36, 0x14, 0x05, 0x35, 0x24,
                                             0x30, 0x21, 0x11, 0x00, 0x22, 0x33, 0x03, 0x12, 0x12, 0x03, 0x33, 0x22, 0x00, 0x11, 0x21, 0x30,
                                             0x18, 0x09, 0x39, 0x28, 0x0A, 0x1B, 0x2B, 0x3A, 0x3A, 0x2B, 0x1B, 0x0A, 0x28, 0x39, 0x09, 0x18,
                                             0x0C, 0x1D, 0x2D, 0x3C, 0x1E, 0x0F, 0x3F, 0x2E, 0x2E, 0x3F, 0x0F, 0x1E, 0x3C, 0x2D, 0x1D, 0x0C,
                                             0x3C, 0x2D, 0x1D, 0x0C, 0x2E, 0x3F, 0x0F, 0x1E, 0x1E, 0x0F, 0x3F, 0x2E, 0x0C, 0x1D, 0x2D, 0x3C,
                                             0x28, 0x39, 0x09, 0x18, 0x3A, 0x2B, 0x1B, 0x0A, 0x0A, 0x1B, 0x2B, 0x3A, 0x18, 0x09, 0x39, 0x28,
                                             0x28, 0x39, 0x09, 0x18, 0x3A, 0x2B, 0x1B, 0x0A, 0x0A, 0x1B, 0x2B, 0x3A, 0x18, 0x09, 0x39, 0x28,
                                             0x3C, 0x2D, 0x1D, 0x0C, 0x2E, 0x3F, 0x0F, 0x1E, 0x1E, 0x0F, 0x3F, 0x2E, 0x0C, 0x1D, 0x2D, 0x3C,
                                             0x0C, 0x1D, 0x2D, 0x3C, 0x1E, 0x0F, 0x3F, 0x2E, 0x2E, 0x3F, 0x0F, 0x1E, 0x3C, 0x2D, 0x1D, 0x0C,
                                             0x18, 0x09, 0x39, 0x28, 0x0A, 0x1B, 0x2B, 0x3A, 0x3A, 0x2B, 0x1B, 0x0A, 0x28, 0x39, 0x09, 0x18,
                                             0x30, 0x21, 0x11, 0x00, 0x22, 0x33, 0x03, 0x12, 0x12, 0x03, 0x33, 0x22, 0x00, 0x11, 0x21, 0x30,
                                             0x24, 0x35, 0x05, 0x14, 0x36, 0x27, 0x17, 0x06, 0x06, 0x17, 0x27, 0x36, 0x14, 0x05, 0x35, 0x24,
                                             0x14, 0x05, 0x35, 0x24, 0x06, 0x17, 0x27, 0x36, 0x36, 0x27, 0x17, 0x06, 0x24, 0x35, 0x05, 0x14,
                                             0x00, 0x11, 0x21, 0x30, 0x12, 0x03, 0x33, 0x22, 0x22, 0x33, 0x03, 0x12, 0x30, 0x21, 0x11, 0x00
                                            };

    }
}
