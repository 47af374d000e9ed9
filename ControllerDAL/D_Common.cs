/*
 * Creates a process-data database and, inside it, a table for collected process values.
 * CreateProcessDataBase runs two batches through the DB helper. The first switches to master and
 * creates the database with fixed file settings and options, unless a database of that name
 * already exists. Only when it reports a new database does the second batch add table
 * t_MFG_ProcessDataCollection with its defaults and index. Each batch selects '1' when its object
 * already exists or '2' when it has just been made.
 */
using System.Linq;
using System.Text;

namespace ControllerDAL
{
	 public class D_Common
	 {
	  private dbHelper.DB dbo;
	  public D_Common()
	  {
	   dbo = new dbHelper.DB();
	  }

	  public D_Common(string connectionString)
	  {
	   dbo = new dbHelper.DB(connectionString);
	  }

	  /// <summary>
	  /// Doubles single quotes for the name wherever it sits inside a string literal, such as the
	  /// sysdatabases check and the file names.
	  /// </summary>
	  private static string SqlEscape(string value)
	  {
	   return value == null ? null : value.Replace("'", "''");
	  }

	  /// <summary>
	  /// Doubles closing brackets so the name stays a single identifier inside [ ]. For example,
	  /// a]b becomes [a]]b].
	  /// </summary>
	  private static string IdentifierEscape(string value)
	  {
	   return value == null ? null : value.Replace("]", "]]");
	  }

