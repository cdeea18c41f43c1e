/*
 * Tests Plan's Insert, Update, Delete, paging and Get against the new database that DatabaseTest
 * builds, checking stored columns through raw SQL or Get. The tests show that an empty string is
 * stored as null. Delete takes a list or a single ID and refuses the whole list while any listed
 * plan has an arrangement. GetByQuery pages from zero, newest first, and reports the total of all
 * matches.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace ActivityManagementLib.Tests
{
    public class PlanTests : DatabaseTest
    {
        private readonly Plan plan = new Plan();

        [Fact]
        public void Insert_GivesTheNewIDAndStoresEmptyAsNull()
        {
            // The quote in Theme must come back intact, and the empty Kind must be stored as null.
            Assert.Equal(0, plan.Insert(new Hashtable { ["Theme"] = "O'Brien", ["Kind"] = "" }, out long id).Code);

            DataRow row = Sql("select * from Activity_Plan where ID = @p0", id).Rows[0];
            Assert.Equal("O'Brien", row["Theme"]);
            Assert.Equal(System.DBNull.Value, row["Kind"]);
            // A second plan gets a different ID.
            Assert.NotEqual(id, AddPlan());
            Assert.NotEqual(0, plan.Insert(new Hashtable(), out long none).Code);
            Assert.Equal(0, none);
        }

        [Fact]
        public void Update_ChangesOnlyThatPlan()
        {
            long id = AddPlan();
            long other = AddPlan("读书月");

            Assert.Equal(0, plan.Update(new Hashtable { ["Theme"] = "消防周", ["Kind"] = "" }, id).Code);

            // The empty Kind in the update is also stored as null.
            Assert.Equal("消防周", plan.Get(id).Rows[0]["Theme"]);
            Assert.Equal(System.DBNull.Value, plan.Get(id).Rows[0]["Kind"]);
            Assert.Equal("读书月", plan.Get(other).Rows[0]["Theme"]);
        }

        [Fact]
        public void Delete_RemovesTheListedPlansOrOne()
        {
            long first = AddPlan(), second = AddPlan(), third = AddPlan(), kept = AddPlan();

            Assert.Equal(0, plan.Delete(first + "," + second).Code);
            Assert.Equal(0, plan.Delete(third).Code);
            Assert.Equal(0, plan.Delete("").Code);

            Assert.Equal(new[] { kept }, Sql("select ID from Activity_Plan").Rows.Cast<DataRow>().Select(r => (long)r["ID"]));
        }

        [Fact]
        public void Delete_IsRefusedWhileAnyPlanIsArranged()
        {
            long free = AddPlan();
            long arranged = (long)Sql("select PlanID from Activity_PlanArrangement where ID = @p0", AddArrangement(1, 0)).Rows[0][0];

            // A single arranged plan in the list blocks the delete of the free plan as well.
            AssertRefused("存在分配活动安排，不能删除！", plan.Delete(free + "," + arranged));

            Assert.Equal(1, plan.Get(free).Rows.Count);
        }

        [Fact]
        public void GetByQuery_PagesFromZeroNewestFirstWithTheTotal()
        {
            long first = AddPlan(), second = AddPlan(), third = AddPlan();
            AddPlan("读书月");

            // Page size 2, page index 1. Three plans match, newest first, so the second page holds
            // only the oldest plan and total is 3; the fourth plan has another theme and is
            // filtered out.
            DataTable page = plan.GetByQuery(2, 1, " and a.Theme = '安全生产月'", "", out int total);

            Assert.Equal(new[] { first }, page.Rows.Cast<DataRow>().Select(r => (long)r["ID"]));
            Assert.Equal(3, total);
            Assert.Equal(new[] { third, second }, plan.GetByQuery(2, 0, " and a.Theme = '安全生产月'", "").Rows.Cast<DataRow>().Select(r => (long)r["ID"]));
            Assert.Equal(3, plan.GetByQueryCount(" and a.Theme = '安全生产月'"));
        }

        [Fact]
        public void Get_GivesThePlan()
        {
            long id = AddPlan("消防周");

            DataTable dt = plan.Get(id);

            Assert.Equal("消防周", Assert.Single(dt.Rows.Cast<DataRow>())["Theme"]);
            // An ID with no plan gives an empty table, not an error.
            Assert.Empty(plan.Get(id + 1).Rows);
        }
    }
}
