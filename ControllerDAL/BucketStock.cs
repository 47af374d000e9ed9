/*
 * Reads tank stock for display. Each query joins the local tank table to per-tank totals of
 * SignedQty from the linked stock table, counting only rows with Validflag = 1. The SQL runs
 * through the shared DB helper and comes back as a DataTable.
 */
using System.Linq;
using System.Text;
using System.Data;
 

namespace ControllerDAL
{
	 public class BucketStock
	 {
	  private dbHelper.DB dbo;

	  public BucketStock()
	  {
	   dbo = new dbHelper.DB();
	  }

	  public BucketStock(string connectionString)
	  {
	   dbo = new dbHelper.DB(connectionString);
	  }


	  /// <summary>
	  /// 获取分库存
	  /// </summary>
	  /// <returns></returns>
	  public DataTable GetBucketStock()
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    sb.AppendLine("select t1.AreaNo,t1.BucketNo,t1.MaterialNo,t3.PartName,ISNULL(t2.Qty,0) as Qty,ISNULL(t2.Qty,0) Qty2 " +
      "from t_BAS_Buckets t1 ");
	    // Totals are grouped by area and tank, so several barcode rows for one tank become one
	    // sum. A tank with no stock rows gets 0 from the ISNULL above.
	    sb.AppendLine(" left join (select AreaNo,BucketNo,SUM(SignedQty) Qty from Tanks.LineInventory.dbo.t_BAS_BucketStock where Validflag=1 " +
                  "group by AreaNo,BucketNo) t2 ");
	    // Tanks with a null or empty material number are left out. The rest are ordered by area,
	    // then tank.
	    sb.AppendLine(" on t1.AreaNo=t2.AreaNo and t1.BucketNo=t2.BucketNo left join t_BAS_Parts t3 on t1.MaterialNo=t3.PartNo where t1.MaterialNo is not null and t1.MaterialNo<>'' order by AreaNo,BucketNo");
	    return dbo.ExecuteDataTable(sb.ToString());
	   }
	   catch
	   {
	    throw;
	   }
	  }

	  /// <summary>
	  /// 获取通道
	  /// </summary>
	  /// <param name="MachineID">设备编号</param>
	  /// <param name="Length">通道长度</param>
	  /// <returns></returns>
	  public DataTable GetTanksAndQty(int MachineID, int Length)
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    // AreaNoBucketNo puts area and tank into one key. For example, area 1 and tank "A3" give
	    // "1-A3".
	    sb.AppendLine(" select  ChannelType,ChannelNo,BucketID ,t2.BucketNo,(Cast(t2.AreaNo as nvarchar) + '-' + t2.BucketNo) AreaNoBucketNo,t2.PlcBucketNo ");
	    sb.AppendLine(" ,t2.MaterialNo, ISNULL(t3.Qty,0) Qty ");
	    sb.AppendLine(" from t_BAS_MachineChannels  t1 ");
	    sb.AppendLine(" left join t_BAS_Buckets t2 on t2.id = t1.BucketID ");
	    sb.AppendLine(" left join (select AreaNo,BucketNo,SUM(SignedQty) Qty from Tanks.LineInventory.dbo.t_BAS_BucketStock where Validflag=1 group by AreaNo,BucketNo) t3 ");
	    sb.AppendLine(" on t3.AreaNo=t2.AreaNo and t3.BucketNo=t2.BucketNo");
	    // The result keeps only channels of the given machine whose ChannelType is at most Length
	    // and whose tank holds a material.
	    sb.AppendLine(string.Format(" where MachineID='{0}' and (t2.MaterialNo is not null and t2.MaterialNo<>'') and t1.ChannelType <={1} ", MachineID, Length));
	    // ChannelNo is cast to int so channels sort by number: "2" comes before "10", where text
	    // order would put "10" first.
	    sb.AppendLine(" order by ChannelType,CAST(ChannelNo AS int) ");
	    return dbo.ExecuteDataTable(sb.ToString());
	   }
	   catch
	   {
	    throw;
	   }
	  }
	 }
}
