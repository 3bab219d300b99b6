/*
 * Lists the program's behaviour settings as enum members, each tagged with a
 * BehaviourParamsAttribute that holds its default value and, for some, a Description and an
 * IsRequired flag. The enum holds no logic: code that wants a member's fallback has to read the
 * attribute through reflection. Defaults come in mixed kinds (int, bool, float, string, null and
 * enum constants), so a reader must convert each member by that member's own default type and not
 * assume one shared type. Declaration order fixes the underlying integers, which run from 0 up to
 * CloseEnd.
 */
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    /// <summary>
    /// No member has an explicit value, so each integer is its position: StartCoreAsUser is 0,
    /// CoreAutoStart 1, Language 2. Inserting, removing or reordering a member shifts every value
    /// after it, which matters anywhere those integers are stored or compared.
    /// </summary>
    public enum BehaviourParams
    {
        /// <summary>
        /// The default is a constant from JalsaNorParams.CoreAutoStartValues, not a bool literal.
        /// Code reading this setting must expect that type rather than bool.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = JalsaNorParams.CoreAutoStartValues.False)]
        StartCoreAsUser,
        /// <summary>
        /// Here IsRequired is set to true along with a Description, while members that carry only a
        /// DefaultValue, such as StartCoreAsUser above, leave IsRequired unset.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = JalsaNorParams.CoreAutoStartValues.True, Description = "Видеонет всегда должен быть запущен. Программный контроль.", IsRequired = true)]
        CoreAutoStart,
        [BehaviourParamsAttribute(DefaultValue = "ru", Description = "Язык", IsRequired = true)]
        Language,
        [BehaviourParamsAttribute(DefaultValue = 20, Description = "Максимальное кол-во ip-камер в одном процессе", IsRequired = true)]
        MaxIpCamerasPerProcess,
        [BehaviourParamsAttribute(DefaultValue = 5, Description = "Максимальное кол-во ip-серверов в одном процессе", IsRequired = true)]
        MaxIpServersPerProcess,
        [BehaviourParamsAttribute(DefaultValue = false, Description = "Маркировать все кадры и ошибки локальным временем в момент прихода кадра в ВН", IsRequired = true)]
        UseLocalTimeForIncomeFrame,
        [BehaviourParamsAttribute(DefaultValue = false)]
        UseLocalTimeForAudio,
        [BehaviourParamsAttribute(DefaultValue = 100)]
        PTZSpeed,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Для ip-камер накапливать кадры от опорника для обеспечения корректной декомпрессии потока в любой момент времени", IsRequired = true)]
        CollectRefFramesOnCapture,
        [BehaviourParamsAttribute(DefaultValue = true)]
        OnboardMemoryMaximumSpeed,
        /// <summary>
        /// The period is in seconds according to its description, so 600 is ten minutes, and 0 is
        /// reserved to turn synchronization off; a reader has to check for 0 before using the value
        /// as an interval.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 600, Description = "Период синхронизации времени IP-камеры и компьютера, секунд (0 - выключить)", IsRequired = true)]
        TimeSynchronizePeriod,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Включение\\отключение QuickSync", IsRequired = true)]
        UseHardwareVideoDecoder,
        [BehaviourParamsAttribute(DefaultValue = false, Description = "Разрешить подключение к удалённому ядру Болид.", IsRequired = true)]
        AllowRemoteOrionHost,
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Количество хранимых аварийных дампов", IsRequired = true)]
        CrashDumpCount,
        [BehaviourParamsAttribute(DefaultValue = 500)]
        MaxLogFolderSize,
        [BehaviourParamsAttribute(DefaultValue = 5)]
        CrashDumpCountLimited,
        /// <summary>
        /// 3145728 equals 3 × 1024 × 1024. The send and receive buffers share this default but are
        /// separate settings, so changing one leaves the other as it is.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 3145728, Description = "Размер TCP буфера отправки", IsRequired = true)]
        TcpSendBufferSize,
        [BehaviourParamsAttribute(DefaultValue = 3145728, Description = "Размер TCP буфера получения", IsRequired = true)]
        TcpReceiveBufferSize,
        /// <summary>
        /// With the default false, Nagle's algorithm stays on wherever this value is applied to a
        /// socket's NoDelay option.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = false, Description = "Отключение алгоритма Найгла (объединение маленьких пакетов)", IsRequired = true)]
        TcpNoDelay,
        [BehaviourParamsAttribute(DefaultValue = 30000)]
        TcpSocketDelay,
        [BehaviourParamsAttribute(DefaultValue = "", Description = "Имя локального экземпляра SqlServer", IsRequired = true)]
        SqlServerName,
        /// <summary>
        /// 1433 is the standard TCP port of SQL Server.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 1433, Description = "Порт локального экземпляра SqlServer", IsRequired = true)]
        SqlPort,
        [BehaviourParamsAttribute(DefaultValue = "SQL_PASS_CODE_PLACEHOLDER")]
        SqlPassCode,
        [BehaviourParamsAttribute(DefaultValue = "sa")]
        SuperAdminSqlLogin,
        [BehaviourParamsAttribute(DefaultValue = "")]
        SuperAdminSqlPassword,
        /// <summary>
        /// This limit and the other database size limits below are in gigabytes according to their
        /// descriptions, and each defaults to 10. In every one of them 0 means no limit, so a
        /// reader must treat 0 as unbounded rather than as a size of zero.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Ограничение размера БД событий (GB). 0 - Ограничения нет", IsRequired = true)]
        SqlEventDbMaximumSize,
        /// <summary>
        /// The value is in seconds: 43200 is 12 hours, and 0 turns the check off. Unlike the size
        /// limits around it, this member has a Description but leaves IsRequired unset.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 43200, Description = "Период проверки фрагментации индексов БД VNEvent (сек). 0 - Проверки нет")]
        SqlEventDbIndexRebuildPeriod,
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Ограничение размера БД метаданных (GB). 0 - Ограничения нет", IsRequired = true)]
        SqlMetadataDbMaximumSize,
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Ограничение размера БД детектированных лиц (GB). 0 - Ограничения нет", IsRequired = true)]
        SqlFaceDbMaximumSize,
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Ограничение размера БД распознавателя лиц(GB). 0 - ограничения нет", IsRequired = true)]
        SqlFaceRecognitionDbMaximumSize,
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Ограничение размера БД торговых систем (GB). 0 - Ограничения нет", IsRequired = true)]
        SqlPosDbMaximumSize,
        [BehaviourParamsAttribute(DefaultValue = 10, Description = "Ограничение размера БД событий проездов (GB). 0 - Ограничения нет", IsRequired = true)]
        SqlCarDbMaximumSize,
        /// <summary>
        /// It uses the same seconds unit as SqlEventDbIndexRebuildPeriod but has a much shorter
        /// default of 600 seconds, which is ten minutes, and it also leaves IsRequired unset.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 600, Description = "Период проверки фрагментации индексов БД VNCar (сек). 0 - Проверки нет")]
        SqlCarDbIndexRebuildPeriod,
        [BehaviourParamsAttribute(DefaultValue = false, Description = "Ставить локальное время в терминальные операции", IsRequired = true)]
        UseLocalTimeForPosPackets,
        [BehaviourParamsAttribute(DefaultValue = false, Description = "Логировать терминальные операции", IsRequired = true)]
        LogPosPackets,
        /// <summary>
        /// The default is null, so the attribute gives reading code no path value, and that code
        /// has to handle null here, unlike PageFileName just below, which has a string default.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = null)]
        PageFilePath,
        [BehaviourParamsAttribute(DefaultValue = "VNPageFile.dat")]
        PageFileName,
        /// <summary>
        /// 6144 is 6 × 1024.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 6144)]
        PageFileSizeMb,
        [BehaviourParamsAttribute(DefaultValue = false)]
        GuestingMode,
        /// <summary>
        /// The host entries and the local entries share the same TCP and WCF port defaults, 30101
        /// and 30102, while their computer and login entries default to null and must be checked
        /// for null before use.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = null)]
        GuestingHostComputer,
        [BehaviourParamsAttribute(DefaultValue = 30101)]
        GuestingHostComputerTcpPort,
        [BehaviourParamsAttribute(DefaultValue = 30102)]
        GuestingHostComputerWcfPort,
        [BehaviourParamsAttribute(DefaultValue = null)]
        GuestingLogin,
        [BehaviourParamsAttribute(DefaultValue = null)]
        GuestingPwhash,
        [BehaviourParamsAttribute(DefaultValue = null)]
        GuestingLocalComputer,
        [BehaviourParamsAttribute(DefaultValue = 30101)]
        GuestingLocalComputerTcpPort,
        [BehaviourParamsAttribute(DefaultValue = 30102)]
        GuestingLocalComputerWcfPort,
        [BehaviourParamsAttribute(DefaultValue = false)]
        FixedIpStreamsForJobs,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        IpStreamForRecord,
        [BehaviourParamsAttribute(DefaultValue = 1)]
        IpStreamForTranslation,
        [BehaviourParamsAttribute(DefaultValue = false)]
        ShowStrobesInAnalytic,
        [BehaviourParamsAttribute(DefaultValue = false)]
        MetadataFromADO,
        [BehaviourParamsAttribute(DefaultValue = false)]
        MigrationIgnoreDatabaseVersion,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Включить сглаживание видеопотока в среде наблюдения", IsRequired = true)]
        IsVideoSmoothing,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Уменьшать размер кадров перед помещением в буфер видеоокна (при отключении увеличивается потребление памяти)", IsRequired = true)]
        IsVideoWindowFrameResize,
        [BehaviourParamsAttribute(DefaultValue = 8)]
        RefFrameInSec,
        /// <summary>
        /// Nothing in this enum keeps DefaultFPSValue at or below the FPS maxima. With the values
        /// shown, the default of 25 is below all three limits of 60, 30 and 60.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 60, Description = "Максимальное значение FPS", IsRequired = true)]
        MaxFPSValue,
        [BehaviourParamsAttribute(DefaultValue = 30, Description = "Максимальное значение FPS при трансляции", IsRequired = true)]
        MaxFPSTranslationValue,
        [BehaviourParamsAttribute(DefaultValue = 60, Description = "Максимальное значение FPS при трансляции в полноэкранном режиме", IsRequired = true)]
        MaxFPSTranslationFullScreenValue,
        [BehaviourParamsAttribute(DefaultValue = 25, Description = "Значение FPS по умолчанию", IsRequired = true)]
        DefaultFPSValue,
        /// <summary>
        /// According to its description, this many seconds are taken off the replay start time:
        /// with the default of 15, an event at second 100 starts playback at second 85.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 15, Description = "Кол-во секунд, на которое смещается время начала экстренного воспроизведения", IsRequired = true)]
        UrgentReplayRecordTimeDelta,
        [BehaviourParamsAttribute(DefaultValue = 100, Description = "Размер иконки устройства на плане", IsRequired = true)]
        MapDeviceScaleFactor,
        [BehaviourParamsAttribute(DefaultValue = "Aqua", Description = "Цвет иконки устройства на плане", IsRequired = true)]
        MapDeviceColor,
        [BehaviourParamsAttribute(DefaultValue = 1, Description = "Толщина рамки стробов детекции в видеоокне", IsRequired = true)]
        VideoControlStrobeThickness,
        [BehaviourParamsAttribute(DefaultValue = 100, Description = "Прозрачность стробов детекции в видеоокне (в процентах)", IsRequired = true)]
        VideoControlStrobeTransparency,
        [BehaviourParamsAttribute(DefaultValue = 16)]
        MetadataStrobeMinSize,
        [BehaviourParamsAttribute(DefaultValue = 0, Description = "Включаем новый алгоритм прореживания метаданных", IsRequired = true)]
        MetadataStrobeThinOutAlgo,
        /// <summary>
        /// This depth is a count of 1024 items, and the next member is a separate depth in hours,
        /// where 168 is 7 × 24. The two defaults are independent, and neither is derived from the
        /// other.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 1024, Description = "Глубина хранения детектированных людей в штуках для детектирования/распознавания", IsRequired = true)]
        PersonsInternalStorageDeepOnes,
        [BehaviourParamsAttribute(DefaultValue = 168, Description = "Глубина хранения детектированных людей в часах для детектирования/распознавания", IsRequired = true)]
        PersonsInternalStorageDeepHours,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        DetectorXSize,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        DetectorYSize,
        [BehaviourParamsAttribute(DefaultValue = false)]
        DOPShowOrangeStrobes,
        [BehaviourParamsAttribute(DefaultValue = false)]
        IgnoreJalsaNor8Run,
        [BehaviourParamsAttribute(DefaultValue = 125)]
        Intrepid2TimeoutAnswer,
        [BehaviourParamsAttribute(DefaultValue = 3)]
        Intrepid2RepeatNumber,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        Intrepid2EmulationMode,
        [BehaviourParamsAttribute(DefaultValue = 1)]
        Intrepid2FinderRoundNumber,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        Intrepid2FinderAddressMin,
        /// <summary>
        /// The Min and Max defaults are 0 and 239. Nothing here keeps Min at or below Max when
        /// either value is changed.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 239)]
        Intrepid2FinderAddressMax,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        TrezorFinderEmulator,
        [BehaviourParamsAttribute(DefaultValue = 200)]
        TrezorTimeoutAnswer,
        [BehaviourParamsAttribute(DefaultValue = 3)]
        TrezorRepeatNumber,
        [BehaviourParamsAttribute(DefaultValue = 2)]
        TrezorSearchRepeatNumber,
        [BehaviourParamsAttribute(DefaultValue = 10)]
        TrezorReconnectInterval,
        /// <summary>
        /// This is the same kind of seconds offset as UrgentReplayRecordTimeDelta but with a
        /// shorter default: an event at second 100 starts playback at second 98.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 2, Description = "Кол-во секунд, на которое смещается время начала воспроизведения записи в видеоокне при D&D POS-события из Журнала Терминальных Операций (ЖТО).", IsRequired = true)]
        UrgentReplayPosRecordTimeDelta,
        [BehaviourParamsAttribute(DefaultValue = false)]
        DisableNeuroNet,
        [BehaviourParamsAttribute(DefaultValue = false)]
        UseCustomFont,
        [BehaviourParamsAttribute(DefaultValue = "Segoe UI")]
        CustomFontFamily,
        [BehaviourParamsAttribute(DefaultValue = 13)]
        CustomFontSize,
        [BehaviourParamsAttribute(DefaultValue = 44111, Description = "Порт для получения данных от Интеграционных плат и Daldenor IP Audio Server", IsRequired = true)]
        VizitListenPort,
        [BehaviourParamsAttribute(DefaultValue = 10000)]
        VizitPingPeriod,
        [BehaviourParamsAttribute(DefaultValue = 5000)]
        VizitWaitOpenSessionPeriod,
        [BehaviourParamsAttribute(DefaultValue = 6)]
        VizitMaxPingLost,
        [BehaviourParamsAttribute(DefaultValue = false)]
        DisableBitmapCache,
        /// <summary>
        /// Both colour settings are stored as string names, as MapDeviceColor is, so a reader that
        /// needs a colour value has to convert the name itself.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = "Red")]
        FaceDetected,
        [BehaviourParamsAttribute(DefaultValue = "Green")]
        FaceRecognized,
        /// <summary>
        /// SimilarityThreshold and the two members after it are ints, while
        /// DetectionFilterThreshold and NeuroNetThreshold further down are floats, so a reader must
        /// not assume one numeric type across threshold settings.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 90)]
        SimilarityThreshold,
        [BehaviourParamsAttribute(DefaultValue = 80)]
        HashMinimumPrecision,
        [BehaviourParamsAttribute(DefaultValue = 80)]
        BestFaceEnoughQuality,
        [BehaviourParamsAttribute(DefaultValue = 2000)]
        TrackEnoughTime,
        /// <summary>
        /// 1.5f is a float literal, so this default is boxed as Single. Unboxing it directly as
        /// double or int throws InvalidCastException, and the same applies to the other f-suffixed
        /// defaults in this enum.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 1.5f, Description = "Относительный размер рамки сохраненного лица (коэффициент масштабирования рамки сохраняемого изображения относительно рамки найденного на кадре)", IsRequired = true)]
        RelativeFrameSize,
        [BehaviourParamsAttribute(DefaultValue = 2000)]
        MaxLostFaceTime,
        [BehaviourParamsAttribute(DefaultValue = 1.5f)]
        BestFaceScale,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Использовать ли фильтр для отсеивания ложных обнаружений при распознавании лиц", IsRequired = true)]
        DetectionFilterState,
        /// <summary>
        /// 0.8f is a float and not a double, so converting it needs an explicit cast after unboxing
        /// as float.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 0.8f, Description = "Точность фильтра для отсеивания ложных обнаружений при распознавании лиц", IsRequired = true)]
        DetectionFilterThreshold,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        LeftFramePercentageIndent,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        TopFramePercentageIndent,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        RightFramePercentageIndent,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        BottomFramePercentageIndent,
        [BehaviourParamsAttribute(DefaultValue = 30)]
        MaxPitchAngle,
        [BehaviourParamsAttribute(DefaultValue = 20)]
        MaxRollAngle,
        [BehaviourParamsAttribute(DefaultValue = 45)]
        MaxYawAngle,
        [BehaviourParamsAttribute(DefaultValue = false)]
        IsCarNumberImageOnDetailFreeHeight,
        /// <summary>
        /// This period default is the float 4.0f, unlike most interval settings in this enum, which
        /// are ints.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 4.0f)]
        HikvisionClockSyncPeriod,
        [BehaviourParamsAttribute(DefaultValue = 60)]
        OrionReadConfigurationTimeout,
        [BehaviourParamsAttribute(DefaultValue = 600)]
        OrionRefreshTablesTimeout,
        [BehaviourParamsAttribute(DefaultValue = 0.2f)]
        NeuroNetThreshold,
        [BehaviourParamsAttribute(DefaultValue = 2)]
        InterProcSlots,
        [BehaviourParamsAttribute(DefaultValue = 4, Description = "Размер буфера межпроцессного транспорта в мегабайтах", IsRequired = true)]
        InterProcBufferSize,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Точные границы зон нейродетектора", IsRequired = true)]
        IsExactBoundNeroDetectorZone,
        [BehaviourParamsAttribute(DefaultValue = true, Description = "Мгновенное перемещение видеоокон на графическом плане при перемещении графического плана", IsRequired = true)]
        IsMapVideoMoving,
        /// <summary>
        /// This is another float default, 1.0f, which has to be unboxed as float before it can be
        /// widened.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 1.0f)]
        SocialDistanceFactor,
        [BehaviourParamsAttribute(DefaultValue = 800)]
        ThermoDataLag,
        [BehaviourParamsAttribute(DefaultValue = false)]
        DisableConfigurationValidation,
        [BehaviourParamsAttribute(DefaultValue = 256)]
        MaxSyncBlockSizeKb,
        [BehaviourParamsAttribute(DefaultValue = 4)]
        BlocksPortionSize,
        [BehaviourParamsAttribute(DefaultValue = 10)]
        DelayBetweenPortionsMs,
        [BehaviourParamsAttribute(DefaultValue = false)]
        OrionIgnoreRefreshTablesTimeout,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        OrionReadConfigurationAndRefreshTablesForbiddenTime,
        /// <summary>
        /// This member and RestApiServiceThumbprint have identical default strings, but they are
        /// separate settings, and each one is read and overridden on its own.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = "681895744deb7b776f4ff81d87a1bfc487920722")]
        ETCRestServiceThumbprint,
        [BehaviourParamsAttribute(DefaultValue = "681895744deb7b776f4ff81d87a1bfc487920722")]
        RestApiServiceThumbprint,
        [BehaviourParamsAttribute(DefaultValue = true)]
        DeploySupervisorAsWindowsService,
        [BehaviourParamsAttribute(DefaultValue = 0)]
        PTZAutoReleaseTimeout,
        /// <summary>
        /// This default is the float 5.0f and not an int, so a reader that expects whole seconds
        /// must convert it explicitly.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 5.0f)]
        OrionLockOpenTime,
        [BehaviourParamsAttribute(DefaultValue = false)]
        OrionDenyReadConfiguration,
        [BehaviourParamsAttribute(DefaultValue = 20)]
        QuestLoadReadEventsLimitation,
        [BehaviourParamsAttribute(DefaultValue = 4, Description = "Размер шрифта при экспорте с пережатием (в процентах от высоты кадра)", IsRequired = true)]
        ExportFontSize,
        [BehaviourParamsAttribute(DefaultValue = null)]
        ArchiveFolder,
        /// <summary>
        /// These server identity entries set Description to an empty string and leave IsRequired
        /// unset. ECHDServerPtzStatus is the only one in the group with a non-empty default text.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = "", Description = "")]
        ECHDServerFirmwareVersion,
        [BehaviourParamsAttribute(DefaultValue = "", Description = "")]
        ECHDServerVendorName,
        [BehaviourParamsAttribute(DefaultValue = "", Description = "")]
        ECHDServerModelName,
        [BehaviourParamsAttribute(DefaultValue = "", Description = "")]
        ECHDServerSerialNumber,
        [BehaviourParamsAttribute(DefaultValue = "not supported", Description = "")]
        ECHDServerPtzStatus,
        [BehaviourParamsAttribute(DefaultValue = 50, Description = "")]
        ZKTecoCommandsPacketSize,
        [BehaviourParamsAttribute(DefaultValue = 1, Description = "")]
        ZKTecoBigCommandsPacketSize,
        /// <summary>
        /// 128 * 1024 is a constant expression, folded at compile time to 131072, so the attribute
        /// stores a plain int.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = 128 * 1024, Description = "")]
        ZKTecoProtocolMaxMessageSize,
        /// <summary>
        /// Several other path-like settings in this enum default to null, but this one has a fixed
        /// string default.
        /// </summary>
        [BehaviourParamsAttribute(DefaultValue = "/winedirs/winedotnet")]
        WinePathPrefix,
        /// <summary>
        /// CloseEnd is the only member here without an attribute, so an attribute lookup on it
        /// finds none. Because it comes last, its integer value equals the number of members
        /// declared above it.
        /// </summary>
        CloseEnd
    }
}
