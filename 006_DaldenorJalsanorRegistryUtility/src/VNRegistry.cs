/*
 * Reads and writes values under the product's key in the local-machine registry hive, and converts
 * stored values into bools, ints, GUIDs and strings. Reads open a key on demand and return null
 * when the key or value name is missing, while writes skip empty names or null values and create
 * missing keys. Methods ending in 64 pick the 64-bit view on a 64-bit OS, while the rest use the
 * process's default view, which WOW64 redirects for a 32-bit process. GetRegKeyWOW6432 and
 * CopyFromWow6432Node bridge the 32-bit and 64-bit views, and task states are stored as one bool
 * per task subkey.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace Daldenor.Jalsanor.RegistryUtility
{
    public static class ComputerHelper
    {
        public static Guid GetLocalComputerId()
        {
            object value = RegistryTool.GetRegKeyWOW6432(VNRegistry.LocalComputer);
            if (value == null)
            {
                return Guid.Empty;
            }

            // The TryParse result is ignored, so unparsable text also returns Guid.Empty, because
            // a failed TryParse leaves the out value at its default; callers can't tell a missing
            // id from a bad one.
            Guid.TryParse(value.ToString(), out Guid localComputerId);

            return localComputerId;
        }
    }

    /// <summary>
    /// Paths are relative to HKEY_LOCAL_MACHINE, and per-user or per-task subkeys are appended to
    /// them with a backslash; the names after the paths are value or subkey names.
    /// </summary>
    public static class VNRegistry
    {
        public const string DaldenorPath = @"SOFTWARE\DALDENOR";
        public const string JalsaNorPath = @"SOFTWARE\DALDENOR\Jalsanor\9.0";
        public const string JalsaNorUsersPath = @"SOFTWARE\DALDENOR\Jalsanor\9.0\Users";
        public const string JalsaNorProfilesPath = @"SOFTWARE\DALDENOR\Jalsanor\9.0\Profiles";
        public const string JalsaNorDevicePath = @"SOFTWARE\DALDENOR\Jalsanor\9.0\Devices";
        public const string ACSServicePath = @"SOFTWARE\DALDENOR\Jalsanor\9.0\ACSService";
        public const string JalsaNorTaskPath = @"SOFTWARE\DALDENOR\Jalsanor\9.0\Tasks";
        public const string VNFlagsPath = @"SOFTWARE\DALDENOR\Jalsanor\9.0\VnFlags";        

        public const string LocalComputer = "LocalComputer";
        public const string SQLWasCrashed = "SQLWasCrashed";
        public static string MonitorsInformationPath = "MonitorsInformation";
        public static string DelaySupervisorStart = "DelaySupervisorStart";
        public const string StorageObserverFolder = "StorageObserver";
        public const string MaxRecordAgeOff = "MaxRecordAgeOff";
        /// <summary>
        /// List values are stored as one string joined by this character and split again by
        /// ObjectToGuids and ObjectToStrings.
        /// </summary>
        public const string ArraySeparator = "|";
    }

    public static class RegistryTool
    {
        /// <summary>
        /// Получает значение из корневого раздела производителя
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static object GetDaldenorRootValue(string key)
        {
            return GetValueNative(VNRegistry.DaldenorPath, key);
        }
        public static object GetValue(string key)
        {
            return GetValueNative(VNRegistry.JalsaNorPath, key);
        }

        /// <summary>
        /// The subkey is joined onto the product path, so subKey "ACSService" reads from the same
        /// key as ACSServicePath.
        /// </summary>
        public static object GetValue(string subKey, string key)
        {
            return GetValueNative(VNRegistry.JalsaNorPath + @"\" + subKey, key);
        }

        /// <summary>
        /// Opens read-only in the default view, and the key is disposed on return. A null or empty
        /// name returns null instead of the key's unnamed default value.
        /// </summary>
        private static object GetValueNative(string path, string key)
        {
            using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path);
            return registryKey != null && !string.IsNullOrEmpty(key) ? registryKey.GetValue(key) : null;
        }

        /// <summary>
        /// The GUID is appended in its default hyphenated text form, and Guid.Empty returns null
        /// without touching the registry.
        /// </summary>
        public static object GetValue(Guid user, string key)
        {
            return user == Guid.Empty ? null : GetValueNative(VNRegistry.JalsaNorUsersPath + @"\" + user, key);
        }

        /// <summary>
        /// Without an explicit kind, RegistryKey.SetValue stores an int as a DWORD, a string as a
        /// string and most other types, such as bool, as their ToString text. Creating the key may
        /// throw ApplicationException.
        /// </summary>
        public static void SetValue(string key, object value)
        {
            if (string.IsNullOrEmpty(key) || value == null)
                return;

            using var registryKey = GetOrCreateRegistryKey(VNRegistry.JalsaNorPath, true);
            registryKey.SetValue(key, value);
        }

        /// <summary>
        /// Same as SetValue, but a 32-bit process on a 64-bit OS writes to the 64-bit key instead
        /// of the redirected one.
        /// </summary>
        public static void SetValue64(string key, object value)
        {
            if (string.IsNullOrEmpty(key) || value == null)
                return;

            using var registryKey = GetOrCreateRegistryKey64(VNRegistry.JalsaNorPath, true);
            registryKey.SetValue(key, value);
        }

        public static void SetValue(string subKey, string key, object value)
        {
            if (string.IsNullOrEmpty(key) || value == null) return;

            using var registryKey = GetOrCreateRegistryKey(VNRegistry.JalsaNorPath + @"\" + subKey, true);
            registryKey.SetValue(key, value);
        }

        public static void SetValue64(string subKey, string key, object value)
        {
            if (string.IsNullOrEmpty(key) || value == null) return;

            using var registryKey = GetOrCreateRegistryKey64(VNRegistry.JalsaNorPath + @"\" + subKey, true);
            registryKey.SetValue(key, value);
        }

        /// <summary>
        /// Guid.Empty is treated like a missing name and writes nothing.
        /// </summary>
        public static void SetValue(Guid user, string key, object value)
        {
            if (string.IsNullOrEmpty(key) || value == null || user == Guid.Empty)
                return;

            using var regKey = GetOrCreateRegistryKey(VNRegistry.JalsaNorUsersPath + @"\" + user, true);
            regKey.SetValue(key, value);
        }

        /// <summary>
        /// An existing key opens with the requested writability, while a missing one is created and
        /// is then writable whatever getWritable says. The caller owns the returned key and must
        /// dispose it.
        /// </summary>
        public static RegistryKey GetOrCreateRegistryKey(string key, bool getWritable)
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key, getWritable) ?? Registry.LocalMachine.CreateSubKey(key);

            if (registryKey == null)
                throw new ApplicationException("Can't create key: " + key);

            return registryKey;
        }
        /// <summary>
        /// Same contract as GetOrCreateRegistryKey in an explicit view; on a 32-bit OS the 32-bit
        /// view is the only one.
        /// </summary>
        public static RegistryKey GetOrCreateRegistryKey64(string key, bool getWritable)
        {
            RegistryKey baseRegKey = Environment.Is64BitOperatingSystem
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            RegistryKey registryKey = baseRegKey.OpenSubKey(key, getWritable) ?? baseRegKey.CreateSubKey(key);

            if (registryKey == null)
                throw new ApplicationException("Can't create key: " + key);

            return registryKey;
        }

        /// <summary>
        /// As an iterator, the key opens only when enumeration starts and closes when it finishes
        /// or the enumerator is disposed. A missing key yields an empty sequence, and the names are
        /// snapshotted by GetSubKeyNames.
        /// </summary>
        public static IEnumerable<string> GetRegistrySubKeys(string key)
        {
            using (RegistryKey result = Registry.LocalMachine.OpenSubKey(key))
            {
                if (result == null)
                    yield break;
                foreach (string subKeyName in result.GetSubKeyNames())
                    yield return subKeyName;
            }
        }
        /// <summary>
        /// Удаляем весь ключ и его содержимое
        /// </summary>
        public static void DeleteKey(string key)
        {
            // Passing false makes a missing key a no-op instead of an exception.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
        /// <summary>
        /// Удаляем весь ключ и его содержимое
        /// </summary>
        public static void DeleteKey64(string key)
        {
            // The 64-bit counterpart of DeleteKey, with the same no-op for a missing key.
            RegistryKey baseRegKey = Environment.Is64BitOperatingSystem
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry32);

            baseRegKey?.DeleteSubKeyTree(key, false);
        }

        public static bool ObjectToBool(object value)
        {
            // Only text that parses as a true bool gives true: "True" or "true" give true, while a
            // DWORD 1 becomes "1" and gives false.
            return value != null && bool.TryParse(value.ToString(), out bool res) && res;
        }

        public static int ObjectToInt(object value)
        {
            // A DWORD 5 gives 5, but null, "abc" or an out-of-range number all give 0, so 0 also
            // means missing.
            return value != null && int.TryParse(value.ToString(), out int result) ? result : 0;
        }

        public static IEnumerable<Guid> ObjectToGuids(object value)
        {
            if (value == null) return new List<Guid>();
            // For "g1|junk||g2" with g1 and g2 valid GUIDs, the split option drops the empty entry
            // and TryParse drops "junk", leaving two GUIDs in stored order.
            string[] strValues = value.ToString().Split(VNRegistry.ArraySeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            List<Guid> result = new List<Guid>();
            foreach (string strValue in strValues)
                if (strValue != null && Guid.TryParse(strValue, out var guidres))
                    result.Add(guidres);

            return result;
        }
        
        public static IEnumerable<string> ObjectToStrings(object value)
        {
            if (value == null)
            {
                return new string[] { };
            }

            // Entries are not trimmed, so " a | b " yields " a " and " b ".
            string[] strValues = value.ToString().Split(VNRegistry.ArraySeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            return strValues;
        }

        /// <summary>
        /// Запрашивает значение ключа из 64-битного представления реестра, и в случае неудачи из пути wow6432
        /// </summary>
        public static object GetRegKeyWOW6432(string key)
        {
            // The 64-bit view is opened whatever the process bitness; on a 32-bit OS this falls
            // back to the 32-bit view. Only the product key is searched, and key is a value name.
            using (RegistryKey hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey jalsaNorKey = hklm64.OpenSubKey(VNRegistry.JalsaNorPath))
                {
                    // A missing key or a null value in the 64-bit view falls through to the 32-bit
                    // lookup.
                    if (jalsaNorKey?.GetValue(key) != null)
                    {
                        return jalsaNorKey.GetValue(key);
                    }
                }
            }

            //Если предыдущий вариант не сработал, пробуем найти в Wow6432Node
            using (RegistryKey hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey jalsaNorKey = hklm32.OpenSubKey(VNRegistry.JalsaNorPath))
                {
                    return jalsaNorKey?.GetValue(key);
                }
            }
        }
        /// <summary>
        /// Записывает значение в реестр по GUID пути
        /// </summary>
        /// <param name="taskID">GUID пути</param>
        /// <param name="taskState">Значение</param>
        public static void SetTaskState(Guid taskID,bool taskState)
        {
            // An empty ID writes nothing.
            if (taskID == Guid.Empty) return;
            using (RegistryKey reg = RegistryTool.GetOrCreateRegistryKey(VNRegistry.JalsaNorTaskPath + @"\" + taskID, true))
            {
                // The value is named after the task GUID inside that task's own subkey. Because it
                // is a bool, it is stored as the text "True" or "False", which ObjectToBool parses
                // back.
                reg.SetValue(taskID.ToString(), taskState);
            }
        }
        /// <summary>
        /// Получает часть ключа вида Software/Daldenor/Jalsanor/9.0/Tasks/taskID
        /// </summary>
        /// <param name="taskID">TaskID</param>
        public static KeyValuePair<bool,bool> GetTaskState(Guid taskID)
        {
            // Key says whether the task subkey exists, and Value holds the stored state: no subkey
            // gives (false, false), while a subkey with a missing or unparsable value gives (true,
            // false).
            var result = new KeyValuePair<bool, bool>(false,false);

            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(VNRegistry.JalsaNorTaskPath + @"\" + taskID))
            {
                if (reg != null)
                {
                    result = new KeyValuePair<bool, bool>(true, ObjectToBool(reg.GetValue(taskID.ToString())));
                }                
            }

            return result;
        }

        /// <summary>
        /// Копирует все переменные из WOW6432Node.
        /// Предназначен для переноса параметров до установщика.
        /// </summary>
        public static void CopyFromWow6432Node(string keyName)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            // The source is read from the 32-bit view, but the target comes from
            // GetOrCreateRegistryKey in the process's default view. A missing source copies
            // nothing.
            using (RegistryKey hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey sourceKey = hklm32.OpenSubKey(keyName))
                {
                    if (sourceKey != null)
                    {
                        using (RegistryKey targetKey = GetOrCreateRegistryKey(keyName, true))
                        {
                            CopyKey(sourceKey, targetKey);
                        }
                    }
                }
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }
        /// <summary>
        /// Copies depth-first, subkeys before the current key's values. Existing target subkeys are
        /// reused, same-named values are overwritten and extra target entries are kept.
        /// </summary>
        private static void CopyKey(RegistryKey from, RegistryKey to)
        {
#pragma warning disable CA1416 // Validate platform compatibility

            foreach (string subKeyName in from.GetSubKeyNames())
            {
                // Each source subkey opens with full-control rights, so the caller needs them on
                // the whole source tree.
                using (var subKeyFrom = from.OpenSubKey(subKeyName, RegistryRights.FullControl))
                {
                    using (var subKeyTo = to.CreateSubKey(subKeyName, true))
                    {
                        CopyKey(subKeyFrom, subKeyTo);
                    }
                }
            }

            foreach (string valueName in from.GetValueNames())
            {
                // The kind is read separately because GetValue alone would lose it, and SetValue
                // without a kind infers one from the CLR type. An expandable string is copied
                // unexpanded.
                RegistryValueKind valueKind = from.GetValueKind(valueName);
                object value = from.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                to.SetValue(valueName, value, valueKind);
            }
#pragma warning restore CA1416 // Validate platform compatibility

        }
    }
}
