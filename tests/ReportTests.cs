/*
 * Seeds master data and stored results, then checks the rows of the yearly and monthly tax reports
 * and the body of the payslip mail. The two report tests call ReportData first. They then call
 * Control and Run from DatabaseTest once per period, in period order, because the later run's
 * annual tax uses income the earlier run stored. The mail test does not run payroll. It writes
 * result and retro rows straight to the tables through Result and the entities, sends through a
 * local SMTP server, and reads back what that server received.
 */
using System;
using System.Linq;
using netDumbster.smtp;
using PayrollExample;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.PY;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using Xunit;

namespace PayrollTests
{
    /// <summary>The tax reports on the results of payroll runs, and the payslip mail on results the test stores.</summary>
    public class ReportTests : DatabaseTest
    {
        /// <summary>
        /// Every seeded row and every report call uses this one landscape, so report rows carry it
        /// too.
        /// </summary>
        const string L = SampleData.Landscape;

        /// <summary>A result row as the payroll run stores it in hr_tr0301_new.</summary>
        static void Result(ZentaRaEntities ent, string emp, string run, string pay, string wt, string amount)
        {
            // The insert is positional: the twelve placeholders follow the table's column order,
            // and @p10 (the amount) fills both of the last two columns. The key joins employee,
            // run and pay. Each six-character period is split into its first four characters and
            // the rest, so a shorter period makes Substring throw.
            ent.ExecuteStoreCommand("INSERT INTO hr_tr0301_new VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p10)",
                L, emp + run + pay, wt, emp, pay, pay.Substring(0, 4), pay.Substring(4), run, run.Substring(0, 4), run.Substring(4), amount);
        }

        /// <summary>A deployment without encryption whose runs keep the year-to-date values the
        /// yearly report reads, and the master data the reports read: both employees of company
        /// C01 as payroll officers (P01).</summary>
        static void ReportData()
        {
            using (var ent = new ZentaRaEntities())
            {
                // Single throws unless exactly one ENCRYPTPAYROLL parameter row exists.
                ent.hr_cu0307.Single(x => x.pay_param == "ENCRYPTPAYROLL").value = "0";
                // Only wage-type rows already in hr_cu0300 are flagged; a listed code with no row
                // is skipped without error.
                foreach (var wt in ent.hr_cu0300.Where(x => new[] { "RGI", "IGI", "TGI", "FCR", "FCI" }.Contains(x.code)))
                    wt.cumulative = "Y";
                // The md0004 and md0005 amounts pass through SQLUtil.SDE with SampleData.Key on
                // every call, so ReportData belongs once per test.
                foreach (var md in ent.hr_md_emp_md0004) md.amount = SQLUtil.SDE(md.amount, SampleData.Key);
                foreach (var md in ent.hr_md_emp_md0005) md.amount = SQLUtil.SDE(md.amount, SampleData.Key);
                // The class P object P01 supplies the "Payroll Officer" text in the yearly report
                // row, and its validity must cover the run periods.
                ent.hr_md_orm_object.AddObject(new hr_md_orm_object { landscape = L, @class = "P", @object = "P01", start_date = "20260101", end_date = "99991231", description = "Payroll Officer" });
                // Entity changes are committed before the loop, whose store commands go straight
                // to the database outside the context's tracked changes.
                ent.SaveChanges();
                for (int k = 1; k <= 2; k++)
                {
                    // k = 1 and k = 2 give the ids 00000001 and 00000002.
                    string emp = "0000000" + k;
                    // For k = 1 the tax number starts "01.", the registration value ends in 1 and
                    // the gender is F; for k = 2 these become "02.", 2 and M. The expected first
                    // report row checks the k = 1 values.
                    ent.ExecuteStoreCommand("UPDATE hr_md_emp_md0001 SET tax_number = @p1, tax_reg_date = @p2, address = @p3, gender = @p4 WHERE emp_id = @p0",
                        emp, "0" + k + ".111.222.3-444.000", "2020011" + k, "Jl. Melati " + k, k == 1 ? "F" : "M");
                    ent.ExecuteStoreCommand("UPDATE hr_md_emp_md0002 SET company_code = @p1, position = @p2 WHERE emp_id = @p0", emp, "C01", "P01");
                    // Dependants are 0 for the first employee and 1 for the second; the first
                    // employee's row shows TK/0.
                    ent.ExecuteStoreCommand("UPDATE hr_md_emp_md0003 SET dependants = @p1 WHERE emp_id = @p0", emp, k - 1);
                }
            }
        }

