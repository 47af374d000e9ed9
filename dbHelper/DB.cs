/*
 * Wraps SQL Server access in plain SQL strings. Each method creates and disposes its own
 * connection or adapter, so no connection is held between calls. Query and ExecuteDataTable let
 * Fill open and close the connection, while the command-based methods open it themselves.
 * ExecuteSqlTran runs a batch on one connection inside a transaction, and ExecuteSqlTran_1 wraps
 * it for an ArrayList.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace dbHelper
{
    /// <summary>
    /// SQL Server access for the DAL classes: each call opens its own connection.
    /// </summary>
    public class DB
    {
        /// <summary>
        /// Fixed at construction; every call builds a new connection from it.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Takes the connection string named "ConnectionString" from the program's configuration file.
        /// </summary>
        public DB() : this(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString)
        {
        }

        public DB(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet Query(string sql)
        {
            // Fill opens a closed connection and closes it again afterwards, so no explicit Open
            // is needed in the adapter methods.
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connectionString))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public DataTable ExecuteDataTable(string sql)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connectionString))
            {
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            }
        }

        public object ExecuteScalar(string sql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // Returns the first column of the first row; null when there are no rows, and
                // DBNull when that cell is NULL.
                return command.ExecuteScalar();
            }
        }

        public int ExecuteNonQuery(string sql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs every statement in one transaction, rolled back if any fails; returns the rows affected.
        /// </summary>
        public int ExecuteSqlTran(IEnumerable sqlList)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        int rows = 0;
                        // Each item is cast to string, so a non-string item throws and is rolled
                        // back like a failing statement. An empty list commits nothing and returns
                        // 0.
                        foreach (string sql in sqlList)
                        {
                            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
                            {
                                rows += command.ExecuteNonQuery();
                            }
                        }
                        // Commits only after every statement has run; rows is the sum of their
                        // counts, so statements affecting 2 and 3 rows return 5.
                        transaction.Commit();
                        return rows;
                    }
                    catch
                    {
                        // Rolls back, then rethrows so the caller gets the original exception.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// ExecuteSqlTran for an ArrayList of statements: true once all of them are committed.
        /// </summary>
        public bool ExecuteSqlTran_1(ArrayList sqlList)
        {
            // Returns only true: any failure reaches the caller as the rethrown exception.
            ExecuteSqlTran(sqlList);
            return true;
        }
    }
}
