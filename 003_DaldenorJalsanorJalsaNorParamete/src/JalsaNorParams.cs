/*
 * Exposes application settings as static typed properties over two stores that live for the whole
 * process. A file-backed store holds a behaviour section and a debug section. A registry-backed
 * store is used only for the execution path and the page file path. Most getters fetch a raw
 * string keyed by an enum member's name and parse it; if the value is missing or unparseable, they
 * fall back to the DefaultValue of the BehaviourParamsAttribute on that member. Setters hand the
 * value straight to the matching store under the same key, UpdateFileStore asks the file store to
 * load its file again, and UpdateBehaviourParameter writes defaults for required parameters that
 * are absent.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Daldenor.Jalsanor.JalsaNorParameters
{

    public static class JalsaNorParams
    {
        /// <summary>
        /// Created once when the class is first used and shared by every caller; within this class
        /// only JalsaNorExecutionPath and the PageFilePath setter touch it.
        /// </summary>
        private static readonly ParamsFromRegistry RegistryStore = new ParamsFromRegistry();
        /// <summary>
        /// Shared instance behind every other property: behaviour values go through GetParameter,
        /// SetParameter and UpdateParameter, while debug and custom values go through
        /// GetDebugParameter and SetDebugParameter.
        /// </summary>
        private static readonly ParamsFromFile FileStore = new ParamsFromFile();

        public static void UpdateFileStore()
        {
            // No getter in this class calls LoadFile, so a caller that needs values re-read after
            // the file changes must call this first.
            FileStore.LoadFile();
        }

        public static bool StartCoreAsUser
        {
            // The key is the enum member name from ToString, here "StartCoreAsUser". The getter
            // parses with bool.TryParse, so a stored "1" or "yes" counts as unparseable and the
            // attribute default is used. Most properties below repeat this get/set shape.
            get { return GetBehaviourBoolParameter(BehaviourParams.StartCoreAsUser); }
            set { FileStore.SetParameter(BehaviourParams.StartCoreAsUser.ToString(), value);}
        }

        public static int PtzSpeed
        {
            get { return GetBehaviourIntParameter(BehaviourParams.PTZSpeed); }
            // The key comes from BehaviourParams.PTZSpeed, so it is "PTZSpeed" and not the
            // property name; getter and setter use the same member, so they stay matched.
            set { FileStore.SetParameter(BehaviourParams.PTZSpeed.ToString(), value); }
        }

        /// <summary>
        /// Stored as text and parsed case-insensitively by CoreAutoStart; GetBehaviourBoolParameter
        /// also accepts a default of this type and maps only True to true.
        /// </summary>
        public enum CoreAutoStartValues
        {
            True,
            False,
            Install
        }

        public static CoreAutoStartValues CoreAutoStart
        {
            get
            {
                // Read as a raw string instead of through a typed helper because the value has
                // three states, not two.
                string value = FileStore.GetParameter(BehaviourParams.CoreAutoStart.ToString());
                CoreAutoStartValues coreAutoStartValues = CoreAutoStartValues.False;
                // With ignoreCase set, "install" or "TRUE" both parse. Numeric text also parses,
                // so a stored "2" yields Install. A null value from the store makes TryParse
                // return false, which leads to the attribute default.
                if (!System.Enum.TryParse(value, true, out coreAutoStartValues))
                {
                    var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, BehaviourParams>(BehaviourParams.CoreAutoStart);
                    if (param != null)
                    {
                        // The unboxing cast needs DefaultValue to be a boxed CoreAutoStartValues;
                        // any other type throws InvalidCastException, which this getter does not
                        // catch.
                        coreAutoStartValues = (CoreAutoStartValues) param.DefaultValue;
                    }
                }

                return coreAutoStartValues;
            }
            set
            {
                // The enum value itself is passed, so whether it is written as a name or a number
                // depends on SetParameter; Enum.TryParse in the getter accepts both forms.
                FileStore.SetParameter(BehaviourParams.CoreAutoStart.ToString(), value);
            }
        }

        /// <summary>
        /// Calls InitCultures on the file store through the IInitCulture interface, passing the
        /// callback unchanged; this class does no culture work of its own.
        /// </summary>
        public static void InitCultures(System.Action<string> action)
        {
            ((IInitCulture)FileStore).InitCultures(action);
        }

        public static string JalsaNorExecutionPath
        {
            get
            {
                // A null or empty registry value falls back to
                // AppDomain.CurrentDomain.BaseDirectory, the directory the application was loaded
                // from.
                var path = RegistryStore.JalsaNorExecutionPath;

                return string.IsNullOrEmpty(path) ?
                System.AppDomain.CurrentDomain.BaseDirectory
                : path;
            }
            // The setter writes only to the registry store, so the file store is never consulted
            // for this value.
            set { RegistryStore.JalsaNorExecutionPath = value; }
        }

        public static string Language
        {
            // Uses GetBehaviourStringParameter, which replaces only a null value with the default;
            // an empty stored string is returned as is.
            get { return GetBehaviourStringParameter(BehaviourParams.Language); }
            set { FileStore.SetParameter(BehaviourParams.Language.ToString(), value); }
        }

        public static System.Globalization.CultureInfo Culture
        {
            // Built anew on every read from Language. A neutral name such as "en" becomes a
            // specific culture such as "en-US", and an empty string gives the invariant culture. A
            // null name throws ArgumentNullException, and an unknown name throws
            // CultureNotFoundException.
            get { return System.Globalization.CultureInfo.CreateSpecificCulture(Language); }
        }

        public static bool AllowRemoteOrionHost
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.AllowRemoteOrionHost); }
            set { FileStore.SetParameter(BehaviourParams.AllowRemoteOrionHost.ToString(), value); }
        }

        public static int MaxIpCamerasPerProcess
        {
            get { return GetBehaviourIntParameter(BehaviourParams.MaxIpCamerasPerProcess); }
            set { FileStore.SetParameter(BehaviourParams.MaxIpCamerasPerProcess.ToString(), value); }
        }

        public static int MaxIpServerPerProcess
        {
            // Getter and setter both use the MaxIpServersPerProcess member, so the stored key is
            // "MaxIpServersPerProcess" even though the property name is singular.
            get { return GetBehaviourIntParameter(BehaviourParams.MaxIpServersPerProcess); }
            set { FileStore.SetParameter(BehaviourParams.MaxIpServersPerProcess.ToString(), value); }
        }

        public static bool UseLocalTimeForIncomeFrame
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.UseLocalTimeForIncomeFrame); }
            set { FileStore.SetParameter(BehaviourParams.UseLocalTimeForIncomeFrame.ToString(), value); }
        }

        public static bool UseHardwareVideoDecoder {
            get { return GetBehaviourBoolParameter (BehaviourParams.UseHardwareVideoDecoder);}
            set { FileStore.SetParameter (BehaviourParams.UseHardwareVideoDecoder.ToString(), value);}
        }

        public static int CrashDumpCount
        {
            get { return GetBehaviourIntParameter(BehaviourParams.CrashDumpCount); }
            set { FileStore.SetParameter(BehaviourParams.CrashDumpCount.ToString(), value); }
        }

        public static int MaxLogFolderSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.MaxLogFolderSize); }
            set { FileStore.SetParameter(BehaviourParams.MaxLogFolderSize.ToString(), value); }
        }

        public static int MaxFPSValue
        {
            get { return GetBehaviourIntParameter(BehaviourParams.MaxFPSValue); }
            set { FileStore.SetParameter(BehaviourParams.MaxFPSValue.ToString(), value); }
        }

        public static int MaxFPSTranslationValue
        {
            get { return GetBehaviourIntParameter(BehaviourParams.MaxFPSTranslationValue); }
            set { FileStore.SetParameter(BehaviourParams.MaxFPSTranslationValue.ToString(), value); }
        }

        public static int MaxFPSTranslationFullScreenValue
        {
            get { return GetBehaviourIntParameter(BehaviourParams.MaxFPSTranslationFullScreenValue); }
            set { FileStore.SetParameter(BehaviourParams.MaxFPSTranslationFullScreenValue.ToString(), value); }
        }

        public static int DefaultFPSValue
        {
            get { return GetBehaviourIntParameter(BehaviourParams.DefaultFPSValue); }
            set { FileStore.SetParameter(BehaviourParams.DefaultFPSValue.ToString(), value); }
        }

        public static int CrashDumpCountLimited
        {
            get { return GetBehaviourIntParameter(BehaviourParams.CrashDumpCountLimited); }
            set { FileStore.SetParameter(BehaviourParams.CrashDumpCountLimited.ToString(), value); }
        }

        /// <summary>
        /// This value and the following ones up to IsExactBoundNeroDetectorZone have only getters;
        /// within this class they can be written only through SetBehaviourParameter.
        /// </summary>
        public static int TcpSendBufferSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.TcpSendBufferSize); }
        }

        public static int TcpReceiveBufferSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.TcpReceiveBufferSize); }
        }

        public static int TcpSocketDelay
        {
            get { return GetBehaviourIntParameter(BehaviourParams.TcpSocketDelay); }
        }

        public static int InterProcSlots
        {
            get { return GetBehaviourIntParameter(BehaviourParams.InterProcSlots); }
        }

        public static long InterProcBufferSize
        {
            // Parsed by the int helper and then widened to long, so the value is limited to the
            // int range. A stored "3000000000" fails int.TryParse and returns the attribute
            // default, which must itself be a boxed int.
            get { return GetBehaviourIntParameter(BehaviourParams.InterProcBufferSize); }
        }

        public static bool IsExactBoundNeroDetectorZone
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.IsExactBoundNeroDetectorZone); }
        }

        /// <summary>
        /// String parameters like this are returned without trimming or validation; only a missing
        /// (null) value is replaced by the default.
        /// </summary>
        public static string SqlServerName
        {
            get { return GetBehaviourStringParameter(BehaviourParams.SqlServerName); }
            set { FileStore.SetParameter(BehaviourParams.SqlServerName.ToString(), value); }
        }

        public static int SqlPort
        {
            get { return GetBehaviourIntParameter(BehaviourParams.SqlPort); }
            set { FileStore.SetParameter(BehaviourParams.SqlPort.ToString(), value); }
        }


        public static string SqlPassCode
        {
            get { return GetBehaviourStringParameter(BehaviourParams.SqlPassCode); }
            set { FileStore.SetParameter(BehaviourParams.SqlPassCode.ToString(), value); }
        }

        public static string SuperAdminSqlPassword
        {
            get { return GetBehaviourStringParameter(BehaviourParams.SuperAdminSqlPassword); }
            // Assignments compile but are discarded, so the getter keeps returning what the file
            // store or the attribute default holds.
            set
            {
                //значение переопределять не позволительно
            }
        }

        public static string SuperAdminSqlLogin
        {
            get { return GetBehaviourStringParameter(BehaviourParams.SuperAdminSqlLogin); }
            // As with SuperAdminSqlPassword, an assignment has no effect on what the getter
            // returns.
            set
            {
                //значение переопределять не позволительно
            }
        }

        public static string PageFilePath
        {
            get { return GetBehaviourStringParameter(BehaviourParams.PageFilePath); }
            set
            {
                // The folder is written to the file store first. The full page file path is then
                // built from the new folder and the current PageFileName and written to the
                // registry; on Windows, "D:\Pages" and "swap.bin" give "D:\Pages\swap.bin".
                FileStore.SetParameter(BehaviourParams.PageFilePath.ToString(), value);
                // PageFileName is read at this moment, so PageFileName must be set before
                // PageFilePath for the registry path to match. A null folder or name makes
                // Path.Combine throw ArgumentNullException after the file store has already been
                // written.
                RegistryStore.SetParameter(BehaviourParams.PageFilePath.ToString(), Path.Combine(value, PageFileName));
            }
        }

        public static string PageFileName
        {
            get { return GetBehaviourStringParameter(BehaviourParams.PageFileName); }
            // This setter does not touch the registry, so the full path stored there keeps the old
            // name until PageFilePath is set again.
            set { FileStore.SetParameter(BehaviourParams.PageFileName.ToString(), value); }
        }

        public static int PageFileSizeMb
        {
            get { return GetBehaviourIntParameter(BehaviourParams.PageFileSizeMb); }
            set { FileStore.SetParameter(BehaviourParams.PageFileSizeMb.ToString(), value); }
        }

        public static bool IsVideoSmoothing
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.IsVideoSmoothing); }
            set { FileStore.SetParameter(BehaviourParams.IsVideoSmoothing.ToString(), value); }
        }

        public static bool IsVideoWindowFrameResize
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.IsVideoWindowFrameResize); }
            set { FileStore.SetParameter(BehaviourParams.IsVideoWindowFrameResize.ToString(), value); }
        }

        public static int RefFrameInSec
        {
            get { return GetBehaviourIntParameter(BehaviourParams.RefFrameInSec); }
            set { FileStore.SetParameter(BehaviourParams.RefFrameInSec.ToString(), value); }
        }

        public static int MapDeviceScaleFactor
        {
            get { return GetBehaviourIntParameter(BehaviourParams.MapDeviceScaleFactor); }
            set { FileStore.SetParameter(BehaviourParams.MapDeviceScaleFactor.ToString(), value); }
        }
        public static string MapDeviceColor
        {
            // The colour is returned as stored text; no parsing or format check happens here.
            get { return GetBehaviourStringParameter(BehaviourParams.MapDeviceColor); }
            set { FileStore.SetParameter(BehaviourParams.MapDeviceColor.ToString(), value); }
        }

        public static int UrgentReplayPosRecordTimeDelta
        {
            get { return GetBehaviourIntParameter(BehaviourParams.UrgentReplayPosRecordTimeDelta); }
            set { FileStore.SetParameter(BehaviourParams.UrgentReplayPosRecordTimeDelta.ToString(), value); }
        }

        public static int UrgentReplayRecordTimeDelta
        {
            get { return GetBehaviourIntParameter(BehaviourParams.UrgentReplayRecordTimeDelta); }
            set { FileStore.SetParameter(BehaviourParams.UrgentReplayRecordTimeDelta.ToString(), value); }
        }

        public static bool UseCustomFont
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.UseCustomFont); }
            set { FileStore.SetParameter(BehaviourParams.UseCustomFont.ToString(), value); }
        }

        public static string CustomFontFamily
        {
            get { return GetBehaviourStringParameter(BehaviourParams.CustomFontFamily); }
            set { FileStore.SetParameter(BehaviourParams.CustomFontFamily.ToString(), value); }
        }

        public static int CustomFontSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.CustomFontSize); }
            set { FileStore.SetParameter(BehaviourParams.CustomFontSize.ToString(), value); }
        }

        public static int VizitListenPort
        {
            get { return GetBehaviourIntParameter(BehaviourParams.VizitListenPort); }
            set { FileStore.SetParameter(BehaviourParams.VizitListenPort.ToString(), value); }
        }

        public static int VizitPingPeriod
        {
            get { return GetBehaviourIntParameter(BehaviourParams.VizitPingPeriod); }
            set { FileStore.SetParameter(BehaviourParams.VizitPingPeriod.ToString(), value); }
        }
        public static int VizitWaitOpenSessionPeriod
        {
            get { return GetBehaviourIntParameter(BehaviourParams.VizitWaitOpenSessionPeriod); }
            set { FileStore.SetParameter(BehaviourParams.VizitWaitOpenSessionPeriod.ToString(), value); }
        }
        public static int VizitMaxPingLost
        {
            get { return GetBehaviourIntParameter(BehaviourParams.VizitMaxPingLost); }
            set { FileStore.SetParameter(BehaviourParams.VizitMaxPingLost.ToString(), value); }
        }

        public static bool DisableBitmapCache
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.DisableBitmapCache); }
            set { FileStore.SetParameter(BehaviourParams.DisableBitmapCache.ToString(), value); }
        }

        public static bool IsCarNumberImageOnDetailFreeHeight
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.IsCarNumberImageOnDetailFreeHeight); }
            set { FileStore.SetParameter(BehaviourParams.IsCarNumberImageOnDetailFreeHeight.ToString(), value); }
        }

        /// <summary>
        /// Период синхронизации часов системы и часов дочерней для нее Hikvision системы
        /// </summary>
        public static float HikvisionClockSyncPeriod
        {
            // Parsed with the invariant culture, so "2.5" gives 2.5 whatever the system locale;
            // the attribute default must be a boxed float.
            get { return GetBehaviourFloatParameter(BehaviourParams.HikvisionClockSyncPeriod); }
            set { FileStore.SetParameter(BehaviourParams.HikvisionClockSyncPeriod.ToString(), value); }
        }

        public static int OrionReadConfigurationTimeout
        {
            get { return GetBehaviourIntParameter(BehaviourParams.OrionReadConfigurationTimeout); }
            set { FileStore.SetParameter(BehaviourParams.OrionReadConfigurationTimeout.ToString(), value); }
        }

        public static int OrionRefreshTablesTimeout
        {
            get { return GetBehaviourIntParameter(BehaviourParams.OrionRefreshTablesTimeout); }
            set { FileStore.SetParameter(BehaviourParams.OrionRefreshTablesTimeout.ToString(), value); }
        }

        public static bool OrionIgnoreRefreshTablesTimeout
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.OrionIgnoreRefreshTablesTimeout); }
            set { FileStore.SetParameter(BehaviourParams.OrionIgnoreRefreshTablesTimeout.ToString(), value); }
        }

        public static int OrionReadConfigurationAndRefreshTablesForbiddenTime
        {
            get { return GetBehaviourIntParameter(BehaviourParams.OrionReadConfigurationAndRefreshTablesForbiddenTime); }
            set { FileStore.SetParameter(BehaviourParams.OrionReadConfigurationAndRefreshTablesForbiddenTime.ToString(), value); }
        }

        public static bool OrionDenyReadConfiguration
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.OrionDenyReadConfiguration); }
            set { FileStore.SetParameter(BehaviourParams.OrionDenyReadConfiguration.ToString(), value); }
        }

        public static int VideoControlStrobeThickness
        {
            get { return GetBehaviourIntParameter(BehaviourParams.VideoControlStrobeThickness); }
            set { FileStore.SetParameter(BehaviourParams.VideoControlStrobeThickness.ToString(), value); }
        }

        public static int VideoControlStrobeTransparency
        {
            get { return GetBehaviourIntParameter(BehaviourParams.VideoControlStrobeTransparency); }
            set { FileStore.SetParameter(BehaviourParams.VideoControlStrobeTransparency.ToString(), value); }
        }

        public static float NeuroNetThreshold
        {
            // The same float parsing applies here. With NumberStyles.Any the comma is a thousands
            // separator, so "0,75" is read as 75, not 0.75.
            get { return GetBehaviourFloatParameter(BehaviourParams.NeuroNetThreshold); }
            set { FileStore.SetParameter(BehaviourParams.NeuroNetThreshold.ToString(), value); }
        }

        public static int ThermoDataLag
        {
            get { return GetBehaviourIntParameter(BehaviourParams.ThermoDataLag); }
            set { FileStore.SetParameter(BehaviourParams.ThermoDataLag.ToString(), value); }
        }

        public static bool DisableConfigurationValidation
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.DisableConfigurationValidation); }
            set { FileStore.SetParameter(BehaviourParams.DisableConfigurationValidation.ToString(), value); }
        }

        /// <summary>
        /// Like the other string parameters, no path normalization happens here; the text is
        /// returned as stored.
        /// </summary>
        public static string ArchiveFolder
        {
            get { return GetBehaviourStringParameter(BehaviourParams.ArchiveFolder); }
            set { FileStore.SetParameter(BehaviourParams.ArchiveFolder.ToString(), value); }
        }

        public static string ECHDServerFirmwareVersion
        {
            get { return GetBehaviourStringParameter(BehaviourParams.ECHDServerFirmwareVersion); }
            set { FileStore.SetParameter(BehaviourParams.ECHDServerFirmwareVersion.ToString(), value); }
        }

        public static string ECHDServerVendorName
        {
            get { return GetBehaviourStringParameter(BehaviourParams.ECHDServerVendorName); }
            set { FileStore.SetParameter(BehaviourParams.ECHDServerVendorName.ToString(), value); }
        }

        public static string ECHDServerModelName
        {
            get { return GetBehaviourStringParameter(BehaviourParams.ECHDServerModelName); }
            set { FileStore.SetParameter(BehaviourParams.ECHDServerModelName.ToString(), value); }
        }

        public static string ECHDServerSerialNumber
        {
            get { return GetBehaviourStringParameter(BehaviourParams.ECHDServerSerialNumber); }
            set { FileStore.SetParameter(BehaviourParams.ECHDServerSerialNumber.ToString(), value); }
        }

        public static string ECHDServerPtzStatus {
            get { return GetBehaviourStringParameter(BehaviourParams.ECHDServerPtzStatus);}
            set { FileStore.SetParameter(BehaviourParams.ECHDServerPtzStatus.ToString(), value);}
        }

        public static string WinePathPrefix
        {
            get { return GetBehaviourStringParameter(BehaviourParams.WinePathPrefix); }
            set { FileStore.SetParameter(BehaviourParams.WinePathPrefix.ToString(), value); }
        }

        public static int PTZAutoReleaseTimeout
        {
            get { return GetBehaviourIntParameter(BehaviourParams.PTZAutoReleaseTimeout); }
            set { FileStore.SetParameter(BehaviourParams.PTZAutoReleaseTimeout.ToString(), value); }
        }

        public static float OrionLockOpenTime
        {
            get { return GetBehaviourFloatParameter(BehaviourParams.OrionLockOpenTime); }
            set { FileStore.SetParameter(BehaviourParams.OrionLockOpenTime.ToString(), value); }
        }
        
        public static int ExportFontSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.ExportFontSize); }
            set { FileStore.SetParameter(BehaviourParams.ExportFontSize.ToString(), value); }
        }
        #region Функции

        public static bool GetBehaviourBoolParameter(BehaviourParams parameter)
        {
            // Starts false so that a failed parse with no attribute, or any exception below,
            // returns false.
            bool result = false;
            try
            {
                // The store lookup sits inside the try, so an exception from the store is also
                // logged and turned into false.
                var behaviourParamValueStr = FileStore.GetParameter(parameter.ToString());

                // bool.TryParse accepts "true" or "false" in any case, with surrounding
                // whitespace. Anything else, such as "1", goes to the attribute default.
                if (string.IsNullOrEmpty(behaviourParamValueStr)
                    || !bool.TryParse(behaviourParamValueStr, out result))
                {
                    // A member without the attribute keeps the false set above.
                    var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, BehaviourParams>(parameter);
                    if (param != null)
                    {
                        if (param.DefaultValue is string)
                        {
                            // Convert.ToBoolean accepts the same words as bool.TryParse and throws
                            // FormatException on anything else; the catch below then returns
                            // false.
                            result = System.Convert.ToBoolean((string)param.DefaultValue);
                        }
                        else if (param.DefaultValue is CoreAutoStartValues)
                        {
                            // A CoreAutoStartValues default counts as true only for True; False
                            // and Install both give false.
                            result = ((CoreAutoStartValues)param.DefaultValue) == CoreAutoStartValues.True;
                        }
                        else
                        {
                            // Any other default must be a boxed bool. An int default throws
                            // InvalidCastException and a null default throws
                            // NullReferenceException; the catch returns false in both cases.
                            result = (bool)param.DefaultValue;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are only written to the Trace listeners and not rethrown. Among the
                // behaviour helpers, this is the only one that catches.
                Trace.WriteLine(string.Format("Tool: GetBehaviourBoolParameter: все идет не так как надо! {0}", ex.Message));
            }

            return result;
        }

        public static float GetBehaviourFloatParameter(BehaviourParams parameter)
        {
            // Unlike the bool helper there is no try block here, so an exception from the store or
            // from the default cast reaches the caller.
            var behaviourParamValueStr = FileStore.GetParameter(parameter.ToString());
            float result = 0;

            if (string.IsNullOrEmpty(behaviourParamValueStr)
                || !float.TryParse(behaviourParamValueStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, BehaviourParams>(parameter);
                if (param != null)
                {
                    // Unboxing needs a boxed float; a boxed double or int default throws
                    // InvalidCastException. If the member has no attribute, the result stays 0.
                    result = (float)param.DefaultValue;
                }
            }

            return result;
        }

        public static int GetBehaviourIntParameter(BehaviourParams parameter)
        {
            var behaviourParamValueStr = FileStore.GetParameter(parameter.ToString());
            int result = 0;

            if (string.IsNullOrEmpty(behaviourParamValueStr)
                || !int.TryParse(behaviourParamValueStr, out result))
            {
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, BehaviourParams>(parameter);
                if (param != null)
                {
                    // The default must be a boxed int, and the exception from a mismatched type is
                    // not caught; a member without the attribute returns 0.
                    result = (int)param.DefaultValue;
                }
            }

            return result;
        }

        public static string GetBehaviourStringParameter(BehaviourParams parameter)
        {
            var behaviourParamValueStr = FileStore.GetParameter(parameter.ToString());

            // Only null triggers the default, so a blank entry in the store overrides the default
            // with an empty string.
            if (behaviourParamValueStr == null)
            {
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, BehaviourParams>(parameter);
                if (param != null)
                {
                    // A non-string default throws InvalidCastException here; a null default is
                    // returned as null.
                    behaviourParamValueStr = (string)param.DefaultValue;
                }
            }
            
            return behaviourParamValueStr;
        }

        public static void UpdateBehaviourParameter(BehaviourParams parameter)
        {
            var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, BehaviourParams>(parameter);
            // Only members whose attribute has IsRequired set are touched; for a member without
            // the attribute, the null-conditional yields null and ?? turns it into false.
            if (param?.IsRequired ?? false)
            {
                var behaviourParamValueStr = FileStore.GetParameter(parameter.ToString());
                // The default is written only when the key is absent (null) and a default exists;
                // an empty or unparseable existing value is left alone.
                if (behaviourParamValueStr == null && param.DefaultValue != null)
                {
                    // Unlike the property setters, this uses UpdateParameter and also passes the
                    // attribute's Description.
                    FileStore.UpdateParameter(parameter.ToString(), param.DefaultValue, param.Description);
                }
            }
        }

        public static void SetBehaviourParameter(BehaviourParams parameter, object value)
        {
                // Generic counterpart of the property setters, keyed by the enum name. No check is
                // made against the type of the attribute default, so a value whose stored text the
                // typed getter cannot parse reads back as the default.
                FileStore.SetParameter(parameter.ToString(), value);
        }
        #endregion
        public static bool IsMapVideoMoving
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.IsMapVideoMoving); }
            set { FileStore.SetParameter(BehaviourParams.IsMapVideoMoving.ToString(), value); }
        }

        public static float SocialDistanceFactor
        {
            get { return GetBehaviourFloatParameter(BehaviourParams.SocialDistanceFactor); }
            set { FileStore.SetParameter(BehaviourParams.SocialDistanceFactor.ToString(), value); }
        }

        public static int QuestLoadReadEventsLimitation
        {
            get { return GetBehaviourIntParameter(BehaviourParams.QuestLoadReadEventsLimitation); }
            set { FileStore.SetParameter(BehaviourParams.QuestLoadReadEventsLimitation.ToString(), value); }
        }
        #region ZkTeco

        public static int ZKTecoCommandsPacketSize
        {
            // The ZKTeco sizes are read with int.TryParse in the current culture, so "4 096" or
            // "4k" falls back to the attribute default.
            get { return GetBehaviourIntParameter(BehaviourParams.ZKTecoCommandsPacketSize); }
            set { FileStore.SetParameter(BehaviourParams.ZKTecoCommandsPacketSize.ToString(), value); }
        }

        public static int ZKTecoBigCommandsPacketSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.ZKTecoBigCommandsPacketSize); }
            set { FileStore.SetParameter(BehaviourParams.ZKTecoBigCommandsPacketSize.ToString(), value); }
        }

        public static int ZKTecoProtocolMaxMessageSize
        {
            get { return GetBehaviourIntParameter(BehaviourParams.ZKTecoProtocolMaxMessageSize); }
            set { FileStore.SetParameter(BehaviourParams.ZKTecoProtocolMaxMessageSize.ToString(), value); }
        }
        #endregion
        public static bool DOPShowOrangeStrobes
        {
            get { return GetBehaviourBoolParameter(BehaviourParams.DOPShowOrangeStrobes); }
            set { FileStore.SetParameter(BehaviourParams.DOPShowOrangeStrobes.ToString(), value); }
        }

        #region Debug
        /* набор параметров для запуска Jalsanor в режиме дебага
         */
        public static IEnumerable<System.Guid> WaitForDebug
        {
            get
            {
                try
                {
                    // Read from the debug section, where the expected text is Guids separated by
                    // '|', or "false" in any case for none.
                    var str = FileStore.GetDebugParameter(DebugParams.WaitForDebug.ToString());
                    // string.Compare with a null value returns non-zero, so a missing value
                    // reaches str.Split and throws NullReferenceException, which the catch turns
                    // into an empty list. ToList forces every Guid to be parsed inside the try; a
                    // lazy Select would throw only later, during enumeration, outside this catch.
                    return string.Compare(str, "false", System.StringComparison.OrdinalIgnoreCase) == 0
                        ? Enumerable.Empty<System.Guid>()
                        : str.Split('|').Select(el => new System.Guid(el)).ToList();
                }
                catch (System.Exception)
                {
                    // One malformed element discards the whole list rather than just that entry;
                    // an empty stored string also ends here, because new Guid("") throws.
                    return new List<System.Guid>();

                }
            }
            set
            {
                // Joined with '|' to match the getter, with each Guid in its default hyphenated
                // form, which new Guid accepts back. An empty sequence stores "", which reads back
                // as an empty list; a null value makes string.Join throw ArgumentNullException.
                FileStore.SetDebugParameter(DebugParams.WaitForDebug.ToString(), string.Join("|", value));
            }
        }

        public static bool IsShowCompressionInfo
        {
            // Debug flags are read from the debug section by GetDebugBoolParameter, whose fallback
            // uses the BehaviourParamsAttribute attached to the DebugParams member.
            get { return GetDebugBoolParameter(DebugParams.ShowCompressionInfo); }
            set { FileStore.SetDebugParameter(DebugParams.ShowCompressionInfo.ToString(), value); }
        }

        public static bool IsNeedTestPing
        {
            get { return GetDebugBoolParameter(DebugParams.IsNeedTestPing); }
            set { FileStore.SetDebugParameter(DebugParams.IsNeedTestPing.ToString(), value); }
        }

        public static bool IsVideoRenderDebug
        {
            get { return GetDebugBoolParameter(DebugParams.IsVideoRenderDebug); }
            set { FileStore.SetDebugParameter(DebugParams.IsVideoRenderDebug.ToString(), value); }
        }

        public static bool IsDisplayDevicesDebug
        {
            get { return GetDebugBoolParameter(DebugParams.IsDisplayDevicesDebug); }
            set { FileStore.SetDebugParameter(DebugParams.IsDisplayDevicesDebug.ToString(), value); }
        }
        
        public static double MaxH264Resolution
        {
            // Read by GetDebugDoubleParameter with the invariant culture, so a dot is the decimal
            // point whatever the system locale.
            get { return GetDebugDoubleParameter(DebugParams.MaxH264Resolution); }
            set { FileStore.SetDebugParameter(DebugParams.MaxH264Resolution.ToString(), value); }
        }

        public static int DispatcherReportPeriod
        {
            get { return GetDebugIntParameter(DebugParams.DispatcherReportPeriod); }
            set { FileStore.SetDebugParameter(DebugParams.DispatcherReportPeriod.ToString(), value); }
        }

        public static bool DispatcherQueryReportCapsEnabled
        {
            get { return GetDebugBoolParameter(DebugParams.DispatcherQueryReportCapsEnabled); }
            set { FileStore.SetDebugParameter(DebugParams.DispatcherQueryReportCapsEnabled.ToString(), value); }
        }

        public static bool DetailedOrionLog
        {
            get { return GetDebugBoolParameter(DebugParams.DetailedOrionLog); }
            set { FileStore.SetDebugParameter(DebugParams.DetailedOrionLog.ToString(), value); }
        }

        public static bool DetailedCreateConfigurationLog
        {
            get { return GetDebugBoolParameter(DebugParams.DetailedCreateConfigurationLog); }
            set { FileStore.SetDebugParameter(DebugParams.DetailedCreateConfigurationLog.ToString(), value); }
        }

        public static bool NetTestPingUtil
        {
            get { return GetDebugBoolParameter(DebugParams.NetTestPingUtil); }
            set { FileStore.SetDebugParameter(DebugParams.NetTestPingUtil.ToString(), value); }
        }

        public static string ExternalSystemEmulatorAddresses
        {
            // Returned as stored text; any splitting into separate addresses happens elsewhere.
            get { return GetDebugStringParameter(DebugParams.ExternalSystemEmulatorAddresses); }
            set { FileStore.SetDebugParameter(DebugParams.ExternalSystemEmulatorAddresses.ToString(), value); }
        }

        public static bool IsExportACSEmployeePhoto
        {
            get { return GetDebugBoolParameter(DebugParams.IsExportACSEmployeePhoto); }
            set { FileStore.SetDebugParameter(DebugParams.IsExportACSEmployeePhoto.ToString(), value); }
        }

        public static bool AllowDublicateRTSPAddress
        {
            get { return GetDebugBoolParameter(DebugParams.AllowDublicateRTSPAddress); }
            set { FileStore.SetDebugParameter(DebugParams.AllowDublicateRTSPAddress.ToString(), value); }
        }

        public static bool IsServiceSnifferEnabled
        {
            get { return GetDebugBoolParameter(DebugParams.IsServiceSnifferEnabled); }
            set { FileStore.SetDebugParameter(DebugParams.IsServiceSnifferEnabled.ToString(), value); }
        }

        public static bool DisableQuestIpValidation
        {
            get { return GetDebugBoolParameter(DebugParams.DisableQuestIpValidation); }
            set { FileStore.SetDebugParameter(DebugParams.DisableQuestIpValidation.ToString(), value); }
        }

        public static bool EnableFullQuestDataBankCaching
        {
            get { return GetDebugBoolParameter(DebugParams.EnableFullQuestDataBankCaching); }
            set { FileStore.SetDebugParameter(DebugParams.EnableFullQuestDataBankCaching.ToString(), value); }
        }

        public static bool EnableFullZKTecoScheduleLog
        {
            get { return GetDebugBoolParameter(DebugParams.EnableFullZKTecoScheduleLog); }
            set { FileStore.SetDebugParameter(DebugParams.EnableFullZKTecoScheduleLog.ToString(), value); }
        }

        public static bool EnableFullExternalSystemLog
        {
            get { return GetDebugBoolParameter(DebugParams.EnableFullExternalSystemLog); }
            set { FileStore.SetDebugParameter(DebugParams.EnableFullExternalSystemLog.ToString(), value); }
        }

        /// <summary>
        /// TotalPOS, ACS, HeatMap and Face use the same debug bool read and write as the flags
        /// above; only the layout of their accessors differs.
        /// </summary>
        public static bool TotalPOS
        {
            get
            {
                return GetDebugBoolParameter(DebugParams.TotalPOS);
            }

            set
            {
                    FileStore.SetDebugParameter(DebugParams.TotalPOS.ToString(), value);
            }
        }

        public static bool ACS
        {
            get
            {
                return GetDebugBoolParameter(DebugParams.ACS);
            }

            set
            {
                FileStore.SetDebugParameter(DebugParams.ACS.ToString(), value);
            }
        }

        public static bool HeatMap
        {
            get
            {
                return GetDebugBoolParameter(DebugParams.HeatMap);
            }

            set
            {
                FileStore.SetDebugParameter(DebugParams.HeatMap.ToString(), value);
            }
        }

        public static bool Face
        {
            get
            {
                return GetDebugBoolParameter(DebugParams.Face);
            }

            set
            {
                FileStore.SetDebugParameter(DebugParams.Face.ToString(), value);
            }
        }

        public static bool FakeFaceSdk
        {
            get { return GetDebugBoolParameter(DebugParams.FakeFaceSdk); }
            set { FileStore.SetDebugParameter(DebugParams.FakeFaceSdk.ToString(), value); }
        }

        public static bool IsAllowChangeClipCodec
        {
            get { return GetDebugBoolParameter(DebugParams.IsAllowChangeClipCodec); }
            set { FileStore.SetDebugParameter(DebugParams.IsAllowChangeClipCodec.ToString(), value); }
        }

        public static bool EnableACSEventsDB
        {
            get { return GetDebugBoolParameter(DebugParams.EnableACSEventsDB); }
            set { FileStore.SetDebugParameter(DebugParams.EnableACSEventsDB.ToString(), value); }
        }

        #endregion
        #region Методы

        public static bool GetDebugBoolParameter(DebugParams parameter)
        {
            // There is no try around the store call here, unlike in GetBehaviourBoolParameter;
            // only the default cast is guarded.
            var debugParamValueStr = FileStore.GetDebugParameter(parameter.ToString());
            bool result = false;

            if (string.IsNullOrEmpty(debugParamValueStr)
                || !bool.TryParse(debugParamValueStr, out result))
            {
                // Uses the same BehaviourParamsAttribute type as the behaviour members, read from
                // the DebugParams member instead.
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, DebugParams>(parameter);
                if (param != null)
                {
                    try
                    {
                        // A default that is not a boxed bool, including a string "true" or null,
                        // is caught and becomes false; Convert.ToBoolean is not tried as it is in
                        // the behaviour helper.
                        result = (bool) param.DefaultValue;
                    }
                    catch (System.Exception)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        public static int GetDebugIntParameter(DebugParams parameter)
        {
            var debugParamValueStr = FileStore.GetDebugParameter(parameter.ToString());
            int result = 0;

            if (string.IsNullOrEmpty(debugParamValueStr)
                || !int.TryParse(debugParamValueStr, out result))
            {
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, DebugParams>(parameter);
                if (param != null)
                {
                    // The default must be a boxed int, and a mismatch throws InvalidCastException
                    // to the caller; a member without the attribute returns 0.
                    result = (int)param.DefaultValue;
                }
            }

            return result;
        }

        public static string GetDebugStringParameter(DebugParams parameter)
        {
            var debugParamValueStr = FileStore.GetDebugParameter(parameter.ToString());

            // Only null triggers the default; an empty string is returned as stored.
            if (debugParamValueStr == null)
            {
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, DebugParams>(parameter);
                if (param != null)
                {
                    debugParamValueStr = (string)param.DefaultValue;
                }
            }

            return debugParamValueStr;
        }

        public static double GetDebugDoubleParameter(DebugParams parameter)
        {
            var debugParamValueStr = FileStore.GetDebugParameter(parameter.ToString());
            double result = 0;

            if (string.IsNullOrEmpty(debugParamValueStr)
                || !double.TryParse(debugParamValueStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                var param = EnumHelper.GetAttribute<BehaviourParamsAttribute, DebugParams>(parameter);
                if (param != null)
                {
                    // The default must be a boxed double; a float or int default throws
                    // InvalidCastException, which is not caught here.
                    result = (double)param.DefaultValue;
                }
            }

            return result;
        }

        public static void SetDebugParameter(DebugParams parameter, object value)
        {
            // Debug counterpart of SetBehaviourParameter, keyed by the DebugParams member name.
            FileStore.SetDebugParameter(parameter.ToString(), value);
        }

        #region Neuro

        public static string GetCustomParam(string paramName)
        {
            // Reads any name from the debug section without an enum key, parsing or default, so
            // the caller gets the store's raw value.
            return FileStore.GetDebugParameter(paramName);
        }

        public static void SetCustomParam(string paramName, object paramValue)
        {
            // Writes under any name in the debug section; GetCustomParam with the same name reads
            // that entry back from the store.
            FileStore.SetDebugParameter(paramName, paramValue);
        }

        #endregion

        #endregion
    }
}
