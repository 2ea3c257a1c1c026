/*
 * Rebuilds one ISDU transfer from a stream of already classified trace messages and decodes it
 * once the transfer is complete. GetOD must see each message in order, because it drives a state
 * machine. A start-write opens a new TraceISDU. Count messages append to the request or the
 * response according to direction, busy marks a wait, start-read begins the response, and an idle
 * after a response runs Parse. Parse checks the coded length and the XOR checksum of the collected
 * request and response bytes, then fills in service, index, data and error code. Transfer problems
 * go to the ISDU's error list and protocol conflicts go to the message's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.IoLink.Model;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    class ISDUParser
    {
        /// <summary>
        /// Current phase of the transfer; a new start-write is accepted only in Idle.
        /// </summary>
        public ISDUState State { get; private set; }
        /// <summary>
        /// Transfer being assembled; it is replaced on each accepted start-write, so in Idle it
        /// still holds the last finished or aborted transfer.
        /// </summary>
        public TraceISDU ISDU { get; private set; }
        public void GetOD(TraceMessage message)
        {
            // This if has no braces, so it guards only the switch: a message in error changes no
            // state, but the check after the switch still runs for it.
            if (!message.IsError)

                switch (message.type)
            {
                case MesType.ISDUStartWrite:
                    // A start-write during a running transfer is rejected rather than restarting,
                    // so the running transfer keeps its bytes.
                    if (State == ISDUState.Idle)
                    {
                        ISDU = new TraceISDU();
                        ISDU.ReqBytes.AddRange(message.OD);
                        State = ISDUState.Request;
                    }
                    else
                    message.Errors.Add("State conflict. Such ISDU message is not expected.");
                    break;
                case MesType.ISDUCountWrite:
                case MesType.ISDUCountRead:
                    // Both count types share this branch; the message direction, not the type,
                    // decides whether bytes join the request or the response, and only in the
                    // matching phase.
                    if (message.dir == MessageDirection.Write && State == ISDUState.Request)
                        ISDU.ReqBytes.AddRange(message.OD);
                    else
                        if (message.dir == MessageDirection.Read && State == ISDUState.Response)
                        ISDU.RspBytes.AddRange(message.OD);
                    else
                        message.Errors.Add("State conflict. Such ISDU message is not expected.");
                    break;
                case MesType.ISDUBusy:
                    // Busy may repeat while waiting, and a busy straight after the request moves
                    // the transfer into WaitResponse.
                    if (State == ISDUState.Request || State == ISDUState.WaitResponse)
                        State = ISDUState.WaitResponse;
                    else
                        message.Errors.Add("State conflict. Such ISDU message is not expected.");
                    break;
                case MesType.ISDUStartRead:
                    // The response may start with or without earlier busy messages.
                    if (State == ISDUState.Request || State == ISDUState.WaitResponse)
                    {
                        ISDU.RspBytes.AddRange(message.OD);
                        State = ISDUState.Response;
                    }
                    else
                        message.Errors.Add("State conflict. Such ISDU message is not expected.");
                    break;
                case MesType.ISDUIdle:
                    // Idle closes only a transfer whose response has begun; in any other state it
                    // is ignored without an error and nothing is parsed.
                    if (State == ISDUState.Response)
                    {
                        Parse();
                        State = ISDUState.Idle;
                    }
                    break;
                // An abort ends the running transfer unparsed, so the next start-write begins a
                // new one.
                case MesType.ISDUAbort:
                    if (State != ISDUState.Idle)
                        ISDU.Errors.Add("ISDU has been aborted");
                    State = ISDUState.Idle;
                    break;
                // ISDUNoService also falls here and is reported as unexpected.
                default:
                    message.Errors.Add("Such message type is not expected.");
                    break;

            }
            // This also runs for messages skipped above: an erroneous ISDU-channel message during
            // a running transfer marks the whole transfer as faulty.
            if (State != ISDUState.Idle && message.IsError && message.ch == MessageChannel.ISDU)
                ISDU.Errors.Add("One of messages, associated with this ISDU, has an error");
        }

        private void Parse()
        {
            // The request is parsed first because the response checks compare the device service
            // with the request type.
            ParseRequest();
            ParseResponse();
        }

        private void ParseRequest()
        {
            // The service code is the high nibble kept in place, so a first byte of 0x53 gives
            // 0x50; CalcLength reads the low nibble.
            ISDU.MstSrv = (MasterService)(ISDU.ReqBytes[0] & 0xF0);
            ISDU.ReqLength = CalcLength(ISDU.ReqBytes, ReqOrRsp.MasterRequest);
            // When the ISDU is in error, trimming and the checksum check are skipped.
            if (ISDU.IsError)
                return;
             
            // Bytes arrive in whole OD chunks, so the tail past the coded length is dropped; with
            // coded length 3 and 4 collected bytes one is removed, which leaves the checksum as
            // the last byte.
            ISDU.ReqBytes.RemoveRange(ISDU.ReqLength, ISDU.ReqBytes.Count - ISDU.ReqLength);
            ISDU.reqCks = ISDU.ReqBytes[ISDU.ReqBytes.Count - 1];
            if (!CheckCKS(ISDU.ReqBytes, ISDU.ReqLength, ReqOrRsp.MasterRequest))
                return;
            switch (ISDU.MstSrv)
            {
                case MasterService.WriteReq8bInd:
                case MasterService.WriteReq8bIndSub:
                case MasterService.WriteReq16bIndSub:

                case MasterService.ReadReq8bInd:
                case MasterService.ReadReq8bIndSub:
                case MasterService.ReadReq16bIndSub:
                    // With an extended length the length sits in byte 1, which shifts every later
                    // field by one.
                    int offset = 0;
                    switch (ISDU.MstSrv)
                    {
                        case MasterService.WriteReq8bInd:
                        case MasterService.ReadReq8bInd:
                            ISDU.index = ISDU.IsReqExtLength ? ISDU.ReqBytes[2] : ISDU.ReqBytes[1];
                            ISDU.subIndex = 0;
                            offset = ISDU.IsReqExtLength ? 3 : 2;
                            break;
                        case MasterService.WriteReq8bIndSub:
                        case MasterService.ReadReq8bIndSub:
                            ISDU.index = ISDU.IsReqExtLength ? ISDU.ReqBytes[2] : ISDU.ReqBytes[1];
                            ISDU.subIndex = ISDU.IsReqExtLength ? ISDU.ReqBytes[3] : ISDU.ReqBytes[2];
                            offset = ISDU.IsReqExtLength ? 4 : 3;
                            break;
                        case MasterService.WriteReq16bIndSub:
                        case MasterService.ReadReq16bIndSub:
                            // The 16-bit index is big-endian: bytes 0x12 and 0x34 give index
                            // 0x1234.
                            ISDU.index = ISDU.IsReqExtLength ? ISDU.ReqBytes[2] * 0x100 + ISDU.ReqBytes[3] :
                                                               ISDU.ReqBytes[1] * 0x100 + ISDU.ReqBytes[2];
                            ISDU.subIndex = ISDU.IsReqExtLength ? ISDU.ReqBytes[4] : ISDU.ReqBytes[3];
                            offset = ISDU.IsReqExtLength ? 5 : 4;
                            break;
                    }
                    // Write data lies between the header and the trailing checksum. For an 8-bit
                    // index with subindex, no extended length and coded length 6, the offset is 3,
                    // so bytes 3 and 4 are data and byte 5 is the checksum.
                    if (ISDU.ReqType == ISDUReqType.Write)
                        ISDU.data.AddRange(ISDU.ReqBytes.GetRange(offset, ISDU.ReqLength - offset - 1));
                    break;
                default:
                    ISDU.Errors.Add("No such master service request: " + String.Format("{0:x2}", (ISDU.ReqBytes[0] & 0xF0) >> 4));
                    return;
            }
        }
        private void ParseResponse()
        {
            // Same layout as the request: the service is in the high nibble, and the length is in
            // the low nibble or, when extended, in byte 1.
            ISDU.DevSrv = (DeviceService)(ISDU.RspBytes[0] & 0xF0);
            ISDU.RspLength = CalcLength(ISDU.RspBytes, ReqOrRsp.DeviceResponse);
            if (ISDU.IsError)
                return;
            ISDU.RspBytes.RemoveRange(ISDU.RspLength, ISDU.RspBytes.Count - ISDU.RspLength);
            ISDU.rspCks = ISDU.RspBytes[ISDU.RspBytes.Count - 1];
            if (!CheckCKS(ISDU.RspBytes, ISDU.RspLength, ReqOrRsp.DeviceResponse))
                return;

            // The device must answer with the same kind of service the master requested; a
            // mismatch or an unknown code stops parsing before any data is taken.
            switch (ISDU.DevSrv)
            {
                case DeviceService.WriteRspErr:
                case DeviceService.WriteRspOk:
                    if (ISDU.ReqType == ISDUReqType.Read)
                    {
                        ISDU.Errors.Add("Master has send read request, but device answers with write response");
                        return;
                    }
                    break;
                case DeviceService.ReadRspErr:
                case DeviceService.ReadRspOk:
                    if (ISDU.ReqType == ISDUReqType.Write)
                    {
                        ISDU.Errors.Add("Master has send write request, but device answers with read response");
                        return;
                    }
                    break;
                default:
                    ISDU.Errors.Add("No such device service response: " + String.Format("{0:x2}", (ISDU.RspBytes[0] & 0xF0) >> 4));
                    return;
            }

            // We should fetch data only for a positive read rsp, because we already have data for write in req
            int offset = ISDU.IsRspExtLength ? 2 : 1;

            if (ISDU.DevSrv == DeviceService.ReadRspOk)
                ISDU.data.AddRange(ISDU.RspBytes.GetRange(offset, ISDU.RspLength - offset - 1));
            // DataLength counts whichever data was collected: write data from the request or read
            // data from the response.
            ISDU.DataLength = ISDU.data.Count;

            // Error responses carry a two-byte big-endian code directly after the service byte
            // instead of data.
            if (ISDU.DevSrv == DeviceService.WriteRspErr || ISDU.DevSrv == DeviceService.ReadRspErr)
            {
                // For example, bytes 0x80 and 0x11 give 0x8011.
                ISDU.errorCode = (UInt16)(ISDU.RspBytes[1] * 0x100 + ISDU.RspBytes[2]);
                if (ISDU.errorCode == 0)
                    ISDU.Errors.Add("ISDU Error code 0x000 - reserved");
            }
        }

        private string ReqTypeToString(ReqOrRsp type)
        {
            return type == ReqOrRsp.MasterRequest ? "master request" : "device response";
        }


        /// <summary>
        /// The low nibble of the first byte is the length, and a value of 1 means the real length
        /// is in the second byte, within 17 to 239 (0x11 to 0xEE). Zero, range and shortfall faults
        /// are recorded but the value is still returned, so callers rely on the ISDU error state to
        /// stop.
        /// </summary>
        private int CalcLength(List<byte> bytes, ReqOrRsp type)
        {
            int length = bytes[0] & 0x0F;
            if (length == 0)
                ISDU.Errors.Add("Length of " + ReqTypeToString(type) + " can not be zero");
            if (length == 1)
            {
                length = bytes[1];
                if (bytes[1] < 0x11 || bytes[1] > 0xEE)
                    ISDU.Errors.Add("Extended length of " + ReqTypeToString(type) + " is out of range: 17-239");
            }
            if (bytes.Count < length)
                ISDU.Errors.Add(ReqTypeToString(type) + " is too short: " + bytes.Count +
                                ", coded length: " + length);
            return length;
        }

        /// <summary>
        /// The XOR over all bytes, checksum included, is zero for a valid frame. For the expected
        /// value the stored checksum is XORed back out, which gives the XOR of the other bytes; for
        /// example, 0x53 and 0x10 must be followed by 0x43.
        /// </summary>
        private bool CheckCKS(List<byte> bytes, int length, ReqOrRsp type)
        {
            if (CalcCKS(bytes) != 0)
            {
                ISDU.Errors.Add(ReqTypeToString(type) +
                                " has wrong checksum: " + String.Format("{0:x2}", bytes[length - 1]) +
                                ", should be: " + String.Format("{0:x2}", CalcCKS(bytes) ^ bytes[length - 1]));
                return false;
            }
            return true;
        }
        private byte CalcCKS(List<byte> data)
        {
            // An empty list yields 0, which CheckCKS treats as a match.
            if (data.Count <= 0)
                return 0;
            byte cks = data[0];
            for (int i = 1; i < data.Count; i++)
            {
                cks = (byte)(cks ^ data[i]);
            }
            return cks;
        }
    }
}
