/*
 * Keeps one lazily created DBUtils that owns the decrypted MySQL connection string and offers
 * helpers to run commands against it. The constructor takes the string from the eldelixEntities
 * config entry, or a built-in encrypted string if that entry is missing. It passes either one
 * through DESCrypto.Decrypt, which returns its input unchanged when it cannot decrypt it. Every
 * helper that is not given a transaction opens a fresh connection and disposes it before
 * returning, so calls share no connection. SetSqlConnString replaces the stored string later and
 * only affects connections opened after it.
 */
using MySql.Data.MySqlClient;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;



namespace AccurateUpdata
{
    class DBUtils
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that.
        /// </summary>
        private static DBUtils instance;
        private string DBName;
        private string SqlConnectionString;
        private string SqlConnectionStringWithTimeout;
        private bool ExistServerKeyFlag;
        /// <summary>
        /// Encrypted fallback used by SetSqlConnString(1) when there is no eldelixEntities_dev
        /// entry.
        /// </summary>
        private string entConstr_dev = "ECng+vAOaubbX3Y9YVaemqHygFsiIMKhTCNvqYYPbWU4lKcqJWMpO9Ym7WcV1IZ9Hjyp8fg0VGRE8BsI9wl/w9GGPUsCGZQG0WTUztfvBgTtuLFns4yL3wqjL1Rf6GVm1pwULXVXTdbwWp6Hl94BFyu89V0LGi7YGASWojpm/ABISB1a1VpYilMWnhHDbNW0wzPNF708FLi1xoGh8ZY908YknEUxpvzDZJcog26+rm3BO2JPKkZtjw==";
        /// <summary>
        /// Encrypted fallback used when the eldelixEntities entry is missing.
        /// </summary>
        private string entConstr = "ECng+vAOaubbX3Y9YVaemqHygFsiIMKhTCNvqYYPbWU4lKcqJWMpO9Ym7WcV1IZ9Hjyp8fg0VGRE8BsI9wl/w9GGPUsCGZQG0WTUztfvBgTtuLFns4yL3wqjL1Rf6GVmNFZj6mqikjFIzf1X404tWANCZdn9dELyuugydkv/l6hPpwub9q0gl2er1XwfjOpFnqbFN8gFHFpYqcFdfkU8cz507QWbKpao4oSwXA4XPp8=";
        /// <summary>
        /// Gates GetSqlConnection. The constructor sets it to true.
        /// </summary>
        private bool hasRecordFlag = false;
        /// <summary>
        /// Gates GetSqlConnection2. It starts false and no method in this class sets it, so
        /// GetSqlConnection2 returns null.
        /// </summary>
        private bool hasRecordFlagWithTimeout = false;

        private DBUtils()
        {
            hasRecordFlag = true;
            ExistServerKeyFlag = false;
            string connstr = "";
            try
            {
                // For a missing entry the indexer yields null and reading ConnectionString throws.
                // The empty catch leaves connstr as "", so the fallback below applies.
                connstr = ConfigurationManager.ConnectionStrings["eldelixEntities"].ConnectionString;
            }
            catch { }

            if (connstr == "") connstr = entConstr;
            // Decrypt hands back its input when the input is not Base64 or fails to decrypt, so a
            // plain connection string in the config file also works.
            SqlConnectionString = DESCrypto.Decrypt(connstr);
        }


        /// <summary>
        /// stat 0 selects the eldelixEntities entry and 1 selects eldelixEntities_dev, each falling
        /// back to its built-in string when the entry is absent. Any other value leaves the current
        /// string unchanged.
        /// </summary>
        public void SetSqlConnString(int stat)
        {
            if(stat==0)
                SqlConnectionString =DESCrypto.Decrypt(ConfigurationManager.ConnectionStrings["eldelixEntities"]?.ConnectionString ?? entConstr);
            else if (stat == 1)
                SqlConnectionString = DESCrypto.Decrypt(ConfigurationManager.ConnectionStrings["eldelixEntities_dev"]?.ConnectionString ?? entConstr_dev);
        }

