/*
 * Builds the database and the host setting that the payroll example runs in. LoadSchema finds
 * src/Database/schema.sql by climbing from the program folder and runs it batch by batch. Load
 * calls it, then adds landscape "100" reference rows, a 2026 period and day calendar, wage types,
 * tax tables, payroll parameters and two employees through one ZentaRaEntities context that is
 * saved once. OpenRequest is called afterwards to make an HttpContext whose session holds the user
 * and landscape. The constants Landscape, PayGroup and Key tie these rows together.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace PayrollExample
{
    /// <summary>
    /// The schema (src/Database/schema.sql, loaded through SqlClient as a deployment would) and a
    /// small payroll configuration of landscape "100" for 2026: pay group PG01 with monthly
    /// periods, wage types, pay scale, constants, a cumulation, an overtime bracket, a benefit,
    /// the tax chain codes RG ... THP as payroll parameters, tax brackets, PTKP, the monthly tax
    /// rate table, a work schedule, and two employees, 00000001 and 00000002.
    /// </summary>
    public static class SampleData
    {
        /// <summary>
        /// Landscape goes into every row and the session, PayGroup into the group and both
        /// employees, and Key into every SQLUtil.SEN call for stored amounts; each must change in
        /// all its uses at once.
        /// </summary>
        public const string Landscape = "100", PayGroup = "PG01", Key = "<payroll-encryption-key>";

        // Mono's System.Web swaps in its web configuration system, which outside a hosted site finds
        // no web.config: the program's own configuration file stays the site's configuration.
        static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Reading ConnectionStrings first makes ConfigurationManager load the program's own
        /// configuration, so the captured value is that loaded system, taken before OpenRequest
        /// builds a context. The runtime's ConfigurationManager must have a private static
        /// configSystem field; otherwise ConfigSystem is null and GetValue fails while SampleData
        /// is being initialized.
        /// </summary>
        static readonly object ProgramConfig = ConfigurationManager.ConnectionStrings == null ? null : ConfigSystem.GetValue(null);

        /// <summary>
        /// The host's part: a request of a site rooted at the program's folder (MapPath starts
        /// there) whose session holds the user and landscape "100", as the suite's pages have.
        /// </summary>
        public static void OpenRequest(string user)
        {
            // The three-argument SimpleWorkerRequest takes its physical and virtual root from
            // these domain values, so they are set before it is built: the base directory and "/".
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // A request for default.aspx with no query string; its response output goes to a
            // StringWriter that nothing reads.
            var context = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
            // The session container uses the user name as its id and has a 20-minute timeout. It
            // is new, cookie-based, in-process and writable, and must be attached before the
            // Session indexer below can store items.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(user, new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["userID"] = user;
            context.Session["landscape"] = Landscape;
            HttpContext.Current = context;
            // This restore comes after the context is built, because building it is what swaps the
            // configuration system. Calling OpenRequest again restores the same captured value.
            ConfigSystem.SetValue(null, ProgramConfig);
        }

        public static void LoadSchema()
        {
            // The loop climbs one parent folder at a time until one holds src/Database/schema.sql.
            // At the root Path.GetDirectoryName returns null and Path.Combine throws
            // ArgumentNullException, so a missing schema ends in that exception.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Database", "schema.sql"))) dir = Path.GetDirectoryName(dir);
            string script = File.ReadAllText(Path.Combine(dir, "src", "Database", "schema.sql"));
            // All batches run in file order on one connection opened from Config.applicationSt. A
            // batch that throws stops the later ones.
            using (var conn = new SqlConnection(Config.applicationSt))
            {
                conn.Open();
                // GO separates batches for client tools and is not T-SQL, so the script is split
                // on lines holding only GO, in any case; Multiline makes ^ and $ match at each
                // line. Whitespace-only pieces, such as the one after a final GO, are skipped.
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim() != ""))
                    new SqlCommand(batch, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The schema, then the configuration and the two employees.
        /// </summary>
        public static void Load()
        {
            // The schema comes first because every AddObject below needs its table.
            LoadSchema();
            using (var ent = new ZentaRaEntities())
            {
                const string L = Landscape, from = "20260101", to = "99991231";
                // "M1" is the period code that the twelve hr_tr_payroll_period rows below carry.
                ent.base_cust_ref_payroll_group.AddObject(new base_cust_ref_payroll_group { landscape = L, payroll_group = PayGroup, description = "Monthly Staff", payroll_period = "M1", payroll_date = "25" });
                for (int m = 1; m <= 12; m++)
                {
                    // Each end date is the day before the next month's first. For m = 2, 20260301
                    // minus one day gives 20260228, and m = 12 gives 20261231; the month is
                    // zero-padded to "02".
                    var first = new DateTime(2026, m, 1);
                    ent.hr_tr_payroll_period.AddObject(new hr_tr_payroll_period { landscape = L, payroll_period = "M1", run_period_year = "2026", run_period_month = m.ToString("00"), start_date = first.ToString("yyyyMMdd"), end_date = first.AddMonths(1).AddDays(-1).ToString("yyyyMMdd") });
                }
                // Both statuses have payroll = 1. "04" is also the EMPSTATTERMINATECODE value
                // below, while both employees get "01".
                ent.base_cust_ref_emp_status.AddObject(new base_cust_ref_emp_status { landscape = L, emp_status = "01", payroll = 1 });
                ent.base_cust_ref_emp_status.AddObject(new base_cust_ref_emp_status { landscape = L, emp_status = "04", payroll = 1 });
                ent.base_cust_ref_emp_type.AddObject(new base_cust_ref_emp_type { landscape = L, emp_type = "T1", default_flag = "" });
                ent.base_cust_ref_mov_reason.AddObject(new base_cust_ref_mov_reason { landscape = L, mov_reason = "H01", time_mgt_pay_elem = "", mov_type = "01" });
                ent.base_cust_ref_emp_office.AddObject(new base_cust_ref_emp_office { landscape = L, emp_subarea = "JKT", tax_office = "T01", ump_code = "UMP1" });
                ent.base_cust_ref_ump.AddObject(new base_cust_ref_ump { ump_code = "UMP1", ump_amount = 5000000 });
                ent.base_cust_ref_currency.AddObject(new base_cust_ref_currency { landscape = L, currency_id = "IDR", currency_name = "Rupiah" });
                // Tax status codes recur as PTKP ptkp_id values and as the employees' tax_status.
                // tax_category picks the bracket rows below: "TK/0" uses A and "K/1" uses B.
                ent.base_cust_ref_tax_status.AddObject(new base_cust_ref_tax_status { code = "TK/0", description = "Single", tax_category = "A" });
                ent.base_cust_ref_tax_status.AddObject(new base_cust_ref_tax_status { code = "K/1", description = "Married, 1 dependant", tax_category = "B" });
                foreach (string category in new[] { "A", "B" })
                {
                    // Each category gets three brackets whose bounds meet: 0 to 5,400,000, then to
                    // 15,000,000, then upwards. Only the middle rate differs, 2 for A and 1.5 for
                    // B.
                    ent.hr_cust_py_taxbracket2024.AddObject(new hr_cust_py_taxbracket2024 { tax_category = category, bruto_min_amount = 0, bruto_max_amount = 5400000, tax_percentage = 0 });
                    ent.hr_cust_py_taxbracket2024.AddObject(new hr_cust_py_taxbracket2024 { tax_category = category, bruto_min_amount = 5400000, bruto_max_amount = 15000000, tax_percentage = category == "A" ? 2 : 1.5m });
                    ent.hr_cust_py_taxbracket2024.AddObject(new hr_cust_py_taxbracket2024 { tax_category = category, bruto_min_amount = 15000000, bruto_max_amount = 999999999999, tax_percentage = 5 });
                }
                // The two arrays are paired by index and must stay the same length. i = 0 gives
                // iteration 1, bracket 60,000,000, rate 5.
                long[] brackets = { 60000000, 250000000, 500000000, 5000000000, 99999999999 };
                decimal[] rates = { 5, 15, 25, 30, 35 };
                for (int i = 0; i < brackets.Length; i++)
                    ent.hr_cu0301.AddObject(new hr_cu0301 { landscape = L, rule = "N", iteration = i + 1, bracket = brackets[i], bracket_rate = rates[i] });
                ent.hr_cu0302.AddObject(new hr_cu0302 { landscape = L, ptkp_id = "TK/0", ptkp = 54000000 });
                ent.hr_cu0302.AddObject(new hr_cu0302 { landscape = L, ptkp_id = "K/1", ptkp = 63000000 });

                // Wage types: code, description, valuation, group, type, regular, taxable, seq.
                string[][] wageTypes =
                {
                    new[] { "1000", "Basic Salary", "I2", "I", "G", "Y", "Y", "10" },
                    new[] { "1100", "Fixed Allowance", "I1", "I", "G", "Y", "Y", "20" },
                    new[] { "2000", "Overtime", "I1", "I", "G", "Y", "Y", "30" },
                    new[] { "3000", "Bonus", "D", "I", "G", "N", "Y", "40" },
                    new[] { "6000", "Health Benefit", "D", "I", "G", "Y", "Y", "50" },
                    new[] { "5100", "Social Security (Employee)", "I3", "D", "G", "Y", "N", "60" },
                    new[] { "/100", "Gross for Social Security", "D", "S", "G", "Y", "N", "70" },
                };
                // Columns are read by position from each row above, and seq is parsed from the
                // eighth. Only 5100 gets base "/100" and persen 1; all others get persen 100 and
                // no base.
                foreach (var w in wageTypes)
                    ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = L, code = w[0], description = w[1], start_date = from, end_date = to, valuation = w[2], wage_group = w[3], type = w[4], regular = w[5], taxable = w[6], pretax = "N", is_pesangon = "N", seq = int.Parse(w[7]),
                        persen = w[0] == "5100" ? 1 : 100, @base = w[0] == "5100" ? "/100" : null, overwrite = "N", cumulative = "N", prorate1 = "N", prorate_type = "CD", prorate_method = "A", calculation_description = w[1] });
                // chain and parameters are paired by index, 34 entries each, so parameters[i] has
                // the value chain[i]: REGGRS gives RG and TAKEHOMEPAY gives THP. The loop runs to
                // chain.Length, so a shorter parameters array throws IndexOutOfRangeException.
                string[] chain = { "RG", "RN", "IG", "IN", "NTI", "TI", "RGI", "IGI", "TGI", "APRI", "APII", "PRI", "PII", "FCR", "FCI", "RTI", "ITI", "ARI", "AGI", "PTKP", "ATIT", "ATIR", "ATT", "ART", "APRT", "APIT", "PRT", "PIT", "MIT", "MRT", "MT", "NI", "TD", "THP" };
                string[] parameters = { "REGGRS", "REGNET", "IREGGRS", "IREGNET", "NONTAXABLEINCOME", "TOTINCOME", "REGGRSINCOME", "IREGGRSINCOME", "TOTGRSINCOME", "PREVAWALTHNREGULARINCOME", "PREVAWALTHNIRREGULARINCOME", "PREVIOUSREGULARINCOME", "PREVIOUSIRREGULARINCOME", "BIAYAJABATANREG", "BIAYAJABATANIRREG", "REGTAXABLEINCOME", "IRREGTAXABLEINCOME", "ANNREGINCOME", "ANNTOTINCOME", "PTKP", "ANNTAXABLENCOMETOT", "ANNTAXABLEINCOMEREG", "ANNTOTTAX", "ANNREGTAX", "PREVAWALTHNREGULARTAX", "PREVAWALTHNIRREGULARTAX", "PREVIOUSREGULARTAX", "PREVIOUSIRREGULARTAX", "MONTHIREGTAX", "MONTHREGTAX", "MONTHTAX", "NETINCOME", "OTHDEDUCTTOT", "TAKEHOMEPAY" };
                for (int i = 0; i < chain.Length; i++)
                {
                    // Each chain code also becomes a wage type with seq 100 + i, from 100 for RG
                    // to 133 for THP, so they come after the ordinary 10 to 70. Only RGI, IGI,
                    // FCR, FCI, RTI and ITI are cumulative.
                    ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = L, code = chain[i], description = chain[i], start_date = from, end_date = to, valuation = "D", wage_group = "S", type = "G", regular = "Y", taxable = "N", pretax = "N", is_pesangon = "N", seq = 100 + i,
                        persen = 100, overwrite = "N", cumulative = new[] { "RGI", "IGI", "FCR", "FCI", "RTI", "ITI" }.Contains(chain[i]) ? "Y" : "N", prorate1 = "N", calculation_description = chain[i] });
                    ent.hr_cu0307.AddObject(new hr_cu0307 { landscape = L, pay_param = parameters[i], value = chain[i], start_date = "20000101", end_date = to });
                }
                // Further parameters as name and value pairs, in the same hr_cu0307 table as the
                // chain mapping.
                string[][] settings = { new[] { "EMPSTATTERMINATECODE", "04" }, new[] { "WDAYFLAG", "WORK" }, new[] { "ENCRYPTPAYROLL", "1" }, new[] { "CONVTYPECURRHRPAY", "M" }, new[] { "DEFCURRPAYROLL", "IDR" }, new[] { "OVERTIMEBRACKETCOMBINE", "Y" } };
                foreach (var s in settings)
                    ent.hr_cu0307.AddObject(new hr_cu0307 { landscape = L, pay_param = s[0], value = s[1], start_date = "20000101", end_date = to });

                ent.hr_cu0303.AddObject(new hr_cu0303 { landscape = L, wage_type = "1100", start_date = from, end_date = to, amount = 1000000 });
                ent.hr_cu0303.AddObject(new hr_cu0303 { landscape = L, wage_type = "2000", start_date = from, end_date = to, amount = 50000 });
                // The pay scale for wage type 1000 uses "*" for type, area and class. Grade 3 gets
                // 10,000,000 and grade 4 gets 12,000,000, the grades of the two employees.
                foreach (var grade in new[] { "3", "4" })
                    ent.hr_cu0304.AddObject(new hr_cu0304 { landscape = L, start_date = from, end_date = to, pay_type = "*", pay_area = "*", pay_class = "*", pay_grade = grade, wage_type = "1000", currency = "IDR", amount = grade == "3" ? 10000000 : 12000000 });
                // 1000 and 1100 both cumulate at 100 percent into /100, the base given to 5100.
                ent.hr_cu0305.AddObject(new hr_cu0305 { landscape = L, wage_type = "1000", wage_type_cum = "/100", percentage = 100 });
                ent.hr_cu0305.AddObject(new hr_cu0305 { landscape = L, wage_type = "1100", wage_type_cum = "/100", percentage = 100 });
                // Wage type 6000 is 4 percent of 1000 with fixed bounds 0 and 450000. For grade 3,
                // 4 percent of 10,000,000 is 400,000, under the bound; for grade 4, 12,000,000
                // gives 480,000, above it.
                ent.hr_cu0310.AddObject(new hr_cu0310 { landscape = L, wage_type = "6000", base_wage_type = "1000", start_date = from, end_date = to, percentage = 4, min_type = "FIXED", min_value = "0", max_type = "FIXED", max_value = "450000" });
                // A single overtime bracket for schedule NORM on day type WD, paid as wage type
                // 2000; minimum and maximum are stored as text.
                ent.base_cust_ref_overtimebracket.AddObject(new base_cust_ref_overtimebracket { landscape = L, wstype = "NORM", daytype = "WD", wagetype = "2000", minimum = "1", maximum = "24", intervallow = "", intervalhigh = "" });

                ent.hr_tm_day_type.AddObject(new hr_tm_day_type { landscape = L, day_type = "WD", flag = "WORK" });
                ent.hr_tm_day_type.AddObject(new hr_tm_day_type { landscape = L, day_type = "OFF", flag = "OFF" });
                ent.hr_tm_day_type.AddObject(new hr_tm_day_type { landscape = L, day_type = "PH", flag = "HOLIDAY" });
                // 1 January 2026 is a PH holiday, while the calendar below still marks that
                // Thursday WD.
                ent.hr_tm_public_holiday.AddObject(new hr_tm_public_holiday { landscape = L, date = "20260101", day_type = "PH" });
                // One calendar row for each day of 2026, 365 in all, ending when the date reaches
                // 2027. Saturdays and Sundays are OFF and every other day is WD.
                for (var day = new DateTime(2026, 1, 1); day.Year == 2026; day = day.AddDays(1))
                    ent.hr_tm_workschedule_calender.AddObject(new hr_tm_workschedule_calender { landscape = L, work_schedule = "NORM", date = day.ToString("yyyyMMdd"), day_type = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday ? "OFF" : "WD" });

                AddEmployee(ent, "00000001", "Ani Wijaya", "3", "TK/0");
                AddEmployee(ent, "00000002", "Budi Santoso", "4", "K/1");
                // 00000001 worked 2.5 hours before her shift on 10 March; 00000002 gets a bonus in March.
                ent.hr_md_emp_md0016.AddObject(new hr_md_emp_md0016 { landscape = L, emp_id = "00000001", start_date = "20260310", end_date = "20260310", overtime_type = "A", day_before_flag = "0", time_start = "0600", time_end = "0830" });
                // The bonus amount goes through SQLUtil.SEN with Key, as the recurring amounts in
                // AddEmployee do.
                ent.hr_md_emp_md0005.AddObject(new hr_md_emp_md0005 { landscape = L, emp_id = "00000002", start_date = "20260315", end_date = "20260315", wage_type = "3000", amount = SQLUtil.SEN("2000000", Key), unit = "D", duration = 0, repeatable = "N" });
                // Nothing reaches the database before this single SaveChanges.
                ent.SaveChanges();
            }
        }

        /// <summary>
        /// An employee of pay group PG01, hired on the date given (an assignment from then with the
        /// hiring movement; the other records from the first of that month): master data, basic pay
        /// with the pay grade and tax status, recurring pay (amounts encrypted), payroll status
        /// waiting for a run, and the NORM work schedule.
        /// </summary>
        public static void AddEmployee(ZentaRaEntities ent, string empId, string name, string grade, string taxStatus, string hired = "20260101")
        {
            // from is the first of the hiring month, so hired "20260115" gives "20260101". hired
            // needs at least six characters, or Substring throws.
            const string L = Landscape, to = "99991231";
            string from = hired.Substring(0, 6) + "01";
            ent.hr_md_emp_md0001.AddObject(new hr_md_emp_md0001 { landscape = L, emp_id = empId, start_date = from, end_date = to, full_name = name });
            // Only the assignment starts on the hiring date itself. It uses movement reason H01
            // and the office, type and status codes that Load sets up.
            ent.hr_md_emp_md0002.AddObject(new hr_md_emp_md0002 { landscape = L, emp_id = empId, start_date = hired, end_date = to, pk_status = "Y", payroll_group = PayGroup, employee_area = "JKT", employee_office = "JKT", employee_type = "T1", employee_subtype = "S1", employee_status = "01", tax_office = "T01", start_mov_reason = "H01" });
            // With a null grade no md0003 row is written, so the employee has no pay grade or tax
            // status; Load always passes both.
            if (grade != null)
                ent.hr_md_emp_md0003.AddObject(new hr_md_emp_md0003 { landscape = L, emp_id = empId, start_date = from, end_date = to, pay_industry = "*", pay_area = "*", pay_class = "*", pay_grade = grade, tax_status = taxStatus, payroll_flag = "0" });
            // Recurring rows for 1000, 1100 and 5100, each with number 1 and "0" passed through
            // SQLUtil.SEN with Key.
            foreach (var wt in new[] { "1000", "1100", "5100" })
                ent.hr_md_emp_md0004.AddObject(new hr_md_emp_md0004 { landscape = L, emp_id = empId, start_date = from, end_date = to, wage_type = wt, number = 1, amount = SQLUtil.SEN("0", Key), currency = "IDR" });
            ent.hr_md_emp_md0015.AddObject(new hr_md_emp_md0015 { landscape = L, emp_id = empId, start_date = from, end_date = to, pk_status = "Y", correction_status = "1", payment_up_to = "", retro_date = "" });
            // NORM is the schedule that Load's calendar rows and overtime bracket use.
            ent.hr_md_emp_md0017.AddObject(new hr_md_emp_md0017 { landscape = L, emp_id = empId, start_date = from, end_date = to, work_schedule = "NORM" });
        }
    }
}
