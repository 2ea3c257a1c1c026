namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    /// <summary>
    /// Interface Parameters for the generic IQ device
    /// </summary>
    public enum IQInterfaceParamValues
    {
        /// <summary>
        /// No member has an explicit value, so each index equals its position. The reserved entries
        /// hold the gaps so later indices stay fixed, for example IQParFDSpeed at 6 and
        /// IQParConfigCycleTimeOperate at 22. Never remove or reorder a member; replace it with a
        /// reserved one. Reserved entries use access None and size -1.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved0, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// A size of 1 holds the single mode byte listed in the trailing comment.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParIQIOperMode, //!< 0: normal, 1: IO-Link, 2 IQI BSL, 3 IQI SW update

        /// <summary>
        /// Two and three both carry 4-byte versions and are read-only (Primary).
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(4)]
        IQParBootVersion, //!< According IQi spec data base GetParamVal

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(4)]
        IQParApplVersion, //!< According IQi spec data base GetParamVal

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved4, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// At 24 bytes, longer product strings are cut off by the device side.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(24)]
        IQParProductInfo, //!< LT2037: IMPACT Communication Interface CIF12 EtherCAT LED description: used on LED panel.Contains:"Product|Family|Class|Version:x.xx.x|(Bootloader:x.xx)".: According IQi spec data base GetParamVal.

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParFDSpeed, //!< Working mode for flow sensor chip: 0-Display , 1-Fast response, 2-Eco response, 3-Ultra slow response

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParIOLPower, //!< Power status. (For LD/CIF. On/Off at start up only. No event while power down or low line voltage.)

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParGadgetID, //!< CIF only: Product ID used for IMPACT connection checker/help

        [ParameterAccessAttribute(ParameterAccess.Secondary)]
        [ParameterSize(1)]
        IQParSWToolID, //!< Reserved for FDT/DTM/Pilot/SSC compatibility. Id from SW tool. for Pilot>2.8. SW tool if !=0.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved10, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved11, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved12, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved13, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParNPNScanMode, //!< CIF only: NPN mode enabled/disabled

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParSSPMode, //!< reserved/unused in Pilot

        /// <summary>
        /// Index 16. Two bytes, read-only.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParMstStackVersion, // //!< Stack version used in a module

        /// <summary>
        /// One byte carries several mode flags, so a change to one flag must keep the others.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParMstSpecModes, //!< ModExpert, RestCycleTmr, CompChecker, CQMechanism, PDFormat, Unused Master and Unused Device status, ODMstOut for CIF (Out, Data in)

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved18, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved19, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved20, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved21, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// Index 22. Two bytes match IMasterPortConfiguration.CycleTimeOperateMS as a ushort, low
        /// byte first.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(2)]
        IQParConfigCycleTimeOperate, //!< MaxCyclTimeOperate in Low unit, ms.Low byte - high byte

        /// <summary>
        /// The stated range of 1 to 1000 fits in the 2 bytes given.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(2)]
        IQParConfigRestOfCycleTime, // //!< REMCYC current value. 1...1000

        /// <summary>
        /// One byte carrying a RevisionIdIOL value, 0x10 or 0x11.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParConfigRevisionID, //!< RevisionID: IoDD / SPS parameter.0x11: Version 1.1, 0x10: Version 1.0

        /// <summary>
        /// One byte carrying an InspectionLevelIOL value, 0 to 2.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParInspectionLevel, //!< Inspection level supported by configuration tool (type of inspection is chosen by user). According spec parameter Inspection level InspectionLevel enumeration type: 0: no check, 1: type compatibility V1.0, 2: type compatibility V1.1

        /// <summary>
        /// Indices 26 to 28 carry the identity checks. Their sizes of 2, 3 and 2 bytes match the
        /// direct page bytes VenIDHi/Lo, DevIDHi/Mid/Lo and FunIDHi/Lo.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(2)]
        IQParDeviceVendorID, //!< IoDD / SPS ConfigURL unique device identifier

        /// <summary>
        /// Three bytes hold DeviceIDCompability, for example 0x123456 as 0x12, 0x34, 0x56 when sent
        /// high byte first like the direct page.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(3)]
        IQParDeviceID, //!< IoDD / SPS ConfigURL unique device identifier

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(2)]
        IQParDeviceFunctionID, //!< IoDD / SPS ConfigURL unique device identifier

        /// <summary>
        /// Size 0 is used here and on the other serial number, list and counter entries, which have
        /// no fixed byte width in this table.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(0)]
        IQParDeviceSernum, //!< IoDD / SPS ConfigURL unique device identifier

        /// <summary>
        /// Index 30. The byte uses the PortOperatingModeIOL codes 0 to 5 listed below.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParPortOperMode, //!< Application
        //! Mode value definitions from PortOperatingModeIOL.h:
        //!  IOL_Inactive = 0,
        //!  IOL_DO = 1,
        //!  IOL_DI = 2,
        //!  IOL_CheckFault = 3, //!Current IOL Port Mode can not be used and is inactive => IOLState has to be _SIO!
        //!  IOL_Preoperate = 4,
        //!  IOL_Operate = 5

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParPortCycle, //!< Application

        /// <summary>
        /// Index 32. The block of reserved entries that follows keeps IQParMasterCycleTime at index
        /// 40.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParOperateAfterPreopFlag, //!< Application

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved33, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved34, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved35, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved36, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved37, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved38, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved39, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// From index 40 on, most entries are Primary, that is read-only state reported by the
        /// master, as opposed to the Exchange configuration entries above.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParMasterCycleTime, //!< Actual Master Cycle Time of current IoLink communication.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParMinCycleTime, //!< Minimal Master Cycle Time of the master.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParIsSIOSupported, //!< Is SIO Mode supported by the Device.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParODLengthPreoperate, //!< ODLength of Preoperate.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParFrameTypeOperate, //!< ISDU ability of Operate.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParODLengthOperate, //!< ODLength of Operate.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParIsISDUSupported, //!< IsISDUSupported Stack API function.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParRealRevisionID, //!< Stack API function

        /// <summary>
        /// The two-byte length fields allow process data lengths above 255 bytes.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParPDInLength, //!< Stack API function IOL_MstStateValues_t->PDInSize

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParPDOutLength, //!< Stack API function IOL_MstStateValues_t->PDOutSize

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParIsInterleaveMode, //!< Stack API function

        /// <summary>
        /// Indices 51 to 53 mirror the configured 26 to 28 and use the same widths, so the two sets
        /// can be compared byte by byte.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParRealDeviceVendorID, // IOL_MstPortStatus_t->ISDUData[0..1]

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(3)]
        IQParRealDeviceID, //!< Stack API function

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParRealDeviceFunctionID, //!< DevID not read (in Op Mode) if VendorID wrong because of wrong handling of busy status as response to some direct read access requests by some IO-Link devices.

        /// <summary>
        /// Index 54. It stays empty until a read is triggered, as the trailing comment says.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(0)]
        IQParRealDeviceSernum, //!< This value is not read from device automatically. You have to trigger GUI action or e.g. use Always read config feature (SPS parameter HOST) to read it.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParRealConnectionBaudrate, //!< Current IOL Connection Baudrate actual.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved56, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved57, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved58, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved59, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// Indices 60 to 62 are one-byte Data Storage switches. IQParDSActivState carries the
        /// activation state.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParDSActivState, //!< Only for SPS. (CIF Cfg mode is independent from HOST application). Backup/restore or no activation during Cfg.

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParDSDownloadEnable, //!< Only for SPS (Allow download 1/Deny download 0). Missing: UploadEnable NOT MANDATORY, always allowed.

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParDSUploadEnable, //!< Allow upload (always TRUE (*/), Allow upload only if activated via SPS/Host (Backup enable =1)/Deny upload(not any more allowed)

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved63, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// Indices 64 to 68 form the Data Storage read-out. Only the header has a fixed size, 11
        /// bytes.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(0)]
        IQParDSIndexList, //!< DataStorage index list.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParDSParamNumber, //!< DataStorage amount of parameters.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(11)]
        IQParDSHeader, //!< DataStorage parameter header.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(0)]
        IQParDSParamContent, //!< DataStorage parameter content.

        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParDSReadParam, //!< DataStorage Read Parameter command.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved69, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// Indices 70 to 76 are EMC test entries. Each //!&lt; line is placed above the attributes
        /// of the following member and describes the member just before it.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(0)]
        IQParEMC_MseqCounter,    /**!< CIF only!
                                @brief Debug parameter used to monitor communication quality In EMC test.
                                After each received msg. master checks for any corruption of byte sequence (CHECK message).
                           */

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(2)]
        IQParEMCCycleTime,

        //!< REMCYC. Evaluated cyclic time for current operation
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParEMCMstState,

        //!< MMST_Operate master state. For device PortStatusInfo is used
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(0)]
        IQParEMC_CKSErrCounter,

        //!< CRC errors counter on EMC test. Any corrupted msg. on master will not throw error messages. APT is used to monitor these errors
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(0)]
        IQParEMC_NoRspErrCounter,

        //!< No response error on EMC test
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(0)]
        IQParEMC_RspErrCounter,

        //!< Any reply on NoResponse message for EMC test. Harmless, but no response should be received
        [ParameterAccessAttribute(ParameterAccess.Secondary)]
        [ParameterSize(1)]
        IQParEMC_AwaitedTstRsp,

        /// <summary>
        /// The reserved run from 77 to 127 keeps IQParDevStackVersion at index 128.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved77, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved78, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved79, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved80, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved81, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved82, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved83, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved84, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved85, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved86, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved87, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved88, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved89, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved90, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved91, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved92, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved93, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved94, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved95, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved96, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved97, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved98, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved99, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved100, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved101, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved102, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved103, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved104, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved105, // see IQInterfaceParamValues.cs.


        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved106, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved107, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved108, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved109, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved110, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved111, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved112, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved113, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved114, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved115, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved116, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved117, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved118, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved119, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved120, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved121, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved122, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved123, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved124, // see IQInterfaceParamValues.cs.

        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved125, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved126, // see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved127, // see IQInterfaceParamValues.cs.

        /// <summary>
        /// From 128 on, the entries belong to the generic device.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(2)]
        IQParDevStackVersion, //!< Device stack version. Use SubIndex=1 to read device stack version.

        /// <summary>
        /// The 12 bytes are the direct page entries MinCycTime (0) to FunIDLo (11) of
        /// IOLDirectPageParameters, in that order.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(12)]
        IQParGenDevDirPage, //!< define the generic device direct page

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParGenDevSupportedBaudrate, //!< define the generic device baudrate

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParGenDevODRspType, //!< define the generic device response to read or write overdata

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(1)]
        IQParGenDevUploadReqFlag, //!< define the generic device UploadReqFlag

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(2)]
        IQParGenDevISDUSetLength, //!< define the generic device ISDu length

        /// <summary>
        /// One byte matches IGenericDeviceConfiguration.MasterCycleTime. It takes 0 to 64, or 255
        /// when the value is not used.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Primary)]
        [ParameterSize(1)]
        IQParGenDevMstCycTime, // //!< 0 .. 64: Real MCT; 255: Mcl not used for generic device (Pilot App. configuration, producct yet to come..)

        /// <summary>
        /// The reserved entries 135 to 143 keep the EMC test entries at 144 and 145.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved135, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved136, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved137, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved138, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved139, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved140, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved141, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved142, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved143, //!< Reserved for Iq Test  tester specific parameter. see IQInterfaceParamValues.cs.

        /// <summary>
        /// Five bytes. A read returns the port operation mode, the cycle information and the device
        /// AL state.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(5)]
        IQParDevEMCMstTestMode, //!< read: PortOperationMode; PortCycleInfo; Device AL

        [ParameterAccessAttribute(ParameterAccess.Exchange)]
        [ParameterSize(8)]
        IQParDevEMCMstTestCounters, //!< read-only

        /// <summary>
        /// Last entry, index 146. Append new parameters after it so no existing index moves.
        /// </summary>
        [ParameterAccessAttribute(ParameterAccess.None)]
        [ParameterSize(-1)]
        IQParReserved146 // see IQInterfaceParamValues.cs.
    }
}