        internal string GetDBName()
        {
            return DBName;
        }

        internal bool GetServerKeyFlag()
        {
            return ExistServerKeyFlag;
        }

        internal string GetSqlConnectionString()
        {
            return SqlConnectionString;
        }

        internal string GetSqlConnectionStringWithTimeout()
        {
            return SqlConnectionStringWithTimeout;
        }

        internal static DBUtils GetInstance()
        {
            if (instance == null)
            {
                instance = new DBUtils();
            }
            return instance;
        }

        /// <summary>
        /// Returns a connection that is already open. The caller owns it and must dispose it, as
        /// every helper here does with using.
        /// </summary>
        internal static MySqlConnection GetStaticSqlConnection()
        {
            return GetInstance().GetSqlConnection();
        }

        internal static MySqlConnection GetStaticSqlConnection2()
        {
            return GetInstance().GetSqlConnection2();
        }

        internal MySqlConnection GetSqlConnection()
        {
            if (hasRecordFlag)
            {
                MySqlConnection conn = new MySqlConnection(SqlConnectionString);
                conn.Open();
                return conn;
            }
            else
            {
                return null;
            }
        }

        internal MySqlConnection GetSqlConnection2()
        {
            if (hasRecordFlagWithTimeout)
            {
                MySqlConnection conn = new MySqlConnection(SqlConnectionStringWithTimeout);
                conn.Open();
                return conn;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Returns true whenever the count query on GlobalConfig runs without an exception,
        /// whatever the count is, and false on any error. It leaves the passed connection open.
        /// </summary>
        private bool GetRecNum(MySqlConnection connection)
        {
            MySqlCommand cmd = connection.CreateCommand();
            cmd.CommandText = "select count(*) from GlobalConfig;";
            try
            {
                object o = cmd.ExecuteScalar();

                int flag = Convert.ToInt32(o);

                return true;
            }
            catch
            {
                return false;
            }
        }

        #region ExecuteNonQuery
        internal void ExecuteNonQuery(string sqlCommandString)
        {
            MySqlCommand command = new MySqlCommand(sqlCommandString);
            ExecuteNonQuery(command);
        }

        /// <summary>
        /// Puts the caller's command on a new connection and disposes that connection afterwards,
        /// so command.Connection then refers to a disposed connection.
        /// </summary>
        internal void ExecuteNonQuery(MySqlCommand command)
        {
            using (MySqlConnection conn = GetStaticSqlConnection())
            {
                command.Connection = conn;
                command.ExecuteNonQuery();
            }
        }
        #endregion

        #region ExecuteScalar
        /// <summary>
        /// Runs the query and converts its scalar to int. No rows (null) and a SQL NULL both give
        /// 0, so 0 does not tell "no result" from a real zero. For example, a max over an empty
        /// table returns DBNull, which becomes 0.
        /// </summary>
        internal int GetRecNum(string sqlCommandString)
        {
            int num;
            using (MySqlConnection conn = GetStaticSqlConnection())
            {
                MySqlCommand command = conn.CreateCommand();
                command.CommandText = sqlCommandString;
                object result = command.ExecuteScalar();
                if (result == null || result.Equals(DBNull.Value))
                {
                    num = 0;
                }
                else
                {
                    num = Convert.ToInt32(result);
                }
            }
            return num;
        }

        /// <summary>
        /// Runs on the connection of the caller's transaction and does not close it. The caller
        /// still commits or rolls back, and disposes the transaction.
        /// </summary>
        internal int GetRecNum(string sqlCommandString, MySqlTransaction transaction)
        {
            MySqlConnection connection = transaction.Connection;
            MySqlCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sqlCommandString;
            object obj = command.ExecuteScalar();
            int num;
            if (obj == null || obj.Equals(DBNull.Value))
            {
                num = 0;
            }
            else
            {
                num = Convert.ToInt32(obj);
            }
            return num;
        }

        /// <summary>
        /// Like GetRecNum, but keeps the value as a decimal, so a sum of 12.5 stays 12.5. Null or
        /// DBNull gives 0.
        /// </summary>
        internal decimal GetRecNum2(string sqlCommandString)
        {
            decimal num;
            using (MySqlConnection connection = GetStaticSqlConnection())
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sqlCommandString;
                object obj = command.ExecuteScalar();
                if (obj == null || obj.Equals(DBNull.Value))
                {
                    num = default(decimal);
                }
                else
                {
                    num = Convert.ToDecimal(obj);
                }
            }
            return num;
        }

        /// <summary>
        /// parameters may be null, in which case the query runs without any.
        /// </summary>
        internal int GetRecNum(string sqlCommandString, MySqlParameter[] parameters)
        {
            int num;
            using (MySqlConnection connection = GetStaticSqlConnection())
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sqlCommandString;
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                object obj = command.ExecuteScalar();
                if (obj == null || obj.Equals(DBNull.Value))
                {
                    num = 0;
                }
                else
                {
                    num = Convert.ToInt32(obj);
                }
            }
            return num;
        }

