/*
 * Tests TMData against the test_CountTranslations procedure and plain SQL. The constructor
 * replaces the two lbl_TMData rows, one for client 1 and one for client 2, before each test, so
 * every count starts from those two rows.
 */
using System.Collections.Generic;
using System.Data;
using TaskManager.DAL;
using Xunit;

namespace TaskManager.Tests
{
    public class TMDataTests
    {
        private readonly TMData data = new TMData();

        public TMDataTests()
        {
            Db.Query("delete from PI_Translation where ResourceKey like 'lbl_TMData%'");
            Db.Query("insert into PI_Translation values (1, 0, 0, 'lbl_TMDataA', 'A'), (2, 0, 0, 'lbl_TMDataB', 'B')");
        }

        [Fact]
        public void ProcedureRunsWithADeclaredParameterLeftOut()
        {
            // Only the key is passed, in lower case. The procedure's other declared parameters are
            // left out, and both rows are expected back.
            DataSet ds = data.ExecuteCommand("test_CountTranslations", new Dictionary<string, object> { { "@resourcekey", "lbl_TMData%" } });

            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("B", ds.Tables[0].Rows[1]["ResourceValue"]);
        }

        [Fact]
        public void OutputCountIsReadBackAfterTheRows()
        {
            Dictionary<string, object> outParameters = new Dictionary<string, object> { { "@recordCount", 0 } };

            // With ClientId 2, one row comes back. The output @recordCount is read into both the
            // ref dictionary and TMData's static recordCount.
            DataSet ds = data.ExecuteCommand("test_CountTranslations", new Dictionary<string, object> { { "@ResourceKey", "lbl_TMData%" }, { "@ClientId", 2 } }, ref outParameters);

            Assert.Single(ds.Tables[0].Rows);
            Assert.Equal(2, TMData.recordCount);
            Assert.Equal(2, System.Convert.ToInt32(outParameters["@recordCount"]));
        }

        [Fact]
        public void EnterpriseConfigurationIsFoundOnlyForAnExistingProcedure()
        {
            Assert.True(data.CheckEnterpriceConfiguration("test_CountTranslations"));
            Assert.False(data.CheckEnterpriceConfiguration("udp_NoSuchProcedure_1_1"));
        }

        [Fact]
        public void TextQueryInTransactSqlRuns()
        {
            // Brackets, the [dbo]. prefix and ISNULL are T-SQL, and the query is expected to run
            // all the same.
            DataSet ds = data.ExecuteQueryCommand("select ISNULL([ResourceValue], 'none') AS [Text] from [dbo].[PI_Translation] where ResourceKey = @Key",
                new Dictionary<string, object> { { "@Key", "lbl_TMDataA" } });

            Assert.Equal("A", ds.Tables[0].Rows[0]["Text"]);
            // The count compares equal to an int 2, so ExecuteScalar is expected to return an int,
            // as the cast in the example also takes.
            Assert.Equal(2, data.ExecuteScalar("select count(*) from PI_Translation where ResourceKey like 'lbl_TMData%'"));
            Assert.Equal("B", data.ExecuteScalarString("select ISNULL(ResourceValue, '') from PI_Translation where ClientId = 2 and ResourceKey = 'lbl_TMDataB'"));
        }
    }
}
