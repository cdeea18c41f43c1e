/*
 * Tests PlanArrangement, which assigns a plan to departments, against the database that
 * DatabaseTest builds. Each test creates arrangements through AddArrangement, which adds a plan
 * for each one, calls one library method, and reads the outcome back through Get or raw SQL. The
 * tests pin down these rules: Insert stores an arrangement unchecked, and InsertMore makes one
 * arrangement per listed department. DoCheck and Delete take a comma list or a single ID. They
 * refuse the whole call with -9010 when any listed arrangement is in the wrong check state or
 * already has a program or summary.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace ActivityManagementLib.Tests
{
    public class PlanArrangementTests : DatabaseTest
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets a new instance.
        /// </summary>
        private readonly PlanArrangement arrangement = new PlanArrangement();

        private static long[] IDs(DataTable dt, string column = "ID")
        {
            // Stored integer columns come back as long, so the cast must be to long.
            return dt.Rows.Cast<DataRow>().Select(r => (long)r[column]).ToArray();
        }

        [Fact]
        public void Insert_ArrangesThePlanToOneDepartmentUnchecked()
        {
            Hashtable ht = new Hashtable { ["PlanID"] = AddPlan().ToString(), ["DepartmentID"] = "2", ["RemindDay"] = "3", ["CreateUserID"] = "1" };

            Assert.Equal(0, arrangement.Insert(ht, out long id).Code);

            DataRow row = Sql("select * from Activity_PlanArrangement where ID = @p0", id).Rows[0];
            Assert.Equal(2L, row["DepartmentID"]);
            // IsChecked was not given, yet it is stored as 0.
            Assert.Equal(0L, row["IsChecked"]);
            // An empty Hashtable is refused and leaves the out ID at 0.
            Assert.NotEqual(0, arrangement.Insert(new Hashtable(), out long none).Code);
            Assert.Equal(0, none);
        }

        [Fact]
        public void InsertMore_ArrangesThePlanToEachListedDepartment()
        {
            long plan = AddPlan();
            // A third department that is left out of the list, to show that only listed
            // departments get an arrangement.
            Sql("insert into System_Department (DepartmentName) values (@p0)", "三车间");

            // The arguments are the plan, the department list, IsChecked 1, RemindDay 5, Remark
            // and CreateUserID 2, and each is copied into every new row.
            Assert.Equal(0, arrangement.InsertMore(plan, "1,2", 1, 5, "月底前", 2).Code);

            DataTable dt = Sql("select * from Activity_PlanArrangement order by DepartmentID");
            // Ordered by DepartmentID, the rows are exactly departments 1 and 2, with none for
            // department 3.
            Assert.Equal(new long[] { 1, 2 }, IDs(dt, "DepartmentID"));
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal(new object[] { plan, 5L, 1L, "月底前", 2L },
                new[] { r["PlanID"], r["RemindDay"], r["IsChecked"], r["Remark"], r["CreateUserID"] }));
        }

        [Fact]
        public void Update_ChangesTheArrangement()
        {
            long id = AddArrangement(1, 0);

            // Remark is set to an empty string along with the department change; only DepartmentID
            // is asserted.
            Assert.Equal(0, arrangement.Update(new Hashtable { ["DepartmentID"] = "2", ["Remark"] = "" }, id).Code);

            Assert.Equal(2L, arrangement.Get(id).Rows[0]["DepartmentID"]);
        }

        [Fact]
        public void DoCheck_ChecksAndUnchecksOneOrMany()
        {
            long first = AddArrangement(1, 0), second = AddArrangement(2, 0);

            Assert.Equal(0, arrangement.DoCheck(first + "," + second, 2, 1).Code);
            DataRow row = arrangement.Get(second).Rows[0];
            Assert.Equal(new object[] { 1L, 2L }, new[] { row["IsChecked"], row["CheckUserID"] });
            // Checking also stamps a CheckDate.
            Assert.NotEqual(System.DBNull.Value, row["CheckDate"]);

            // This is the single-ID overload. User 1 can uncheck an arrangement that user 2
            // checked.
            Assert.Equal(0, arrangement.DoCheck(first, 1, 0).Code);
            Assert.Equal(0L, arrangement.Get(first).Rows[0]["IsChecked"]);
        }

        [Fact]
        public void DoCheck_IsRefusedInTheSameStateOrWhileUncheckingWithAProgramOrSummary()
        {
            long check = AddArrangement(1, 1), uncheck = AddArrangement(1, 0);
            long withProgram = AddArrangement(1, 1), withSummary = AddArrangement(1, 1);
            Sql("insert into Activity_ActivityProgram (PlanArrangementID) values (@p0)", withProgram);
            Sql("insert into Activity_ActivitySummary (PlanArrangementID) values (@p0)", withSummary);

            // The list holds one unchecked and one checked arrangement; the checked one refuses
            // the whole call.
            AssertRefused("已审核项目，不能审核！", arrangement.DoCheck(uncheck + "," + check, 2, 1));
            AssertRefused("未审核项目，不能反审核！", arrangement.DoCheck(uncheck, 2, 0));
            // An arrangement that has a program, or one that has a summary, cannot be unchecked,
            // and each case has its own message.
            AssertRefused("活动安排已存在活动方案，不能反审核！", arrangement.DoCheck(withProgram, 2, 0));
            AssertRefused("活动安排已存在活动总结，不能反审核！", arrangement.DoCheck(withSummary, 2, 0));

            // The unchecked arrangement from the refused list is still unchecked, so no part of a
            // refused list is applied.
            Assert.Equal(0L, arrangement.Get(uncheck).Rows[0]["IsChecked"]);
        }

        [Fact]
        public void Delete_RemovesTheListedArrangementsOrOne()
        {
            long first = AddArrangement(1, 0), second = AddArrangement(2, 0), third = AddArrangement(1, 0), kept = AddArrangement(2, 0);

            Assert.Equal(0, arrangement.Delete(first + "," + second).Code);
            Assert.Equal(0, arrangement.Delete(third).Code);
            // An empty list succeeds and deletes nothing.
            Assert.Equal(0, arrangement.Delete("").Code);

            Assert.Equal(new[] { kept }, IDs(Sql("select ID from Activity_PlanArrangement")));
        }

        [Fact]
        public void Delete_IsRefusedWhenCheckedOrWithAProgramOrSummary()
        {
            long free = AddArrangement(1, 0), withProgram = AddArrangement(1, 0), withSummary = AddArrangement(1, 0);
            Sql("insert into Activity_ActivityProgram (PlanArrangementID) values (@p0)", withProgram);
            Sql("insert into Activity_ActivitySummary (PlanArrangementID) values (@p0)", withSummary);

            // free is in every list and still exists at the end, so each refusal removes nothing
            // at all.
            AssertRefused("活动分配已审核，不能删除！", arrangement.Delete(free + "," + AddArrangement(1, 1)));
            AssertRefused("活动分配存在方案，不能删除！", arrangement.Delete(free + "," + withProgram));
            AssertRefused("活动分配存在总结，不能删除！", arrangement.Delete(free + "," + withSummary));

            Assert.Single(arrangement.Get(free).Rows);
        }

        [Fact]
        public void GetByQuery_ListsArrangementsWithDepartmentPlanAndCreatorNames()
        {
            long first = AddArrangement(1, 0), second = AddArrangement(2, 0);

            // The where text can filter on the department alias b; both departments share that
            // ancestor, so both match.
            DataTable page = arrangement.GetByQuery(10, 0, " and b.AncestorName = '公司'", "", out int total);

            // Newest first, so the second arrangement comes first.
            Assert.Equal(new[] { second, first }, IDs(page));
            Assert.Equal(new object[] { "一车间", "公司", "张三", "安全生产月" },
                new[] { page.Rows[0]["DepartmentName"], page.Rows[0]["DepartmentAncestorName"], page.Rows[0]["CreateUserName"], page.Rows[0]["ActivityTheme"] });
            Assert.Equal(2, total);
            // The alias d carries the creator's UserName; user 1 created both arrangements.
            arrangement.GetByQuery(10, 0, " and d.UserName = '张三'", "", out total);
            Assert.Equal(2, total);
            // The overload without total returns only the rows.
            Assert.Equal(new[] { first }, IDs(arrangement.GetByQuery(10, 0, " and a.DepartmentID = 1", "")));
            Assert.Equal(1, arrangement.GetByQueryCount(" and a.DepartmentID = 2"));
        }

        [Fact]
        public void Get_GivesTheArrangementWithItsPlanAndDepartment()
        {
            long id = AddArrangement(2, 0);

            DataRow row = Assert.Single(arrangement.Get(id).Rows.Cast<DataRow>());

            // Get joins in the plan's Theme, Kind and Month as ActivityTheme, ActivityKind and
            // ActivityMonth.
            Assert.Equal(new object[] { "一车间", "安全生产月", "安全", "2026-05" },
                new[] { row["DepartmentName"], row["ActivityTheme"], row["ActivityKind"], row["ActivityMonth"] });
        }
    }
}