        /// <summary>
        /// Attaches the caller's command, with its text and parameters as built, to a fresh
        /// connection.
        /// </summary>
        internal int GetRecNum(MySqlCommand command)
        {
            int num;
            using (MySqlConnection connection = GetStaticSqlConnection())
            {
                command.Connection = connection;
                object obj = command.ExecuteScalar();
                if (obj == null || obj.Equals(DBNull.Value))
                {
                    num = 0;
                }
                else
                {
                    num = Convert.ToInt32(obj);
                }
            }
            return num;
        }
        #endregion



        /// <summary>
        /// Wraps each string in a command that has no connection yet and runs them all in one
        /// transaction through the overload below.
        /// </summary>
        internal void ExecuteNonQueryWithTransaction(List<string> sqlList)
        {
            List<MySqlCommand> list = new List<MySqlCommand>();
            foreach (string sqlCommandString in sqlList)
            {
                MySqlCommand item = new MySqlCommand(sqlCommandString);
                list.Add(item);
            }
            ExecuteNonQueryWithTransaction(list);
        }

        /// <summary>
        /// Runs the commands in list order inside one transaction and commits only after all of
        /// them succeed. If any command throws, Commit is skipped, and disposing the uncommitted
        /// transaction rolls back the earlier commands. An empty list commits an empty transaction.
        /// </summary>
        internal void ExecuteNonQueryWithTransaction(List<MySqlCommand> commands)
        {
            using (MySqlConnection connection = GetStaticSqlConnection())
            {
                using (MySqlTransaction transaction = connection.BeginTransaction())
                {
                    for (int i = 0; i < commands.Count; i++)
                    {
                        commands[i].Connection = connection;
                        commands[i].Transaction = transaction;
                        commands[i].ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// A CommandTimeout of 1800 seconds gives this single statement up to 30 minutes. It uses
        /// the normal connection string, not the one with a timeout.
        /// </summary>
        internal void ExecuteNonQueryWithTransactionAndTimeout(string sqlCommandString)
        {
            using (MySqlConnection connection = GetStaticSqlConnection())
            {
                using (MySqlTransaction transaction = connection.BeginTransaction())
                {
                    MySqlCommand command = new MySqlCommand(sqlCommandString)
                    {
                        CommandTimeout = 1800,
                        Connection = connection,
                        Transaction = transaction
                    };
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Builds the adapter directly from the connection string, so Fill opens and closes its own
        /// connection. A query that matches nothing yields a table with its columns and no rows.
        /// </summary>
        internal static DataTable GetDataTable(string sqlCommandString)
        {
            MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(sqlCommandString, GetInstance().SqlConnectionString);
            DataTable dataTable = new DataTable();
            mySqlDataAdapter.Fill(dataTable);
            return dataTable;
        }
    }
}
