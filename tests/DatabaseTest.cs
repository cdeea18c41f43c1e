/*
 * Gives each test a new SQLite file of its own. The constructor points DataSource at a new
 * temporary file, runs the two schema scripts, and seeds two departments under one ancestor and
 * two users; Dispose deletes the file again. Sql runs raw SQL with positional parameters and fails
 * the test on any error. AddPlan and AddArrangement create rows through the library itself.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using ActivityManagementLib;
using COSystemLib;
using COSystemLib.Base;
using Xunit;

// DataSource has one setting for its file: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActivityManagementLib.Tests
{
    /// <summary>Each test runs on a fresh SQLite file made from the two scripts, with departments 1 and 2 and users 1 and 2.</summary>
    public abstract class DatabaseTest : IDisposable
    {
        /// <summary>
        /// A new Guid for each test instance, so no two tests share a file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "ActivityManagementTest-" + Guid.NewGuid() + ".db");

        protected DatabaseTest()
        {
            // The setting applies to the whole process, which is why parallel test runs are turned
            // off above.
            Environment.SetEnvironmentVariable(DataSource.FileSetting, file);
            Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "System.sql")));
            Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ActivityManagement.sql")));
            Sql("insert into System_Department (DepartmentName, AncestorName) values (@p0, @p1), (@p2, @p1)"
                + " insert into System_Users (UserName) values (@p3), (@p4)", "办公室", "公司", "一车间", "张三", "李四");
        }

        /// <summary>Runs sql with @p0, @p1, ... bound to values and gives its first result set.</summary>
        protected static DataTable Sql(string sql, params object[] values)
        {
            ParameterList parms = new ParameterList();
            for (int i = 0; i < values.Length; i++)
            {
                parms.addParameter("@p" + i, SqlDbType.Variant, 0, values[i]);
            }
            DataTable dt = new DataTable();
            ReturnCode code = DataSource.Query(sql, parms, dt);
            // A failing batch fails the test, with the DataSource message as the assertion text.
            Assert.True(code.Code == 0, code.Summary);
            return dt;
        }

        protected static long AddPlan(string theme = "安全生产月")
        {
            Assert.Equal(0, new Plan().Insert(new Hashtable { ["Theme"] = theme, ["Kind"] = "安全", ["Month"] = "2026-05" }, out long id).Code);
            return id;
        }

        protected static long AddArrangement(long departmentID, int isChecked)
        {
            // Each call also adds a new plan. IsChecked is set at insert, so a test can start from
            // a checked arrangement without calling DoCheck.
            Hashtable ht = new Hashtable { ["PlanID"] = AddPlan().ToString(), ["DepartmentID"] = departmentID.ToString(), ["IsChecked"] = isChecked.ToString(), ["CreateUserID"] = "1" };
            Assert.Equal(0, new PlanArrangement().Insert(ht, out long id).Code);
            return id;
        }

        protected static void AssertRefused(string summary, ReturnCode code)
        {
            // Every refusal by a rule in these tests carries Code -9010, and the Summary must
            // match the expected message exactly.
            Assert.Equal(-9010, code.Code);
            Assert.Equal(summary, code.Summary);
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }
}