      /// <summary>
      /// 创建数据库
      /// </summary>
      /// <param name="DbName"></param>
      /// <returns></returns>
	  public bool CreateProcessDataBase(string DbName)
	  {
	   bool rt = false;
	   try
	   {
	    StringBuilder sb = new StringBuilder();
	    // {0} is the bracket-escaped name used as an identifier, and {1} is the quote-escaped name
	    // used in literals. The data and log files take the name {1} in a fixed D: folder.
	    // Full-text is enabled only when the server reports it installed.
	    sb.AppendFormat(@"
                                USE [master]
                                
                                if exists(select * from sysdatabases where name='{1}')
	                                begin
		                                select '1'     
	                                end
                                else
	                                begin
	                                    CREATE DATABASE [{0}]
	                                        CONTAINMENT = NONE
	                                        ON  PRIMARY 
	                                    ( NAME = N'{1}', FILENAME = N'D:\Program Files\DB\{1}.mdf' , SIZE = 5120KB , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB )
	                                        LOG ON 
	                                    ( NAME = N'{1}_log', FILENAME = N'D:\Program Files\DB\{1}_log.ldf' , SIZE = 1024KB , MAXSIZE = 2048GB , FILEGROWTH = 10%)

	                                    ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = 110

	                                    IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled'))
	                                    begin
	                                    EXEC [{0}].[dbo].[sp_fulltext_database] @action = 'enable'
	                                    end

	                                    ALTER DATABASE [{0}] SET ANSI_NULL_DEFAULT OFF
	                                    ALTER DATABASE [{0}] SET ANSI_NULLS OFF 
	                                    ALTER DATABASE [{0}] SET ANSI_PADDING OFF
	                                    ALTER DATABASE [{0}] SET ANSI_WARNINGS OFF 
	                                    ALTER DATABASE [{0}] SET ARITHABORT OFF 
	                                    ALTER DATABASE [{0}] SET AUTO_CLOSE OFF 
	                                    ALTER DATABASE [{0}] SET AUTO_CREATE_STATISTICS ON 
	                                    ALTER DATABASE [{0}] SET AUTO_SHRINK OFF 
	                                    ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS ON 
	                                    ALTER DATABASE [{0}] SET CURSOR_CLOSE_ON_COMMIT OFF 
	                                    ALTER DATABASE [{0}] SET CURSOR_DEFAULT  GLOBAL 
	                                    ALTER DATABASE [{0}] SET CONCAT_NULL_YIELDS_NULL OFF 
	                                    ALTER DATABASE [{0}] SET NUMERIC_ROUNDABORT OFF 
	                                    ALTER DATABASE [{0}] SET QUOTED_IDENTIFIER OFF 
	                                    ALTER DATABASE [{0}] SET RECURSIVE_TRIGGERS OFF 
	                                    ALTER DATABASE [{0}] SET  DISABLE_BROKER 
	                                    ALTER DATABASE [{0}] SET AUTO_UPDATE_STATISTICS_ASYNC OFF 
	                                    ALTER DATABASE [{0}] SET DATE_CORRELATION_OPTIMIZATION OFF 
	                                    ALTER DATABASE [{0}] SET TRUSTWORTHY OFF 
	                                    ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION OFF 
	                                    ALTER DATABASE [{0}] SET PARAMETERIZATION SIMPLE 
	                                    ALTER DATABASE [{0}] SET READ_COMMITTED_SNAPSHOT OFF 
	                                    ALTER DATABASE [{0}] SET HONOR_BROKER_PRIORITY OFF 
	                                    ALTER DATABASE [{0}] SET RECOVERY SIMPLE 
	                                    ALTER DATABASE [{0}] SET  MULTI_USER 
	                                    ALTER DATABASE [{0}] SET PAGE_VERIFY CHECKSUM  
	                                    ALTER DATABASE [{0}] SET DB_CHAINING OFF 
	                                    ALTER DATABASE [{0}] SET FILESTREAM( NON_TRANSACTED_ACCESS = OFF ) 
	                                    ALTER DATABASE [{0}] SET TARGET_RECOVERY_TIME = 0 SECONDS 
	                                    ALTER DATABASE [{0}] SET  READ_WRITE 

                                        select '2'

	                                end

                                ", IdentifierEscape(DbName), SqlEscape(DbName));

	    // ExecuteScalar returns the first column of the first row, here the '1' or '2' selected by
	    // the batch.
	    object o = dbo.ExecuteScalar(sb.ToString());
	    // Only '2', a database just created, goes on to build the table. For an existing database
	    // the method returns false and leaves its tables as they are.
	    if (int.Parse(o.ToString()) > 1)
	    {

	     sb.Clear();
	     // USE switches this batch to the named database, so the table, its CreateTime and
	     // IsUpload defaults and its index are made there. The sysobjects check also looks only in
	     // that database.
	     sb.AppendFormat(@"
                                USE [{0}]

                                if exists(select * from sysobjects where name='t_MFG_ProcessDataCollection')
                                begin
                                    select '1' 
                                end
                                else
                                begin
                                    CREATE TABLE [dbo].[t_MFG_ProcessDataCollection](
	                                [ID] [bigint] IDENTITY(1,1) NOT NULL,
	                                [WorkOrderNo] [nvarchar](50) NULL,
	                                [LineID] [int] NULL,
	                                [Batch] [int] NULL,
	                                [ProcessType] [int] NULL,
	                                [MachineType] [int] NULL,
	                                [AttributeID] [nvarchar](50) NULL,
	                                [AttributeName] [nvarchar](50) NULL,
	                                [AttributeValue] [nvarchar](50) NULL,
	                                [CreateTime] [datetime] NOT NULL,
	                                [IsUpload] [bit] NULL,
	                                 CONSTRAINT [PK_t_MFG_ProcessDataCollection] PRIMARY KEY CLUSTERED 
	                                (
		                                [ID] ASC
	                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	                                ) ON [PRIMARY]

	                                ALTER TABLE [dbo].[t_MFG_ProcessDataCollection] ADD  CONSTRAINT [DF_t_MFG_ProcessDataCollection_CreateTime]  DEFAULT (getdate()) FOR [CreateTime]
	                                ALTER TABLE [dbo].[t_MFG_ProcessDataCollection] ADD  CONSTRAINT [DF_t_MFG_ProcessDataCollection_IsUpload]  DEFAULT ((0)) FOR [IsUpload]
 
                                    CREATE NONCLUSTERED INDEX [IX_t_MFG_ProcessDataCollection] ON [dbo].[t_MFG_ProcessDataCollection]
                                    (
	                                    [WorkOrderNo] ASC,
	                                    [Batch] ASC,
	                                    [ProcessType] ASC,
	                                    [AttributeID] ASC,
	                                    [IsUpload] ASC
                                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

                                    select '2'

                                end",IdentifierEscape(DbName));

	     o = dbo.ExecuteScalar(sb.ToString());
	     // Both '1' and '2' pass >= 1, so a table that already exists counts as success, just like
	     // one made here.
	     if (int.Parse(o.ToString()) >= 1)
	      rt = true;
	    }
	   }
	   catch
	   {
	    throw;
	   }
	   // rt stays false whenever the database already existed before the call.
	   return rt;
	  }
	 }
}
