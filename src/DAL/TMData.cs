/*
 * Runs stored procedures and plain SQL text against one SQL Server database. The constructor
 * builds the connection string from four appSettings keys. Each method opens its own connection in
 * a using block, binds dictionary entries as parameters with null sent as DBNull, runs the command
 * and closes the connection before returning, so no connection outlives a call and calls can come
 * in any order. Result sets come back as a DataSet, single values through ExecuteScalar, and
 * output parameters through a dictionary the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace TaskManager.DAL
{
    public class TMData
    {
        #region Constructor
        /// <summary>
        /// A missing key leaves its part of the formatted string empty, so construction never fails
        /// on settings; the error shows up only at the first connection.Open.
        /// </summary>
        public TMData()
        {
            string machineName = Convert.ToString(ConfigurationManager.AppSettings["SQLMACHINENAME"]);
            string databaseName = Convert.ToString(ConfigurationManager.AppSettings["SQLDATABASENAME"]);
            string userName = Convert.ToString(ConfigurationManager.AppSettings["SQLUSERNAME"]);
            string password = Convert.ToString(ConfigurationManager.AppSettings["SQLPASSWORD"]);
            //Get the Connection string from the settings
            ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3}",
                                            machineName,
                                            databaseName,
                                            userName,
                                            password
                                            );
        }
        #endregion

        #region Private Storage

        /// <summary>
        /// Set once per instance and shared by every method, each of which builds a fresh
        /// SqlConnection from it.
        /// </summary>
        private string ConnectionString { get; set; }
        public static int recordCount { get; set; }

        private SqlConnection Connection { get; set; }

        #endregion

        #region Public Method
        /// <summary>
        /// Runs CommandText as a stored procedure and returns all its result sets, one DataTable
        /// each. parameters is enumerated without a null check, so it must not be null; its keys
        /// become the SQL parameter names.
        /// </summary>
        public DataSet ExecuteCommand(String CommandText, Dictionary<string, object> parameters)
        {
            DataSet dataset;
            using (SqlConnection connection = new SqlConnection(ConnectionString)) // Create the connection
            {
                connection.Open();
                SqlCommand cmdText = new SqlCommand();
                cmdText.CommandText = CommandText;
                cmdText.CommandType = CommandType.StoredProcedure;
                foreach (var item in parameters)
                {
                    // A null value is sent as DBNull.Value so the procedure receives SQL NULL;
                    // AddWithValue infers each parameter's type from the value.
                    cmdText.Parameters.AddWithValue(item.Key, (item.Value ?? DBNull.Value));
                }
                cmdText.Connection = connection;


                SqlDataAdapter dataadp = new SqlDataAdapter(cmdText);
                dataset = new DataSet();
                // The connection is already open, so Fill uses it and leaves it open; Close and
                // the using block end it.
                dataadp.Fill(dataset);
                connection.Close();
            }
            return dataset;
        }

        /// <summary>
        /// Each output parameter's value is written back into outParameters under its name. The
        /// one added last is also kept in the static recordCount, which every TMData instance and
        /// thread shares, so callers read their count from outParameters.
        /// </summary>
        public DataSet ExecuteCommand(String CommandText, Dictionary<string, object> parameters, ref Dictionary<string, object> outParameters)
        {
            DataSet dataset;
            using (SqlConnection connection = new SqlConnection(ConnectionString)) // Create the connection
            {
                connection.Open();
                SqlCommand cmdText = new SqlCommand();
                cmdText.CommandText = CommandText;
                cmdText.CommandType = CommandType.StoredProcedure;
                foreach (var item in parameters)
                {
                    cmdText.Parameters.AddWithValue(item.Key, (item.Value ?? DBNull.Value));
                }
                // This placeholder is never added to the command. It is still sqlParam at the read
                // below only when outParameters is empty, and then recordCount becomes 0 because
                // its Value is null.
                SqlParameter sqlParam = new SqlParameter();
                List<SqlParameter> outSqlParams = new List<SqlParameter>();
                // Only the keys of outParameters are used; their incoming values are ignored, and
                // every output is declared as Int64.
                foreach (var item in outParameters)
                {
                    sqlParam = new SqlParameter();
                    sqlParam.ParameterName = item.Key;
                    sqlParam.Direction = ParameterDirection.Output;
                    sqlParam.DbType = DbType.Int64;
                    cmdText.Parameters.Add(sqlParam);
                    outSqlParams.Add(sqlParam);
                }


                cmdText.Connection = connection;
                SqlDataAdapter dataadp = new SqlDataAdapter(cmdText);
                dataset = new DataSet();
                // SQL Server sends output values after all result sets, which Fill reads in full,
                // so output parameters are read only after this line.
                dataadp.Fill(dataset);
                // Convert.ToInt32 narrows the Int64 output, so a value above Int32.MaxValue throws
                // OverflowException.
                recordCount = Convert.ToInt32(sqlParam.Value);
                foreach (SqlParameter item in outSqlParams)
                {
                    // Each entry is replaced with a boxed long, or with DBNull.Value if the
                    // procedure left that output unset.
                    outParameters[item.ParameterName] = item.Value;
                }
                connection.Close();
            }
            return dataset;
        }

        /// <summary>
        /// Used to get the values
        /// </summary>
        /// <param name="CommandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataSet ExecuteQueryCommand(string CommandText, Dictionary<string, object> parameters)
        {
            DataSet dataset;
            using (SqlConnection connection = new SqlConnection(ConnectionString)) // Create the connection
            {
                connection.Open();
                SqlCommand cmdText = new SqlCommand();
                cmdText.CommandText = CommandText;
                // Text rather than StoredProcedure: CommandText is raw SQL whose @ placeholders
                // the dictionary fills.
                cmdText.CommandType = CommandType.Text;
                // Unlike the stored-procedure overloads, this one accepts a null dictionary and
                // then runs the SQL without parameters.
                if (parameters != null)
                {
                    foreach (var item in parameters)
                    {
                        cmdText.Parameters.AddWithValue(item.Key, (item.Value ?? DBNull.Value));
                    }
                }
                cmdText.Connection = connection;


                SqlDataAdapter dataadp = new SqlDataAdapter(cmdText);
                dataset = new DataSet();
                dataadp.Fill(dataset);
                connection.Close();
            }
            return dataset;
        }

        /// <summary>
        /// Returns the first column of the first row of the procedure's first result set. No row
        /// gives null, which Convert.ToInt64 turns into 0. parameters must not be null.
        /// </summary>
        public Int64 ExecuteScalar(String CommandText, Dictionary<string, object> parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString)) // Create the connection
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(CommandText, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (KeyValuePair<string, object> item in parameters)
                {
                    cmd.Parameters.AddWithValue(item.Key, (item.Value ?? DBNull.Value));
                }
                Int64 result = Convert.ToInt64(cmd.ExecuteScalar());
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Execute the Query and returns integer value
        /// </summary>
        /// <param name="strQuery"></param>
        /// <returns></returns>
        public Int64 ExecuteScalar(string strQuery)
        {
            try
            {
                Int64 result = 0;
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(strQuery, connection))
                    {
                        // strQuery runs as plain text with no bound parameters, so any values must
                        // already be in the string; no row gives 0.
                        result = Convert.ToInt64(cmd.ExecuteScalar());
                    }
                    connection.Close();
                }
                return result;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Execute the Query and returns string value
        /// </summary>
        /// <param name="strQuery"></param>
        /// <returns></returns>
        public string ExecuteScalarString(string strQuery)
        {
            try
            {
                string result = "";
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(strQuery, connection))
                    {
                        // Convert.ToString gives an empty string both when no row comes back and
                        // when the value is SQL NULL.
                        result = Convert.ToString(cmd.ExecuteScalar());
                    }
                    connection.Close();
                }
                return result;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// To check the enterprice configuration
        /// </summary>
        /// <param name="strProceture"></param>
        /// <returns></returns>
        public bool CheckEnterpriceConfiguration(string strProceture)
        {
            try
            {
                bool result = false;
                // Matches the name against stored procedures (TYPE 'P') in the sysobjects catalog
                // view of the connected database. The name is bound as a parameter, not
                // concatenated into the SQL.
                string strQuery = "SELECT * FROM SYSOBJECTS WHERE TYPE='P' AND NAME = @Name ";
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(strQuery, connection))
                    {
                        cmd.Parameters.AddWithValue("@Name", (object)strProceture ?? DBNull.Value);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // One row is enough to prove the procedure exists, so the loop stops
                            // after the first Read.
                            while (reader.Read())
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    connection.Close();
                }
                return result;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        #endregion
    }
}
