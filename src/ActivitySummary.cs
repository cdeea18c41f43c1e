/*
 * Stores and reads activity summaries in Activity_ActivitySummary, following the same SQL-building
 * pattern as the programme class. Insert and Update turn a Hashtable of column names to values
 * into statement text, with empty values written as Null, and Insert also attaches pending
 * System_File rows to the new summary. Delete and DoCheck reduce the ID string with ToIdList and
 * run a count guard before changing rows. One GetByQuery overload lists every plan arrangement
 * with its summary if one exists, the other pages the summary table alone, and Get adds the
 * writer's name to one summary.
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
    //活动总结
    public class ActivitySummary
    {
        /// <summary>
        /// 添加活动总结
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Insert(Hashtable ht, out long id)
        {
            // Columns and values are built in one enumeration pass, so their order stays paired
            // even though Hashtable order is not fixed.
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            StringBuilder sqlSB = new StringBuilder();
            StringBuilder colSB = new StringBuilder();
            StringBuilder valSB = new StringBuilder();
            while (myEnumerator.MoveNext())
            {
                // The key loses its spaces and has ] doubled before bracketing.
                colSB.Append("[" + PublicFuction.CStrToSqlStr(myEnumerator.Key.ToString()).Replace(" ", "").Replace("]", "]]") + "],");
                // Only "" becomes Null here; whitespace is kept as written, unlike Update, and a
                // null value throws at ToString.
                if (!(myEnumerator.Value.ToString().Equals("")))
                {
                    // Doubling single quotes keeps the value one string literal.
                    valSB.Append("'" + myEnumerator.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    valSB.Append("Null,");
                }
            }

            // No statement is built from an empty Hashtable, leaving the query text empty.
            if (colSB.Length > 0)
            {
                sqlSB.AppendLine("Insert into Activity_ActivitySummary ");
                sqlSB.AppendLine("(");
                // The last character removed is the comma after the final column.
                sqlSB.AppendLine(colSB.ToString().Substring(0, colSB.ToString().Length - 1));
                sqlSB.AppendLine(")");
                sqlSB.AppendLine("values");
                sqlSB.AppendLine("(");
                sqlSB.AppendLine(valSB.ToString().Substring(0, valSB.ToString().Length - 1));
                sqlSB.AppendLine(")");
                // Once the row exists, SCOPE_IDENTITY gives its ID; that row's CreateUserID and
                // fileID then select System_File rows of the same creator with FileID zero or less
                // and set their FileID, linking earlier uploads.
                sqlSB.AppendLine("declare @ID bigint, @FileID bigint,@UserID bigint");
                sqlSB.AppendLine("select @ID= SCOPE_IDENTITY()");
                sqlSB.AppendLine("select @UserID=CreateUserID,@FileID=fileID from Activity_ActivitySummary where ID=@ID");
                sqlSB.AppendLine("Update System_File Set FileID=@FileID Where CreateUserID=@UserID And FileID<=0");
                // The summary's new ID is the single cell read below.
                sqlSB.AppendLine("select @ID");
            }
            DataTable li_id = new DataTable();
            ReturnCode rvalue = DataSource.Query(sqlSB.ToString(), null, li_id);
            // id falls back to 0 when no row is returned, so check rvalue too.
            id = li_id.Rows.Count > 0 ? PublicFuction.CNullToInt64(li_id.Rows[0][0]) : 0;
            return rvalue;
        }

        /// <summary>
        /// 修改活动总结
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Update(Hashtable ht, long id)
        {
            StringBuilder sqlSB = new StringBuilder();
            IDictionaryEnumerator myEnumerator = ht.GetEnumerator();
            sqlSB.AppendLine("Update Activity_ActivitySummary Set");
            // The first pair is written without a leading comma; flag then stays 2 so every later
            // pair gets one.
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
                // The key is not passed through CStrToSqlStr and keeps its spaces, unlike Insert.
                sqlSB.Append("[" + myEnumerator.Key.ToString().Replace("]", "]]") + "]=");
                // Trim is used only for the emptiness test: "  " becomes Null, while " x " is
                // stored with its spaces.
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
                // id is a long, so the where clause only ever holds a number.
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
            // The cleaned list is digits only, or "null" so the IN clause matches nothing.
            ids = ToIdList(ids);

            DataTable dt = new DataTable();
            // A single checked summary among the IDs blocks the whole delete with -9010.
            string sql = "select count(*) from Activity_ActivitySummary where id in(" + ids + ") and IsChecked=1";
            DataSource.Query(sql, null, dt);
            // count(*) always returns one row, so Rows[0] exists once the query has run.
            if (dt.Rows[0][0].ToString() != "0")
            {
                rvalue.Code = -9010;
                rvalue.Summary = "已审核活动总结，不能删除！";
                return rvalue;
            }

            rvalue = DataSource.Execute("Delete from Activity_ActivitySummary where id in(" + ids + ")", null);
            return rvalue;
        }
        /// <summary>
        /// 删除一个
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(long id)
        {
            // Deletes by one ID without checking IsChecked.
            return DataSource.Execute("Delete from Activity_ActivitySummary where id =" + id, null);
        }
        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="userID"></param>
        /// <param name="isChecked"></param>
        /// <returns></returns>
        public ReturnCode DoCheck(string ids, long userID, int isChecked)
        {
            ReturnCode rvalue = new ReturnCode();
            ids = ToIdList(ids);
            DataTable dt = new DataTable();
            // Counts rows already at the requested state; any match, e.g. one of three IDs already
            // checked when isChecked is 1, rejects the whole batch.
            string sql = "select count(*) from Activity_ActivitySummary where id in(" + ids + ") and IsChecked=" + isChecked;
            DataSource.Query(sql, null, dt);
            if (dt.Rows[0][0].ToString() != "0")
            {
                rvalue.Code = -9010;
                // Every isChecked value other than 1 gets the reversal message.
                if (isChecked == 1)
                {
                    rvalue.Summary = "已审核活动总结，不能审核！";
                }
                else
                {
                    rvalue.Summary = "未审核活动总结，不能反审核！";
                }

                return rvalue;
            }

            // CheckDate takes the server time and CheckUserID the acting user, on review and on
            // reversal alike.
            rvalue = DataSource.Execute("Update Activity_ActivitySummary set CheckDate=getdate(), IsChecked="
                + isChecked + " ,CheckUserID=" + userID + "  where id IN (" + ids + ")", null);
            return rvalue;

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
            // a is Activity_PlanArrangement in this query, so the default order is arrangement ID
            // descending; orderby and condition are pasted in and may use a, b, c, d, ck and w.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select * from ");
            sqlSB.AppendLine("(");
            // row_number gives each joined row a 1-based position for the window below.
            sqlSB.AppendLine("\t" + "    select row_number()over (order by " + orderby + ") rowIndex,");
            // IsSummary holds the summary ID, or 0 for an arrangement with no summary yet.
            sqlSB.AppendLine("         a.ID PlanArrangementID1 ,a.DepartmentID,d.DepartmentName,d.AncestorName DepartmentAncestorName,ISNULL(b.ID,0) IsSummary,");
            sqlSB.AppendLine("         b.*,ck.UserName CheckUserName,w.UserName WriteUserName,");
            sqlSB.AppendLine("         c.Month PlanActivityMonth,c.DateBegin PlanActivityDateBegin,c.DateEnd PlanActivityDateEnd,c.Theme PlanActivityTheme,");
            sqlSB.AppendLine("         c.Kind PlanActivityKind,c.Form PlanActivityForm");
            sqlSB.AppendLine("     from  Activity_PlanArrangement a");
            sqlSB.AppendLine("     left join Activity_ActivitySummary b on a.ID=b.PlanArrangementID");
            sqlSB.AppendLine("     left join Activity_Plan c on a.PlanID=c.ID");
            sqlSB.AppendLine("     left join System_Department d on d.DepartmentID=a.DepartmentID");
            sqlSB.AppendLine("     left join System_Users ck on b.CheckUserID=ck.UserID");
            sqlSB.AppendLine("     left join System_Users w on b.WriteUserID=w.UserID");
            // A non-empty condition must start with a connector such as " and ", since it follows
            // "where 1=1".
            sqlSB.AppendLine("     where 1=1 " + condition);
            sqlSB.AppendLine(") mail");
            // Zero-based pages: pageSize 20 and currentPage 1 select rows 21 to 40.
            sqlSB.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            sqlSB.AppendLine("");

            // The count reuses the joins and condition without the window, so it covers all
            // matching arrangements.
            sqlSB.AppendLine("select COUNT(*) ");
            sqlSB.AppendLine("from  Activity_PlanArrangement a");
            sqlSB.AppendLine("     left join Activity_ActivitySummary b on a.ID=b.PlanArrangementID");
            sqlSB.AppendLine("     left join Activity_Plan c on a.PlanID=c.ID");
            sqlSB.AppendLine("     left join System_Department d on d.DepartmentID=a.DepartmentID");
            sqlSB.AppendLine("     left join System_Users ck on b.CheckUserID=ck.UserID");
            sqlSB.AppendLine("     left join System_Users w on b.WriteUserID=w.UserID");
            sqlSB.AppendLine("where 1=1 " + condition);


            DataSet ds = new DataSet();
            DataSource.Query(sqlSB.ToString(), ds);
            // The first result set is the page, the second the total.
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
            // a is Activity_ActivitySummary here, so the default sorts newest summary first.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select * from ");
            sqlSB.AppendLine("(");
            sqlSB.AppendLine("\t" + "    select row_number()over (order by " + orderby + ") rowIndex,");
            sqlSB.AppendLine("         a.*");
            sqlSB.AppendLine("     from Activity_ActivitySummary a");
            sqlSB.AppendLine("     where 1=1 " + condition);
            sqlSB.AppendLine(") mail");
            // The row window is the same as in the joined overload.
            sqlSB.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            sqlSB.AppendLine("");

            DataSet ds = new DataSet();
            DataSource.Query(sqlSB.ToString(), ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// Shares the alias a and filter form of the unjoined GetByQuery, giving the total for its
        /// pages.
        /// </summary>
        public int GetByQueryCount(string condition)
        {
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select COUNT(*) from Activity_ActivitySummary a where 1=1 " + condition);
            DataSet ds = new DataSet();
            DataSource.Query(sqlSB.ToString(), ds);
            return PublicFuction.CNullToInt(ds.Tables[0].Rows[0][0]);
        }

        public DataTable Get(long id)
        {
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.AppendLine("select a.*,b.UserName WriteUserName from Activity_ActivitySummary a");
            sqlSB.AppendLine("     left join System_Users b on a.WriteUserID = b.UserID");
            // An unmatched ID yields an empty table; a missing writer leaves WriteUserName null.
            sqlSB.AppendLine( "where a.Id=" + id);
            DataTable dt = new DataTable();
            DataSource.Query(sqlSB.ToString(), null, dt);
            return dt;
        }

        /// <summary>
        /// Keeps only parts that parse as long after trimming spaces and single quotes: "'12',x, 7"
        /// becomes "12,7", and nothing valid gives "null".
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
