/*
 * Lists debug and diagnostic switches as enum members and reuses BehaviourParamsAttribute for
 * their defaults, though none of these members sets a Description or IsRequired. Most defaults are
 * false; others are ints, one a double, one null, one an empty string and several true, so a
 * reader must use each member's own default type. As in the behaviour list, the underlying
 * integers follow declaration order, and CloseEnd ends the list without an attribute.
 */
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    /// <summary>
    /// This enum is separate from BehaviourParams, so the same integer names a different setting in
    /// each of the two enums, and casting a value from one enum to the other would silently pick
    /// the wrong member.
    /// </summary>
    public enum DebugParams
    {
        /// <summary>
        /// This is the only null default in this enum, so reading code has to handle null here
        /// instead of a bool or a number.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue=null)]
        WaitForDebug,
        [BehaviourParamsAttribute(DefaultValue=false)]
        DebugService,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsPlayingSessionRemote,
        [BehaviourParamsAttribute(DefaultValue=false)]
        KeepEnvOnSessionLock,
        [BehaviourParamsAttribute(DefaultValue=false)]
        DumpWithFullMemory,
		[BehaviourParamsAttribute(DefaultValue=false)]
        IsPerfCountersEnable,
		[BehaviourParamsAttribute(DefaultValue=0)]
        TransportLogLevel,
		[BehaviourParamsAttribute(DefaultValue=0)]
		StorageLogLevel,
		[BehaviourParamsAttribute(DefaultValue=false)]
        ShowDebugInfoInVideoControl,
		/// <summary>
		/// 0xe0 is 224 in decimal and is stored as an int.
		/// </summary>
		[BehaviourParamsAttribute(DefaultValue=0xe0)]
        DebugInfoTransparencyInVideoControl,
		[BehaviourParamsAttribute(DefaultValue=false)]
        MarkCapturedBySinchMarks,
		[BehaviourParamsAttribute(DefaultValue=false)]
        MarkCapturedByTime,
		[BehaviourParamsAttribute(DefaultValue=false)]
        ShowCompressionInfo,
        [BehaviourParamsAttribute(DefaultValue=false)]
        OccasionallyDecompressFail,
		[BehaviourParamsAttribute(DefaultValue=false)]
        OccasionallyCompressFail,
		[BehaviourParamsAttribute(DefaultValue=false)]
        FragmentsLog,
		[BehaviourParamsAttribute(DefaultValue=false)]
        ControllerLocksLog,
		[BehaviourParamsAttribute(DefaultValue=false)]
        IsNeedTestPing,
		[BehaviourParamsAttribute(DefaultValue=false)]
        IsVideoRenderDebug,
		[BehaviourParamsAttribute(DefaultValue=false)]
        IsDisplayDevicesDebug,
		[BehaviourParamsAttribute(DefaultValue=false)]
		UncodedDeployment,
        [BehaviourParamsAttribute(DefaultValue=0)]
        MultisampleDebugParametr,
        [BehaviourParamsAttribute(DefaultValue=0)]
        MultisampleQualityDebugParametr,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsMultisampleAntialias,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsAntialiasedLineEnable,
        [BehaviourParamsAttribute(DefaultValue=1)]
        TextureFilterDebugParametr,		
        [BehaviourParamsAttribute(DefaultValue=false)]
		UseRGBOutput,
        [BehaviourParamsAttribute(DefaultValue=false)]
        Autotest, 
        /// <summary>
        /// The 64d literal makes this default a double, the only double default in either enum.
        /// Unboxing it as int or float throws InvalidCastException.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue=64d)]
		MaxH264Resolution,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsPerfCountersByChannelEnable,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsShowMovingObjectStrobForDropedItemsDetector,
		[BehaviourParamsAttribute(DefaultValue=false)]
		DisableFolderCleaning,
        [BehaviourParamsAttribute(DefaultValue=0)]
        FastRepairMode,
        [BehaviourParamsAttribute(DefaultValue=30)]
        DispatcherReportPeriod,
        [BehaviourParamsAttribute(DefaultValue=false)]
        DispatcherQueryReportCapsEnabled,
        [BehaviourParamsAttribute(DefaultValue=false)]
        DetailedOrionLog,
        [BehaviourParamsAttribute(DefaultValue=false)]
        CarNumbersCollectorDiagnostic,
        [BehaviourParamsAttribute(DefaultValue=false)]
        FakeANPR,
        [BehaviourParamsAttribute(DefaultValue=false)]
        FakeFaceSdk,
        [BehaviourParamsAttribute(DefaultValue=false)]
        DetailedCreateConfigurationLog,
        [BehaviourParamsAttribute(DefaultValue=false)]
        NetTestPingUtil,
        /// <summary>
        /// Unlike most entries in this enum, this switch defaults to true, as do the four after it
        /// and IsAllowChangeClipCodec and EnableACSEventsDB further down.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue=true)]
        TotalPOS,
        [BehaviourParamsAttribute(DefaultValue=true)]
        ACS,
        [BehaviourParamsAttribute(DefaultValue=true)]
        HeatMap,
        [BehaviourParamsAttribute(DefaultValue=true)]
        Face,
        [BehaviourParamsAttribute(DefaultValue=true)]
        CheckTevianHasp,
        [BehaviourParamsAttribute(DefaultValue=false)]
        ProfileRecognizers,
        [BehaviourParamsAttribute(DefaultValue="")]
        ExternalSystemEmulatorAddresses,
        [BehaviourParamsAttribute(DefaultValue=false)]
        UploadCheckpoints,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsExportACSEmployeePhoto,
        [BehaviourParamsAttribute(DefaultValue=false)]
        LogKeyProviders,
        [BehaviourParamsAttribute(DefaultValue=false)]
        WorkWithETCEmulator,
        [BehaviourParamsAttribute(DefaultValue=false)]
        WorkWithBaseRestApiEmulator,
        [BehaviourParamsAttribute(DefaultValue=false)]
        AllowDublicateRTSPAddress,
        [BehaviourParamsAttribute(DefaultValue=false)]
        IsServiceSnifferEnabled,
        [BehaviourParamsAttribute(DefaultValue=false)]
        DisableQuestIpValidation,
        [BehaviourParamsAttribute(DefaultValue=false)]
        EnableFullQuestDataBankCaching,
        [BehaviourParamsAttribute(DefaultValue=true)]
        IsAllowChangeClipCodec,
        [BehaviourParamsAttribute(DefaultValue=false)]
        EnableFullZKTecoScheduleLog,
        [BehaviourParamsAttribute(DefaultValue = false)]
        EnableFullExternalSystemLog,
        [BehaviourParamsAttribute(DefaultValue = true)]
        EnableACSEventsDB,
        /// <summary>
        /// CloseEnd carries no attribute, and its integer equals the number of members declared
        /// above it.
        /// </summary>
        CloseEnd
    }
}
