/*
 * Reads discharge-completion records from t_MFG_WorkOrderDischargeCompleteRecord for a report by
 * building SQL from a DischargeCompleteRecordModel and running it through the shared db helper.
 * All three queries apply the same filters: a work order substring, the scale type, the
 * middle-bucket flag and a createTime range. The count query and the paged query work as a pair,
 * with the count giving the total behind the page numbers. The third query returns every matching
 * row with the paged query's columns minus the row number.
 */
using System;
using System.Text;
using System.Data;
using dbHelper;
using Common;
using FormSystem.Model;

namespace FormSystem.DAL.Forms
{
    /// <summary>
    /// 放料完成记录
    /// </summary>
    public class D_Rpt_DischargeComplete
    {
        /// <summary>
        /// Helper that every query in this class runs through; whichever constructor is used sets
        /// it.
        /// </summary>
        DB db;
        public D_Rpt_DischargeComplete()
        {
            db = new dbHelper.DB();
        }
        public D_Rpt_DischargeComplete(string connectionString)
        {
            // Uses the supplied connection string instead of the helper's default connection.
            db = new dbHelper.DB(connectionString);
        }

        /// <summary>
        /// 获取放料完成记录数合计
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int GetDischargeCompleteRecordTotalCount(DischargeCompleteRecordModel model)
        {

            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                // The where 1=1 lets each optional filter below be appended as an " and ..."
                // clause, whether or not an earlier filter was added.
                sqlBuilder.AppendLine(@"SELECT count(*) FROM [dbo].[t_MFG_WorkOrderDischargeCompleteRecord] where 1=1 ");

                //条件
                if (!string.IsNullOrEmpty(model.WorkOrderNo))
                {
                    // Substring match, so the text may appear anywhere in WorkOrderNo; a null or
                    // empty value adds no filter.
                    sqlBuilder.AppendLine(" and WorkOrderNo like '%" + model.WorkOrderNo.Replace("'", "''") + @"%'");
                }
                // A ScaleType of 0 means no filter; any other value must match exactly.
                if (model.ScaleType != 0)
                {
                    sqlBuilder.AppendLine(string.Format(@" and ScaleType={0}", model.ScaleType));
                }
                // A value of -1 turns the filter off; a NULL IsMiddleBucket in the table counts as
                // 0, so such rows match a filter value of 0.
                if (model.IsMiddleBucket != -1) //0:是，1：不是
                {
                    sqlBuilder.AppendLine(string.Format(@" and isnull(IsMiddleBucket,0)={0}", model.IsMiddleBucket));
                }

                // Both bounds are formatted before their null checks, but each string goes into
                // the SQL only when the matching model bound is non-null.
                string FromTime = Convert.ToDateTime(model.FromTime).ToString(DateFormatConst.DBDateTimeFormat);//出场开始时间
                string ToTime = Convert.ToDateTime(model.ToTime).ToString(DateFormatConst.DBDateTimeFormat);//出场结束时间
                if (model.FromTime != null)
                {
                    // Both bounds are inclusive, so a record created exactly at FromTime or ToTime
                    // is counted.
                    sqlBuilder.AppendLine(@" and createTime>='" + FromTime + "'");
                }
                if (model.ToTime != null)
                {
                    sqlBuilder.AppendLine(@" and createTime<='" + ToTime + "'");
                }


                // COUNT(*) always returns one row, so the scalar is present; it is parsed from its
                // text form.
                return int.Parse(db.ExecuteScalar(sqlBuilder.ToString()).ToString());
            }
            catch
            {
                // Rethrows the original exception unchanged, keeping its stack trace.
                throw;
            }
        }

