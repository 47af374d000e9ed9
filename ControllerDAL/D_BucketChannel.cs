/*
 * Keeps the local part and tank tables in step with a central copy on the linked Tanks2 server.
 * IsBasicDataChange compares the central change GUID with the stored local one.
 * UpdateLocalBasicInformation copies parts and tanks, and UpdateBasicDataChange stores the central
 * GUID locally so that later checks report no change. Calling UpdateBasicDataChange only after a
 * successful copy matters: once the GUIDs match, a skipped copy is no longer reported. GetBuckets
 * returns the local tank table.
 */
using System;
using System.Linq;
using System.Text;
using dbHelper;
using System.Data;
using System.Collections;

namespace ControllerDAL
{
	 public class D_BucketChannel
	 {
	  private dbHelper.DB dbo;

	  public D_BucketChannel()
	  {
	   dbo = new dbHelper.DB();
	  }

	  public D_BucketChannel(string connectionString)
	  {
	   dbo = new dbHelper.DB(connectionString);
	  }

	  /// <summary>
	  /// 获取贮料罐表T-AMS系统.xls
	  /// </summary>
	  /// <returns></returns>
	  public DataSet GetBuckets()
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    sb.AppendLine(" SELECT [id] ");
	    sb.AppendLine("       ,[AreaNo] ");
	    sb.AppendLine("       ,[BucketGroup] ");
	    sb.AppendLine("       ,[BucketNo] ");
	    sb.AppendLine("       ,[PlcBucketNo] ");
	    sb.AppendLine("       ,[ChannelNum] ");
	    sb.AppendLine("       ,[MaterialNo] ");
	    sb.AppendLine("       ,[EditTime] ");
	    sb.AppendLine("       ,[MaterialEditTime] ");
	    sb.AppendLine("       ,[MesBinId] ");
	    sb.AppendLine("   FROM [dbo].[t_BAS_Buckets] ");
	    return dbo.Query(sb.ToString());
	   }
	   catch (Exception ex)
	   {
	    throw ex;
	   }
	  }

	  /// <summary>
	  /// 基础数据是否有修改
	  /// </summary>
	  /// <returns></returns>
	  public bool IsBasicDataChange()
	  {
	   bool result = false;

	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    // Central GUIDs are left-joined to local ones, so a local id is 0 when there is no match.
	    sb.AppendLine(" select ISNULL(t2.id,0) id ");
	    sb.AppendLine(" from Tanks2.AMMWS.dbo.t_BAS_BasicDataChange t1");
	    sb.AppendLine(" left join t_BAS_BasicDataChange t2");
	    sb.AppendLine(" on t1.DataChangeGUID = t2.DataChangeGUID");
	    object o = dbo.ExecuteScalar(sb.ToString());
	    // ExecuteScalar reads the first row only. The result is true, meaning changed, when the
	    // central table is empty (o is null) or when its first GUID has no local match (id 0).
	    result = !(o != null && Convert.ToInt32(o) > 0);
	   }
	   catch
	   {
	    throw;
	   }

	   return result;
	  }

	  /// <summary>
	  /// 更新本地基础数据状态
	  /// </summary>
	  /// <returns></returns>
	  public bool UpdateBasicDataChange()
	  {
	   bool result = false;

	   try
	   {
	    // An empty local table first gets one placeholder row, because the update below only
	    // changes rows that exist.
	    if (!(int.Parse(dbo.ExecuteScalar("select COUNT(*) from t_BAS_BasicDataChange").ToString()) > 0))
	    {
	     dbo.ExecuteNonQuery("insert into t_BAS_BasicDataChange(DataChangeGUID) values('')");
	    }

	    StringBuilder sb = new StringBuilder();
	    // There is no where clause, so every local row takes the first central GUID.
	    sb.AppendLine(" update t_BAS_BasicDataChange ");
	    // Without a where clause, every row gets the central GUID, so IsBasicDataChange then finds
	    // a match until the central data changes again.
	    sb.AppendLine(" set DataChangeGUID = (select top 1 DataChangeGUID from Tanks2.AMMWS.dbo.t_BAS_BasicDataChange) ");

	    int i = dbo.ExecuteNonQuery(sb.ToString());

	    // True when the update reports at least one changed row.
	    if (i > 0) result = true;
	   }
	   catch
	   {
	    throw;
	   }

	   return result;
	  }

	  /// <summary>
	  /// 更新本地基础数据
	  /// </summary>
	  /// <returns></returns>
	  public bool UpdateLocalBasicInformation()
	  {
	   bool result = false;

	   try
	   {
	    // The statements are collected in order: update, insert, then delete for parts, then the
	    // same for tanks. They are passed as one list to ExecuteSqlTran_1, whose bool result is
	    // returned.
	    ArrayList sqlList = new ArrayList();
	    StringBuilder sb = new StringBuilder();

	    #region t_BAS_Parts

	    sb.Clear();
	    sb.AppendLine(" update t_BAS_Parts ");
	    sb.AppendLine(" set t_BAS_Parts.PartName = t2.PartName ");
	    sb.AppendLine(" ,t_BAS_Parts.UnitBarcodeWeight = t2.UnitBarcodeWeight ");
	    sb.AppendLine(" ,t_BAS_Parts.UsefulLife=t2.UsefulLife ");
	    sb.AppendLine(" ,t_BAS_Parts.EditTime = t2.EditTime ");
	    sb.AppendLine(" from t_BAS_Parts t1,Tanks2.AMMWS.dbo.t_BAS_Parts t2 ");
	    sb.AppendLine(" where t1.PartNo = t2.PartNo ");
	    // Parts are matched by PartNo and rewritten only when EditTime differs.
	    sb.AppendLine(" and t1.EditTime != t2.EditTime ");
	    sqlList.Add(sb.ToString());

	    sb.Clear();
	    sb.AppendLine(" insert into t_BAS_Parts ");
	    sb.AppendLine(" ([PartNo],[PartName],[PartClass],[Units],[UnitBagWeight] ");
	    sb.AppendLine(" ,[UnitBarcodeWeight],[BarcodeFormat],[UsefulLife],[Notes],[ValidFlag] ");
	    sb.AppendLine(" ,[SafeStock],[Creator],[CreateTime],[Editor],[EditTime]) ");
	    sb.AppendLine(" select  ");
	    sb.AppendLine("  t1.[PartNo],t1.[PartName],t1.[PartClass],t1.[Units],t1.[UnitBagWeight] ");
	    sb.AppendLine(" ,t1.[UnitBarcodeWeight],t1.[BarcodeFormat],t1.[UsefulLife],t1.[Notes],t1.[ValidFlag] ");
	    sb.AppendLine(" ,t1.[SafeStock],t1.[Creator],t1.[CreateTime],t1.[Editor],t1.[EditTime] ");
	    sb.AppendLine(" from Tanks2.AMMWS.dbo.t_BAS_Parts t1 ");
	    sb.AppendLine(" left join t_BAS_Parts t2 ");
	    sb.AppendLine(" on t1.PartNo = t2.PartNo ");
	    // Central parts with no local PartNo are inserted in central id order.
	    sb.AppendLine(" where t2.PartNo is null ");
	    sb.AppendLine(" order by t1.id");
	    sqlList.Add(sb.ToString());

	    sb.Clear();
	    sb.AppendLine(" delete t1  ");
	    sb.AppendLine(" from t_BAS_Parts t1  ");
	    sb.AppendLine(" left join Tanks2.AMMWS.dbo.t_BAS_Parts t2 ");
	    sb.AppendLine(" on t1.PartNo = t2.PartNo");
	    // Local parts with no central PartNo are removed.
	    sb.AppendLine(" where t2.PartNo is null");
	    sqlList.Add(sb.ToString());

	    #endregion

	    #region t_BAS_Buckets

	    sb.Clear();
	    sb.AppendLine(" update t_BAS_Buckets ");
	    sb.AppendLine(" set t_BAS_Buckets.BucketGroup = t2.BucketGroup ");
	    sb.AppendLine(" ,t_BAS_Buckets.PlcBucketNo = t2.PlcBucketNo ");
	    sb.AppendLine(" ,t_BAS_Buckets.MaterialNo=t2.MaterialNo ");
	    sb.AppendLine(" ,t_BAS_Buckets.ChannelNum=t2.ChannelNum ");
	    sb.AppendLine(" ,t_BAS_Buckets.EditTime = t2.EditTime ");
	    sb.AppendLine(" ,t_BAS_Buckets.MaterialEditTime = t2.MaterialEditTime ");
	    sb.AppendLine(" from t_BAS_Buckets t1,Tanks2.AMMWS.dbo.t_BAS_Buckets t2 ");
	    sb.AppendLine(" where t1.AreaNo = t2.AreaNo  and t1.BucketNo = t2.BucketNo ");
	    // Tanks are matched on AreaNo plus BucketNo and refreshed only when MaterialEditTime
	    // differs. A change in EditTime alone is not copied.
	    sb.AppendLine(" and t1.MaterialEditTime != t2.MaterialEditTime ");
	    sqlList.Add(sb.ToString());

	    sb.Clear();
	    sb.AppendLine(" insert into t_BAS_Buckets ");
	    sb.AppendLine(" ([AreaNo],[BucketGroup],[BucketNo],[PlcBucketNo],[MaterialNo],[EditTime],[MaterialEditTime],ChannelNum) ");
	    sb.AppendLine(" select  ");
	    sb.AppendLine("  t1.[AreaNo],t1.[BucketGroup],t1.[BucketNo],t1.[PlcBucketNo],t1.[MaterialNo],t1.[EditTime],t1.[MaterialEditTime],t1.[ChannelNum] ");
	    sb.AppendLine(" from Tanks2.AMMWS.dbo.t_BAS_Buckets t1 ");
	    sb.AppendLine(" left join t_BAS_Buckets t2 ");
	    sb.AppendLine(" on t1.AreaNo = t2.AreaNo  and t1.BucketNo = t2.BucketNo ");
	    // Central tanks with no local area and tank pair are inserted in central id order.
	    sb.AppendLine(" where t2.BucketNo is null ");
	    sb.AppendLine(" order by t1.id");
	    sqlList.Add(sb.ToString());

	    sb.Clear();
	    sb.AppendLine(" delete t1  ");
	    sb.AppendLine(" from t_BAS_Buckets t1 ");
	    sb.AppendLine(" left join Tanks2.AMMWS.dbo.t_BAS_Buckets t2 ");
	    sb.AppendLine(" on t1.AreaNo = t2.AreaNo  and t1.BucketNo = t2.BucketNo ");
	    // Local tanks missing centrally are removed.
	    sb.AppendLine(" where t2.BucketNo is null ");
	    sqlList.Add(sb.ToString());
	    #endregion

	    result = dbo.ExecuteSqlTran_1(sqlList);
	   }
	   catch
	   {
	    throw;
	   }

	   return result;
	  }
	 }
}
