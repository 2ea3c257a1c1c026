/*
 * Builds up a DirectPage model from traced parameter read and write messages by decoding each
 * captured byte into cycle times, M-sequence capability, revision and process data lengths.
 * ExtractParameter handles one message at a time: it mirrors the raw byte, then dispatches on the
 * address to private decoders. These decoders update each other's results, because the
 * operate-mode on-request data length and M-sequence type depend on the revision, the process data
 * lengths and the interleave flag, which can arrive in any order. A TraceModeParameters object can
 * fill fields that are still unknown through UpdateDirectPageUsingModeParameters, which also
 * re-derives IsCompletelyDefined.
 */
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.Core;
using static com.galnoria.jaltelix.Core.Initializator;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    /// <summary>
    /// Разбор прямой страницы. Обычно, она запрашивается в начале сессии обмена для определения режима работы порта.
    /// При выявлении чтения нужных параметров, они могут быть дополнительно определены
    /// </summary>
    class DirectPageParser
    {
        /// <summary>
        /// Объект прямой страницы, о котором было определена информация
        /// </summary>
        public DirectPage DirectPage { get; private set; }

        /// <summary>
        /// Создание отдела, который будет о нем расширять информацию
        /// </summary>
        /// <param name="dirPage">объект прямой страницы</param>
        public DirectPageParser(DirectPage dirPage)
        {
            // The parser writes its results into this object, so the caller sees them through the
            // same reference it passed in.
            this.DirectPage = dirPage;
        }

        /// <summary>
        /// Полностью определена ли прямая страница 
        /// </summary>
        /// <returns></returns>
        private bool isCompletelyDefined()
        {
            // Each field is compared with its unknown marker: -1 for lengths, codes and cycle
            // times, MSeqType.Unknown for types, an empty string for the revision, and 0 for the
            // vendor and device IDs. The flag is stored on the page as well as returned.
            DirectPage.IsCompletelyDefined = DirectPage.MasterCycleTime != -1 &&
                DirectPage.DeviceMinCycleTime != -1 &&
                DirectPage.MSeqCodePreoper != -1 &&
                DirectPage.MSeqTypePreoper != MSeqType.Unknown &&
                DirectPage.MSeqCodeOper != -1 &&
                DirectPage.MSeqTypeOper != MSeqType.Unknown &&
                DirectPage.ODlengthPreoper != -1 &&
                DirectPage.ODlengthOper != -1 &&
                DirectPage.RevisionID != "" &&
                DirectPage.PDOutLenOper != -1 &&
                DirectPage.PDInLenOper != -1 &&
                DirectPage.VendorID != 0 &&
                DirectPage.DeviceID != 0;
            return DirectPage.IsCompletelyDefined;
        }

        /// <summary>
        /// Обновление прямой страницы с учетом определенных параметров режима. 
        /// </summary>
        /// <param name="modePars">Параметры режима</param>
        /// <returns>true, если произошло обновление прямой страницы. false - если параметры не использовались для обновления.</returns>
        public bool UpdateDirectPageUsingModeParameters(TraceModeParameters modePars)
        {
            // Only Preoperate and Operate are applied. A field is written only while it still
            // holds its unknown marker, so values already decoded from the direct page take
            // precedence.
            switch (modePars.Name)
            {
                case IOLinkMode.Preoperate:
                    if (DirectPage.MSeqTypePreoper == MSeqType.Unknown)
                    {
                        DirectPage.MSeqTypePreoper = modePars.MSeqType;
                    }
                    if(modePars.ODLength!=-1 && DirectPage.ODlengthPreoper == -1)
                    {
                        DirectPage.ODlengthPreoper = modePars.ODLength;
                    }    
                    break;
                case IOLinkMode.Operate:
                    if (DirectPage.MSeqTypeOper == MSeqType.Unknown)
                    {
                        DirectPage.MSeqTypeOper = modePars.MSeqType;
                    }
                    // Lengths from an interleaved Operate trace are not taken, because in
                    // interleave mode setInterleaveModeParameters fixes ODlengthOper at 2.
                    if(!modePars.IsInterleave && modePars.ODLength != -1 && DirectPage.ODlengthOper == -1)
                    {
                        DirectPage.ODlengthOper = modePars.ODLength;
                    }    
                    break;
                default:
                    break;
            }
            // Completeness is refreshed after every call. The return value is discarded here and
            // can be read back through DirectPage.IsCompletelyDefined.
            isCompletelyDefined();
            // Returns true on every path, including modes that changed nothing.
            return true;
        }

        /// <summary>
        /// Извлечение параметра(ов) по адресу
        /// </summary>
        /// <param name="message">сообщение с адресом и значением байта прямой страницы</param>
        public void ExtractParameter(TraceMessage message)
        {
            // The first on-request data byte holds the value of the direct page byte at
            // addressCtrl.
            byte val = message.OD[0];

            // Addresses past the mirrored byte array are ignored: the page is not touched and the
            // message is not tagged.
            if (message.addressCtrl >= DirectPage.bytes.Length)
            {
                //edge case - Device Access Locks - device has 32 byte long (Index 12, Subindex 0)
                return;
            }

            // For both reads and writes, the raw byte is mirrored at its address and the message
            // is tagged with the parameter enum for that address.
            DirectPage.bytes[message.addressCtrl] = val;
            message.DirectPageParameter = (DirectPageParameter)message.addressCtrl;
            // Only read messages are decoded in full. For other message types only the master
            // cycle time is applied, and it overwrites any earlier value without a consistency
            // check.
            if (message.type == MesType.ParRead)
            {
                switch ((DirectPageParameter)message.addressCtrl)
                {
                    case DirectPageParameter.MasterCycleTime:
                        double cycleTime = ParseCycleTime(val, message);

                        // The first master cycle time seen is kept. A later read that decodes to a
                        // different value, including -1 from a failed decode, only adds an error
                        // to the message.
                        if (DirectPage.MasterCycleTime == -1)
                        {
                            DirectPage.MasterCycleTime = cycleTime;
                        }
                        else
                        {
                            if (DirectPage.MasterCycleTime != cycleTime)
                            {
                                message.Errors.Add("Current master cycle " + cycleTime + " differs from read or written before one: " + DirectPage.MasterCycleTime);
                            }

                        }

                        break;
                    case DirectPageParameter.DeviceMinCycleTime:
                        // Unlike the master cycle time, each read replaces the stored minimum
                        // cycle time, even with -1 when decoding fails.
                        DirectPage.DeviceMinCycleTime = ParseCycleTime(val, message);
                        break;
                    case DirectPageParameter.MSequenceCapability:
                        ParseMseqCapability(val, message);
                        break;
                    case DirectPageParameter.RevisionID:
                        // The high nibble is the major number and the low nibble the minor number,
                        // so 0x11 gives "1.1" and 0x10 gives "1.0".
                        DirectPage.RevisionID = "" + ((val >> 4) & 0x0F) + "." + (val & 0x0F);
                        // If the revision turns out to be 1.0 after the operate capability was
                        // already decoded, the operate length is reset and recomputed with the 1.0
                        // rules, which treat codes 2 to 7 differently.
                        if (DirectPage.RevisionID == "1.0" && DirectPage.MSeqCodeOper != -1)
                        {
                            DirectPage.ODlengthOper = -1;
                            ParseMseqCapabilityOperate(message);
                        }
                        break;
                    case DirectPageParameter.ProcessDataInput:
                        // Input and output share one decoder. The flag picks which pair of length
                        // fields it fills.
                        ParseProcessData(val, true, message);
                        break;
                    case DirectPageParameter.ProcessDataOutput:
                        ParseProcessData(val, false, message);
                        break;
                }
            }
            else
            {
                if (message.DirectPageParameter == DirectPageParameter.MasterCycleTime)
                {
                    DirectPage.MasterCycleTime = ParseCycleTime(val, message);
                }
            }

        }

        /// <summary>
        /// Разбор значения времени цикла
        /// </summary>
        /// <param name="bVal">байт со значением цикла</param>
        /// <returns>время цикла в мс</returns>
        private double ParseCycleTime(byte bVal, WithError withError)
        {
            double cycleTime = -1;

            // The top two bits select the time base and the low six bits the multiplier. For
            // example, 0x50 gives base 1 and multiplier 16, so (16*4+64)/10 = 12.8 ms.
            byte timeBase = (byte)((bVal & 0xC0) >> 6);
            byte multiplier = (byte)(bVal & 0x3F);

            switch (timeBase)
            {
                case 0:
                    // Base 0 counts in 0.1 ms steps from 0, so 0x2A gives 42/10 = 4.2 ms.
                    cycleTime = multiplier / 10.0;
                    break;
                case 1:
                    // Base 1 uses 0.4 ms steps starting at 6.4 ms, covering 6.4 to 31.6 ms.
                    cycleTime = ((multiplier * 4) + 64) / 10.0;
                    break;
                case 2:
                    // Base 2 uses 1.6 ms steps starting at 32 ms, so the largest multiplier, 63,
                    // gives (1008+320)/10 = 132.8 ms.
                    cycleTime = ((multiplier * 16) + 320) / 10.0;
                    break;
                default:
                    withError.Errors.Add("Time base 3 is reserved for cycle time");
                    return -1;
            }

            // Zero is accepted, but any other result under 0.4 ms is rejected: base 0 multipliers
            // 1 to 3 give 0.1 to 0.3 ms and return -1 with an error.
            if (cycleTime != 0 && cycleTime < 0.4)
            {
                withError.Errors.Add("Cycle time can not be less than 0,4 ms");
                return -1;
            }

            if (cycleTime > 132.8)
            {
                withError.Errors.Add("Cycle time can not be greater than 132,8 ms");
                return -1;
            }
            return cycleTime;
        }

        /// <summary>
        /// Разбор байта с данными о возможностях M-последовательностей
        /// </summary>
        /// <param name="val">Байт с M-последовательностями</param>
        private void ParseMseqCapability(byte val, WithError withError)
        {
            // Bit 0 goes to isduSupport, bits 1 to 3 form the operate code and bits 4 and 5 the
            // preoperate code. For example, 0x1B gives isduSupport 1, operate code 5 and
            // preoperate code 1.
            DirectPage.isduSupport = val & 1;
            DirectPage.MSeqCodePreoper = (val >> 4) & 3;
            DirectPage.MSeqCodeOper = (val >> 1) & 7;
            // The preoperate part is skipped only when the revision is already known to be 1.0. If
            // the revision has not been read yet, it is decoded anyway.
            if (DirectPage.RevisionID != "1.0")
            {
                ParseMseqCapabilityPreoperate(withError);
            }
            // The operate part is always decoded, and it also tries to derive the operate
            // M-sequence type.
            ParseMseqCapabilityOperate(withError);
        }

        /// <summary>
        /// Разбор возможностей M-последовательностей для Preoperate
        /// </summary>
        private void ParseMseqCapabilityPreoperate(WithError withError)
        {
            MSeqType type = MSeqType.Unknown;
            int odLength = -1;
            // Code 0 maps to a one-byte Type0, code 1 to two bytes, code 2 to eight bytes and any
            // other value to 32 bytes, all Type1. Code 1 from the example 0x1B gives length 2.
            switch (DirectPage.MSeqCodePreoper)
            {
                case 0:
                    odLength = 1;
                    type = MSeqType.Type0;
                    break;
                case 1:
                    odLength = 2;
                    type = MSeqType.Type1;
                    break;
                case 2:
                    odLength = 8;
                    type = MSeqType.Type1;
                    break;
                default:
                    odLength = 32;
                    type = MSeqType.Type1;
                    break;
            }

            // A non-negative configured preoperate length is checked against the decoded one. On a
            // mismatch an error is added and neither the length nor the type is stored.
            if (SystemConfig.MonitorParserConfiguration.ODLengthPreoper >= 0
                && (int)SystemConfig.MonitorParserConfiguration.ODLengthPreoper != odLength)
            {
                withError.Errors.Add("Defined before on-requert data length for Preoperate " +
                    (int)SystemConfig.MonitorParserConfiguration.ODLengthPreoper +
                    " differs from one, obtained from direct page: " + odLength);
                return;
            }
            DirectPage.ODlengthPreoper = odLength;

            // A type that is already set, for example by mode parameters, is not replaced by a
            // conflicting one. The length above is stored even then.
            if (DirectPage.MSeqTypePreoper != MSeqType.Unknown && DirectPage.MSeqTypePreoper != type)
            {
                withError.Errors.Add("Defined before M-sequence type for Preoperate " + DirectPage.MSeqTypePreoper +
                     " differs from one, obtained from direct page: " + type);
                return;
            }

            DirectPage.MSeqTypePreoper = type;
        }

        /// <summary>
        /// Разбор возможностей M-последовательностей для Operate
        /// </summary>
        private void ParseMseqCapabilityOperate(WithError withError)
        {
            int odLength = -1;

            // Codes 0 and 1 get a base length first: code 0 uses 2 bytes when interleaved and 1
            // otherwise, and code 1 always uses 2. Codes 2 to 7 stay at -1 until the
            // revision-specific table below.
            switch (DirectPage.MSeqCodeOper)
            {
                case 0:
                    odLength = DirectPage.IsInterleave ? 2 : 1;
                    break;
                case 1:
                    odLength = 2;
                    break;
            }
            if (DirectPage.RevisionID != "1.0")
            {
                // For revisions other than 1.0, including a revision not yet read, codes 2 and 3
                // are rejected without storing anything. Codes 4 to 7 give 1, 2, 8 and 32 bytes,
                // so the example code 5 gives 2.
                switch (DirectPage.MSeqCodeOper)
                {
                    case 2:
                        withError.Errors.Add("M-sequence capability 2 is not allowed for Operate");
                        return;
                    case 3:
                        withError.Errors.Add("M-sequence capability 3 is not allowed for Operate");
                        return;
                    case 4:
                        odLength = 1;
                        break;
                    case 5:
                        odLength = 2;
                        break;
                    case 6:
                        odLength = 8;
                        break;
                    case 7:
                        odLength = 32;
                        break;
                }
            }
            else
            {
                // Under revision 1.0 a non-interleaved page uses a one-byte length whatever the
                // code. Interleaved pages keep the base value: 2 for codes 0 and 1 and -1 for the
                // rest.
                if (!DirectPage.IsInterleave)
                {
                    odLength = 1;
                }
            }

            // This repeats the configured-length check used for preoperate. A mismatch stops
            // before the length is stored and before the type is derived.
            if (SystemConfig.MonitorParserConfiguration.ODLengthOper >= 0
                && (int)SystemConfig.MonitorParserConfiguration.ODLengthOper != odLength)
            {
                withError.Errors.Add("Defined before on-requert data length for Operate " + (int)SystemConfig.MonitorParserConfiguration.ODLengthOper +
                    " differs from one, obtained from direct page: " + odLength);
                return;
            }

            DirectPage.ODlengthOper = odLength;
            DefineMSeqTypeOper(withError);
        }

        /// <summary>
        /// Определение типа M-последовательности оперативного режима
        /// </summary>
        private void DefineMSeqTypeOper(WithError withError)
        {
            //определение только для неинтерливного режима
            if (DirectPage.IsInterleave || DirectPage.PDInLenOper == -1 || DirectPage.PDOutLenOper == -1)
            {
                // The type can only be chosen once both process data lengths are known and the
                // page is not interleaved. For this reason both ParseMseqCapabilityOperate and
                // ParseProcessData call this method, and whichever byte arrives last completes it.
                return;
            }

            MSeqType type = MSeqType.Unknown;

            // A code of -1 means the capability byte was not read. Code 0 gives Type0 and codes 1,
            // 6 and 7 give Type1 when both process data lengths are zero, and Type2 otherwise. All
            // other codes give Type2, so code 5 with 2 input bytes gives Type2.
            switch (DirectPage.MSeqCodeOper)
            {
                case -1:
                    return;
                case 0:
                    if (DirectPage.PDInLenOper == 0 && DirectPage.PDOutLenOper == 0)
                    {
                        type = MSeqType.Type0;
                    }
                    else
                    {
                        type = MSeqType.Type2;
                    }
                    break;
                case 1:
                case 6:
                case 7:
                    if (DirectPage.PDInLenOper == 0 && DirectPage.PDOutLenOper == 0)
                    {
                        type = MSeqType.Type1;
                    }
                    else
                    {
                        type = MSeqType.Type2;
                    }
                    break;
                default:
                    type = MSeqType.Type2;
                    break;
            }

            // A conflicting type that is already set is kept and reported, not overwritten.
            if (DirectPage.MSeqTypeOper != MSeqType.Unknown && DirectPage.MSeqTypeOper != type)
            {
                withError.Errors.Add("Defined before M-sequence type for Operate " + DirectPage.MSeqTypeOper +
                     " differs from one, obtained from direct page: " + type);
                return;
            }

            DirectPage.MSeqTypeOper = type;
        }

        /// <summary>
        /// Разбор данных процесса
        /// </summary>
        /// <param name="val">Байт с данными</param>
        /// <param name="isInput">true, если чтение входа, false - если выхода</param>
        private void ParseProcessData(byte val, bool isInput, WithError withError)
        {
            // Bit 7 selects byte lengths and the low five bits hold the count. Bits 5 and 6 are
            // not used here.
            bool isLongLength = ((val >> 7) & 1) == 1;
            byte bytesCount = (byte)(val & 0x1F);
            if (isLongLength)
            {
                // With bit 7 set, the stored value is the count plus one, so 0x83 means 4 bytes.
                bytesCount++;
            }
            else
                if (bytesCount != 0)
            {
                // Without bit 7, the value is treated as a bit count and rounded up to bytes: 1 to
                // 8 give 1 and 9 to 31 give 2. So 0x10 gives 2, and 0 stays 0.
                bytesCount = (byte)(bytesCount <= 8 ? 1 : 2);
            }

            if (isInput)
            {
                DirectPage.IsPDInByteLen = isLongLength;
                DirectPage.PDInLenOper = bytesCount;
            }
            else
            {
                DirectPage.IsPDOutByteLen = isLongLength;
                DirectPage.PDOutLenOper = bytesCount;
            }
            // Type derivation must come before the interleave check, because CheckForInterleave
            // reads MSeqTypeOper.
            DefineMSeqTypeOper(withError);
            CheckForInterleave();
        }

        /// <summary>
        /// Проверка данных в прямой странице на выявление интерливного режима
        /// </summary>
        private void CheckForInterleave()
        {
            // Only byte-length process data longer than 2 bytes can trigger interleave, and only
            // for revision 1.0 or when the operate type is Type0. For example, a 1.0 page with
            // input byte 0x83 (4 bytes) becomes interleaved.
            bool isHigherThan2Length = (DirectPage.IsPDInByteLen && DirectPage.PDInLenOper > 2) ||
                (DirectPage.IsPDOutByteLen && DirectPage.PDOutLenOper > 2);
            // The flag is recomputed on every process data byte, not only set once.
            DirectPage.IsInterleave = isHigherThan2Length && (DirectPage.RevisionID == "1.0" || DirectPage.MSeqTypeOper == MSeqType.Type0);
            if (DirectPage.IsInterleave)
            {
                setInterleaveModeParameters();
            }
        }

        /// <summary>
        /// Выставление параметров для интерливного режима
        /// </summary>
        private void setInterleaveModeParameters()
        {
            DirectPage.IsInterleave = true;

            // Interleave fixes operate to code 0, Type1 with 2-byte on-request data, which matches
            // the interleaved branch of the operate length table. All preoperate values are reset
            // to unknown.
            DirectPage.MSeqCodeOper = 0;
            DirectPage.MSeqTypeOper = MSeqType.Type1;
            DirectPage.ODlengthOper = 2;

            DirectPage.MSeqCodePreoper = -1;
            DirectPage.MSeqTypePreoper = MSeqType.Unknown;
            DirectPage.ODlengthPreoper = -1;
        }
    }
}