        /// <summary>
        /// 获取放料完成记录（分页）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public DataTable GetDischargeCompleteRecordByPage(DischargeCompleteRecordModel model)
        {

            try
            {   
                string FromTime = Convert.ToDateTime(model.FromTime).ToString(DateFormatConst.DBDateTimeFormat);//出场开始时间
                string ToTime = Convert.ToDateTime(model.ToTime).ToString(DateFormatConst.DBDateTimeFormat);//出场结束时间               
                // Row numbers are 1-based and both ends are inclusive: page 3 with 20 per page
                // gives Start 41 and End 60.
                int Start = (model.CurrentPage - 1) * model.EveryPageCount + 1;
                int End = model.CurrentPage * model.EveryPageCount;              

                StringBuilder sqlBuilder = new StringBuilder();

                // Rows are numbered in createTime order over the filtered set only, so page
                // boundaries follow the same filters as the count method's total.
                sqlBuilder.AppendLine(@"SELECT * FROM
(SELECT ROW_NUMBER()over(order by createTime) AS rownumber, WorkOrderNo,OrderBatchNum as Batch,Section,ScaleType ScaleTypeName
,case when isnull(IsMiddleBucket,0)=0 then '是' else '否' end as IsMiddleBucket
,DischargeTotalTime,DischargeZeroReading , createTime
  FROM [dbo].[t_MFG_WorkOrderDischargeCompleteRecord] where 1=1 ");
                //条件
                if (!string.IsNullOrEmpty(model.WorkOrderNo))
                {
                    sqlBuilder.AppendLine(" and WorkOrderNo like '%" + model.WorkOrderNo.Replace("'", "''") + @"%'");
                }
                if (model.ScaleType != 0)
                {
                    sqlBuilder.AppendLine(string.Format(@" and ScaleType={0}", model.ScaleType));
                }
                if (model.IsMiddleBucket != -1)
                {
                    // NULL and 0 are grouped together here, matching the "是" label that the select
                    // shows for them.
                    sqlBuilder.AppendLine(string.Format(@" and isnull(IsMiddleBucket,0)={0}", model.IsMiddleBucket));
                }
                if (model.FromTime != null)
                {
                    sqlBuilder.AppendLine(@" and createTime>='" + FromTime + "'");
                }
                if (model.ToTime != null)
                {
                    sqlBuilder.AppendLine(@" and createTime<='" + ToTime + "'");
                }
                // Closes the numbered subquery and keeps only the rows of the requested page.
                sqlBuilder.AppendLine(string.Format(@" )  t where t.rownumber>={0} AND t.rownumber<={1}",Start,End));

                // The result includes the rownumber column alongside the report columns.
                return db.ExecuteDataTable(sqlBuilder.ToString());
            }
            catch
            {
                throw;
            }
        }


        public DataTable GetDischargeCompleteRecord(DischargeCompleteRecordModel model)
        {

            try
            {

                StringBuilder sqlBuilder = new StringBuilder();

                // Same columns and filters as the paged query but without row numbers or paging,
                // so it returns all matching rows with no ORDER BY and thus no set order.
                sqlBuilder.AppendLine(@"SELECT WorkOrderNo,OrderBatchNum as Batch,Section,ScaleType ScaleTypeName
,case when isnull(IsMiddleBucket,0)=0 then '是' else '否' end as IsMiddleBucket
,DischargeTotalTime,DischargeZeroReading , createTime
  FROM [dbo].[t_MFG_WorkOrderDischargeCompleteRecord] where 1=1 ");
                //条件
                if (!string.IsNullOrEmpty(model.WorkOrderNo))
                {
                    sqlBuilder.AppendLine(" and WorkOrderNo like '%" + model.WorkOrderNo.Replace("'", "''") + @"%'");
                }
                if (model.ScaleType != 0)
                {
                    sqlBuilder.AppendLine(string.Format(@" and ScaleType={0}", model.ScaleType));
                }
                if (model.IsMiddleBucket != -1)
                {
                    sqlBuilder.AppendLine(string.Format(@" and isnull(IsMiddleBucket,0)={0}", model.IsMiddleBucket));
                }

                string FromTime = Convert.ToDateTime(model.FromTime).ToString(DateFormatConst.DBDateTimeFormat);//出场开始时间
                string ToTime = Convert.ToDateTime(model.ToTime).ToString(DateFormatConst.DBDateTimeFormat);//出场结束时间
                if (model.FromTime != null)
                {
                    sqlBuilder.AppendLine(@" and createTime>='" + FromTime + "'");
                }
                if (model.ToTime != null)
                {
                    sqlBuilder.AppendLine(@" and createTime<='" + ToTime + "'");
                }


                // Rethrown exceptions below reach the caller unchanged, as in the other two
                // methods.
                return db.ExecuteDataTable(sqlBuilder.ToString());
            }
            catch
            {
                throw;
            }
        }
    }
}
