/*
 * Serves configuration data. It reads rows of the app config table, optionally for one group, and
 * compares the SQL Server date with the local date. It also moves IO values both ways between an
 * XML file and a DataGridView. Both XML methods expect IOGroup elements identified by a Name
 * attribute, with child elements carrying ClientHandle, IOValue and an optional Type. Grid rows
 * are paired with those children by ClientHandle, and nothing happens when the file does not
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using dbHelper;

namespace ControllerDAL
{
	 public class D_AppConfig
	 {
	  private dbHelper.DB dbo;
	  public D_AppConfig()
	  {
	   dbo = new dbHelper.DB();
	  }

	  public D_AppConfig(string connectionString)
	  {
	   dbo = new dbHelper.DB(connectionString);
	  }

	  /// <summary>
	  /// Doubles single quotes so the value can sit inside a quoted SQL literal. Non-string values
	  /// go through ToString first, and null stays null.
	  /// </summary>
	  private static string SqlEscape(object value)
	  {
	   return value == null ? null : value.ToString().Replace("'", "''");
	  }

	  /// <summary>
	  /// 获取配置参数
	  /// </summary>
	  /// <param name="GroupCode"></param>
	  /// <returns></returns>
	  public DataTable GetAppConfig(string GroupCode)
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    sb.AppendLine(" select id,GroupCode,ConfigItem,ConfigValue,ConfigTitle,[SerialNumber],[LanguageWordCode] ");
	    sb.AppendLine(" from t_SYS_AppConfig");
	    // A null, empty or blank GroupCode adds no where clause, so every config row is returned.
	    if (!string.IsNullOrWhiteSpace(GroupCode))
	     sb.AppendLine(string.Format(" where GroupCode='{0}'", SqlEscape(GroupCode)));
	    DataTable dt = dbo.ExecuteDataTable(sb.ToString());
	    return dt;
	   }
	   catch
	   {
	    throw;
	   }
	  }

	  #region IO相关


	  /// <summary>
	  /// XML TO DT
	  /// </summary>
	  /// <param name="IOGroup"></param>
	  /// <param name="pFilePath"></param>
	  /// <param name="dgv"></param>
	  public void ReadXmlTodgv(string IOGroup, string pFilePath, DataGridView dgv)
	  {
	   try
	   {
	    if (File.Exists(pFilePath))
	    {
	     XmlDocument xml = new XmlDocument();
	     xml.Load(pFilePath);

	     // Picks the first IOGroup element anywhere in the document whose Name attribute equals
	     // IOGroup.
	     XmlNode nodeGroup = xml.SelectSingleNode("//IOGroup[@Name = '" + IOGroup + "']");

	     // If no group matches, nothing is read and the grid keeps its values, as WriteDtToXml
	     // leaves the file alone.
	     if (nodeGroup == null)
	      return;
	     // For each child element, the first grid row whose ClientHandle text is equal gets the
	     // value, then the search moves on to the next element. Rows with no matching element keep
	     // their values.
	     foreach (XmlElement element in nodeGroup)
	     {
	      for (int i = 0; i < dgv.Rows.Count; i++)
	      {
	       if (object.Equals(element.Attributes["ClientHandle"].Value, dgv.Rows[i].Cells["ClientHandle"].Value.ToString()))
	       {
	        // An element with a Type attribute holds a switch value: the cell becomes true only
	        // for "1", and an empty IOValue reads as false. Other elements copy their text,
	        // showing empty as "0".
	        if (element.HasAttribute("Type"))//bool
	        {
	         dgv.Rows[i].Cells["IOValue"].Value = (element.Attributes["IOValue"].Value == string.Empty ? "0" : element.Attributes["IOValue"].Value) == "1";
	        }
	        else
	        {
	         dgv.Rows[i].Cells["IOValue"].Value = element.Attributes["IOValue"].Value == string.Empty ? "0" : element.Attributes["IOValue"].Value;
	        }
	        xml.Save(pFilePath);
	        break;
	       }
	      }
	     }
	    }
	   }
	   catch (Exception)
	   {

	    throw;
	   }

	  }

	  /// <summary>
	  /// DT TO XML
	  /// </summary>
	  /// <param name="IOGroup"></param>
	  /// <param name="pFilePath"></param>
	  /// <param name="dgv"></param>
	  public void WriteDtToXml(string IOGroup, string pFilePath, DataGridView dgv)
	  {
	   try
	   {
	    if (File.Exists(pFilePath))
	    {
	     XmlDocument xml = new XmlDocument();
	     xml.Load(pFilePath);
	     XmlNode nodeGroup = xml.SelectSingleNode("//IOGroup[@Name = '" + IOGroup + "']");
	     if (nodeGroup != null)
	     {
	      for (int i = 0; i < dgv.Rows.Count; i++)
	      {
	       bool haveAddress = false;
	       foreach (XmlElement element in nodeGroup)
	       {
	        // Handles are compared as integers here, so "07" in the grid matches "7" in the file.
	        // A non-numeric handle makes int.Parse throw.
	        if (int.Parse(dgv.Rows[i].Cells["ClientHandle"].Value.ToString()) == int.Parse(element.Attributes["ClientHandle"].Value))
	        {
	         haveAddress = true;
	         if (element.HasAttribute("Type"))//如果是开关量
	         {
	          // Switch values are stored as "1" or "0"; the cell must hold a bool, because it is
	          // cast directly.
	          element.Attributes["IOValue"].Value = (bool)dgv.Rows[i].Cells["IOValue"].Value ? "1" : "0";
	         }
	         else
	         {
	          element.Attributes["IOValue"].Value = dgv.Rows[i].Cells["IOValue"].Value.ToString();
	         }
	         break;
	        }
	       }

	       // A grid row whose handle matches no element gets a new Address element holding its
	       // handle, value and name, added to the group.
	       if(!haveAddress)
	       {
	        XmlElement e = xml.CreateElement("Address");
	        e.SetAttribute("ClientHandle", dgv.Rows[i].Cells["ClientHandle"].Value.ToString());
	        e.SetAttribute("IOValue", dgv.Rows[i].Cells["IOValue"].Value.ToString());
	        e.SetAttribute("IOName", dgv.Rows[i].Cells["IOName"].Value.ToString());
	        nodeGroup.AppendChild(e);
	       }
	      }
	      // The file is written once, after every grid row has been applied.
	      xml.Save(pFilePath);
	     }
	     else
	     {

	     }
	    }
	    else
	    {

	    }
	   }
	   catch (Exception)
	   {

	    throw;
	   }
	  }


	  #endregion

	  /// <summary>
	  /// 获取SQL Server服务器日期
	  /// </summary>
	  /// <returns></returns>
	  public bool GetSQLDateTime()
	  {
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    sb.AppendLine("select CONVERT (nvarchar(12),GETDATE(),112)");
	    // Style 112 gives the server date as yyyymmdd, the same form as the local string. So the
	    // result is true only when both clocks are on the same calendar day; the time of day is
	    // ignored.
	    string sqldate = dbo.ExecuteScalar(sb.ToString()).ToString();
	    string localdate = DateTime.Now.ToString("yyyyMMdd");
	    return sqldate == localdate;
	   }
	   catch
	   {
	    throw;
	   }
	  }
	 }
}
