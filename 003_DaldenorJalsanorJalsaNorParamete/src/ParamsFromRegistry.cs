/*
 * Implements the store interface over RegistryTool: a getter returns the stored value's ToString,
 * or null when RegistryTool returns none, and a setter passes the value on unconverted, so unlike
 * the file store no invariant-culture text is made here.
 */
using System;
using Daldenor.Jalsanor.RegistryUtility;
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    /// <summary>
    /// Settings kept in the registry at the product key: users under Users\&lt;guid&gt;, debug switches
    /// under the subkey Debug.
    /// </summary>
    internal class ParamsFromRegistry : IParamsFromStore
    {
        private const string DebugSubKey = "Debug";
        private const string JalsaNorExecutionPathName = "JalsaNorExecutionPath";

        /// <summary>
        /// The install path is an ordinary top-level value, stored and read through the same calls
        /// as any other setting.
        /// </summary>
        public string JalsaNorExecutionPath
        {
            get { return GetParameter(JalsaNorExecutionPathName); }
            set { SetParameter(JalsaNorExecutionPathName, value); }
        }

        public string GetParameter(string valueName)
        {
            return RegistryTool.GetValue(valueName)?.ToString();
        }

        public string GetUserParameter(Guid user, string valueName)
        {
            return RegistryTool.GetValue(user, valueName)?.ToString();
        }

        public string GetDebugParameter(string valueName)
        {
            return RegistryTool.GetValue(DebugSubKey, valueName)?.ToString();
        }

        public void SetParameter(string valueName, object value)
        {
            RegistryTool.SetValue(valueName, value);
        }

        public void SetUserParameter(Guid user, string valueName, object value)
        {
            RegistryTool.SetValue(user, valueName, value);
        }

        public void SetDebugParameter(string valueName, object value)
        {
            RegistryTool.SetValue(DebugSubKey, valueName, value);
        }
    }
}
