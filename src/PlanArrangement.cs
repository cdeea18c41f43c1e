/*
 * Builds and runs SQL text against Activity_PlanArrangement and the tables joined to it, using
 * COSystemLib.DataSource for every round trip. Inserts and updates turn a Hashtable of
 * column/value pairs into one statement, and InsertMore hands a batch to a stored procedure.
 * Delete and DoCheck both pass their comma-separated id text through ToIdList first. They then run
 * one batch of three counts and refuse the change with code -9010 when a count shows the row is
 * checked or has programs or summaries. The GetByQuery methods page results with row_number and
 * append the caller's condition after "where 1=1".
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using COSystemLib.Base;
using System.Data;

namespace ActivityManagementLib
{
    /// <summary>
    /// 活动安排
    /// </summary>
    public class PlanArrangement
    {

        /// <summary>
        /// 插入活动安排
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Insert(System.Collections.Hashtable ht, out long id)
        {
            // Keys become the column list and values become the values list. Both are appended in
            // the same pass, so the two lists keep matching positions whatever order the Hashtable
            // enumerates in.
            System.Collections.IDictionaryEnumerator en = ht.GetEnumerator();
            StringBuilder sb = new StringBuilder();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            while (en.MoveNext())
            {
                // Spaces are removed from the key and "]" is doubled so the name fits inside
                // square brackets; every entry leaves a trailing comma that is cut off later.
                sb1.Append("[" + PublicFuction.CStrToSqlStr(en.Key.ToString()).Replace(" ", "").Replace("]", "]]") + "],");
                // Only an exact empty string becomes SQL Null here; a value of only spaces is
                // still quoted, unlike Update, which trims before testing.
                if (!en.Value.ToString().Equals(""))
                {
                    sb2.Append("'" + PublicFuction.CStrToSqlStr(en.Value.ToString()) + "',");
                }
                else
                {
                    sb2.Append("Null,");
                }
            }

            // With an empty Hashtable nothing is appended, so the query text stays empty and id
            // falls back to 0 below.
            if (sb1.Length > 0)
            {
                sb.AppendLine("Insert into Activity_PlanArrangement ");
                sb.AppendLine("(");
                // Substring drops the last character, the trailing comma left by the loop.
                sb.AppendLine(sb1.ToString().Substring(0, sb1.ToString().Length - 1));
                sb.AppendLine(")");
                sb.AppendLine("values");
                sb.AppendLine("(");
                sb.AppendLine(sb2.ToString().Substring(0, sb2.ToString().Length - 1));
                sb.AppendLine(")");
                // Appended to the same batch so the new identity value comes back as the single
                // row read below.
                sb.AppendLine("select SCOPE_IDENTITY()");
            }
            DataTable dt = new DataTable();
            ReturnCode code = COSystemLib.DataSource.Query(sb.ToString(), null, dt);
            // When no row is returned, for example after an empty Hashtable, id is 0.
            id = dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 0;
            return code;
        }

        /// <summary>
        /// 批量插入活动安排
        /// </summary>
        /// <param name="planID"></param>
        /// <param name="departmentIDs"></param>
        /// <param name="isChecked"></param>
        /// <param name="remindDay"></param>
        /// <param name="remark"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public ReturnCode InsertMore(long planID,string departmentIDs,byte isChecked,int remindDay,string remark, long userID)
        {
            // Sizes mirror the SQL types: 8 bytes for BigInt, 4 for Int, 1 for TinyInt, and -1 for
            // VarChar(max) so the department id list has no length cap.
            ParameterList parms = new ParameterList();
            parms.addParameter("@PlanID", SqlDbType.BigInt, 8, planID);
            parms.addParameter("@DepartmentIDs", SqlDbType.VarChar, -1, departmentIDs);
            parms.addParameter("@RemindDay", SqlDbType.Int, 4, remindDay);
            parms.addParameter("@IsChecked", SqlDbType.TinyInt, 1, isChecked);
            parms.addParameter("@Remark", SqlDbType.NVarChar, 2000, remark);
            parms.addParameter("@UserID", SqlDbType.BigInt, 8, userID);
            return COSystemLib.DataSource.RunProc("Activity_PlanArrangementInsertMore", parms);
        }

        /// <summary>
        /// 修改活动安排
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Update(System.Collections.Hashtable ht, long id)
        {
            StringBuilder sb = new StringBuilder();
            System.Collections.IDictionaryEnumerator en = ht.GetEnumerator();

            sb.AppendLine("Update Activity_PlanArrangement Set");
            // i only records that the first pair has been written; after that every pair is
            // preceded by a comma.
            int i = 1;
            while (en.MoveNext())
            {
                if (i > 1)
                {
                    sb.Append(",");
                }
                else
                {
                    i++;
                }

                sb.Append("[" + en.Key.ToString().Replace("]", "]]") + "]=");
                // Values that are empty after trimming are stored as Null; other values are quoted
                // with single quotes doubled.
                if (en.Value.ToString().Trim().Equals(""))
                {
                    sb.Append("Null");
                }
                else
                {
                    sb.Append("'" + en.Value.ToString().Replace("'","''") + "'");
                }
            }

            // The header was appended above, so this test is always true and the where clause is
            // always added.
            if (sb.Length > 0)
            {
                sb.AppendLine(" where ID=" + id);
            }
            return COSystemLib.DataSource.Execute(sb.ToString(), null);

        }
        /// <summary>
        /// 删除ids
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ReturnCode Delete(string ids)
        {
            // Normalizes the id text into plain integers before it is placed in the in(...) lists
            // below.
            ids = ToIdList(ids);
            ReturnCode code = new ReturnCode();
            DataSet countDs = new DataSet();
            // One batch returns three result tables: checked rows among the ids, programs that
            // reference them, and summaries that reference them.
            string sqlStr = "select count(*) from Activity_PlanArrangement where id in("+ids+") and IsChecked=1"
                  + "  select count(*) from Activity_ActivityProgram where PlanArrangementID In(" + ids + ")"
                  + "  select count(*) from Activity_ActivitySummary where PlanArrangementID In(" + ids + ")  ";
            COSystemLib.DataSource.Query(sqlStr, countDs);
            // The checks run in order (checked, then programs, then summaries), and the first
            // nonzero count decides the message returned.
            if (countDs.Tables[0].Rows[0][0].ToString() != "0")
            {
                code.Code = -9010;
                code.Summary = "活动分配已审核，不能删除！";
                return code;
            }
            if (countDs.Tables[1].Rows[0][0].ToString() != "0")
            {
                code.Code = -9010;
                code.Summary = "活动分配存在方案，不能删除！";
                return code;
            }
            if (countDs.Tables[2].Rows[0][0].ToString() != "0")
            {
                code.Code = -9010;
                code.Summary = "活动分配存在总结，不能删除！";
                return code;
            }
            // "select @@rowCount" follows the delete in the same batch so the number of removed
            // rows is also returned.
            code = COSystemLib.DataSource.Execute("Delete from Activity_PlanArrangement where id in(" + ids + ") select @@rowCount", null);
            return code;
        }
        /// <summary>
        /// 审核或反审核
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode DoCheck(long id,long userID,int isChecked)
        {
            // Converts the single id to text and reuses the list version's checks.
            return DoCheck(id.ToString(),userID,isChecked);
        }

        public ReturnCode DoCheck(string ids, long userID, int isChecked)
        {
            ids = ToIdList(ids);
            ReturnCode code = new ReturnCode();
            DataSet countDs = new DataSet();

            
            // The first count looks for rows already in the requested state; for example,
            // isChecked=1 with ids "3,5" is rejected if either row already has IsChecked=1.
            string sqlStr = "select count(*) from Activity_PlanArrangement where id in(" + ids + ") and IsChecked=" + isChecked
                  + "\r\nselect count(*) from Activity_ActivityProgram where PlanArrangementID In(" + ids + ")"
                  + "  select count(*) from Activity_ActivitySummary where PlanArrangementID In(" + ids + ")  ";
            COSystemLib.DataSource.Query(sqlStr, countDs);
            if (countDs.Tables[0].Rows[0][0].ToString() != "0")
            {
                code.Code = -9010;

                if (isChecked == 1)
                {
                    code.Summary = "已审核项目，不能审核！";
                }
                else 
                {
                    code.Summary = "未审核项目，不能反审核！";
                }
                return code;
            }
            // Only un-checking (isChecked 0) looks at the program and summary counts; checking
            // ignores them.
            if (isChecked == 0)
            {
                //反审核需要判断下级有没有数据
                if (countDs.Tables[1].Rows[0][0].ToString() != "0")
                {
                    code.Code = -9010;
                    code.Summary = "活动安排已存在活动方案，不能反审核！";
                    return code;
                }
                else if (countDs.Tables[2].Rows[0][0].ToString() != "0")
                {
                    code.Code = -9010;
                    code.Summary = "活动安排已存在活动总结，不能反审核！";
                    return code;
                }
            }

            // Records who changed the state and when, along with the new IsChecked value, for
            // every id in the list.
            code = COSystemLib.DataSource.Execute("Update Activity_PlanArrangement set CheckDate=getdate(), IsChecked=" + isChecked + " ,CheckUserID=" + userID + "  where id IN (" + ids + ")", null);
            return code;
        }

        private static string ToIdList(string ids)
        {
            // Null or empty input yields the literal null, so in(null) matches no row and the
            // counts come back 0.
            if (string.IsNullOrEmpty(ids))
            {
                return "null"; // in(null) matches no row
            }
            // Each piece is parsed as a long and printed back with the invariant culture; " 7, 12"
            // becomes "7,12". A blank piece, as in "1,,2", or a non-numeric piece throws
            // FormatException, and a value beyond the long range throws OverflowException.
            return string.Join(",", ids.Split(',')
                .Select(p => long.Parse(p.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))
                .ToArray());
        }

        /// <summary>
        /// 删除活动安排
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(long id)
        {
            // Deletes directly without the checked, program and summary tests that the string
            // overload applies.
            return COSystemLib.DataSource.Execute("Delete from Activity_PlanArrangement where id =" + id, null);
        }
 

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="currentPage"></param>
        /// <param name="condition"></param>
        /// <param name="orderby"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby, out int totalCount)
        {
            // The default sort is newest ID first; a caller-supplied orderby is used as written
            // and may refer to the a, b, c and d aliases.
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from ");
            sb.AppendLine("(");
            sb.AppendLine("\t    select row_number()over (order by " + orderby + ") rowIndex,");
            sb.AppendLine("         a.*,b.DepartmentName,b.AncestorName as DepartmentAncestorName,d.UserName as CreateUserName,");
            sb.AppendLine("         c.Kind as ActivityKind , c.Theme as ActivityTheme,c.DateBegin as ActivityDateBegin,c.DateEnd as ActivityDateEnd,c.Month as ActivityMonth");
            sb.AppendLine("     from Activity_PlanArrangement a");
            sb.AppendLine("         left join System_Department b on a.DepartmentID =b.DepartmentID");
            sb.AppendLine("         left join Activity_Plan c on c.ID=a.PlanID");
            sb.AppendLine("         left join System_Users d on d.UserID=a.CreateUserID"); 
            // condition is appended after "where 1=1", so it must begin with its own "and ...".
            sb.AppendLine("     where 1=1 " + condition);
            sb.AppendLine(") mail");
            // currentPage is zero-based: pageSize 20 and currentPage 2 select rowIndex 41 through
            // 60.
            sb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            sb.AppendLine("");
            // The count repeats the same joins and condition so totalCount matches the unpaged
            // result; it comes back as the second table.
            sb.AppendLine("select COUNT(*) from Activity_PlanArrangement a");
            sb.AppendLine("         left join System_Department b on a.DepartmentID =b.DepartmentID");
            sb.AppendLine("         left join Activity_Plan c on c.ID=a.PlanID");
            sb.AppendLine("         left join System_Users d on d.UserID=a.CreateUserID  where 1=1 " + condition);

            DataSet ds = new DataSet();
            COSystemLib.DataSource.Query(sb.ToString(), ds);

            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            return ds.Tables[0];

        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="currentPage"></param>
        /// <param name="condition"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public DataTable GetByQuery(int pageSize, int currentPage, string condition, string orderby)
        {
            orderby = string.IsNullOrEmpty(orderby) ? "A.ID desc" : orderby;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from ");
            sb.AppendLine("(");
            // Without joins, both orderby and condition may only use columns of alias a.
            sb.AppendLine("\t    select row_number()over (order by " + orderby + ") rowIndex,");
            sb.AppendLine("         a.*");
            sb.AppendLine("     from Activity_PlanArrangement a");
            sb.AppendLine("     where 1=1 " + condition);
            sb.AppendLine(") mail");
            // This uses the same zero-based paging as the overload above; the total is fetched
            // separately through GetByQueryCount.
            sb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            sb.AppendLine("");

            DataSet ds = new DataSet();
            COSystemLib.DataSource.Query(sb.ToString(), ds);
            return ds.Tables[0];

        }

        public int GetByQueryCount(string condition)
        {
            StringBuilder sb = new StringBuilder();
            // Uses the same alias a as the join-free GetByQuery, so the same condition string fits
            // both.
            sb.AppendLine("select COUNT(*) from Activity_PlanArrangement a where 1=1 " + condition);
            DataSet ds = new DataSet();
            COSystemLib.DataSource.Query(sb.ToString(), ds);

            return PublicFuction.CNullToInt(ds.Tables[0].Rows[0][0]);
        }



        /// <summary>
        /// 按ID查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable Get(long id)
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();
            // Unlike the paged query, this also returns c.Type from Activity_Plan.
            sb.AppendLine("select     a.*,c.Kind as ActivityKind ,c.Type, c.Theme as ActivityTheme,c.DateBegin as ActivityDateBegin,c.DateEnd as ActivityDateEnd,c.Month as ActivityMonth,b.DepartmentName,b.AncestorName as DepartmentAncestorName,d.UserName as CreateUserName");
            sb.AppendLine("from Activity_PlanArrangement a");
            sb.AppendLine("         left join System_Department b on a.DepartmentID =b.DepartmentID");
            sb.AppendLine("         left join Activity_Plan c on c.ID=a.PlanID");
            sb.AppendLine("         left join System_Users d on d.UserID=a.CreateUserID");
            // Returns an empty table when no row has that id.
            sb.AppendLine("where a.Id="+id);
            COSystemLib.DataSource.Query(sb.ToString(), null, dt);

            return dt;

        }


    }
}
