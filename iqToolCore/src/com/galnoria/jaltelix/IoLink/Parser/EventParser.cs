/*
 * Reassembles an event buffer from a stream of traced event-channel messages and decodes it into
 * TraceEvent objects. GetOD is called for each message and drives a two-state machine. A read
 * while idle starts a new TraceEventBuffer, further reads fill its bytes and mark them in an
 * address mask, and a write ends collection and triggers Parse. Parse uses the mask to confirm
 * that the status byte and every flagged event slot were actually read before decoding them, in
 * either the detailed or the simple layout.
 */
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.Core;
using static com.galnoria.jaltelix.Core.Initializator;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    /// <summary>
    /// Обработчик событий
    /// </summary>
    class EventParser
    {
        /// <summary>
        /// Состояние обработчика
        /// </summary>
        public EventState State { get; private set; }

        /// <summary>
        /// Считываемый буфер
        /// </summary>
        public TraceEventBuffer EventBuffer { get; private set; }

        //карта маски считанных адресов буфера событий
        bool[] EBufAddrMask = new bool[19];

        /// <summary>
        /// Накапливание байт считывания буфера событий. 
        /// </summary>
        /// <param name="message">Данные сообщения</param>
        public void GetOD(TraceMessage message)
        {
            // Valid addresses are 0 to 0x12, matching the 19 bytes of the buffer and its mask. A
            // larger address is recorded as an error on the message.
            if (message.addressCtrl > 0x12)
            {
                //error wrong address
                message.Errors.Add("Wrong event buffer address. It should be less than 0x13.");
            }

            // Messages flagged as errors do not advance the state machine or touch the buffer.
            if (!message.IsError)
            {
                switch (State)
                {
                    //при обработке состояния бездействия
                    case EventState.Idle:
                        //только при чтении
                        if (message.dir == MessageDirection.Read)
                        {
                            // Each new read cycle starts from a fresh buffer and a cleared mask,
                            // so bytes from an earlier cycle do not reach the next parse.
                            EventBuffer = new TraceEventBuffer();
                            for (int i = 0; i < 19; i++)
                                EBufAddrMask[i] = false;

                            //записать байт в буфер
                            EventBuffer.EBuffer[message.addressCtrl] = message.OD[0];
                            EBufAddrMask[message.addressCtrl] = true;
                            //перейти в состояние накопления буфера
                            State = EventState.ReadEvent;
                        }
                        else
                        {
                            // A write while idle has no buffer to close, so it is reported as a
                            // state conflict.
                            message.Errors.Add("State conflict. Such event message is not awaited.");
                        }
                        break;
                    //бработка состояния накопления
                    case EventState.ReadEvent:
                        //при чтении
                        if (message.dir == MessageDirection.Read)
                        {
                            // A repeated read of the same address overwrites the earlier byte.
                            EventBuffer.EBuffer[message.addressCtrl] = message.OD[0];
                            EBufAddrMask[message.addressCtrl] = true;
                        }
                        else
                        {
                            //окончание считывания буфера событий
                            //возратить ссостояние покоя
                            State = EventState.Idle;
                            //разобрать считанный буфер событий
                            Parse();
                        }
                        break;
                }
            }

            // The state machine above has already closed the buffer for a write at any address,
            // but only address zero passes without an error.
            if ((message.dir == MessageDirection.Write) && message.addressCtrl != 0)
            {
                message.Errors.Add("Write message with event channel should have only zero address as end of reading event buffer.");
            }

            //добавить ошибку в обрабатываемый буфер событий
            if (State != EventState.Idle)
            {
                // While a buffer is still being collected, an erroneous event-channel message adds
                // an error to the whole buffer.
                if (message.IsError && message.ch == MessageChannel.EVENT)
                {
                    EventBuffer.Errors.Add("One of messages, associated with this event buffer, has an error");
                }
            }
        }

        /// <summary>
        /// Разбор считанного буфера событий
        /// </summary>
        private void Parse()
        {
            // Byte 0 is the status code, and nothing can be decoded without it.
            if (!EBufAddrMask[0])
            {
                EventBuffer.Errors.Add("Event status code was not read out.");
                return;
            }

            byte eStatCode = EventBuffer.EBuffer[0];
            // Bit 7 of the status code chooses the layout: set means detailed three-byte slots,
            // and clear means the simple five-flag form.
            byte detail = (byte)((eStatCode >> 7) & 1);
            if (detail == 1)
            {
                ParseDetailed(eStatCode);
            }
            else
            {
                ParseNotDetailed(eStatCode);
            }
        }

        /// <summary>
        /// Разбор детального буфера событий
        /// </summary>
        /// <param name="eStatCode">Код состояния событий</param>
        private void ParseDetailed(byte eStatCode)
        {
            for (int i = 0; i < 6; i++)
            {
                // Bits 0 to 5 each flag one three-byte slot starting at address 1+3i. So bit 2
                // maps to bytes 7, 8 and 9, and bit 5 to bytes 16 to 18, the last of the 19.
                bool isEventActivated = ((eStatCode >> i) & 1) == 1;
                int byteAddress = (i * 3) + 1;
                //если событие вызвано
                if (isEventActivated)
                {
                    // An event is built only when all three of its bytes were read. Otherwise the
                    // buffer gets an error naming the slot.
                    if (EBufAddrMask[byteAddress] && EBufAddrMask[byteAddress + 1] && EBufAddrMask[byteAddress + 2])
                    {
                        TraceEvent traceEvent = new TraceEvent();
                        ParseEvent(traceEvent, EventBuffer.EBuffer[byteAddress], EventBuffer.EBuffer[byteAddress + 1],
                            EventBuffer.EBuffer[byteAddress + 2]);

                        EventBuffer.events.Add(traceEvent);
                    }
                    else
                    {
                        EventBuffer.Errors.Add("Activated event number " + i + " was not read out.");
                    }
                }
            }
        }

        /// <summary>
        /// Извлечение событий непосредственно
        /// </summary>
        /// <param name="traceEvent">объект события</param>
        /// <param name="qualifier">квалификатор события</param>
        /// <param name="codeHi">старшая часть кода события</param>
        /// <param name="codeLo">младшая часть кода события</param>
        public void ParseEvent(TraceEvent traceEvent, byte qualifier, byte codeHi, byte codeLo)
        {
            traceEvent.qualifier = qualifier;
            // The qualifier is split by masks without shifting: bits 0 to 2 for instance, bit 3
            // for source, bits 4 and 5 for type, and bits 6 and 7 for mode. The enum values must
            // therefore equal the masked bit values.
            traceEvent.Instance = (EventInstance)(traceEvent.qualifier & 7);
            traceEvent.Source = (EventSource)(traceEvent.qualifier & 8);
            traceEvent.Type = (EventType)(traceEvent.qualifier & 48);
            traceEvent.Mode = (EventMode)(traceEvent.qualifier & 192);
            // The code is big-endian across the two bytes, so 0x18 and 0x01 give 6145.
            traceEvent.code = codeHi * 256 + codeLo;
        }

        /// <summary>
        /// Разбор простого буфера событий
        /// </summary>
        /// <param name="eStatCode">Код состояния событий</param>
        private void ParseNotDetailed(byte eStatCode)
        {
            // The simple form uses only bits 0 to 4. Each set bit produces one event with fixed
            // source, instance and mode, and a code and type chosen by its bit number.
            for (int i = 0; i < 5; i++)
            {

                if (((eStatCode >> i) & 1) == 1)
                {
                    TraceEvent traceEvent = new TraceEvent();
                    EventBuffer.events.Add(traceEvent);
                    traceEvent.Source = EventSource.DeviceRemote;
                    traceEvent.Instance = EventInstance.Application;
                    traceEvent.Mode = EventMode.SingleShot;

                    SetNotDetailedEventPars(i, traceEvent);
                }
            }
        }

        /// <summary>
        /// Установка параметров для недетального событий
        /// </summary>
        /// <param name="eventNumber">Номер события</param>
        /// <param name="traceEvent">Объект события</param>
        private void SetNotDetailedEventPars(int eventNumber, TraceEvent traceEvent)
        {
            // Bits 0, 1 and 3 share one code and differ only in type. Bits 2 and 4 each have their
            // own code, both with type Error.
            switch (eventNumber)
            {
                case 0:
                    traceEvent.code = 65408;
                    traceEvent.Type = EventType.Notification;
                    break;
                case 1:
                    traceEvent.code = 65408;
                    traceEvent.Type = EventType.Warning;
                    break;
                case 2:
                    traceEvent.code = 25376;
                    traceEvent.Type = EventType.Error;
                    break;
                case 3:
                    traceEvent.code = 65408;
                    traceEvent.Type = EventType.Error;
                    break;
                case 4:
                    traceEvent.code = 65296;
                    traceEvent.Type = EventType.Error;
                    break;
            }
        }
    }
}
