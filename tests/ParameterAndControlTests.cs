/*
 * Exercises HR_PY's payroll configuration: loading and releasing a landscape's configuration,
 * reading period parameters and running registered hooks. It also covers choosing dated payroll
 * parameters and the payroll-control row of a pay group through its create, read, update, check
 * and delete steps, including the refusal to close a period. Hooks are seeded by raw SQL naming
 * this assembly, PeriodHooks and a method. HR_PY then calls that method with a dictionary holding
 * the instance under "self". Most tests call InitPayroll first, so the getters work on the
 * configuration it loaded.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using Xunit;

namespace PayrollTests
{
    /// <summary>CUSTOM_VARIABLE_PERIOD hooks that SetParamsValue invokes by name.</summary>
    public class PeriodHooks
    {
        /// <summary>
        /// Writes the period start and the THP code into thrWTCode, for example "20260301/THP".
        /// This shows that the hook ran, and that it saw thpWTCode already set.
        /// </summary>
        public static void Stamp(Dictionary<string, object> v) { ((HR_PY)v["self"]).thrWTCode = v["sPeriod"] + "/" + v["thpWTCode"]; }
        /// <summary>
        /// Leaves a visible mark in thrWTCode, so a hook that should have been skipped would show
        /// up in the result.
        /// </summary>
        public static void Skipped(Dictionary<string, object> v) { ((HR_PY)v["self"]).thrWTCode = "skipped"; }
        /// <summary>
        /// Throws, so the tests can show that the hooks after it still run.
        /// </summary>
        public static void Fail(Dictionary<string, object> v) { throw new System.InvalidOperationException("hook fails"); }
    }

    public class ParameterAndControlTests : DatabaseTest
    {
        static void Exec(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(Config.applicationSt))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Registers a hook for landscape "100". The dll_name "HR_PY.Tests" and the full name of
        /// PeriodHooks tell HR_PY where the method lives; the method name also serves as its
        /// description.
        /// </summary>
        static void Hook(int seq, bool executed, string method, string group = "CUSTOM_VARIABLE_PERIOD") =>
            Exec("INSERT INTO hr_cust_py_custom_logic_running (landscape, logic_group, seq, executed, dll_name, class_name, method_name, method_desc) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                "100", group, seq, executed, "HR_PY.Tests", typeof(PeriodHooks).FullName, method, method);

        static void Add(System.Action<ZentaRaEntities> add)
        {
            using (var ent = new ZentaRaEntities()) { add(ent); ent.SaveChanges(); }
        }

        /// <summary>
        /// Reads a public property by reflection, because r.data holds an object whose type the
        /// tests never name.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        [Fact]
        public void InitPayrollLoadsTheLandscapeConfigurationAndDisposeDataReleasesIt()
        {
            Add(ent =>
            {
                // A lowercase "y" for taxable is loaded as "N", while 1000 from the sample data
                // keeps "Y".
                ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = "100", code = "7000", description = "Lower y", start_date = "20260101", end_date = "99991231", valuation = "D", taxable = "y", seq = 1 });
                // Rows of landscape "200" must be left out, so no wage type 7100 may appear in the
                // loaded list.
                ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = "200", code = "7100", description = "Other", start_date = "20260101", end_date = "99991231", valuation = "D", taxable = "Y", seq = 1 });
                ent.hr_cu0302.AddObject(new hr_cu0302 { landscape = "200", ptkp_id = "TK/0", ptkp = 1 });
            });
            var py = new HR_PY();
            py.InitPayroll();
            Assert.Equal(42, py.wageTypesConf.Count);
            Assert.DoesNotContain(py.wageTypesConf, x => x.code == "7100");
            Assert.Equal("N", py.wageTypesConf.Single(x => x.code == "7000").taxable);
            Assert.Equal("Y", py.wageTypesConf.Single(x => x.code == "1000").taxable);
            Assert.Equal(new[] { "K/1", "TK/0" }, py.ptkpConf.Select(x => x.ptkp_id).OrderBy(x => x));
            // PayrollParamConf is static, so one list is shared by every HR_PY instance, and
            // DisposeData nulls it for all of them.
            Assert.Equal(40, HR_PY.PayrollParamConf.Count);
            Assert.Equal(365, py.wsCalConf.Count);

            // DisposeData sets the loaded lists to null rather than emptying them.
            py.DisposeData();
            Assert.Null(py.wageTypesConf);
            Assert.Null(py.ptkpConf);
            Assert.Null(HR_PY.PayrollParamConf);
            // The next parameter read loads the parameters again.
            Assert.Equal("IDR", py.GetPayrollParam("20260301", "20260331", "DEFCURRPAYROLL"));
        }

        [Fact]
        public void SetParamsValueReadsThePeriodParametersAndRunsTheHooks()
        {
            // A single executed hook, Stamp, is registered before InitPayroll and SetParamsValue.
            Hook(1, true, "Stamp");
            var py = new HR_PY();
            py.InitPayroll();
            // The WT codes come from parameters valid in March. A parameter with no valid row
            // gives an empty string, as loanBalanceAccumWTCode shows, and the hooks run after the
            // codes are set.
            py.SetParamsValue("20260301", "20260331");
            Assert.Equal("RG", py.regGrossWTCode);
            Assert.Equal("THP", py.thpWTCode);
            Assert.Equal("5001", py.taxAllowanceIrregularForce);
            Assert.Equal("", py.loanBalanceAccumWTCode);
            Assert.Equal("20260301/THP", py.thrWTCode);
        }

        [Fact]
        public void SetParamsValueSkipsHooksNotExecutedAndGoesOnAfterAFailingHook()
        {
            // Fail comes first by seq and throws, yet Stamp at seq 2 still writes. Skipped at seq
            // 3 must not run because its executed flag is false; otherwise it would overwrite the
            // stamp.
            Hook(1, true, "Fail");
            Hook(2, true, "Stamp");
            Hook(3, false, "Skipped");
            var py = new HR_PY();
            py.InitPayroll();
            py.SetParamsValue("20260301", "20260331");
            Assert.Equal("20260301/THP", py.thrWTCode);
        }

        [Fact]
        public void GetCustomLogicGivesTheGroupsRowsInSeqOrder()
        {
            // The rows are inserted out of order, with one row of another group. GetCustomLogic
            // keeps only the asked group, sorts by seq and returns the raw column values,
            // including executed false.
            Hook(2, false, "Skipped");
            Hook(1, true, "Stamp");
            Hook(1, true, "Fail", "OTHER");
            var rows = HR_PY.GetCustomLogic("CUSTOM_VARIABLE_PERIOD");
            Assert.Equal(new object[] { 1, 2 }, rows.Select(r => r["seq"]));
            Assert.Equal(new object[] { true, false }, rows.Select(r => r["executed"]));
            Assert.Equal("Stamp", rows[0]["method_name"]);
            Assert.Equal("HR_PY.Tests", rows[0]["dll_name"]);
        }

        [Fact]
        public void PayrollParamsTakeTheRowCoveringThePeriodWithTheLatestEnd()
        {
            Add(ent =>
            {
                // Both rows of "100" start on 1 January; H1 ends on 30 June and YEAR on 31
                // December, while "200" has its own open row.
                ent.hr_cu0307.AddObject(new hr_cu0307 { landscape = "100", pay_param = "ROUNDING", value = "H1", start_date = "20260101", end_date = "20260630" });
                ent.hr_cu0307.AddObject(new hr_cu0307 { landscape = "100", pay_param = "ROUNDING", value = "YEAR", start_date = "20260101", end_date = "20261231" });
                ent.hr_cu0307.AddObject(new hr_cu0307 { landscape = "200", pay_param = "ROUNDING", value = "L200", start_date = "20000101", end_date = "99991231" });
            });
            var py = new HR_PY();
            py.InitPayroll();
            // Only a row that spans the whole period counts, and among those the latest end wins.
            // March is covered by both rows and gives YEAR. June to July is covered only by YEAR.
            // December to January outlasts both rows and gives "".
            Assert.Equal("YEAR", py.GetPayrollParam("20260301", "20260331", "ROUNDING"));
            Assert.Equal("YEAR", py.GetPayrollParam("20260601", "20260731", "ROUNDING"));
            Assert.Equal("", py.GetPayrollParam("20261201", "20270131", "ROUNDING"));
            Assert.Equal("1", py.GetPayrollParam("ENCRYPTPAYROLL"));
            // The static form takes the landscape as an argument; July is covered only by YEAR,
            // and a period starting in December 2025 begins before both rows and gives "".
            Assert.Equal("YEAR", HR_PY.GetPayrollParamStat("100", "20260701", "20260731", "ROUNDING"));
            Assert.Equal("YEAR", HR_PY.GetPayrollParamStat("100", "20260301", "20260331", "ROUNDING"));
            Assert.Equal("", HR_PY.GetPayrollParamStat("100", "20251201", "20260131", "ROUNDING"));
            Assert.Equal("M", HR_PY.GetPayrollParamStat("100", "CONVTYPECURRHRPAY"));
            // The settings of another landscape are read although those of "100" are loaded.
            Assert.Equal("L200", HR_PY.GetPayrollParamStat("200", "20260301", "20260331", "ROUNDING"));
            // Reading "200" statically leaves the loaded "100" parameters unchanged, and a new
            // instance for "200" reads its own row.
            Assert.Equal("YEAR", py.GetPayrollParam("20260301", "20260331", "ROUNDING"));
            Assert.Equal("L200", new HR_PY("200", "tester").GetPayrollParam("20260301", "20260331", "ROUNDING"));
        }

        [Fact]
        public void SetPayrollParamDirectUpdatesOrInsertsAndGetPayrollParamDirectReadsIt()
        {
            var py = new HR_PY();
            // An existing parameter is updated in place, keeping a single DEFCURRPAYROLL row. An
            // unknown one is inserted for the instance's landscape with the range 20000101 to
            // 99991231.
            py.SetPayrollParamDirect("DEFCURRPAYROLL", "USD");
            py.SetPayrollParamDirect("NEWPARAM", "42");
            Assert.Equal("USD", py.GetPayrollParamDirect("DEFCURRPAYROLL"));
            Assert.Equal("42", py.GetPayrollParamDirect("NEWPARAM"));
            // A parameter with no row gives an empty string, not null.
            Assert.Equal("", py.GetPayrollParamDirect("NOPARAM"));
            using (var ent = new ZentaRaEntities())
            {
                Assert.Equal(1, ent.hr_cu0307.Count(x => x.pay_param == "DEFCURRPAYROLL"));
                var added = ent.hr_cu0307.Single(x => x.pay_param == "NEWPARAM");
                Assert.Equal(new[] { "100", "20000101", "99991231" }, new[] { added.landscape, added.start_date, added.end_date });
            }
        }

        [Fact]
        public void PayrollControlIsCreatedReadCheckedAndDeleted()
        {
            var py = new HR_PY();
            // One result is passed by ref to every call. InitCreatePayrollControl succeeds here
            // because PG01 is a defined pay group without a control row; it creates nothing
            // itself.
            var r = new SolreraResult { success = true };
            py.InitCreatePayrollControl("PG01", ref r);
            Assert.True(r.success);
            // The status is "O", the period 202603 and the retro limitation 202601; user_change
            // receives the instance's user, "tester".
            py.CreatePayrollControl("PG01", "O", "202603", "202601", ref r);
            Assert.True(r.success);

            py.GetPayrollControl("PG01", ref r);
            Assert.True(r.success);
            // pay_group_desc is read back although Create never received a description, so it
            // comes from the pay group definition.
            Assert.Equal(new object[] { "PG01", "Monthly Staff", "O", "202603", "202601", "tester" },
                new[] { "pay_group_code", "pay_group_desc", "status", "period", "retro_limitation", "user_change" }.Select(n => Field(r.data, n)));
            py.CheckPayrollControl("PG01", ref r);
            Assert.True(r.success);

            py.DeletePayrollControl("PG01", ref r);
            Assert.True(r.success);
            // Once the row is deleted, the check fails with a message that names the pay group.
            py.CheckPayrollControl("PG01", ref r);
            Assert.False(r.success);
            Assert.Equal("Pay Group : PG01 does not exists in Payroll Control Data", r.message.text);
        }

        [Fact]
        public void PayrollControlErrors()
        {
            var py = new HR_PY();
            var created = new SolreraResult { success = true };
            py.CreatePayrollControl("PG01", "O", "202603", "202601", ref created);

            var r = new SolreraResult { success = true };
            // A second create is refused with type "E" even with another status and period; the
            // end of the test shows the first row unchanged.
            py.CreatePayrollControl("PG01", "S", "202604", "", ref r);
            Assert.Equal("Data Payroll Control status for pay group : PG01 already exist", r.message.text);
            Assert.Equal("E", r.message.type);
            r = new SolreraResult { success = true };
            py.InitCreatePayrollControl("PG01", ref r);
            Assert.Equal("Pay Group : PG01 already exists in Payroll Control Data", r.message.text);
            r = new SolreraResult { success = true };
            // A pay group absent from the definitions is refused by the init step with its own
            // message.
            py.InitCreatePayrollControl("PG09", ref r);
            Assert.Equal("Pay Group : PG09 does not exist in Pay Group Definition Data", r.message.text);
            r = new SolreraResult { success = true };
            // Reading a pay group that has no control row sets success false and leaves data null.
            py.GetPayrollControl("PG09", ref r);
            Assert.False(r.success);
            Assert.Null(r.data);
            r = new SolreraResult { success = true };
            py.DeletePayrollControl("PG09", ref r);
            Assert.Equal("Data Payroll Control status for pay group : PG09 does not exist", r.message.text);
            Assert.False(r.success);

            py.GetPayrollControl("PG01", ref created);
            Assert.Equal("O", Field(created.data, "status"));
            Assert.Equal("202603", Field(created.data, "period"));
        }

        [Fact]
        public void UpdatePayrollControlChangesTheStatus()
        {
            var py = new HR_PY();
            var r = new SolreraResult { success = true };
            py.CreatePayrollControl("PG01", "O", "202603", "", ref r);
            // The update is made through an instance for user "approver", so user_change records
            // the last user who changed the row.
            new HR_PY("100", "approver").UpdatePayrollControl("PG01", "S", "202604", ref r);
            py.GetPayrollControl("PG01", ref r);
            Assert.True(r.success);
            Assert.Equal(new object[] { "S", "202604", "approver" }, new[] { "status", "period", "user_change" }.Select(n => Field(r.data, n)));
        }

        // Closing "202603" checks the runs of 202602 of the pay group's employees 1 and 2:
        // corrections pending, a failed run, or fewer successful runs than eligible employees
        // refuse it. Employee 3, not of the pay group, waits for a correction, and a
        // third run is his: neither counts.
        [Theory]
        [InlineData("1", "SS")]
        [InlineData("0", "SE")]
        [InlineData("0", "S")]
        [InlineData("0", "SS")]
        [InlineData("0", "SSE")]
        [InlineData("0", "SSS")]
        public void ClosingThePayrollNeedsNoCorrectionsAndASuccessfulRunPerEmployee(string correction, string runs)
        {
            var py = new HR_PY();
            var r = new SolreraResult { success = true };
            py.CreatePayrollControl("PG01", "O", "202602", "", ref r);
            Add(ent =>
            {
                // Every existing status row, employees 1 and 2 included, gets the case's
                // correction status. Employee 3 is added after the loop, so the loop does not
                // touch him.
                foreach (var md in ent.hr_md_emp_md0015) md.correction_status = correction;
                ent.hr_md_emp_md0015.AddObject(new hr_md_emp_md0015 { landscape = "100", emp_id = "00000003", start_date = "20260101", end_date = "99991231", pk_status = "Y", correction_status = "1", payment_up_to = "" });
                // Run i belongs to employee i+1, so the third letter of "SSE" or "SSS" is employee
                // 3's run.
                for (int i = 0; i < runs.Length; i++)
                    ent.hr_tr0302.AddObject(new hr_tr0302 { landscape = "100", employee_id = "0000000" + (i + 1), run_period_year = "2026", run_period_month = "02", run_status = runs[i].ToString() });
            });
            // Closing succeeds only without corrections and with the first two runs successful.
            // "SS", "SSS" and "SSE" close, because employee 3's run is ignored. "SE" fails on
            // employee 2, and "S" has one success for two eligible employees.
            bool closes = correction == "0" && runs.StartsWith("SS");
            py.UpdatePayrollControl("PG01", "F", "202603", ref r);
            Assert.Equal(closes, r.success);
            if (!closes)
            {
                Assert.StartsWith("You can not close the payroll for period: 202602,", r.message.text);
                Assert.Equal("E", r.message.type);
            }
            // A refused close leaves the status at "O"; a successful one sets "F" and writes
            // 202602 into payment_up_to of the pay group's employees.
            py.GetPayrollControl("PG01", ref r);
            Assert.Equal(closes ? "F" : "O", Field(r.data, "status"));
            using (var ent = new ZentaRaEntities())
                Assert.All(ent.hr_md_emp_md0015.Where(x => x.emp_id != "00000003").ToList(), md => Assert.Equal(closes ? "202602" : "", md.payment_up_to));
        }

        [Fact]
        public void ExtractPScaleSummaryExpandsSummaryRowsPerGrade()
        {
            Add(ent =>
            {
                // The first summary row covers everything up to grade 2 with no currency, and the
                // second covers grade 3 upward in USD.
                foreach (var g in new[] { "1", "2", "03", "5", "12" }) ent.base_cust_ref_pay_grade.AddObject(new base_cust_ref_pay_grade { landscape = "100", pay_grade = g });
                ent.hr_cu0304_summary.AddObject(new hr_cu0304_summary { landscape = "100", start_date = "20260101", end_date = "99991231", pay_type = "*", pay_area = "*", pay_class = "*", pay_grade_from = "*", pay_grade_to = "2", wage_type = "1000", currency = "", amount = 100 });
                ent.hr_cu0304_summary.AddObject(new hr_cu0304_summary { landscape = "100", start_date = "20260101", end_date = "99991231", pay_type = "*", pay_area = "*", pay_class = "*", pay_grade_from = "3", pay_grade_to = "*", wage_type = "1000", currency = "USD", amount = 300 });
            });
            var r = new SolreraResult();
            // Expansion replaces the whole hr_cu0304 table: exactly the five generated rows
            // remain, with an empty currency stored as "IDR" and created_by set to the instance's
            // user.
            new HR_PY().ExtractPScaleSummary(ref r);
            Assert.True(r.success);
            using (var ent = new ZentaRaEntities())
            {
                var rows = ent.hr_cu0304.OrderBy(x => x.pay_grade).ToList();
                // Grades are numbers: "03" is 3 and "12" the highest.
                Assert.Equal(new[] { "03/USD/300", "1/IDR/100", "12/USD/300", "2/IDR/100", "5/USD/300" }, rows.Select(x => x.pay_grade + "/" + x.currency + "/" + decimal.ToInt32(x.amount)));
                Assert.All(rows, x => Assert.Equal("tester", x.created_by));
            }
        }

        [Fact]
        public void ExtractPScaleSummaryKeepsTheOldTableWhenAGradeIsNotANumber()
        {
            Add(ent =>
            {
                ent.base_cust_ref_pay_grade.AddObject(new base_cust_ref_pay_grade { landscape = "100", pay_grade = "3" });
                // A grade bound of "A" cannot be compared as a number, so the extraction fails
                // with type "E" and hr_cu0304 keeps the sample's two rows unchanged.
                ent.hr_cu0304_summary.AddObject(new hr_cu0304_summary { landscape = "100", start_date = "20260101", end_date = "99991231", pay_grade_from = "A", pay_grade_to = "3", wage_type = "1000", amount = 1 });
            });
            var r = new SolreraResult { success = true };
            new HR_PY().ExtractPScaleSummary(ref r);
            Assert.False(r.success);
            Assert.Equal("E", r.message.type);
            using (var ent = new ZentaRaEntities())
                Assert.Equal(new[] { "3/10000000", "4/12000000" }, ent.hr_cu0304.OrderBy(x => x.pay_grade).ToList().Select(x => x.pay_grade + "/" + decimal.ToInt32(x.amount)));
        }
    }
}