        [Fact]
        public void YearlyReportTakesTheYearToDateIncomeAndTheLastMonthsAnnualTax()
        {
            ReportData();
            // The control record is created for the first period before its run, then set to "S"
            // for the second period before that run.
            Control("new", "202601");
            Run("202601", false);
            Control("S", "202602");
            Run("202602", false);
            // Ani, January and February alike: gross 11,400,000 (10,000,000 + 1,000,000 + benefit
            // 400,000), job cost 5% capped at 500,000, month tax 2% = 228,000. A9 22,800,000;
            // A13 1,000,000; A14 = A9 - A13; A22 456,000. From February's run alone: PTKP
            // 54,000,000, and the annual tax of its taxable income 10,900,000 plus January's
            // regular income 11,400,000 annualised over two months, 133,800,000 less PTKP:
            // 60,000,000 at 5% and 19,800,000 at 15% = 5,970,000 (January's own is 5,520,000);
            // A23 = A19 - A22.
            var rows = HR_PY.GetDataESPT2(L, "C01", "T01", "2026", "01", "PG01", "00000001", "00000002").Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("1721-A1|2026|0|1|01.111.222.3-444.000|Ani Wijaya|Jl. Melati 1|Payroll Officer|F|01|TK/0|0|TK/0|0|01|02",
                string.Join("|", rows[0].ItemArray.Take(16)));
            // The derived columns check out: A14 = 22,800,000 − 1,000,000 = 21,800,000, and A23 =
            // 5,970,000 − 456,000 = 5,514,000.
            Assert.Equal(new[] { 22800000m, 1000000m, 21800000m, 54000000m, 5970000m, 456000m, 5514000m },
                new[] { "A9", "A13", "A14", "A17", "A19", "A22", "A23" }.Select(c => decimal.Parse((string)rows[0][c])));
            Assert.Equal("Budi Santoso", rows[1]["Nama_Pegawai"]);
            // The employee range 00000002 to 00000009 leaves only the second employee, so the
            // upper bound need not be an existing id.
            rows = HR_PY.GetDataESPT2(L, "C01", "T01", "2026", "01", "PG01", "00000002", "00000009").Rows;
            Assert.Equal("Budi Santoso", rows.Cast<System.Data.DataRow>().Single()["Nama_Pegawai"]);
            // Pay group PG02 has no results, so the report has no rows.
            Assert.Empty(HR_PY.GetDataESPT2(L, "C01", "T01", "2026", "01", "PG02", "00000001", "00000002").Rows);
        }

        [Fact]
        public void MonthlyReportTakesTheMonthsOwnRun()
        {
            ReportData();
            Control("new", "202603");
            Run("202603", false);
            // Ani: gross 11,525,000 (with 125,000 overtime) at 2% = 230,500; Budi: 12,000,000
            // + 1,000,000 + bonus 2,000,000 + benefit 450,000 = 15,450,000 at 5% = 772,500.
            var rows = HR_PY.GetDataESPT1721II(L, "C01", "T01", "202603", "PG01").Rows;
            // One row per employee of the pay group. Columns 9 and 10 hold gross and tax as
            // strings, parsed for the comparison below.
            Assert.Equal(2, rows.Count);
            Assert.Equal("03|2026|0|01.111.222.3-444.000|Ani Wijaya|T1|TK/0|0|20200111", string.Join("|", rows[0].ItemArray.Take(9)));
            Assert.Equal(new[] { 11525000m, 230500m, 15450000m, 772500m }, new[] { rows[0][9], rows[0][10], rows[1][9], rows[1][10] }.Select(x => decimal.Parse((string)x)));
            Assert.Empty(HR_PY.GetDataESPT1721II(L, "C01", "T01", "202603", "PG02").Rows);
        }

