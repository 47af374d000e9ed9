/*
 * Builds a per-formula production summary for a day range from t_MFG_WeighingRecord. It counts
 * distinct valid batches and those flagged with errors, then joins through t_MFG_WorkOrder to
 * t_MFG_Formula. Each result row has the formula code and name, the total and NG batch counts, the
 * NG percentage and the range bounds used.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using dbHelper;
using Common;

namespace FormSystem.DAL.Forms
{
    /// <summary>
    /// 称量记录
    /// </summary>
    public class D_Rpt_WeighingRecord
    {
        DB db;
        public D_Rpt_WeighingRecord()
        {
            db = new dbHelper.DB();
        }
        public D_Rpt_WeighingRecord(string connectionString)
        {
            db = new dbHelper.DB(connectionString);
        }

  
        /// <summary>
        /// 获取生产统计表
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <returns></returns>
        public DataTable GetProductionStatistics(DateTime From, DateTime To)
        {
            try
            {
                // The range starts at midnight of From; to is the last second of To's day, so if
                // To is 15:30 on some day, to becomes 23:59:59 of that day.
                string from = From.ToString("yyyy-MM-dd");
                string to =To.AddDays(1).Date.AddSeconds(-1).ToString(DateFormatConst.DBDateTimeFormat);
               
                StringBuilder sql = new StringBuilder();

                sql.AppendLine(@"select FormulaCode,FormulaName, TotalBatch ,NGBatch,");
                // NG percentage rounded to two decimals, e.g. 3 NG out of 40 batches gives 7.5;
                // TotalBatch comes from a grouped count, so it is at least 1.
                sql.AppendLine(@"cast(ISNULL( (Cast(CAST(NGBatch*100 AS FLOAT)/TotalBatch As decimal(16,2))),0 ) as real) as NGRate,");
                sql.AppendFormat(@"'{0}' as FromTime,'{1}' as ToTime ", from, to);
                sql.AppendLine(@"from( ");
                sql.AppendLine("select  tt.FormulaCode, tt.FormulaName,SUM(tt.Batch) as TotalBatch ,SUM(tt.NGBatch) as NGBatch ");
                sql.AppendLine("from (select t3.FormulaCode ,t3.FormulaName,COUNT(Batch) as Batch,isnull (t6.NGBatch,0) as NGBatch ");
                // A batch counts once per work order even with several weighing rows, and only
                // rows with IsValid=1 inside the range count.
                sql.AppendFormat("from (select distinct WorkOrderNo,Batch from [dbo].[t_MFG_WeighingRecord] where [WeighTime] >='{0}' and [WeighTime]<='{1}' and IsValid=1) t1 ",from,to);
                sql.AppendLine("left join (select WorkOrderNo,count(Batch) as NGBatch from "); 
                // NG batches are distinct valid batches with any nonzero IsError, counted per work
                // order; work orders with none get 0 through isnull.
                sql.AppendFormat("(select distinct WorkOrderNo,Batch from [dbo].[t_MFG_WeighingRecord] where [WeighTime] >='{0}' and [WeighTime]<='{1}' and IsError!=0 and IsValid=1  ) A ",from,to);
                sql.AppendLine("group by WorkOrderNo)  t6 on  t6.WorkOrderNo =  t1.WorkOrderNo ");
                sql.AppendLine("left join  t_MFG_WorkOrder t2 on t2.WorkOrderNo = t1.WorkOrderNo ");
                sql.AppendLine("left join t_MFG_Formula t3 on t3.GUID = t2.FormulaGUID ");
                // The inner grouping gives one row per work order, and the outer query sums those
                // per formula; work orders with no matching formula fall into a group with null
                // code and name.
                sql.AppendLine("group by t3.FormulaCode,t3.FormulaName ,t1.WorkOrderNo,t6.NGBatch ");
                sql.AppendLine(") tt group by  FormulaCode,FormulaName)tn ");
              

               return db.ExecuteDataTable(sql.ToString());
            }
            catch { throw; }
        }
    }
}
