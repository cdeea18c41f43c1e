/*
 * Builds a new SQLite database from the two schema scripts and seeds it with departments, users
 * and one pending upload. It then drives the library's classes in an order where each step uses
 * the rows made by the steps before it: two plans, arrangements of the first plan to departments,
 * and a check of those arrangements. Next come a program and a summary on those arrangements,
 * followed by a check and a delete that is refused. Last, it lists one page of each kind of row.
 * Print writes each call's ReturnCode, and any new ID, to the console.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using ActivityManagementLib;
using COSystemLib;
using COSystemLib.Base;

namespace ActivityManagementExample
{
    // A caller: a fresh database, then the calls of Plan, PlanArrangement, ActivityProgram and ActivitySummary.
    class Program
    {
        static void Main()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "example.db");
            // File.Delete does nothing when the file is missing, so a first run works too.
            // Starting from an empty file gives every run the same IDs, which the literal IDs
            // below rely on.
            File.Delete(file);
            // DataSource opens the file named by this setting, so the setting must be in place
            // before the first call.
            Environment.SetEnvironmentVariable(DataSource.FileSetting, file);
            // Main never checks a script's result; a failing script shows only as a nonzero Code
            // in the output, and the run goes on.
            Print("System.sql", DataSource.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "System.sql")), null));
            Print("ActivityManagement.sql", DataSource.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ActivityManagement.sql")), null));

            // One batch of three inserts shares these parameters. In the new database the
            // departments are numbered 1 and 2 and the users 1 and 2, which are the IDs passed as
            // literals below.
            ParameterList parms = new ParameterList();
            parms.addParameter("@Office", SqlDbType.NVarChar, 100, "办公室");
            parms.addParameter("@Workshop", SqlDbType.NVarChar, 100, "一车间");
            parms.addParameter("@Company", SqlDbType.NVarChar, 500, "公司");
            parms.addParameter("@Writer", SqlDbType.NVarChar, 50, "张三");
            parms.addParameter("@Checker", SqlDbType.NVarChar, 50, "李四");
            parms.addParameter("@WriterID", SqlDbType.BigInt, 8, 1L);
            // @Pending gives user 1's upload FileID 0. This is the pending upload that a later
            // Insert by that writer takes over, as the record tests show.
            parms.addParameter("@Pending", SqlDbType.BigInt, 8, 0L);
            Print("departments, users and an upload", DataSource.Execute(
                "insert into System_Department (DepartmentName, AncestorName) values (@Office, @Company), (@Workshop, @Company)"
                + " insert into System_Users (UserName) values (@Writer), (@Checker)"
                + " insert into System_File (FileID, CreateUserID) values (@Pending, @WriterID)", parms));

            Plan plan = new Plan();
            Print("Plan.Insert", plan.Insert(new Hashtable { ["Month"] = "2026-05", ["DateBegin"] = "2026-05-01", ["DateEnd"] = "2026-05-31", ["Theme"] = "安全生产月", ["Kind"] = "安全", ["Form"] = "讲座", ["Type"] = "1" }, out long planID), planID);
            Print("Plan.Insert", plan.Insert(new Hashtable { ["Month"] = "2026-06", ["Theme"] = "读书月", ["Kind"] = "文化" }, out long otherPlanID), otherPlanID);
            Print("Plan.Update", plan.Update(new Hashtable { ["Form"] = "征文" }, otherPlanID));

            PlanArrangement arrangement = new PlanArrangement();
            // The arguments are the plan, the comma-separated department IDs, IsChecked,
            // RemindDay, Remark and CreateUserID, matching the columns the tests read back. In the
            // new database this makes arrangements 1 and 2.
            Print("PlanArrangement.InsertMore", arrangement.InsertMore(planID, "1,2", 0, 3, "五月底前完成", 1));
            // Checks arrangements 1 and 2 as user 2. The last argument 1 checks; 0 would uncheck.
            Print("PlanArrangement.DoCheck", arrangement.DoCheck("1,2", 2, 1));

            ActivityProgram program = new ActivityProgram();
            // The program is written by user 1 with FileID 1001, so user 1's pending System_File
            // row takes FileID 1001, which the query below prints.
            Print("ActivityProgram.Insert", program.Insert(new Hashtable { ["PlanArrangementID"] = "1", ["LeaderGroupHeader"] = "2", ["WriteUserID"] = "1", ["FileID"] = "1001", ["CreateUserID"] = "1" }, out long programID), programID);
            DataTable upload = new DataTable();
            DataSource.Query("select ID, FileID, CreateUserID from System_File", null, upload);
            Print("System_File after the program", upload, upload.Rows.Count);
            ActivitySummary summary = new ActivitySummary();
            // No pending upload of user 1 is left by now, so the System_File row keeps FileID
            // 1001.
            Print("ActivitySummary.Insert", summary.Insert(new Hashtable { ["PlanArrangementID"] = "2", ["WriteUserID"] = "1", ["FileID"] = "1002", ["CreateUserID"] = "1" }, out long summaryID), summaryID);
            Print("ActivityProgram.DoCheck", program.DoCheck(programID.ToString(), 2, 1));
            // The program was just checked, so this delete is refused with Code -9010 and a
            // message, and nothing is removed.
            Print("ActivityProgram.Delete (checked)", program.Delete(programID.ToString()));

            // Page size 10 and page index 0, the first page. The empty where text adds no filter,
            // and total gets the count of all matching rows, not just those on the page.
            Print("Plan.GetByQuery", plan.GetByQuery(10, 0, "", "", out int total), total);
            Print("PlanArrangement.GetByQuery", arrangement.GetByQuery(10, 0, "", "", out total), total);
            Print("ActivityProgram.GetByQuery", program.GetByQuery(10, 0, "", "", out total), total);
            Print("ActivitySummary.GetByQuery", summary.GetByQuery(10, 0, "", "", out total), total);
        }

        static void Print(string call, ReturnCode code, long id = 0)
        {
            // The ID is shown only when it is nonzero, since a refused Insert leaves it 0. The
            // Summary is shown only when the call gave one.
            Console.WriteLine(call + ": Code " + code.Code + (id != 0 ? ", ID " + id : "") + (code.Summary != "" ? ", " + code.Summary : ""));
        }

        static void Print(string call, DataTable table, int total)
        {
            Console.WriteLine(call + ": " + total + " in all");
            foreach (DataRow row in table.Rows)
            {
                // Null columns are left out, so each line lists only the values the row actually
                // has.
                Console.WriteLine("  " + string.Join(", ", table.Columns.Cast<DataColumn>()
                    .Where(c => row[c] != DBNull.Value).Select(c => c.ColumnName + "=" + row[c])));
            }
        }
    }
}
