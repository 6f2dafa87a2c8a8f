using System;
using System.Configuration;
using System.Data;
using System.Linq;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The queries of BuildMaster's data.  The servers are kept in a data file: the XML of a DataSet whose
    /// Servers table has the columns Server_Id, Server_Name, Agent_Type and BaseWorkingDirectory.
    /// </summary>
    public static class StoredProcs
    {
        /// <summary>
        /// Gets or sets the path of the servers data file; by default the ServersFile application setting.
        /// </summary>
        public static string ServersFile { get; set; } = ConfigurationManager.AppSettings["ServersFile"];

        /// <summary>
        /// Gets the row of a server.
        /// </summary>
        public static StoredProcedure Environments_GetServer(int serverId)
        {
            // The file is read when ExecuteDataRow runs, not here, so a later change to
            // ServersFile is seen. Each run reads the whole file again.
            return new StoredProcedure(() =>
            {
                // A null or empty path fails before any file is touched.
                if (string.IsNullOrEmpty(ServersFile))
                    throw new InvalidOperationException("The servers data file is not set.");

                var dataSet = new DataSet();
                dataSet.ReadXml(ServersFile);
                var servers = dataSet.Tables["Servers"];
                // Returns null when there is no Servers table or no matching row. On duplicate ids
                // the first row wins. A row whose Server_Id is DBNull makes Convert.ToInt32 throw.
                return servers == null ? null : servers.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["Server_Id"]) == serverId);
            });
        }
    }

    /// <summary>
    /// A query, run when one of its Execute methods is called.
    /// </summary>
    public sealed class StoredProcedure
    {
        private readonly Func<DataRow> execute;

        public StoredProcedure(Func<DataRow> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Runs the query and returns its first row, or null.
        /// </summary>
        public DataRow ExecuteDataRow()
        {
            // The query runs on every call; nothing is cached.
            return this.execute();
        }
    }
}
