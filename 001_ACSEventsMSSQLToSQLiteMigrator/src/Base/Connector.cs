using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ACSEventsMSSQLToSQLiteMigrator;
using Daldenor.Jalsanor.RegistryUtility;

namespace ACSEventsMSSQLToSQLiteMigratorBase
{
    /// <summary>
    /// Where the product is installed and how to reach its SQL Server, as its settings say.
    /// </summary>
    public static class Connector
    {
        private const string JalsaNorExecutionPath = "JalsaNorExecutionPath";
        private const string JalsaNorProcessName = "JalsaNor";
        private const string ConfigFileName = "JalsaNorConfig.xml";
        private const string BehaviourSection = "Behaviour";
        private const string DefaultLogin = "sa";

        /// <summary>
        /// The install path from the registry; null or empty when it is not set.
        /// </summary>
        public static string GetDefaultJalsanorPath()
        {
            return RegistryTool.GetValue(JalsaNorExecutionPath)?.ToString();
        }

        /// <summary>
        /// Reads the SQL Server settings from the Behaviour section of JalsaNorConfig.xml. The
        /// instance and port must be there; login and password have defaults.
        /// </summary>
        public static MSSQParameters GetDefaultParameters(string path)
        {
            string configFile = Path.Combine(path, ConfigFileName);
            if (!File.Exists(configFile))
                throw new Exception(TextResources.JalsaNorConfigNotFound.GetString(configFile));

            var behaviour = XDocument.Load(configFile).Root?.Element(BehaviourSection);
            if (behaviour == null)
                throw new Exception(TextResources.JalsaNorConfigBehaviourNotFound.GetString(configFile));

            string Param(string name) => behaviour.Elements("Param")
                .FirstOrDefault(x => (string)x.Attribute("Name") == name)?.Attribute("Value")?.Value;

            string instance = Param("SqlServerName");
            if (instance == null)
                throw new Exception(TextResources.JalsaNorConfigSqlServerNameNotFound.GetString(configFile));

            if (!int.TryParse(Param("SqlPort"), out int port))
                throw new Exception(TextResources.JalsaNorConfigSqlPortNotFound.GetString(configFile));

            return new MSSQParameters
            {
                Instance = instance,
                Port = port,
                UserName = Param("SuperAdminSqlLogin") ?? DefaultLogin,
                Password = Param("SuperAdminSqlPassword") ?? string.Empty,
                AlternativePassword = Param("SqlPassCode")
            };
        }

        /// <summary>
        /// One connection string for each distinct password, Password first. MARS is on, because
        /// message texts are read while the events reader is open.
        /// </summary>
        public static IEnumerable<string> ConnectionStrings(MSSQParameters parameters)
        {
            return new[] { parameters.Password, parameters.AlternativePassword }
                .Where(password => password != null)
                .Distinct()
                .Select(password => new SqlConnectionStringBuilder
                {
                    DataSource = $"{parameters.Instance},{parameters.Port}",
                    UserID = parameters.UserName,
                    Password = password,
                    MultipleActiveResultSets = true
                }.ConnectionString)
                .ToList();
        }

        public static bool IsJalsanorRuning()
        {
            return Process.GetProcessesByName(JalsaNorProcessName).Length > 0;
        }
    }
}
