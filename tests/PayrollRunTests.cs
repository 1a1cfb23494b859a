/*
 * Runs PayrollExecution end to end on the sample data, checking the computed wage types, the
 * stored results and logs, and the refusals that come from the payroll control. Each test sets the
 * control for a period before calling Run, and afterwards reads the computed data back from py.
 * Stored amounts are encrypted with SampleData.Key, so Stored reads them back before comparing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PayrollExample;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using Xunit;

namespace PayrollTests
{
    /// <summary>
    /// PayrollExecution over the sample configuration. Ani (00000001): basic salary 10,000,000
    /// (grade 3), allowance 1,000,000, 2.5 overtime hours at 50,000, health benefit 4% of basic,
    /// social security 1% of 11,000,000; Budi (00000002): grade 4 (12,000,000), a 2,000,000 bonus,
    /// the benefit capped at 450,000.
    /// </summary>
    public class PayrollRunTests : DatabaseTest
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so every test gets its own HR_PY, and
        /// GetPayrollDataUser is read from it after Run.
        /// </summary>
        readonly HR_PY py;

        public PayrollRunTests()
        {
            py = new HR_PY();
        }

        static Dictionary<string, decimal> Amounts(HR_PY.PayrollDataUser user)
        {
            // Sums the amounts per wage-type code, so several lines sharing a code are compared as
            // one total.
            return user.WTData.GroupBy(x => x.Code).ToDictionary(g => g.Key, g => g.Sum(x => x.Amount));
        }

        static decimal Stored<T>(IEnumerable<T> rows, System.Func<T, bool> which, System.Func<T, string> amount)
        {
            // Passes each selected stored amount through SQLUtil.SDE with the sample key, parses
            // it as a decimal, and requires exactly one matching row.
            return rows.Where(which).Select(x => decimal.Parse(SQLUtil.SDE(amount(x), SampleData.Key))).Single();
        }

        [Fact]
        public void SimulatedRunCalculatesAndStoresNothing()
        {
            Control("new", "202603");
            // With true as the second argument the run only simulates: amounts are computed, but
            // hr_tr0301_new and hr_tr0302 stay empty.
            var logs = Run("202603", true);
            Assert.Equal("Success Data ( 2 / 2 )", logs[0].text);
            var ani = Amounts(py.GetPayrollDataUser("00000001").Single());
            Assert.Equal(10000000m, ani["1000"]);
            Assert.Equal(125000m, ani["2000"]);
            Assert.Equal(11184500m, ani["THP"]);
            using (var ent = new ZentaRaEntities())
            {
                Assert.Empty(ent.hr_tr0301_new);
                Assert.Empty(ent.hr_tr0302);
            }
        }

        [Fact]
        public void RealRunStoresResultsStatusAndLog()
        {
            Control("new", "202603");
            var logs = Run("202603", false);
            Assert.Equal("Success Data ( 2 / 2 )", logs[0].text);
            Assert.Contains(logs[0].children, x => x.text == "00000001 - Ani Wijaya");

            var ani = Amounts(py.GetPayrollDataUser("00000001").Single());
            var budi = Amounts(py.GetPayrollDataUser("00000002").Single());
            // Ani: gross 11,525,000 in rate category A (2%); Budi: 15,450,000 in category B's top row (5%).
            Assert.Equal(new[] { 10000000m, 1000000m, 125000m, 400000m, 110000m, 11525000m, 230500m, 11294500m, 11184500m },
                new[] { "1000", "1100", "2000", "6000", "5100", "TGI", "MT", "NI", "THP" }.Select(c => ani[c]));
            Assert.Equal(new[] { 12000000m, 2000000m, 450000m, 15450000m, 772500m, 14547500m },
                new[] { "1000", "3000", "6000", "TGI", "MT", "THP" }.Select(c => budi[c]));

            using (var ent = new ZentaRaEntities())
            {
                var rows = ent.hr_tr0301_new.Where(x => x.employee_id == "00000001").ToList();
                Assert.Equal(ani.Count, rows.Count);
                // payroll_key joins employee, run period and the period paid for: 00000001,
                // 202603, 202603; March recalculated in April becomes 00000001202604202603.
                Assert.All(rows, x => Assert.Equal("00000001202603202603", x.payroll_key));
                Assert.Equal(11184500m, Stored(rows, x => x.wage_type == "THP", x => x.amount));
                // RGI in the cumulative table carries the regular income to date, which after one
                // month equals March's gross.
                Assert.Equal(11525000m, Stored(ent.hr_tr0301_cum_new.ToList(), x => x.employee_id == "00000001" && x.wage_type == "RGI", x => x.amount));
                Assert.Equal(new[] { "S", "S" }, ent.hr_tr0302.OrderBy(x => x.employee_id).Select(x => x.run_status).ToArray());
                // After a successful run, correction_status is empty on every employee's status
                // row.
                Assert.All(ent.hr_md_emp_md0015.ToList(), x => Assert.Equal("", x.correction_status));
            }
            // The log is requested by employee and by period written as month-year.
            var log = py.GetPayRunningLogEmployee("00000001", "03-2026").Single();
            Assert.Contains(log.children.Single().children, x => x.text == "Tax and Take Home Pay" && x.children.Any(c => c.text.StartsWith("WT: MT - MT - 1.0000 - 230,500.00")));
        }

        [Fact]
        public void NextMonthAddsToTheCumulativeValuesOfTheFirst()
        {
            Control("new", "202603");
            Run("202603", false);
            // April can run only after the control moves to status S with period 202604.
            Control("S", "202604");
            var logs = Run("202604", false);
            Assert.Equal("Success Data ( 2 / 2 )", logs[0].text);
            using (var ent = new ZentaRaEntities())
            {
                var cum = ent.hr_tr0301_cum_new.Where(x => x.employee_id == "00000001" && x.wage_type == "RGI").ToList();
                // March 11,525,000 (with overtime) + April 11,400,000.
                Assert.Equal(22925000m, Stored(cum, x => x.run_period == "202604", x => x.amount));
                // March's own cumulative row is kept beside April's rather than overwritten.
                Assert.Equal(11525000m, Stored(cum, x => x.run_period == "202603", x => x.amount));
            }
            // Previous regular income of the tax year: March's.
            Assert.Equal(11525000m, Amounts(py.GetPayrollDataUser("00000001").Single())["PRI"]);
        }

        [Fact]
        public void RetroRunRecalculatesAnEarlierMonthFromItsOwnInputAndStoresTheChange()
        {
            using (var ent = new ZentaRaEntities())
            {
                // A one-off bonus of 750,000 for Ani on 20 March.
                ent.hr_md_emp_md0005.AddObject(new hr_md_emp_md0005 { landscape = SampleData.Landscape, emp_id = "00000001", start_date = "20260320", end_date = "20260320",
                    wage_type = "3000", amount = SQLUtil.SEN("750000", SampleData.Key), unit = "D", duration = 0, repeatable = "N" });
                ent.SaveChanges();
            }
            Control("new", "202603");
            Run("202603", false);
            using (var ent = new ZentaRaEntities())
            {
                // A transport allowance of 300,000 a month from 1 March, entered after March was paid.
                var transport = ent.hr_cu0300.Single(x => x.code == "1100");
                // Detaching the tracked 1100 row lets the same object be added again as a new wage
                // type 1200 with its other settings kept.
                ent.Detach(transport);
                transport.code = "1200"; transport.description = "Transport Allowance"; transport.valuation = "D";
                ent.hr_cu0300.AddObject(transport);
                ent.hr_md_emp_md0004.AddObject(new hr_md_emp_md0004 { landscape = SampleData.Landscape, emp_id = "00000001", start_date = "20260301", end_date = "99991231",
                    wage_type = "1200", number = 1, amount = SQLUtil.SEN("300000", SampleData.Key), currency = "IDR" });
                var status = ent.hr_md_emp_md0015.Single(x => x.emp_id == "00000001");
                // retro_date 1 March with correction_status "1" makes the April run recalculate
                // March as well.
                status.retro_date = "20260301";
                status.correction_status = "1";
                ent.SaveChanges();
            }
            Control("S", "202604");
            Run("202604", false);

            var ani = py.GetPayrollDataUser("00000001").Single();
            Assert.Equal(300000m, Amounts(ani)["1200"]);
            // The deltas are the allowance alone: March's overtime and bonus are computed again.
            var delta = ani.WTDeltaRetro.ToDictionary(x => x.Code, x => x.Amount);
            // TGI and THP each rise by exactly the 300,000 of 1200.
            Assert.Equal(new[] { 300000m, 300000m, 300000m }, new[] { "1200", "TGI", "THP" }.Select(c => delta[c]));
            Assert.False(delta.ContainsKey("2000") || delta.ContainsKey("3000"));
            // March's income before it is February's, as in March's own run: none of March counted again.
            Assert.False(delta.ContainsKey("PRI"));
            using (var ent = new ZentaRaEntities())
            {
                // The retro table stores the same 300,000 for 1200.
                Assert.Equal(300000m, Stored(ent.hr_tr0301_retro_new.ToList(), x => x.wage_type == "1200", x => x.amount));
                // March recalculated in April keeps the overtime of 125,000 and the one-day bonus
                // of 750,000 from March's own input.
                var march = ent.hr_tr0301_new.Where(x => x.payroll_key == "00000001202604202603").ToList();
                Assert.Equal(new[] { 125000m, 750000m }, new[] { "2000", "3000" }.Select(c => Stored(march, x => x.wage_type == c, x => x.amount)));
            }
        }

        [Fact]
        public void EmployeeWhoseDataCannotBeComputedIsReportedWhileOthersSucceed()
        {
            using (var ent = new ZentaRaEntities())
            {
                // Citra gets null where the other employees get a grade and a tax status, so her
                // basic pay cannot be found.
                SampleData.AddEmployee(ent, "00000003", "Citra Lestari", null, null);
                ent.SaveChanges();
            }
            Control("new", "202603");
            var logs = Run("202603", false);
            // Log entry 0 counts successes and entry 1 errors, each out of three. Citra's status
            // row gets "E" with the reason and no result rows, while the other two are stored.
            Assert.Equal("Success Data ( 2 / 3 )", logs[0].text);
            Assert.Equal("Error Data ( 1 / 3 )", logs[1].text);
            Assert.True(logs[1].children.Single().err);
            using (var ent = new ZentaRaEntities())
            {
                Assert.Empty(ent.hr_tr0301_new.Where(x => x.employee_id == "00000003"));
                var status = ent.hr_tr0302.Single(x => x.employee_id == "00000003");
                Assert.Equal(new[] { "E", "No basic pay of employee 00000003 in pay period 202603" }, new[] { status.run_status, status.run_message });
            }
        }

        [Fact]
        public void EmployeesHiredInAnEarlierYearOrWithoutGrossAreTaxed()
        {
            using (var ent = new ZentaRaEntities())
            {
                SampleData.AddEmployee(ent, "00000005", "Eka Putri", "3", "TK/0", "20240115");
                // Grade 9 has no pay scale and no allowance is entered: no gross at all.
                SampleData.AddEmployee(ent, "00000006", "Fajar Nugroho", "9", "TK/0");
                ent.SaveChanges();
                // The allowance row created for Fajar is deleted after the first save, leaving him
                // no recurring pay.
                ent.hr_md_emp_md0004.DeleteObject(ent.hr_md_emp_md0004.Single(x => x.emp_id == "00000006" && x.wage_type == "1100"));
                ent.SaveChanges();
                // Eka's recurring pay is entered from 2024 on: the wage types are valid since then.
                ent.ExecuteStoreCommand("UPDATE hr_cu0300 SET start_date = @p0", "20240101");
            }
            Control("new", "202603");
            Assert.Equal("Success Data ( 4 / 4 )", Run("202603", true)[0].text);
            // Eka: 11,400,000 at 2%.
            Assert.Equal(228000m, Amounts(py.GetPayrollDataUser("00000005").Single())["MT"]);
            var fajar = Amounts(py.GetPayrollDataUser("00000006").Single());
            // An employee with no gross still gets TGI and MT lines, both zero, and counts as a
            // success rather than an error.
            Assert.Equal(new[] { 0m, 0m }, new[] { "TGI", "MT" }.Select(c => fajar[c]));
        }

        [Fact]
        public void BenefitIsRaisedToTheMinimumWageOfTheEmployeesOffice()
        {
            using (var ent = new ZentaRaEntities())
            {
                // With the minimum type set to UMP, Ani's benefit rises from 4% of basic, 400,000,
                // to 5,000,000.
                ent.hr_cu0310.Single().min_type = "UMP";
                ent.SaveChanges();
            }
            Control("new", "202603");
            Run("202603", true);
            Assert.Equal(5000000m, Amounts(py.GetPayrollDataUser("00000001").Single())["6000"]);
        }

        [Fact]
        public void BenefitIsProratedFromTheHiringDate()
        {
            using (var ent = new ZentaRaEntities())
            {
                // Hired on 16 March; the health benefit is prorated over calendar days.
                SampleData.AddEmployee(ent, "00000004", "Dewi Anggraini", "3", "TK/0", "20260316");
                // With prorate1 on 6000, the benefit is 400,000 times 16 of March's 31 days,
                // counting the hire day through the 31st.
                ent.hr_cu0300.Single(x => x.code == "6000").prorate1 = "Y";
                ent.SaveChanges();
            }
            Control("new", "202603");
            Run("202603", true);
            Assert.Equal(400000m * 16 / 31, Amounts(py.GetPayrollDataUser("00000004").Single())["6000"]);
        }

        [Fact]
        public void RunIsRefusedWhenThePayrollControlDoesNotAllowIt()
        {
            var result = new SolreraResult();
            // Each refusal leaves its message in the shared result; the first comes because no
            // control row exists yet.
            Run("202603", false, result: result);
            Assert.Equal("Payroll Control Data should be exist in Payroll Running", result.message.text);

            Control("new", "202603");
            // The run period must equal the control's period. A retro period earlier than it is
            // refused, a simulated run before the retro limitation is refused, and status C
            // refuses any run.
            Run("202604", false, result: result);
            Assert.Equal("Running Payroll Period should be same as the period in Payroll Control Status.", result.message.text);
            Run("202603", false, true, "12", "2025", result);
            Assert.Equal("Retro Period should be more or same as the period in Payroll Control Status.", result.message.text);
            Run("202512", true, result: result);
            Assert.Equal("Execution Payroll should be greater than or equal the retro limitation period.", result.message.text);
            Control("C", "202603");
            Run("202603", false, result: result);
            Assert.StartsWith("Payroll Control Data is not in Start Mode Payroll.", result.message.text);
        }
    }
}
