/*
 * Handles a scanned material barcode. IsValidBarcode looks it up in the linked barcode table and
 * returns the tanks and channel kinds on the given machine that can take it, or sets an error
 * code. AddBarcodeToBucket books the barcode's unit weight into the linked stock table and marks
 * it used. AddAlarmLog writes one alarm row stamped with the database server's time. Text reaches
 * the SQL through SqlEscape, which doubles single quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using dbHelper;
using ControllerModel;

namespace ControllerDAL
{
	 /// <summary>
	 /// 条码扫描
	 /// </summary>
	 public class D_BarcodeScanning
	 {
	  private dbHelper.DB dbo;

	  public D_BarcodeScanning()
	  {
	   dbo = new dbHelper.DB();
	  }

	  public D_BarcodeScanning(string connectionString)
	  {
	   dbo = new dbHelper.DB(connectionString);
	  }

	  private static string SqlEscape(object value)
	  {
	   return value == null ? null : value.ToString().Replace("'", "''");
	  }

	  /// <summary>
	  ///  验证二维码是否正常，是否有效
	  /// </summary>
	  /// <param name="BarcodeNO">二维码编号</param>
	  /// <param name="ErrorNo">错误编号</param>
	  /// <param name="MachineID">设备编号</param>
	  /// <param name="ScaleType">秤型</param>
	  /// <param name="BarcodeCheckingType">验证类型 1：整个系统只验证一次(适用于发一发二) 2：每次都验证(适用于前后回线)</param>
	  /// <returns></returns>
	  public List<BarcodeScanningModel> IsValidBarcode(string BarcodeNO, ref int ErrorNo, int MachineID, string ScaleType, string BarcodeCheckingType, bool MaterialNeedExpDate)
	  {
	   // ErrorNo is reset first. After the method, 0 comes with a non-empty list, and every other
	   // code comes with an empty one.
	   ErrorNo = 0;
	   List<BarcodeScanningModel> Bsml = new List<BarcodeScanningModel>();
	   BarcodeScanningModel bsm = new BarcodeScanningModel();
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    // Returns one row per tank holding the barcode's material. The channel columns are 0 when
	    // that tank has no fitting channel on this machine, because those conditions sit in the
	    // join and not in the where clause.
	    sb.AppendLine(" select t1.BeUsed,t1.ExpirationDate,t2.BucketNo BucketNo2,ISNULL( t2.[PlcBucketNo] ,0) BucketNo,ISNULL(t3.ChannelType,0) ChannelType ");
	    sb.AppendLine(" from Tanks.LineInventory.dbo.t_BAS_MaterialBarcode t1");
	    sb.AppendLine(" left join t_BAS_Buckets t2 on t1.MaterialNo=t2.MaterialNo");
	    sb.AppendLine(" left join t_BAS_MachineChannels t3 on t3.BucketID = t2.id ");
	    // ScaleType.Length caps the channel type. For example, a two-letter ScaleType allows types
	    // 1 and 2.
	    sb.AppendLine(string.Format(" and t3.MachineID ={0} and t3.ChannelType <= {1}", MachineID, ScaleType.Length));
	    sb.AppendFormat(" where t1.Barcode='{0}'", SqlEscape(BarcodeNO));
	    DataTable dt = dbo.ExecuteDataTable(sb.ToString());
	    if (dt.Rows.Count > 0)
	    {
	     // Only the rows of tanks with a channel on this machine are used; a barcode with none
	     // is rejected with 92.
	     DataRow[] channelRows = dt.Rows.Cast<DataRow>().Where(r => int.Parse(r["BucketNo"].ToString()) != 0 && int.Parse(r["ChannelType"].ToString()) != 0).ToArray();
	     if (channelRows.Length == 0)
	     {
	      ErrorNo = 92;//设备未配置贮料罐
	     }
	     else if (dt.Rows[0]["BeUsed"].ToString().ToUpper() == "TRUE")
	     {
	      if (BarcodeCheckingType == "2")
	      {
	       foreach (DataRow item in channelRows)
	       {
	        bsm = new BarcodeScanningModel();
	        int ChannelType = int.Parse(item["ChannelType"].ToString());
	        // The channel type selects a letter of ScaleType, counting from 1: "P" maps to 1, any
	        // other letter to 3. For example, ScaleType "PS" with channel type 2 reads "S" and
	        // gives 3.
	        ChannelType = ScaleType.Substring(ChannelType - 1, 1) == "P" ? 1 : 3;//有可能是单秤单卸
	        bsm.ChannelType = ChannelType;
	        bsm.BucketNo = int.Parse(item["BucketNo"].ToString());
	        bsm.BucketNo2 = item["BucketNo2"].ToString();
	        Bsml.Add(bsm);
	       }
	      }
	      else
	       ErrorNo = 93;//条码已使用
	     }
	     else if (dt.Rows[0]["ExpirationDate"].ToString() != "" && DateTime.Parse(dt.Rows[0]["ExpirationDate"].ToString()) < DateTime.Now)
	     {
	      if (!MaterialNeedExpDate)
	      {
	       foreach (DataRow item in channelRows)
	       {
	        bsm = new BarcodeScanningModel();
	        int ChannelType = int.Parse(item["ChannelType"].ToString());
	        ChannelType = ScaleType.Substring(ChannelType - 1, 1) == "P" ? 1 : 3;//有可能是单秤单卸
	        bsm.ChannelType = ChannelType;
	        bsm.BucketNo = int.Parse(item["BucketNo"].ToString());
	        bsm.BucketNo2 = item["BucketNo2"].ToString();
	        Bsml.Add(bsm);
	       }
	      }
	      else
	       ErrorNo = 94;//物料已过期
	     }
	     else//正常扫描
	     {
	      foreach (DataRow item in channelRows)
	      {
	       bsm = new BarcodeScanningModel();
	       int ChannelType = int.Parse(item["ChannelType"].ToString());
	       ChannelType = ScaleType.Substring(ChannelType - 1, 1) == "P" ? 1 : 3;//有可能是单秤单卸
	       bsm.ChannelType = ChannelType;
	       bsm.BucketNo = int.Parse(item["BucketNo"].ToString());
	       bsm.BucketNo2 = item["BucketNo2"].ToString();
	       Bsml.Add(bsm);
	      }
	     }
	    }
	    else
	    {
	     // No row at all means the barcode is not in the barcode table.
	     ErrorNo = 91;//未配置的条码编号
	    }
	   }
	   catch
	   {
	    throw;
	   }
	   return Bsml;
	  }

	  /// <summary>
	  /// 添加报警日志
	  /// </summary>
	  /// <param name="am"></param>
	  public void AddAlarmLog(SysAlarmModel am)
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    sb.AppendFormat("insert into t_SYS_AlarmLog(AlarmGroup,AlarmTime,AlarmCode,AlarmMsg,Notes) values('{0}',getdate(),'{1}','{2}','{3}')",
	     new object[] { SqlEscape(am.AlarmGroup), SqlEscape(am.AlarmCode), SqlEscape(am.AlarmMsg), SqlEscape(am.AlarmNote) });
	    dbo.ExecuteNonQuery(sb.ToString());
	   }
	   catch
	   {
	    throw;
	   }
	  }

	  /// <summary>
	  /// 添加到料仓条码表中、添加到料仓中
	  /// </summary>
	  /// <param name="mbm"></param>
	  /// <param name="MachineID"></param>
	  public void AddBarcodeToBucket(MaterialBarcodeModel mbm, int MachineID)
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    sb.AppendLine(string.Format("select COUNT(Barcode) from Tanks.LineInventory.dbo.t_BAS_BucketStock where Barcode='{0}'", SqlEscape(mbm.Barcode)));
	    int count = int.Parse(dbo.ExecuteScalar(sb.ToString()).ToString());
	    // When the barcode is not yet in stock, a stock row is copied from its barcode row, with
	    // Qty and SignedQty both set to UnitBarcodeWeight. The barcode is then marked used. The
	    // insert copies nothing when BeUsed is already 1 or the tank number differs from
	    // mbm.BucketNo.
	    if (count == 0)
	    {
	     sb.Clear();
	     sb.AppendLine("insert into Tanks.LineInventory.dbo.t_BAS_BucketStock(MaterialNo,BucketNo,Qty,SignedQty,Barcode,op1) select t1.MaterialNo,t2.BucketNo,UnitBarcodeWeight,UnitBarcodeWeight,Barcode,");
	     sb.AppendLine(string.Format("'{0}' from Tanks.LineInventory.dbo.t_BAS_MaterialBarcode t1 left join t_BAS_Buckets t2 on t1.MaterialNo=t2.MaterialNo  where Barcode='{2}' and BeUsed=0 and BucketNo='{3}'",
	      new object[] { SqlEscape(mbm.op1), MachineID, SqlEscape(mbm.Barcode), SqlEscape(mbm.BucketNo) }));
	     dbo.ExecuteNonQuery(sb.ToString());

	     sb.Clear();
	     sb.AppendFormat("update Tanks.LineInventory.dbo.t_BAS_MaterialBarcode set BeUsed=1 where Barcode='{0}'", SqlEscape(mbm.Barcode));
	     dbo.ExecuteNonQuery(sb.ToString());
	    }
	    else
	    {
	     sb.Clear();
	     // When the barcode already has stock, one more unit weight is added to both quantities
	     // and Validflag is set to 1. That makes the row count again in the Validflag = 1 stock
	     // sums.
	     sb.AppendFormat("update Tanks.LineInventory.dbo.t_BAS_BucketStock set Qty=ISNULL(Qty,0)+t1.UnitBarcodeWeight,SignedQty=ISNULL(SignedQty,0)+t1.UnitBarcodeWeight,Validflag=1 from Tanks.LineInventory.dbo.t_BAS_MaterialBarcode t1 where t_BAS_BucketStock.Barcode=t1.Barcode and t1.Barcode='{0}'", SqlEscape(mbm.Barcode));
	     dbo.ExecuteNonQuery(sb.ToString());
	    }
	   }
	   catch
	   {
	    throw;
	   }
	  }
	 }
}
