/*
 * Builds lists of SQL Server instance names in two ways. GetInstances asks the SQL Browser on the
 * network through SqlDataSourceEnumerator. GetRegisteredInstances reads only the local machine's
 * registry. Both return server or server\instance strings, and the two methods share no state.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data;

namespace DBEncryptTool.Helpers
{
    public class SQLEnumerator
    {
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lists instances found by the SQL Browser
        /// </summary>
        /// <returns>List of instances</returns>
        public List<string> GetInstances()
        {
            string serverName;
            List<String> instances = new List<string>();
            // One entry is added for each returned row, with no removal of duplicates.
            foreach (DataRow row in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
            {
                log.Debug("row : " + row["ServerName"]);
                serverName = row["ServerName"].ToString();
                log.Info(serverName);
                // The instance name is appended only when it is non-null and not blank. For
                // example, ServerName SRV1 with InstanceName SQLEXPRESS gives SRV1\SQLEXPRESS,
                // while an empty InstanceName leaves SRV1.
                if (row["InstanceName"] != DBNull.Value && !string.IsNullOrEmpty(Convert.ToString(row["InstanceName"]).Trim()))
                    serverName = serverName + "\\" + Convert.ToString(row["InstanceName"]).Trim();

                instances.Add(serverName);
            }
            return instances;
        }

        /// <summary>
        /// Lists instances found in the registry entries, most quickest
        /// </summary>
        public List<string> GetRegisteredInstances()
        {
            int index = 0;
            string instanceName;
            List<String> instances = new List<string>();

            // The view is chosen by OS bitness so that a 32-bit process on 64-bit Windows still
            // reads the 64-bit registry view.
            var view = Environment.Is64BitOperatingSystem ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32;
            using (var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, view))
            {
                // The key is opened read-only. If it is absent, the method returns an empty list
                // instead of throwing.
                using (var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false))
                {
                    if (key != null)
                    {
                        var valueNames = key.GetValueNames();
                        for (; index < valueNames.Length; index++)
                        {
                            instanceName = valueNames[index];
                            // Each value name under the key is an instance name. MSSQLSERVER in
                            // any letter case becomes (local), and any other name becomes
                            // MACHINENAME\name.
                            if (instanceName.ToUpper() == "MSSQLSERVER")
                                instances.Add(@"(local)");
                            else
                                instances.Add(Environment.MachineName + @"\" + instanceName);
                        };
                    };
                }
            }

            return instances;
        }

    }
}
