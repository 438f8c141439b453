/*
 * Wraps Npgsql. Each call opens its own connection from the "db" connection string and disposes it
 * on return, so separate calls share no transaction, while the statements in one Execute string
 * run on one connection. Command binds parameters from object properties, and Query maps columns
 * back onto properties. The table helpers build the soft-delete and retire updates, which record
 * the modifier and modified date.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace BLL
{
    /// <summary>
    /// 数据库访问：SQL 中的 @Name 取自参数对象的同名属性；列 some_name 填入属性 SomeName
    /// </summary>
    internal static class DbHelper
    {
        private static NpgsqlConnection Open()
        {
            NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["db"].ConnectionString);
            conn.Open();
            return conn;
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object args)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            if (args != null)
            {
                foreach (PropertyInfo p in args.GetType().GetProperties())
                {
                    // Only properties whose @Name occurs in the SQL are bound, so a whole model
                    // can be passed as args. The match is an ordinal substring test, so names must
                    // agree in case, and a null value becomes DBNull.
                    if (sql.Contains("@" + p.Name))
                    {
                        cmd.Parameters.AddWithValue(p.Name, p.GetValue(args, null) ?? DBNull.Value);
                    }
                }
            }
            return cmd;
        }

        /// <summary>
        /// 执行（可含多条语句，同一批次），返回影响的行数
        /// </summary>
        public static int Execute(string sql, object args)
        {
            using (NpgsqlConnection conn = Open())
            {
                return Command(conn, sql, args).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, object args)
        {
            using (NpgsqlConnection conn = Open())
            {
                return Command(conn, sql, args).ExecuteScalar();
            }
        }

        public static List<T> Query<T>(string sql, object args) where T : new()
        {
            List<T> list = new List<T>();
            using (NpgsqlConnection conn = Open())
            using (NpgsqlDataReader reader = Command(conn, sql, args).ExecuteReader())
            {
                PropertyInfo[] columns = new PropertyInfo[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // created_date becomes createddate and matches CreatedDate case-insensitively;
                    // a column with no matching property leaves a null entry and is skipped.
                    string name = reader.GetName(i).Replace("_", "");
                    columns[i] = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                }
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        // A NULL value leaves the property at the default that new T() gave it.
                        if (columns[i] != null && !reader.IsDBNull(i))
                        {
                            columns[i].SetValue(item, reader.GetValue(i), null);
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// "1,2,3" 转为 id 数组
        /// </summary>
        public static int[] Ids(string ids)
        {
            // " 4, 7" becomes [4, 7]; an empty entry such as the middle of "1,,2" makes int.Parse
            // throw.
            return ids.Split(',').Select(id => int.Parse(id.Trim())).ToArray();
        }

        /// <summary>
        /// 表中是否已有满足条件的其他（未删除）记录，args 的 Id 为记录本身
        /// </summary>
        public static bool Exists(string table, string condition, object args)
        {
            // The condition is joined to the id and is_deleted terms with "and", so a condition
            // that uses "or" needs its own parentheses.
            return Convert.ToInt32(Scalar("select count(*) from " + table + " where " + condition + " and id <> @Id and not is_deleted", args)) > 0;
        }

        /// <summary>
        /// 软删除：置 is_deleted 并更新修改人与修改时间，以便同步告知客户端
        /// </summary>
        public static bool Delete(string table, string ids, ref string errMsg)
        {
            // Rows that are already deleted do not count: with ids "3,5" where 3 is deleted, only
            // 5 changes and true is returned; false comes only when no row changes.
            return Modified(Execute("update " + table + " set is_deleted = true, modifier = @User, modified_date = @Date where id = any(@Ids) and not is_deleted",
                new { Ids = Ids(ids), User = SessionManager.GetLoginId(), Date = DateTime.Now }), ref errMsg);
        }

        /// <summary>
        /// 报废或恢复车辆、台架
        /// </summary>
        public static bool SetRetired(string table, int? id, bool retired, int user, DateTime date, ref string errMsg)
        {
            // A null id matches no row, so Modified returns false.
            return Modified(Execute("update " + table + " set is_retired = @Retired, modifier = @User, modified_date = @Date where id = @Id and not is_deleted",
                new { Id = id, Retired = retired, User = user, Date = date }), ref errMsg);
        }

        /// <summary>
        /// 没有改动任何行时视为记录不存在
        /// </summary>
        public static bool Modified(int rows, ref string errMsg)
        {
            if (rows == 0)
            {
                errMsg = "记录不存在";
                return false;
            }
            return true;
        }
    }
}
