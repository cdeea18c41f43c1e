/*
 * Stores and reads activity plans in Activity_Plan by building SQL text for DataSource. Insert and
 * Update turn a Hashtable of column names to values into statement text, Delete refuses to remove
 * plans that plan arrangements still point to, and the GetByQuery overloads page the plan table
 * with row_number, one also returning the total count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;

namespace ActivityManagementLib
{
    //计划安排
    public class Plan
    {
        /// <summary>
        /// 添加计划安排
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Insert(Hashtable ht, out long id)
        {
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            StringBuilder sqlSB = new StringBuilder();
            StringBuilder colSB = new StringBuilder();
            StringBuilder valSB = new StringBuilder();
            // Columns and values are appended together, so they stay paired whatever order the
            // Hashtable yields.
            while (myEnumerator.MoveNext())
            {
                colSB.Append("[" + PublicFuction.CStrToSqlStr(myEnumerator.Key.ToString()).Replace(" ", "").Replace("]", "]]") + "],");
                if (!(myEnumerator.Value.ToString().Equals("")))
                {
                    // Unlike the other Insert methods, values go through
                    // PublicFuction.CStrToSqlStr instead of an inline quote replacement.
                    valSB.Append("'" + PublicFuction.CStrToSqlStr(myEnumerator.Value.ToString()) + "',");
                }
                else
                {
                    valSB.Append("Null,");
                }
            }

            // An empty Hashtable leaves the statement text empty.
            if (colSB.Length > 0)
            {
                sqlSB.AppendLine("Insert into Activity_Plan ");
                sqlSB.AppendLine("(");
                sqlSB.AppendLine(colSB.ToString().Substring(0, colSB.ToString().Length - 1));
                sqlSB.AppendLine(")");
                sqlSB.AppendLine("values");
                sqlSB.AppendLine("(");
                sqlSB.AppendLine(valSB.ToString().Substring(0, valSB.ToString().Length - 1));
                sqlSB.AppendLine(")");
                // Only the new identity is returned; no System_File rows are linked for plans.
                sqlSB.AppendLine("select SCOPE_IDENTITY()");
            }
            DataTable li_id = new DataTable();
            ReturnCode rvalue = DataSource.Query(sqlSB.ToString(), null, li_id);
            // id is 0 when the query returns no row.
            id = li_id.Rows.Count > 0 ? PublicFuction.CNullToInt64(li_id.Rows[0][0]) : 0;
            return rvalue;
        }

        /// <summary>
        /// 修改计划安排
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Update(Hashtable ht, long id)
        {
            StringBuilder sqlSB = new StringBuilder();
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            sqlSB.AppendLine("Update Activity_Plan Set");
            // flag lets the first pair go without a leading comma.
            int flag = 1;
            while (myEnumerator.MoveNext())
            {
                if (flag > 1)
                {
                    sqlSB.Append(",");
                }
                else
                {
                    flag++;
                }
                sqlSB.Append("[" + myEnumerator.Key.ToString().Replace("]", "]]") + "]=");
                // Whitespace-only values become Null; other values are stored untrimmed.
                if (!(myEnumerator.Value.ToString().Trim().Equals("")))
                {
                    sqlSB.Append("'" + myEnumerator.Value.ToString().Replace("'", "''") + "'");
                }
                else
                {
                    sqlSB.Append("Null");
                }
            }

            if (sqlSB.Length > 0)
            {
                sqlSB.AppendLine(" where ID=" + id);
            }
            return DataSource.Execute(sqlSB.ToString(), null);
        }

        /// <summary>
        /// 删除多个
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ReturnCode Delete(string ids)
        {
            ReturnCode rvalue = new ReturnCode();
            // Non-numeric parts are dropped; with no valid ID the list is "null" and nothing is
            // matched.
            ids = ToIdList(ids);

            DataTable dt = new DataTable();
            // Plans still referenced by any Activity_PlanArrangement row block the whole batch
            // with -9010.
            string sql = "select count(*) from Activity_PlanArrangement where PlanID in(" + ids + ")";
            DataSource.Query(sql, null, dt);
            if (dt.Rows[0][0].ToString() != "0")
            {
                rvalue.Code = -9010;
                rvalue.Summary = "存在分配活动安排，不能删除！";
                return rvalue;
            }

            rvalue = DataSource.Execute("Delete from Activity_Plan where id in(" + ids + ")", null);
            return rvalue;
        }
        /// <summary>
        /// 删除一个
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(long id)
        {
            // This overload deletes without the arrangement check.
            return DataSource.Execute("Delete from Activity_Plan where id =" + id, null);
        }

        /// <summary>
        /// 获得列表信息
        /// </summary>
        /// <param name="pageSize">每页显示数量</param>
        /// <param name="currentPage">当前页</param>
        /// <param name="condition">查询条件</param>
        /// <param name="orderby">排序</param>
        /// <param name="totalCount">总个数</param>
        /// <returns></returns>
        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby, out int totalCount)
        {
            // orderby and condition are inserted as SQL text, with a as Activity_Plan; the default
            // is newest plan first.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select * from ");
            sqlSB.AppendLine("(");
            sqlSB.AppendLine("\t" + "    select row_number()over (order by " + orderby + ") rowIndex,");
            sqlSB.AppendLine("         a.*");
            sqlSB.AppendLine("     from Activity_Plan a");
            sqlSB.AppendLine("     where 1=1 " + condition);
            sqlSB.AppendLine(") mail");
            // currentPage is zero-based: pageSize 15 and currentPage 0 give rows 1 to 15.
            sqlSB.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            sqlSB.AppendLine("");

            // Same filter without paging, returned as the second result set for totalCount.
            sqlSB.AppendLine("select COUNT(*) from Activity_Plan a where 1=1 " + condition);


            DataSet ds = new DataSet();
            DataSource.Query(sqlSB.ToString(), ds);
            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            return ds.Tables[0];
        }


        /// <summary>
        /// 获得列表信息
        /// </summary>
        /// <param name="pageSize">每页显示数量</param>
        /// <param name="currentPage">当前页</param>
        /// <param name="condition">查询条件</param>
        /// <param name="orderby">排序</param>
        /// <returns></returns>
        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby)
        {
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select * from ");
            sqlSB.AppendLine("(");
            sqlSB.AppendLine("\t" + "    select row_number()over (order by " + orderby + ") rowIndex,");
            sqlSB.AppendLine("         a.*");
            sqlSB.AppendLine("     from Activity_Plan a");
            sqlSB.AppendLine("     where 1=1 " + condition);
            sqlSB.AppendLine(") mail");
            // Uses the same row window as the counting overload.
            sqlSB.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            sqlSB.AppendLine("");


            DataSet ds = new DataSet();
            DataSource.Query(sqlSB.ToString(), ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// Pairs with the second GetByQuery overload to give the total under the same condition.
        /// </summary>
        public int GetByQueryCount(string condition)
        {
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select COUNT(*) from Activity_Plan a where 1=1 " + condition);
            DataSet ds = new DataSet();
            DataSource.Query(sqlSB.ToString(), ds);
            return PublicFuction.CNullToInt(ds.Tables[0].Rows[0][0]);
        }

        public DataTable Get(long id)
        {
            DataTable dt = new DataTable();
            // Returns an empty table when no plan has that ID.
            DataSource.Query("select * from Activity_Plan a where a.Id=" + id, null, dt);
            return dt;
        }

        /// <summary>
        /// Trims spaces and single quotes from each comma-separated part and keeps only long
        /// values: "' 8',9,z" becomes "8,9", otherwise "null".
        /// </summary>
        private static string ToIdList(string ids)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(ids))
            {
                foreach (string part in ids.Split(','))
                {
                    long value;
                    if (long.TryParse(part.Trim().Trim('\''), out value))
                    {
                        list.Add(value.ToString());
                    }
                }
            }
            return list.Count > 0 ? string.Join(",", list.ToArray()) : "null"; // in(null) matches no row
        }
    }
}
