/*
 * Runs SQL on Sql Server or Access, chosen on each call by the conn_type setting; each call opens
 * its own connection and closes it before returning, with the arguments bound as @p0, @p1 in the
 * order given.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;

/// <summary>
/// 数据库连接：conn_type 为 1 时用 Sql Server（sql_conn），为 0 时用 Access（access_conn）
/// </summary>
public class my_conn
{
    //按网站设置打开连接，values 依次作为 @p0、@p1…
    DbCommand get_comm(string sql, object[] values)
    {
        DbConnection conn;
        // Any value other than "1", including a missing setting, selects Access.
        if (ConfigurationManager.AppSettings["conn_type"] == "1")
        {
            conn = new SqlConnection(ConfigurationManager.AppSettings["sql_conn"]);
        }
        else
        {
            conn = new OleDbConnection("provider=microsoft.jet.oledb.4.0;data source=" + HttpContext.Current.Request.PhysicalApplicationPath + ConfigurationManager.AppSettings["access_conn"]);
        }
        DbCommand comm = conn.CreateCommand();
        comm.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
        {
            DbParameter p = comm.CreateParameter();
            // OleDb binds parameters by position, not by name, so the values must follow the order
            // in which their placeholders appear in the SQL.
            p.ParameterName = "@p" + i;
            p.Value = values[i];
            comm.Parameters.Add(p);
        }
        // The connection is already open when returned; GetTable and genxin close it by disposing
        // comm.Connection.
        conn.Open();
        return comm;
    }

    public DataTable GetTable(string sql, params object[] values)
    {
        DataTable dt = new DataTable();
        using (DbCommand comm = get_comm(sql, values))
        using (comm.Connection)
        using (DbDataReader dr = comm.ExecuteReader())
        {
            dt.Load(dr);
        }
        return dt;
    }

    //执行语句
    public void genxin(string sql, params object[] values)
    {
        using (DbCommand comm = get_comm(sql, values))
        using (comm.Connection)
        {
            comm.ExecuteNonQuery();
        }
    }

    //读取xml文件中的表
    public DataTable read_xml(string path, string name)
    {
        DataSet ds = new DataSet();
        ds.ReadXml(HttpContext.Current.Server.MapPath(path));
        // Null when the file holds no table of that name.
        return ds.Tables[name];
    }
}
