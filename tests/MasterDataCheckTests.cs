/*
 * Checks HR_PY's master-data rules against a database seeded for each test. It covers wage-type
 * flags and overwrite rules read for the session's landscape, and whether a wage type is
 * configured under empmd0004. It also covers the warnings raised when a grade or amount moves too
 * far from the record before, and file data stored per name. Each test writes its own rows through
 * Add before calling the static HR_PY methods, so the rows are saved before they are read.
 */
using System.Collections.Generic;
using System.Web;
using PayrollExample;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.SysData;
using Xunit;
using Mode = SoldeVex.ZentaRa.Product.HR.SysData.SystUtility.InfotypeMode;

namespace PayrollTests
{
    public class MasterDataCheckTests : DatabaseTest
    {
        /// <summary>
        /// Runs the additions on a fresh ZentaRaEntities and commits them with one SaveChanges
        /// before the context is disposed, so the checked methods find the rows already in the
        /// database.
        /// </summary>
        static void Add(System.Action<ZentaRaEntities> add)
        {
            using (var ent = new ZentaRaEntities()) { add(ent); ent.SaveChanges(); }
        }

        [Fact]
        public void WageTypeFlagsComeFromTheSessionLandscape()
        {
            // Wage type 4000 is valid only from 20260101 with overwrite "Y"; the assertions on
            // 1000 and 3000 rely on the sample configuration.
            Add(ent => ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = "100", code = "4000", description = "Rule", start_date = "20260101", end_date = "99991231", valuation = "I1", overwrite = "Y", seq = 1 }));
            Assert.Equal("I", HR_PY.GetFlagWT("1000", "20260301"));
            Assert.Equal("D", HR_PY.GetFlagWT("3000", "20260301"));
            // The date decides: 1000 gives "I" on 20260301 but "D" on 20251231, so a date outside
            // the valid rows falls back to "D".
            Assert.Equal("D", HR_PY.GetFlagWT("1000", "20251231"));
            Assert.Equal("Y", HR_PY.GetOverwriteRuleWT("4000", "20260301"));
            Assert.Equal("Y", HR_PY.GetOverwriteRuleWT("3000", "20260301"));
            Assert.Equal("N", HR_PY.GetOverwriteRuleWT("1000", "20260301"));
            // A blank code gives "N", the same answer as a wage type whose rule is not "Y".
            Assert.Equal("N", HR_PY.GetOverwriteRuleWT(" ", "20260301"));
            // After switching the session to landscape "200", 1000 returns "D" and 3000 returns
            // "N". Both getters therefore use the session's current landscape at each call.
            HttpContext.Current.Session["landscape"] = "200";
            Assert.Equal("D", HR_PY.GetFlagWT("1000", "20260301"));
            Assert.Equal("N", HR_PY.GetOverwriteRuleWT("3000", "20260301"));
        }

        [Fact]
        public void WageTypeInRegularMDLooksForTheWageTypeUnderEmpmd0004()
        {
            Add(ent =>
            {
                // Only the empmd0004 row makes a wage type count as regular; 3000 is configured
                // under empmd0005 and so answers false.
                ent.hr_cust_md_conf_sub.AddObject(new hr_cust_md_conf_sub { landscape = "100", md_type = "empmd0004", md_sub = "1000" });
                ent.hr_cust_md_conf_sub.AddObject(new hr_cust_md_conf_sub { landscape = "100", md_type = "empmd0005", md_sub = "3000" });
            });
            Assert.True(HR_PY.WageTypeInRegularMD("100", "1000"));
            Assert.False(HR_PY.WageTypeInRegularMD("100", "3000"));
            // Here the landscape is an argument, not the session value: the same wage type under
            // "200" finds no row.
            Assert.False(HR_PY.WageTypeInRegularMD("200", "1000"));
        }

        // 00000001 has grade 3 and, from 1 February, wage type 1100 at 1,500,000; 00000002 has
        // bonus 3000 of 2,000,000 on 15 March (both amounts stored encrypted).
        [Theory]
        [InlineData(Mode.Modify, "empmd0003", "00000001", "2", "less than The Grade")]
        [InlineData(Mode.Modify, "empmd0003", "00000001", "5", "raised up more than 1 level")]
        [InlineData(Mode.Modify, "empmd0003", "00000001", "4", null)]
        [InlineData(Mode.Modify, "empmd0004", "00000001", "3000000", "greater than 2x")]
        [InlineData(Mode.Modify, "empmd0004", "00000001", "2999999", null)]
        [InlineData(Mode.Create, "empmd0005", "00000002", "4000000", "greater than 2x")]
        [InlineData(Mode.Delete, "empmd0005", "00000002", "4000000", null)]
        public void MasterDataChangesWarnAgainstTheRecordBefore(Mode mode, string md, string emp, string value, string warning)
        {
            // This 1,500,000 record is the one before for the empmd0004 cases: 3000000 is exactly
            // twice it and still warns, while 2999999 passes.
            Add(ent => ent.hr_md_emp_md0004.AddObject(new hr_md_emp_md0004 { landscape = "100", emp_id = "00000001", start_date = "20260201", end_date = "99991231", wage_type = "1100", number = 1, amount = SQLUtil.SEN("1500000", SampleData.Key), currency = "IDR" }));
            // The payload starts on 20260401, after the stored records, and carries the value as
            // pay_grade for empmd0003 and as amount otherwise. It uses wage type 3000 for
            // empmd0005 and 1100 for the other two.
            var data = new Dictionary<string, object> { { "landscape", "100" }, { "emp_id", emp }, { "start_date", "20260401" }, { "end_date", "99991231" },
                { "wage_type", md == "empmd0005" ? "3000" : "1100" }, { md == "empmd0003" ? "pay_grade" : "amount", value } };
            // Create gets empty keys because no stored row is addressed yet; Modify and Delete
            // take the key from the payload.
            var keys = mode == Mode.Create ? new Dictionary<string, object>() : SystUtility.ExtractKeyFromDataMType(md, data);
            var validated = new MessageResult();
            // Both entry points must give the same verdict: ValidateInputData fills the result
            // passed by ref, while CheckWarning_0003_0004_0005 returns a new one.
            HR_PY.ValidateInputData(md, mode, keys, data, ref validated);
            var checkedResult = HR_PY.CheckWarning_0003_0004_0005(mode, md, keys, data);
            foreach (var m in new[] { validated, checkedResult })
            {
                // A warning means type "W", action "1" and text containing the phrase; no warning
                // means type "S" and a null action. Deleting the 4,000,000 bonus raises nothing,
                // although creating it warns.
                Assert.Equal(warning == null ? "S" : "W", m.type);
                if (warning != null) Assert.Contains(warning, m.text);
                Assert.Equal(warning == null ? null : "1", m.action);
            }
        }

        [Fact]
        public void ValidateInputDataLeavesGradesAloneInTheExcludedIndustry()
        {
            // A company code described as the excluded industry lets ValidateInputData accept
            // grade 1. CheckWarning_0003_0004_0005 still warns on the same data, so only the first
            // of the two applies this exclusion.
            Add(ent => ent.base_cust_ref_companycode.AddObject(new base_cust_ref_companycode { landscape = "100", company_code = "C1", description = "Example Bank Industry" }));
            var data = new Dictionary<string, object> { { "landscape", "100" }, { "emp_id", "00000001" }, { "start_date", "20260401" }, { "end_date", "99991231" }, { "pay_grade", "1" } };
            var m = new MessageResult();
            HR_PY.ValidateInputData("empmd0003", Mode.Create, null, data, ref m);
            Assert.Equal("S", m.type);
            Assert.Equal("W", HR_PY.CheckWarning_0003_0004_0005(Mode.Create, "empmd0003", null, data).type);
        }

        [Fact]
        public void FileDataIsSavedOncePerNameAndReadBack()
        {
            var py = new HR_PY();
            // Saving a second time under the same name replaces the first entry: one row remains,
            // with the second bytes and the "image/gif" content type.
            py.SaveFileData("logo", "image/png", new byte[] { 1, 2, 3 });
            py.SaveFileData("logo", "image/gif", new byte[] { 9, 8 });
            Assert.Equal(new byte[] { 9, 8 }, py.GetFileData("logo"));
            // An unknown name gives an empty array, not null.
            Assert.Empty(py.GetFileData("none"));
            // File data is kept per landscape, so an instance for "200" does not see the "100"
            // logo.
            Assert.Empty(new HR_PY("200", "tester").GetFileData("logo"));
            using (var ent = new ZentaRaEntities())
                Assert.Equal("image/gif", System.Linq.Enumerable.Single(ent.base_sys_filedata).content_type);
        }
    }
}
