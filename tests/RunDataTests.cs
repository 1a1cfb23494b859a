/*
 * Runs payroll once per test in the constructor, after creating the control record for the sample
 * pay group, then checks what the run left behind. That covers the execution record, per-employee
 * data, logs and the wage-type cache. All reads and cache writes go through the field py, while
 * the run itself uses a separate HR_PY instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using PayrollExample;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using Xunit;

namespace PayrollTests
{
    /// <summary>
    /// The run data a payroll run keeps under the site's /Uploads/PayrollLog, read back as the
    /// suite's pages do after a real run of March 2026.
    /// </summary>
    public class RunDataTests : DatabaseTest
    {
        readonly HR_PY py;
        /// <summary>
        /// Passed by ref to many calls; each call replaces its data, so it is read right after the
        /// call that filled it.
        /// </summary>
        SolreraResult result = new SolreraResult();

        public RunDataTests()
        {
            py = new HR_PY();
            // The control record must exist before PayrollExecution, which runs the period given
            // here for the sample pay group.
            py.CreatePayrollControl(SampleData.PayGroup, "S", "202603", "202601", ref result);
            new HR_PY().PayrollExecution("202603", SampleData.PayGroup, "", "", "", "", "", "", false, "", "", false, "", ref result);
        }

        [Fact]
        public void ExecutionRecordAndEmployeeDataAreReadBack()
        {
            var execution = py.LoadDataExecution();
            // Both texts count over the two employees of the run: 2 succeeded and none failed.
            Assert.Equal(new[] { "202603", "Success Data ( 2 / 2 )", "Error Data ( 0 / 2 )" }, new[] { execution.period }.Concat(execution.resultData.Select(x => x.text)));
            py.LoadDataExecutionBefore(ref result);
            Assert.Equal("Success Data ( 2 / 2 )", ((HR_PY.PayrollExecutionData)result.data).resultData[0].text);

            Assert.Equal("Ani Wijaya", py.GetPayrollDataUser("00000001").Single().EmpName);
            py.GetLogList("00000001", ref result);
            Assert.Equal("Pay Period 202603 (Run Period 202603)", ((HR_PY.PayrollLog)((ArrayList)result.data)[0]).text);
            // Saving the second employee's list replaces the stored list, so the read without an
            // argument returns only that employee.
            py.SavePayDataUserList(py.GetPayrollDataUser("00000002"));
            Assert.Equal("00000002", py.GetPayrollDataUser().Single().EmpID);
        }

        [Fact]
        public void WageTypesAreListedWithTheirFormattedAmounts()
        {
            py.GetWageType("00000001", ref result);
            var rows = ((ArrayList)result.data).Cast<object>().Select(x => x.ToString()).ToList();
            Assert.Contains("{ ID = 2000, Deskripsi = Overtime, Number = 2.5000, Tarif = 50,000, Value = 125,000, Keterangan = Regular Gross Income; Taxable Income; }", rows);
            Assert.Contains("{ ID = 5100, Deskripsi = Social Security (Employee), Number = 1.0000, Tarif = 110,000, Value = 110,000, Keterangan = AfterTax Deduction; }", rows);
            // No entry with ID IG is listed.
            Assert.DoesNotContain(rows, x => x.StartsWith("{ ID = IG,"));
        }

        [Fact]
        public void LogNodesCarryTheIdOfTheirCachedWageTypes()
        {
            var log = py.GetPayRunningLogEmployee("00000001", "03-2026").Single();
            var step = log.children[0].children.Single(x => x.text == "Valuation of Payroll Constants (I1)");
            // A log node's wt_id is the key of a cache entry; the constants step holds wage types
            // 1100 and 2000.
            Assert.Equal(new[] { "1100", "2000" }, py.GetWageTypeCache(step.wt_id).Select(x => x.Code));
            py.GetWageTypeSpecific(step.wt_id, ref result);
            Assert.Equal("{ ID = 1100, Deskripsi = Fixed Allowance, Number = 1.0000, Tarif = 1,000,000, Value = 1,000,000, Keterangan = Regular Gross Income; Taxable Income; }", ((ArrayList)result.data)[0].ToString());

            // The cache just read gets one more entry, and the file keeps both.
            py.SaveWageTypeCache(new List<HR_PY.WageType> { new HR_PY.WageType { Code = "9000" } }, "mine");
            // After the file is saved, the old key still holds its two entries and the new key
            // "mine" holds one.
            py.SaveWageTypeCacheToFile();
            Assert.Equal("9000", py.GetWageTypeCache("mine").Single().Code);
            Assert.Equal(2, py.GetWageTypeCache(step.wt_id).Count);
        }

        [Fact]
        public void PayrollLogFileIsReadBackOrNull()
        {
            string file = Path.Combine(HttpContext.Current.Server.MapPath("/Uploads/PayrollLog"), "Payroll_Log_Tree.xml");
            // The first log read back from the run is written to a file in the same folder and
            // read again.
            ReflectionUtil.Instance.SaveObjectListToXMLFile(new XmlSerializer(typeof(HR_PY.PayrollLog), new[] { typeof(HR_PY.WageType) }), py.GetPayRunningLogEmployee("00000001", "03-2026")[0], file);
            Assert.Equal("00000001 - Ani Wijaya", py.ReadXMLPayrollLog(file).Single().text);
            // A missing file returns null instead of throwing.
            Assert.Null(py.ReadXMLPayrollLog(file + ".missing"));
        }
    }
}
