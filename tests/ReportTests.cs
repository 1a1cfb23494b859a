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
    /// <summary>The tax reports and the payslip mail, on payroll results the tests store.</summary>
    public class ReportTests : DatabaseTest
    {
        const string L = SampleData.Landscape;

        /// <summary>A result row as the payroll run stores it, in hr_tr0301_new or hr_tr0301_cum_new.</summary>
        static void Result(ZentaRaEntities ent, string table, string emp, string run, string pay, string wt, string amount)
        {
            ent.ExecuteStoreCommand("INSERT INTO " + table + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p10)",
                L, emp + run + pay, wt, emp, pay, pay.Substring(0, 4), pay.Substring(4), run, run.Substring(0, 4), run.Substring(4), amount);
        }

        /// <summary>A deployment without encryption, and the master data the reports read: both
        /// employees of company C01 as payroll officers (P01).</summary>
        static ZentaRaEntities ReportData()
        {
            var ent = new ZentaRaEntities();
            ent.hr_cu0307.Single(x => x.pay_param == "ENCRYPTPAYROLL").value = "0";
            ent.hr_md_orm_object.AddObject(new hr_md_orm_object { landscape = L, @class = "P", @object = "P01", start_date = "20260101", end_date = "99991231", description = "Payroll Officer" });
            ent.SaveChanges();
            for (int k = 1; k <= 2; k++)
            {
                string emp = "0000000" + k;
                ent.ExecuteStoreCommand("UPDATE hr_md_emp_md0001 SET tax_number = @p1, tax_reg_date = @p2, address = @p3, gender = @p4 WHERE emp_id = @p0",
                    emp, "0" + k + ".111.222.3-444.000", "2020011" + k, "Jl. Melati " + k, k == 1 ? "F" : "M");
                ent.ExecuteStoreCommand("UPDATE hr_md_emp_md0002 SET company_code = @p1, position = @p2 WHERE emp_id = @p0", emp, "C01", "P01");
                ent.ExecuteStoreCommand("UPDATE hr_md_emp_md0003 SET dependants = @p1 WHERE emp_id = @p0", emp, k - 1);
            }
            return ent;
        }

        [Fact]
        public void YearlyReportTakesTheLastCumulativeValuesAndSumsTheMonthTax()
        {
            string[] codes = { "RGI", "IGI", "TGI", "FCR", "FCI", "NI", "PTKP", "ATIT", "ATT" };
            decimal[] march = { 30000000, 5000000, 35000000, 1500000, 250000, 33250000, 54000000, 80000000, 6000000 };
            using (var ent = ReportData())
                for (int k = 1; k <= 2; k++)
                {
                    string emp = "0000000" + k;
                    for (int i = 0; i < codes.Length; i++)
                    {
                        Result(ent, "hr_tr0301_cum_new", emp, "202602", "202602", codes[i], (march[i] * k / 2).ToString());
                        Result(ent, "hr_tr0301_cum_new", emp, "202603", "202603", codes[i], (march[i] * k).ToString());
                    }
                    Result(ent, "hr_tr0301_new", emp, "202602", "202602", "MT", (400000 * k).ToString());
                    Result(ent, "hr_tr0301_new", emp, "202603", "202603", "MT", (600000 * k).ToString());
                }
            var rows = HR_PY.GetDataESPT2(L, "C01", "T01", "2026", "01", "PG01", "00000001", "00000002").Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("1721-A1|2026|0|1|01.111.222.3-444.000|Ani Wijaya|Jl. Melati 1|Payroll Officer|F|01|TK/0|0|TK/0|0|02|03|0|"
                + "30000000.00|0|0|0|0|0|0|30000000.00|5000000.00|35000000.00|1500000.00|250000.00|0|1750000.00|33250000.00|0|33250000.00|"
                + "54000000.00|80000000.00|6000000.00|0|6000000.00|1000000.00|0|1000000.00|5000000.00|0|0|0", string.Join("|", rows[0].ItemArray));
            Assert.Equal("Budi Santoso 60000000.00 2000000.00", rows[1]["Nama_Pegawai"] + " " + rows[1]["A1"] + " " + rows[1]["A22"]);
            rows = HR_PY.GetDataESPT2(L, "C01", "T01", "2026", "01", "PG01", "00000002", "00000009").Rows;
            Assert.Equal("Budi Santoso", rows.Cast<System.Data.DataRow>().Single()["Nama_Pegawai"]);
            Assert.Empty(HR_PY.GetDataESPT2(L, "C01", "T01", "2026", "01", "PG02", "00000001", "00000002").Rows);
        }

        [Fact]
        public void MonthlyReportTakesTheMonthsOwnRun()
        {
            using (var ent = ReportData())
                for (int k = 1; k <= 2; k++)
                {
                    string emp = "0000000" + k;
                    Result(ent, "hr_tr0301_new", emp, "202603", "202603", "TGI", (12000000 * k).ToString());
                    Result(ent, "hr_tr0301_new", emp, "202603", "202603", "MT", (250000 * k).ToString());
                    Result(ent, "hr_tr0301_new", emp, "202603", "202602", "TGI", "99");
                }
            var rows = HR_PY.GetDataESPT1721II(L, "C01", "T01", "202603", "PG01").Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("03|2026|0|01.111.222.3-444.000|Ani Wijaya|T1|TK/0|0|20200111|12000000|250000", string.Join("|", rows[0].ItemArray));
            Assert.Equal("02.111.222.3-444.000|K/1|1|24000000|500000", string.Join("|", new[] { 3, 6, 7, 9, 10 }.Select(i => rows[1][i])));
            Assert.Empty(HR_PY.GetDataESPT1721II(L, "C01", "T01", "202603", "PG02").Rows);
        }

        [Fact]
        public void PaySlipMailAddsTheRetroAmounts()
        {
            using (var ent = new ZentaRaEntities())
            {
                ent.base_cust_ref_emp_area.AddObject(new base_cust_ref_emp_area { landscape = L, emp_area = "JKT", description = "Jakarta" });
                foreach (var r in new[] { new[] { "1000", "10000000", "500000" }, new[] { "1100", "1000000", null }, new[] { "5100", "100000", "20000" } })
                {
                    Result(ent, "hr_tr0301_new", "00000001", "202603", "202603", r[0], SQLUtil.SEN(r[1], SampleData.Key));
                    if (r[2] != null)
                        ent.hr_tr0301_retro_new.AddObject(new hr_tr0301_retro_new { landscape = L, employee_id = "00000001", run_period_year = "2026", run_period_month = "03",
                            pay_period_year = "2026", pay_period_month = "03", wage_type = r[0], amount = SQLUtil.SEN(r[2], SampleData.Key) });
                }
                ent.SaveChanges();
            }
            using (var smtp = SimpleSmtpServer.Start(12525))
            {
                var py = new HR_PY();
                py.SendPaySlipMail("00000001", "ani@example.com", "03", "2026", "payroll@example.com", "secret", "JKT", "", "3", "");
                var mail = smtp.ReceivedEmail.Single();
                Assert.Equal("Pay Slip Periode March  2026", mail.Subject);
                Assert.Equal("ani@example.com", mail.ToAddresses.Single().Address);
                string body = mail.MessageParts[0].BodyData;
                foreach (var row in new[] { "Basic Salary</td> <td align=\"right\">10,500,000", "Fixed Allowance</td> <td align=\"right\">1,000,000",
                    "Social Security (Employee)</td> <td align=\"right\">120,000", "Yang di Terima</strong> </td><td align=\"right\" ><strong>11,380,000" })
                    Assert.Contains(row, body);
                Assert.Throws<FormatException>(() => py.SendPaySlipMail("00000001", "ani at example.com", "03", "2026", "payroll@example.com", "secret", "JKT", "", "3", ""));
            }
        }
    }
}