        [Fact]
        public void PaySlipMailAddsTheRetroAmounts()
        {
            using (var ent = new ZentaRaEntities())
            {
                // Only JKT gets a description; BDG, used for the second mail, is never added.
                ent.base_cust_ref_emp_area.AddObject(new base_cust_ref_emp_area { landscape = L, emp_area = "JKT", description = "Jakarta" });
                // Each triple is wage type, stored amount and retro amount, or null for none. The
                // slip adds the two: 10,000,000 + 500,000 = 10,500,000 basic; 1,000,000 allowance;
                // 100,000 + 20,000 = 120,000 deduction; net 10,500,000 + 1,000,000 − 120,000 =
                // 11,380,000.
                foreach (var r in new[] { new[] { "1000", "10000000", "500000" }, new[] { "1100", "1000000", null }, new[] { "5100", "100000", "20000" } })
                {
                    Result(ent, "00000001", "202603", "202603", r[0], SQLUtil.SEN(r[1], SampleData.Key));
                    if (r[2] != null)
                        ent.hr_tr0301_retro_new.AddObject(new hr_tr0301_retro_new { landscape = L, employee_id = "00000001", run_period_year = "2026", run_period_month = "03",
                            pay_period_year = "2026", pay_period_month = "03", wage_type = r[0], amount = SQLUtil.SEN(r[2], SampleData.Key) });
                }
                ent.SaveChanges();
            }
            var py = new HR_PY();
            // The server listens on port 12525 only inside this using block; after disposal the
            // send further down finds no server.
            using (var smtp = SimpleSmtpServer.Start(12525))
            {
                Assert.True(py.SendPaySlipMail("00000001", "ani@example.com", "03", "2026", "payroll@example.com", "secret", "JKT", "", "3", "").success);
                var mail = smtp.ReceivedEmail.Single();
                // The subject is matched exactly, including the double space before the year.
                Assert.Equal("Pay Slip Periode March  2026", mail.Subject);
                Assert.Equal("ani@example.com", mail.ToAddresses.Single().Address);
                string body = mail.MessageParts[0].BodyData;
                foreach (var row in new[] { "Basic Salary</td> <td align=\"right\">10,500,000", "Fixed Allowance</td> <td align=\"right\">1,000,000",
                    "Social Security (Employee)</td> <td align=\"right\">120,000", "Yang di Terima</strong> </td><td align=\"right\" ><strong>11,380,000" })
                    Assert.Contains(row, body);
                // A malformed recipient address throws FormatException instead of coming back as a
                // failed result.
                Assert.Throws<FormatException>(() => py.SendPaySlipMail("00000001", "ani at example.com", "03", "2026", "payroll@example.com", "secret", "JKT", "", "3", ""));
                // A month before her hiring, of a branch without description: sent without name and branch.
                Assert.True(py.SendPaySlipMail("00000001", "ani@example.com", "12", "2025", "payroll@example.com", "secret", "BDG", "", "3", "").success);
                // Two mails have been received by now, so the subject filter picks the second one.
                string december = smtp.ReceivedEmail.Single(x => x.Subject.Contains("December")).MessageParts[0].BodyData;
                Assert.DoesNotContain("Ani Wijaya", december);
                Assert.DoesNotContain("Jakarta", december);
            }
            // No mail server: the failure is returned.
            var failed = py.SendPaySlipMail("00000001", "ani@example.com", "03", "2026", "payroll@example.com", "secret", "JKT", "", "3", "");
            Assert.False(failed.success);
            // The failure comes back as success false with message type "E", not as an exception.
            Assert.Equal("E", failed.message.type);
        }
    }
}
