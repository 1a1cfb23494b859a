/*
 * Writes stored results, cumulations, retro rows, run-status rows and logs straight through the
 * entities, then checks how HR_PY lists, orders, deletes and copies them per employee. Res and Cum
 * build rows keyed by employee, run period and pay period, with encrypted amounts. Save commits
 * each batch in its own context. User makes an empty PayrollDataUser whose lists the history
 * methods fill. Rows of landscape "200" are mixed in to show that reads stay in the default
 * landscape unless HR_PY is built for another one. The history methods that copy into view tables
 * need the session table that WithViewTables creates and drops.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SoldeVex.Core.DataAccess;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using Xunit;
using static PayrollExample.SampleData;

namespace PayrollTests
{
    /// <summary>
    /// Stored payroll results, run status and logs, and the history a run reads back.
    /// </summary>
    public class ResultTests : DatabaseTest
    {
        const string E1 = "00000001", E2 = "00000002";

        // Result and cumulation rows as the payroll run stores them; amounts encrypted.
        static hr_tr0301_new Res(string emp, string run, string pay, string wt, string amount = "1", string land = Landscape) =>
            new hr_tr0301_new { landscape = land, payroll_key = emp + run + pay, wage_type = wt, employee_id = emp, pay_period = pay, pay_period_year = pay.Substring(0, 4), pay_period_month = pay.Substring(4),
                run_period = run, run_period_year = run.Substring(0, 4), run_period_month = run.Substring(4), rate = SQLUtil.SEN(amount, Key), amount = SQLUtil.SEN(amount, Key) };

        /// <summary>
        /// Same layout as Res, but for the cumulation table and always in the default landscape.
        /// </summary>
        static hr_tr0301_cum_new Cum(string emp, string run, string pay, string wt, string amount = "1") =>
            new hr_tr0301_cum_new { landscape = Landscape, payroll_key = emp + run + pay, wage_type = wt, employee_id = emp, pay_period = pay, pay_period_year = pay.Substring(0, 4), pay_period_month = pay.Substring(4),
                run_period = run, run_period_year = run.Substring(0, 4), run_period_month = run.Substring(4), rate = SQLUtil.SEN(amount, Key), amount = SQLUtil.SEN(amount, Key) };

        /// <summary>
        /// Each call opens its own context and commits, so consecutive Saves reach the database in
        /// call order.
        /// </summary>
        static void Save(System.Action<ZentaRaEntities> add)
        {
            using (var ent = new ZentaRaEntities()) { add(ent); ent.SaveChanges(); }
        }

        /// <summary>
        /// The lists start empty and non-null, so the history methods can add to them. The run
        /// period and period type are fixed for every test here.
        /// </summary>
        static HR_PY.PayrollDataUser User(string emp) => new HR_PY.PayrollDataUser { EmpID = emp, PayGroup = PayGroup, PeriodRun = "202603", PeriodType = "M1",
            payHeaderData = new List<hr_tr0300_new>(), monthlyPayroll = new List<hr_tr0301_new>(), cumPayroll = new List<hr_tr0301_cum_new>() };

        [Fact]
        public void PayResultListsDistinctPayAndRunPeriodsNewestFirst()
        {
            Save(ent =>
            {
                // Of the six rows, the two wage types of one key give a single entry; the second
                // employee's row and the landscape "200" row are excluded. That leaves three
                // distinct pay and run pairs for employee 1.
                foreach (var r in new[] { Res(E1, "202601", "202601", "1000"), Res(E1, "202601", "202601", "1100"), Res(E1, "202602", "202601", "1000"),
                    Res(E1, "202602", "202602", "1000"), Res(E2, "202603", "202603", "1000"), Res(E1, "202604", "202604", "1000", land: "200") })
                    ent.hr_tr0301_new.AddObject(r);
            });
            var result = new SolreraResult();
            new HR_PY().GetPayResultEmployee(E1, ref result);
            var rows = ((ArrayList)result.data).Cast<HR_PY.payroll_result>().Select(x => x.no + " " + x.pay_period + " " + x.run_period);
            // Numbering starts at 1, periods are shown as month-year, and the order is newest run
            // first, then newest pay period within a run.
            Assert.Equal(new[] { "1 02-2026 02-2026", "2 01-2026 02-2026", "3 01-2026 01-2026" }, rows);
        }

        [Fact]
        public void PayStatusListsRunsByYearThenMonthNewestFirst()
        {
            Save(ent =>
            {
                // The second employee's row is excluded. The others sort by year, then month,
                // descending, so the previous year's December comes last.
                foreach (var r in new[] { new[] { E1, "2025", "12", "S", null }, new[] { E1, "2026", "02", "E", "No basic pay" }, new[] { E1, "2026", "01", "S", null }, new[] { E2, "2026", "03", "S", null } })
                    ent.hr_tr0302.AddObject(new hr_tr0302 { landscape = Landscape, employee_id = r[0], run_period_year = r[1], run_period_month = r[2], run_status = r[3], run_message = r[4] });
            });
            var result = new SolreraResult();
            new HR_PY().GetPayStatusEmployee(E1, ref result);
            var rows = ((ArrayList)result.data).Cast<HR_PY.payroll_status_running>().Select(x => x.no + " " + x.run_period + " " + x.run_status + " " + x.run_message);
            // A null run message shows as an empty string, which leaves the trailing space after
            // the status.
            Assert.Equal(new[] { "1 02-2026 E No basic pay", "2 01-2026 S ", "3 12-2025 S " }, rows);
        }

        // The log of employee 1's run of March 2026, compressed as PayrollExecution stores it,
        // stored after another landscape's run of the same employee id.
        static byte[] StoreLog()
        {
            // The other landscape's row is stored first, with a one-byte log, so a read that
            // ignored the landscape would return those bytes instead.
            Save(ent => ent.hr_tr0302.AddObject(new hr_tr0302 { landscape = "200", employee_id = E1, run_period_year = "2026", run_period_month = "03", run_status = "S", log_xml_file = new byte[] { 1 } }));
            var log = new HR_PY.PayrollLog { text = "00000001 - Ani Wijaya", emp_id = E1, children = new List<HR_PY.PayrollLog> {
                new HR_PY.PayrollLog { text = "Pay Period 202603", wtData = new List<HR_PY.WageType> { new HR_PY.WageType { Code = "1000", Number = 1, Rate = 10000000, Amount = 10000000 } } } } };
            // WageType is passed as an extra type so the serializer can write the wtData lists of
            // the child nodes.
            byte[] data = ReflectionUtil.Instance.SaveObjectListToXMLFileBinary(new XmlSerializer(typeof(HR_PY.PayrollLog), new[] { typeof(HR_PY.WageType) }), log);
            Save(ent => ent.hr_tr0302.AddObject(new hr_tr0302 { landscape = Landscape, employee_id = E1, run_period_year = "2026", run_period_month = "03", run_status = "S", log_xml_file = data }));
            return data;
        }

        [Fact]
        public void RunningLogIsReadBackFromTheStoredCompressedXml()
        {
            StoreLog();
            var py = new HR_PY();
            // The period is given as month-year; the six-digit form asked for below finds nothing
            // and returns null.
            var log = py.GetPayRunningLogEmployee(E1, "03-2026").Single();
            Assert.Equal("00000001 - Ani Wijaya", log.text);
            Assert.Equal("Pay Period 202603", log.children.Single().text);
            Assert.Equal(10000000m, log.children[0].wtData.Single().Amount);
            Assert.Null(py.GetPayRunningLogEmployee(E1, "202603"));
        }

        [Fact]
        public void RunningLogFileIsTheStoredBytesOrEmpty()
        {
            byte[] data = StoreLog();
            var py = new HR_PY();
            // The exact stored bytes of the default landscape come back. A month with no status
            // row gives an empty array, not null.
            Assert.Equal(data, py.GetPayRunningLogFileEmployee(E1, "03", "2026"));
            Assert.Empty(py.GetPayRunningLogFileEmployee(E1, "04", "2026"));
        }

        [Fact]
        public void RunPeriodMaximaAreThoseOfTheLatestRun()
        {
            Save(ent =>
            {
                // Month 11 of the earlier year is larger than month 02 but belongs to an older
                // run, so the month maximum is the month of the latest run, not the largest month.
                ent.hr_tr0301_new.AddObject(Res(E1, "202511", "202511", "1000"));
                ent.hr_tr0301_new.AddObject(Res(E1, "202602", "202602", "1000"));
                // These later rows belong to another employee or another landscape and do not
                // count.
                ent.hr_tr0301_new.AddObject(Res(E2, "202712", "202712", "1000"));
                ent.hr_tr0301_new.AddObject(Res(E1, "202712", "202712", "1000", land: "200"));
            });
            var py = new HR_PY();
            Assert.Equal("02", py.GetRunPeriodMonthMAX(E1));
            Assert.Equal("2026", py.GetRunPeriodYearMAX(E1));
            // An employee without results gets empty strings, not null.
            Assert.Equal("", py.GetRunPeriodMonthMAX("00000009"));
            Assert.Equal("", py.GetRunPeriodYearMAX("00000009"));
        }

        [Fact]
        public void DelPYResultPersonalClearsOnePayPeriodOfOneRun()
        {
            Save(ent =>
            {
                // Three header, result, cumulation and retro sets; the call below deletes employee
                // 1's set for run month 02 and pay month 01.
                foreach (var k in new[] { new[] { E1, "202602", "202601" }, new[] { E1, "202602", "202602" }, new[] { E2, "202602", "202601" } })
                {
                    ent.hr_tr0300_new.AddObject(new hr_tr0300_new { landscape = Landscape, payroll_key = k[0] + k[1] + k[2] });
                    ent.hr_tr0301_new.AddObject(Res(k[0], k[1], k[2], "1000"));
                    ent.hr_tr0301_cum_new.AddObject(Cum(k[0], k[1], k[2], "RGI"));
                    // Retro rows carry no payroll key; they are matched by employee and by run and
                    // pay year and month.
                    ent.hr_tr0301_retro_new.AddObject(new hr_tr0301_retro_new { landscape = Landscape, employee_id = k[0], wage_type = "1000", run_period_year = "2026", run_period_month = "02", pay_period_year = "2026", pay_period_month = k[2].Substring(4) });
                }
            });
            var result = new SolreraResult();
            new HR_PY().DelPYResultPersonal(E1, "02", "2026", "01", "2026", ref result);
            Assert.True(result.success);
            // The message text is matched word for word.
            Assert.Equal("You have successfully delete payroll result", result.message.text);
            using (var ent = new ZentaRaEntities())
            {
                var kept = new[] { E1 + "202602202602", E2 + "202602202601" };
                Assert.Equal(kept, ent.hr_tr0300_new.Select(x => x.payroll_key).OrderBy(x => x).ToArray());
                Assert.Equal(kept, ent.hr_tr0301_new.Select(x => x.payroll_key).OrderBy(x => x).ToArray());
                Assert.Equal(kept, ent.hr_tr0301_cum_new.Select(x => x.payroll_key).OrderBy(x => x).ToArray());
                // The retro row left for employee 1 is the one for pay month 02; the second
                // employee's row for pay month 01 is untouched.
                Assert.Equal(new[] { E1 + "02", E2 + "01" }, ent.hr_tr0301_retro_new.Select(x => x.employee_id + x.pay_period_month).OrderBy(x => x).ToArray());
            }
        }

        [Fact]
        public void HistCummPayrollWTTakesEarlierRunsOfTheYear()
        {
            Save(ent =>
            {
                // Of these, only employee 1's RGI rows of the same year with run periods before
                // the given run are expected. The row of the given run itself, the previous year's
                // row, the IGI row and the second employee's row are all left out.
                foreach (var c in new[] { Cum(E1, "202601", "202601", "RGI"), Cum(E1, "202602", "202602", "RGI"), Cum(E1, "202603", "202603", "RGI"),
                    Cum(E1, "202512", "202512", "RGI"), Cum(E1, "202602", "202602", "IGI"), Cum(E2, "202601", "202601", "RGI") })
                    ent.hr_tr0301_cum_new.AddObject(c);
            });
            using (var ent = new ZentaRaEntities())
                Assert.Equal(new[] { E1 + "202601202601", E1 + "202602202602" },
                    new HR_PY().GetHistCummPayrollWT(ent, User(E1), "202603", "RGI").Select(x => x.payroll_key).OrderBy(x => x));
        }

        // The session table PayrollExecution makes before its loop, on DbUtil's connection.
        static void WithViewTables(System.Action act)
        {
            string msg; DBParameter[] o;
            // A "#" table exists only on the connection that made it, so the history methods must
            // run on DbUtil's connection. The filter hard-codes landscape '100' and the year. An
            // empty msg means the statement ran without error.
            DbUtil.Instance.database.ExecuteToDictionary(new DBParameter[0], out o, "SELECT * into #view_hr_tr0301_cum_new FROM [dbo].[hr_tr0301_cum_new]  WITH (NOLOCK) WHERE  landscape = '100' and run_period_year ='2026'", out msg);
            Assert.Equal("", msg);
            // The drop sits in finally so that a failing assertion does not leave the table on the
            // shared connection.
            try { act(); }
            finally { DbUtil.Instance.database.ExecuteToDictionary(new DBParameter[0], out o, "drop table #view_hr_tr0301_cum_new", out msg); }
        }

        [Fact]
        public void HistCummPayrollPeriodTakesOnePayMonthOfEarlierRuns()
        {
            Save(ent =>
            {
                // For pay period 202601 and run 202603, the expected rows are runs 202601 and
                // 202602 of that pay month. Run 202603, pay month 202602 and the second employee
                // are left out.
                foreach (var c in new[] { Cum(E1, "202601", "202601", "RGI"), Cum(E1, "202602", "202601", "RGI"), Cum(E1, "202603", "202601", "RGI"),
                    Cum(E1, "202602", "202602", "RGI"), Cum(E2, "202602", "202601", "RGI") })
                    ent.hr_tr0301_cum_new.AddObject(c);
            });
            var expected = new[] { E1 + "202601202601", E1 + "202602202601" };
            WithViewTables(() =>
            {
                using (var ent = new ZentaRaEntities())
                {
                    Assert.Equal(expected, new HR_PY().GetHistCummPayrollPeriod(ent, User(E1), "202601", "202603").Select(x => x.payroll_key).OrderBy(x => x));
                    // The same rows are copied from the session table into view_hr_tr0301_cum_new.
                    Assert.Equal(expected, ent.ExecuteStoreQuery<string>("SELECT payroll_key FROM view_hr_tr0301_cum_new ORDER BY payroll_key"));
                }
            });
        }

        [Fact]
        public void HistPayrollEmployeeGathersTheRetroRangeDecrypted()
        {
            Save(ent =>
            {
                foreach (var k in new[] { new[] { E1, "202601", "202601", "100" }, new[] { E1, "202602", "202601", "150" }, new[] { E1, "202602", "202602", "200" },
                    new[] { E1, "202603", "202603", "300" }, new[] { E2, "202602", "202602", "900" } })
                {
                    ent.hr_tr0300_new.AddObject(new hr_tr0300_new { landscape = Landscape, payroll_key = k[0] + k[1] + k[2] });
                    ent.hr_tr0301_new.AddObject(Res(k[0], k[1], k[2], "1000", k[3]));
                    ent.hr_tr0301_cum_new.AddObject(Cum(k[0], k[1], k[2], "RGI", k[3]));
                }
            });
            // GetHistPayrollEmployee reads the employee's personal data from this cache; further
            // down, the cached md0002 rows are switched to the other landscape.
            PayrollDataCache.Instance.GetPersonalDataCacheFromDB(Landscape, "202603", E1, "M1");
            var item = User(E1);
            // Retro period 202602 within run 202603.
            WithViewTables(() => new HR_PY().GetHistPayrollEmployee(item, "202602", "202603"));
            using (var ent = new ZentaRaEntities())
                Assert.Equal(new[] { E1 + "202602202602" }, ent.ExecuteStoreQuery<string>("SELECT payroll_key FROM view_hr_tr0301_new"));
            // Pay periods from the retro period on, of earlier runs of the year.
            Assert.Equal(new[] { E1 + "202602202602" }, item.payHeaderData.Select(x => x.payroll_key));
            // The amount is compared as the plain "200" that Res encrypted, so the copy into the
            // user's list decrypts it.
            Assert.Equal(new[] { "202602 200" }, item.monthlyPayroll.Select(x => x.pay_period + " " + x.amount));
            // Cumulations from the month before the retro period on, decrypted.
            Assert.Equal(new[] { "202601 202601 100", "202601 202602 150", "202602 202602 200" },
                item.cumPayroll.Select(x => x.pay_period + " " + x.run_period + " " + x.amount).OrderBy(x => x));

            // A run of landscape "200" copies that landscape's rows.
            Save(ent => ent.hr_tr0301_new.AddObject(Res(E1, "202602", "202602", "1000", "700", land: "200")));
            // Both the cache and the HR_PY instance are moved to landscape "200", so this second
            // copy reads that landscape's rows.
            PayrollDataCache.Instance.hr_md_emp_md0002.ForEach(x => x.landscape = "200");
            WithViewTables(() => new HR_PY("200", "tester").GetHistPayrollEmployee(User(E1), "202602", "202603"));
            using (var ent = new ZentaRaEntities())
                Assert.Equal(new[] { "200" }, ent.ExecuteStoreQuery<string>("SELECT landscape FROM view_hr_tr0301_new"));
        }
    }
}
