/*
 * Writes operation-log rows by building one INSERT statement per change entry and running all of
 * them in a single DB.ExecuteSqlTran call. The form, type, operator and time come from the shared
 * operationlog argument. The object, field and old and new values come from each list item.
 */
using ControllerModel;
using dbHelper;
using System;
using System.Collections.Generic;
using System.Text;

namespace ControllerDAL
{
    public class D_OperationLog
    {
        /// <summary>
        /// Set by either constructor, using the default or the supplied connection string.
        /// </summary>
        private DB dbo;
        public D_OperationLog()
        {
            dbo = new DB();
        }
        public D_OperationLog(string connectionString)
        {
            dbo = new DB(connectionString);
        }

        /// <summary>
        /// 添加操作日志
        /// </summary>
        /// <param name="listOper"></param>
        /// <param name="operationlog"></param>
        public void AddOperationLogs(List<ControllerModel.OperationLog> listOper, ControllerModel.OperationLog operationlog)
        {
            try
            {
                StringBuilder strSql = new StringBuilder();
                List<string> list = new List<string>();
                foreach (OperationLog item in listOper)
                {
                    // The builder is reused, so clearing it keeps each statement to a single row.
                    strSql.Clear();
                    strSql.AppendLine("INSERT INTO [dbo].[t_SYS_OperationLog]" +
                        "([OperatingForm],[OperatingType] ,[Operator] ,[OperatingObject],[Field] ,[OldValve] ,[NewValue],[OperatingTime]) VALUES(");
                    // Values are inlined as quoted literals: SqlEscape turns O'Neil into O''Neil,
                    // a null becomes '' because string.Format prints null as empty, and the time
                    // is written to the second.
                    strSql.AppendLine(string.Format(" '{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')", SqlEscape(operationlog.OperatingForm),
                         SqlEscape(operationlog.OperatingType), SqlEscape(operationlog.Operator), SqlEscape(item.OperatingContent), SqlEscape(item.Field), SqlEscape(item.OldValue),
                         SqlEscape(item.NewValue), operationlog.OperatingTime.ToString("yyyy-MM-dd HH:mm:ss")));
                    list.Add(strSql.ToString());
                }
                // If listOper is empty, an empty statement list is passed.
                dbo.ExecuteSqlTran(list);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static string SqlEscape(object value)
        {
            // Null stays null, which string.Format then renders as an empty string.
            return value == null ? null : value.ToString().Replace("'", "''");
        }
    }
}
