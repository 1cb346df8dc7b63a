// Stand-in for the Oracle provider's connection: no Oracle server can be had here, so the work goes
// to a SQLite file (Microsoft.Data.Sqlite). The file is one schema, named by the upper-cased user id,
// and the schema collections are computed from SQLite's own catalogue.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Devart.Data.Oracle
{
    public class OracleConnection : SqliteConnection
    {
        // Each collection: its query, then the columns that restrictions [2], [3] and [4] filter.
        private static readonly Dictionary<string, string[]> Collections = new Dictionary<string, string[]>
        {
            { "Tables", new string[] { "select @schema as Schema, name as Name from sqlite_master where type = 'table' and name not like 'sqlite%' and name not in ('USER_ARGUMENTS', 'USER_SOURCE')", "Name", null, null } },
            { "Views", new string[] { "select @schema as Schema, name as Name from sqlite_master where type = 'view'", "Name", null, null } },
            { "Columns", new string[] { "select @schema as Schema, m.name as \"Table\", c.name as Name, c.type as DataType, c.cid + 1 as Position, "
                + "case when instr(c.type, '(') > 0 then cast(substr(c.type, instr(c.type, '(') + 1) as integer) end as Length "
                + "from sqlite_master m, pragma_table_info(m.name) c where m.type in ('table', 'view')", "Table", "Name", null } },
            { "Indexes", new string[] { "select @schema as Schema, tbl_name as \"Table\", name as Name from sqlite_master where type = 'index'", "Table", null, "Name" } },
            { "IndexColumns", new string[] { "select @schema as Schema, m.tbl_name as \"Table\", m.name as \"Index\", c.name as Name "
                + "from sqlite_master m, pragma_index_info(m.name) c where m.type = 'index'", "Table", "Name", "Index" } },
            { "ForeignKeys", new string[] { "select @schema as Schema, 'FK_' || m.name || '_' || f.id as Name, m.name as \"Table\", f.\"table\" as ReferencedTable, "
                + "f.\"to\" as ReferencedKey from sqlite_master m, pragma_foreign_key_list(m.name) f where m.type = 'table'", "Table", null, null } },
        };

        public string UserId { get; set; }

        public string Password { get; set; }

        /// <summary>User Id and Password stay with this connection; the rest goes to SQLite.</summary>
        public override string ConnectionString
        {
            set
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = value;
                object setting;
                if (builder.TryGetValue("User Id", out setting))
                {
                    this.UserId = (string)setting;
                    builder.Remove("User Id");
                }
                if (builder.TryGetValue("Password", out setting))
                {
                    this.Password = (string)setting;
                    builder.Remove("Password");
                }
                base.ConnectionString = builder.ConnectionString;
            }
        }

        public override SqliteCommand CreateCommand()
        {
            OracleCommand command = new OracleCommand();
            command.Connection = this;
            return command;
        }

        public override DataTable GetSchema()
        {
            DataTable result = new DataTable("MetaDataCollections");
            result.Columns.Add("CollectionName", typeof(string));
            foreach (string name in Collections.Keys)
            {
                result.Rows.Add(name);
            }
            return result;
        }

        /// <summary>
        /// Restrictions are positional, and null or missing means no filter: [0] is not used, [1] is the
        /// schema, [2] the table or view, [3] the column, [4] the index.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            string[] collection;
            // Only these six collections exist here, so a collection the provider serves, such as
            // Procedures, throws ArgumentException in this stub.
            if (!Collections.TryGetValue(collectionName, out collection))
            {
                throw new ArgumentException("The requested collection (" + collectionName + ") is not defined.");
            }

            using (SqliteCommand command = new SqliteCommand("select * from (" + collection[0] + ") where (@p1 is null or Schema = @p1)", this))
            {
                command.Parameters.AddWithValue("@schema", (this.UserId ?? "").ToUpperInvariant());
                for (int i = 1; i <= 4; i++)
                {
                    string value = restrictionValues != null && i < restrictionValues.Length ? restrictionValues[i] : null;
                    command.Parameters.AddWithValue("@p" + i, (object)value ?? DBNull.Value);
                    if (i > 1 && collection[i - 1] != null)
                    {
                        command.CommandText += " and (@p" + i + " is null or \"" + collection[i - 1] + "\" = @p" + i + ")";
                    }
                }

                DataTable result = new DataTable(collectionName);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    result.Load(reader);
                }
                return result;
            }
        }
    }
}
