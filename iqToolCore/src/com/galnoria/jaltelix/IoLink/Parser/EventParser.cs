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
            // The buffer covers addresses 0..0x12 (19 entries); a larger address sets an error,
            // and the message is then left out of the state machine.
            if (message.addressCtrl > 0x12)
            {
                //error wrong address
                message.Errors.Add("Wrong event buffer address. It should be less than 0x13.");
            }

            if (!message.IsError)
            {
                switch (State)
                {
                    //при обработке состояния бездействия
                    case EventState.Idle:
                        //только при чтении
                        if (message.dir == MessageDirection.Read)
                        {
                            // A new buffer and a cleared mask begin on every first read seen while
                            // idle, so earlier partial data is dropped.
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
                            message.Errors.Add("State conflict. Such event message is not awaited.");
                        }
                        break;
                    //бработка состояния накопления
                    case EventState.ReadEvent:
                        //при чтении
                        if (message.dir == MessageDirection.Read)
                        {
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

            if ((message.dir == MessageDirection.Write) && message.addressCtrl != 0)
            {
                message.Errors.Add("Write message with event channel should have only zero address as end of reading event buffer.");
            }

            //добавить ошибку в обрабатываемый буфер событий
            if (State != EventState.Idle)
            {
                // Only errors on event-channel messages are attached to the buffer being
                // collected.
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
            if (!EBufAddrMask[0])
            {
                EventBuffer.Errors.Add("Event status code was not read out.");
                return;
            }

            // Bit 7 of the status code picks between the detailed and the simple layout.
            byte eStatCode = EventBuffer.EBuffer[0];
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
            // In the detailed layout bits 0..5 flag up to six events, and event i takes the three
            // bytes that start at 3*i+1. For example event 2 uses addresses 7, 8 and 9.
            for (int i = 0; i < 6; i++)
            {
                bool evr = ((eStatCode >> i) & 1) == 1;
                int b_counter = (i * 3) + 1;
                //если событие вызвано
                if (evr)
                {
                    // An event is added only when all three of its bytes were actually read; stale
                    // bytes from the buffer are never used.
                    if (EBufAddrMask[b_counter] && EBufAddrMask[b_counter + 1] && EBufAddrMask[b_counter + 2])
                    {
                        TraceEvent Event = new TraceEvent();
                        ParseEvent(Event, EventBuffer.EBuffer[b_counter], EventBuffer.EBuffer[b_counter + 1],
                            EventBuffer.EBuffer[b_counter + 2]);

                        EventBuffer.events.Add(Event);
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
        /// <param name="Event">объект события</param>
        /// <param name="_qualifier">квалификатор события</param>
        /// <param name="codeHi">старшая часть кода события</param>
        /// <param name="codeLo">младшая часть кода события</param>
        public void ParseEvent(TraceEvent Event, byte _qualifier, byte codeHi, byte codeLo)
        {
            Event.qualifier = _qualifier;
            // The qualifier is split by mask without shifting: bits 0..2 are the instance, bit 3
            // the source, bits 4..5 the type and bits 6..7 the mode. The enum values therefore
            // have to equal the masked bit values.
            Event.Instance = (EventInstance)(Event.qualifier & 7);
            Event.Source = (EventSource)(Event.qualifier & 8);
            Event.Type = (EventType)(Event.qualifier & 48);
            Event.Mode = (EventMode)(Event.qualifier & 192);
            // Big-endian code: codeHi 0x18 with codeLo 0x00 gives 6144.
            Event.code = codeHi * 256 + codeLo;
        }

        /// <summary>
        /// Разбор простого буфера событий
        /// </summary>
        /// <param name="eStatCode">Код состояния событий</param>
        private void ParseNotDetailed(byte eStatCode)
        {
            // The simple layout uses status bits 0..4 only, and every flagged event gets fixed
            // source, instance, mode, code and type.
            for (int i = 0; i < 5; i++)
            {

                if (((eStatCode >> i) & 1) == 1)
                {
                    TraceEvent Event = new TraceEvent();
                    EventBuffer.events.Add(Event);
                    Event.Source = EventSource.DeviceRemote;
                    Event.Instance = EventInstance.Application;
                    Event.Mode = EventMode.SingleShot;

                    SetNotDetailedEventPars(i, Event);
                }
            }
        }

        /// <summary>
        /// Установка параметров для недетального событий
        /// </summary>
        /// <param name="num">Номер события</param>
        /// <param name="Event">Объект события</param>
        private void SetNotDetailedEventPars(int num, TraceEvent Event)
        {
            switch (num)
            {
                case 0:
                    Event.code = 65408;
                    Event.Type = EventType.Notification;
                    break;
                case 1:
                    Event.code = 65408;
                    Event.Type = EventType.Warning;
                    break;
                case 2:
                    Event.code = 25376;
                    Event.Type = EventType.Error;
                    break;
                case 3:
                    Event.code = 65408;
                    Event.Type = EventType.Error;
                    break;
                case 4:
                    Event.code = 65296;
                    Event.Type = EventType.Error;
                    break;
            }
        }
    }
}
