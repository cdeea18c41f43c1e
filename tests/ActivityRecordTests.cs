/*
 * Runs each test twice, once for ActivityProgram and once for ActivitySummary, with the same calls
 * and the same expected rules for both. The two kinds differ only in their table, their Is column
 * and the noun in their messages. Helpers create a record on a new arrangement through the
 * library's own Insert and read rows back with raw SQL, so the stored columns are checked
 * directly. Together the tests pin down these rules: Insert re-points the writer's pending uploads
 * to the new FileID, DoCheck refuses a repeat of the current state, Delete refuses a checked
 * record, and GetByQuery lists arrangements whether or not they have a record.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace ActivityManagementLib.Tests
{
    /// <summary>ActivityProgram and ActivitySummary: each test runs once for each.</summary>
    public class ActivityRecordTests : DatabaseTest
    {
        /// <summary>
        /// The string picks the class in Of, the table suffix in Row, the message noun in Name and
        /// the Is column read in GetByQuery.
        /// </summary>
        public static TheoryData<string> Kinds = new TheoryData<string> { "Program", "Summary" };

        private static dynamic Of(string kind)
        {
            // dynamic lets one call site reach Insert, DoCheck and the other methods on either
            // class, resolved at run time; each call makes a new instance.
            return kind == "Program" ? new ActivityProgram() : new ActivitySummary();
        }

        private static long Write(string kind, long arrangementID, long writer = 1, long fileID = 9)
        {
            // The writer fills both WriteUserID and CreateUserID, and every value goes in as a
            // string.
            Hashtable ht = new Hashtable { ["PlanArrangementID"] = arrangementID.ToString(), ["WriteUserID"] = writer.ToString(), ["FileID"] = fileID.ToString(), ["CreateUserID"] = writer.ToString() };
            long id;
            // A refused insert fails the test here, so callers can use the returned ID without
            // checking.
            Assert.Equal(0, Of(kind).Insert(ht, out id).Code);
            return id;
        }

        private static string Name(string kind)
        {
            return kind == "Program" ? "活动方案" : "活动总结";
        }

        private static DataRow Row(string kind, long id)
        {
            // kind is pasted into the table name, so only the two Kinds values make a valid query.
            return Sql("select * from Activity_Activity" + kind + " where ID = @p0", id).Rows[0];
        }

        [Theory, MemberData(nameof(Kinds))]
        public void Insert_GivesTheNewIDAndLinksOnlyTheWritersOwnPendingUploads(string kind)
        {
            // In ID order the uploads are FileID 0 and FileID -1 of user 1, FileID 5 of user 1,
            // and FileID 0 of user 2.
            Sql("insert into System_File (FileID, CreateUserID) values (@p0, @p1), (@p2, @p1), (@p3, @p1), (@p0, @p4)", 0, 1, -1, 5, 2);

            long id = Write(kind, AddArrangement(1, 1), 1, 42);

            Assert.Equal(42L, Row(kind, id)["FileID"]);
            // Only user 1's rows with FileID 0 and -1 take 42. The row already holding 5 and user
            // 2's FileID 0 row stay as they were.
            Assert.Equal(new long[] { 42, 42, 5, 0 }, Sql("select FileID from System_File order by ID").Rows.Cast<DataRow>().Select(r => (long)r[0]));
            long none;
            // An empty Hashtable is refused and leaves the out ID at 0.
            Assert.NotEqual(0, Of(kind).Insert(new Hashtable(), out none).Code);
            Assert.Equal(0, none);
        }

        [Theory, MemberData(nameof(Kinds))]
        public void Update_ChangesTheRecord(string kind)
        {
            long id = Write(kind, AddArrangement(1, 1));

            Assert.Equal(0, Of(kind).Update(new Hashtable { ["WriteUserID"] = "2" }, id).Code);

            Assert.Equal(2L, Row(kind, id)["WriteUserID"]);
        }

        [Theory, MemberData(nameof(Kinds))]
        public void DoCheck_ChecksAndUnchecks(string kind)
        {
            // Each record sits on its own arrangement, in departments 1 and 2.
            long first = Write(kind, AddArrangement(1, 1)), second = Write(kind, AddArrangement(2, 1));

            Assert.Equal(0, Of(kind).DoCheck(first + "," + second, 2, 1).Code);
            // The second record is read to show that the whole list was applied, setting IsChecked
            // 1 and the checker's ID.
            Assert.Equal(new object[] { 1L, 2L }, new[] { Row(kind, second)["IsChecked"], Row(kind, second)["CheckUserID"] });

            Assert.Equal(0, Of(kind).DoCheck(first.ToString(), 2, 0).Code);
            Assert.Equal(0L, Row(kind, first)["IsChecked"]);
        }

        [Theory, MemberData(nameof(Kinds))]
        public void DoCheck_IsRefusedInTheSameState(string kind)
        {
            long check = Write(kind, AddArrangement(1, 1)), uncheck = Write(kind, AddArrangement(1, 1));
            // The result is not asserted; this call only puts check into the checked state.
            Of(kind).DoCheck(check.ToString(), 2, 1);

            // One already checked ID in the list is enough to refuse the whole call with -9010.
            AssertRefused("已审核" + Name(kind) + "，不能审核！", Of(kind).DoCheck(uncheck + "," + check, 2, 1));
            AssertRefused("未审核" + Name(kind) + "，不能反审核！", Of(kind).DoCheck(uncheck.ToString(), 2, 0));
        }

        [Theory, MemberData(nameof(Kinds))]
        public void Delete_RemovesTheListedRecordsOrOneAndRefusesACheckedOne(string kind)
        {
            long arrangementID = AddArrangement(1, 1);
            long first = Write(kind, arrangementID), second = Write(kind, arrangementID), third = Write(kind, arrangementID), checkedOne = Write(kind, arrangementID);
            // This record is checked so that the later Delete of it must be refused.
            Of(kind).DoCheck(checkedOne.ToString(), 2, 1);

            // Delete takes either a comma list or a single number, and an empty list succeeds
            // while removing nothing.
            Assert.Equal(0, Of(kind).Delete(first + "," + second).Code);
            Assert.Equal(0, Of(kind).Delete(third).Code);
            Assert.Equal(0, Of(kind).Delete("").Code);
            AssertRefused("已审核" + Name(kind) + "，不能删除！", Of(kind).Delete(checkedOne.ToString()));

            // Only the refused, checked record is left.
            Assert.Equal(1, Of(kind).GetByQueryCount(""));
        }

        [Theory, MemberData(nameof(Kinds))]
        public void GetByQuery_ListsArrangementsWithTheirRecordAndUsersNames(string kind)
        {
            // done gets a record and open does not, so the list must show arrangements both with
            // and without one.
            long done = AddArrangement(1, 1), open = AddArrangement(2, 1);
            long id = Write(kind, done, 2);
            // The record is written by user 2 but checked by user 1, so the writer's and checker's
            // names in the list differ.
            Of(kind).DoCheck(id.ToString(), 1, 1);

            int total;
            DataTable page = Of(kind).GetByQuery(10, 0, "", "", out total);

            // total counts arrangements, not records, so both arrangements count.
            Assert.Equal(2, total);
            // The where text is appended to the query and can use the alias w for the writer; only
            // the arrangement with a record matches.
            Of(kind).GetByQuery(10, 0, " and w.UserName = '李四'", "", out total);
            Assert.Equal(1, total);
            // Rows come newest arrangement first. The Is column holds the record's ID, or 0 where
            // the arrangement has no record.
            Assert.Equal(new object[] { open, 0L }, new[] { page.Rows[0]["PlanArrangementID1"], page.Rows[0]["Is" + kind] });
            Assert.Equal(new object[] { done, id, "李四", "张三", "办公室" },
                new[] { page.Rows[1]["PlanArrangementID1"], page.Rows[1]["Is" + kind], page.Rows[1]["WriteUserName"], page.Rows[1]["CheckUserName"], page.Rows[1]["DepartmentName"] });
            // The overload without total returns only the rows. Filtering on writer 2 leaves
            // exactly the one record.
            DataTable records = Of(kind).GetByQuery(10, 0, " and a.WriteUserID = 2", "");
            Assert.Equal(id, Assert.Single(records.Rows.Cast<DataRow>())["ID"]);
            // GetByQueryCount takes the same where text and returns only the count.
            Assert.Equal(0, Of(kind).GetByQueryCount(" and a.WriteUserID = 1"));
        }

        [Theory, MemberData(nameof(Kinds))]
        public void Get_GivesTheRecordWithTheWritersName(string kind)
        {
            long id = Write(kind, AddArrangement(1, 1), 2);

            DataTable dt = Of(kind).Get(id);

            Assert.Equal("李四", Assert.Single(dt.Rows.Cast<DataRow>())["WriteUserName"]);
        }
    }
}
