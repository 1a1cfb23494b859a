/*
 * Plain classes, one object per table row, mapped by ZentaRaEntities. They have no navigation
 * properties, so rows are tied together only by shared code values. For example,
 * payroll_group.payroll_period matches hr_tr_payroll_period.payroll_period,
 * base_cust_ref_tax_status.code matches hr_cu0302.ptkp_id and hr_md_emp_md0003.tax_status, and
 * tax_category chooses hr_cust_py_taxbracket2024 rows. Keeping those values consistent is left to
 * whoever writes the rows. The only behaviour is hr_cu0300.GetCE.
 */
namespace SoldeVex.ZentaRa.Product.Core.DataComponent
{
    // POCO entities of ZentaRaModel, one per table: the key columns (noted per class) and the
    // columns HR_PY reads or writes. Dates are "yyyyMMdd" strings, periods "yyyyMM", "yyyy" or "MM".
    // Payroll amounts kept in hr_md_*/hr_tr* may be encrypted, so they are strings.

    public class base_cust_parameter // key: id
    {
        /// <summary>
        /// Only the id key and landscape are mapped here; the other classes below that hold just
        /// id, or just the employee key columns, are the same.
        /// </summary>
        public int id { get; set; }
        public string landscape { get; set; }
    }

    public class base_cust_ref_companycode // key: landscape, company_code
    {
        public string landscape { get; set; }
        public string company_code { get; set; }
        public string description { get; set; }
    }

    public class base_cust_ref_currency // key: landscape, currency_id
    {
        public string landscape { get; set; }
        /// <summary>
        /// currency_id is a short code such as "IDR", the value the sample also uses for
        /// DEFCURRPAYROLL and in pay amount rows.
        /// </summary>
        public string currency_id { get; set; }
        public string currency_name { get; set; }
    }

    public class base_cust_ref_currency_convert_type // key: landscape, conv_rate_type
    {
        public string landscape { get; set; }
        public string conv_rate_type { get; set; }
    }

    public class base_cust_ref_currency_rate // key: landscape, conv_rate_type, curr_from, curr_to, date_rate
    {
        /// <summary>
        /// One rate per conversion type, currency pair and date_rate. amount1 and amount2 are
        /// nullable, so a row may carry neither.
        /// </summary>
        public string landscape { get; set; }
        public string conv_rate_type { get; set; }
        public string curr_from { get; set; }
        public string curr_to { get; set; }
        public string date_rate { get; set; }
        public decimal? amount1 { get; set; }
        public decimal? amount2 { get; set; }
    }

    public class base_cust_ref_emp_area // key: landscape, emp_area
    {
        public string landscape { get; set; }
        public string emp_area { get; set; }
        public string description { get; set; }
    }

    public class base_cust_ref_emp_office // key: landscape, emp_subarea
    {
        public string landscape { get; set; }
        /// <summary>
        /// Keyed by emp_subarea. ump_code holds a base_cust_ref_ump.ump_code value, and that table
        /// has no landscape column.
        /// </summary>
        public string emp_subarea { get; set; }
        public string tax_office { get; set; }
        public string ump_code { get; set; }
    }

    public class base_cust_ref_emp_status // key: landscape, emp_status
    {
        public string landscape { get; set; }
        public string emp_status { get; set; }
        /// <summary>
        /// payroll is an int, not a "Y"/"N" string; the sample sets 1 for each status.
        /// </summary>
        public int payroll { get; set; }
    }

    public class base_cust_ref_emp_type // key: landscape, emp_type
    {
        public string landscape { get; set; }
        public string emp_type { get; set; }
        public string default_flag { get; set; }
    }

    public class base_cust_ref_jamsostek_pension // key: id
    {
        public int id { get; set; }
        public string landscape { get; set; }
    }

    public class base_cust_ref_mov_reason // key: landscape, mov_reason
    {
        public string landscape { get; set; }
        public string mov_reason { get; set; }
        public string time_mgt_pay_elem { get; set; }
        public string mov_type { get; set; }
    }

    public class base_cust_ref_overtimebracket // key: landscape, wstype, daytype, wagetype, minimum
    {
        /// <summary>
        /// minimum is in the key, so one schedule, day type and wage type may have several
        /// brackets, one per minimum. minimum, maximum and the interval bounds are strings, so
        /// numeric use needs parsing; compared as text, "10" sorts before "9".
        /// </summary>
        public string landscape { get; set; }
        public string wstype { get; set; }
        public string daytype { get; set; }
        public string wagetype { get; set; }
        public string minimum { get; set; }
        public string maximum { get; set; }
        public string intervallow { get; set; }
        public string intervalhigh { get; set; }
    }

    public class base_cust_ref_pay_grade // key: landscape, pay_grade
    {
        public string landscape { get; set; }
        public string pay_grade { get; set; }
        public string description { get; set; }
    }

    public class base_cust_ref_payroll_group // key: landscape, payroll_group
    {
        /// <summary>
        /// payroll_period is matched against hr_tr_payroll_period.payroll_period; payroll_date is
        /// text, "25" in the sample.
        /// </summary>
        public string landscape { get; set; }
        public string payroll_group { get; set; }
        public string description { get; set; }
        public string payroll_period { get; set; }
        public string payroll_date { get; set; }
    }

    public class base_cust_ref_tax_status // key: code
    {
        /// <summary>
        /// Keyed by code alone with no landscape, so a tax status is shared by all landscapes.
        /// base_cust_ref_ump and hr_cust_py_taxbracket2024 are the same.
        /// </summary>
        public string code { get; set; }
        public string description { get; set; }
        public string tax_category { get; set; }
    }

    public class base_cust_ref_ump // key: ump_code
    {
        public string ump_code { get; set; }
        public decimal? ump_amount { get; set; }
    }

    public class base_sys_filedata // key: landscape, file_name_id
    {
        public string landscape { get; set; }
        public string file_name_id { get; set; }
        public string content_type { get; set; }
        /// <summary>
        /// File contents as raw bytes, with content_type kept beside them.
        /// </summary>
        public byte[] file_data { get; set; }
    }

    /// <summary>
    /// Wage type configuration; also carried in the XML run data as WageType.Configuration, where
    /// the run's own totals hold a WageTypeConfiguration.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(HR.PY.WageTypeConfiguration))]
    public class hr_cu0300 // key: landscape, code, start_date, end_date
    {
        public string landscape { get; set; }
        /// <summary>
        /// start_date and end_date are part of the key, so one code can have several rows for
        /// different validity ranges.
        /// </summary>
        public string code { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string description { get; set; }
        /// <summary>
        /// seq is an int, so wage types order numerically; the sample uses 10 to 70 and then 100
        /// upwards.
        /// </summary>
        public int seq { get; set; }
        public string valuation { get; set; }
        public string overwrite { get; set; }
        public string wage_group { get; set; }
        public string type { get; set; }
        public string regular { get; set; }
        public string taxable { get; set; }
        public string pretax { get; set; }
        public string is_pesangon { get; set; }
        /// <summary>
        /// The @ prefix only lets the keyword base serve as a property name.
        /// </summary>
        public string @base { get; set; }
        /// <summary>
        /// persen is a decimal: 100 for most sample wage types and 1 for 5100.
        /// </summary>
        public decimal persen { get; set; }
        public string add_type { get; set; }
        public string ceiling { get; set; }
        public string pay_period { get; set; }
        public string run_period { get; set; }
        public string month_tax { get; set; }
        /// <summary>
        /// cumulative and the other flags are strings; the sample writes "Y" or "N".
        /// </summary>
        public string cumulative { get; set; }
        public string annualized { get; set; }
        public string prorate1 { get; set; }
        public string prorate_type { get; set; }
        public string prorate_method { get; set; }
        public string wt_foreign { get; set; }
        public string wt_foreign_conv_type { get; set; }
        public string calculation_description { get; set; }

        /// <summary>
        /// A detached copy of this row, with all column values copied.
        /// </summary>
        public hr_cu0300 GetCE()
        {
            // MemberwiseClone copies the runtime type, so a WageTypeConfiguration clones as a
            // WageTypeConfiguration. A shallow copy is enough: every property declared here is a
            // string, int or decimal, so setting one on the copy leaves the original as it was.
            return (hr_cu0300)MemberwiseClone();
        }
    }

    public class hr_cu0301 // key: landscape, rule, iteration
    {
        public string landscape { get; set; }
        public string rule { get; set; }
        /// <summary>
        /// iteration numbers the brackets within a rule.
        /// </summary>
        public int iteration { get; set; }
        /// <summary>
        /// bracket is a long because the sample's 5,000,000,000 and 99,999,999,999 exceed int's
        /// 2,147,483,647.
        /// </summary>
        public long bracket { get; set; }
        public decimal bracket_rate { get; set; }
    }

    public class hr_cu0301_01 // key: id
    {
        public int id { get; set; }
        public string landscape { get; set; }
    }

    public class hr_cu0302 // key: landscape, ptkp_id
    {
        /// <summary>
        /// One PTKP amount per ptkp_id, which takes base_cust_ref_tax_status codes such as "TK/0".
        /// </summary>
        public string landscape { get; set; }
        public string ptkp_id { get; set; }
        public decimal ptkp { get; set; }
    }

    public class hr_cu0303 // key: landscape, wage_type, start_date, end_date
    {
        /// <summary>
        /// A fixed amount per wage type and validity range, held as a decimal rather than a string.
        /// </summary>
        public string landscape { get; set; }
        public string wage_type { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public decimal amount { get; set; }
    }

    public class hr_cu0304 // key: id (identity)
    {
        /// <summary>
        /// id is an identity column, so the database assigns it on insert and the sample leaves it
        /// unset. pay_type, pay_area and pay_class may hold "*", as in the sample.
        /// </summary>
        public int id { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string pay_type { get; set; }
        public string pay_area { get; set; }
        public string pay_class { get; set; }
        public string pay_grade { get; set; }
        public string wage_type { get; set; }
        public string currency { get; set; }
        public decimal amount { get; set; }
        public string description { get; set; }
        public string isactive { get; set; }
        public string promote_doc { get; set; }
        /// <summary>
        /// The audit columns, created_by through change_date, are plain strings.
        /// </summary>
        public string created_by { get; set; }
        public string created_date { get; set; }
        public string change_by { get; set; }
        public string change_date { get; set; }
    }

    public class hr_cu0304_summary // key: id (identity); pay_grade_from/to: a grade or "*"
    {
        /// <summary>
        /// Like hr_cu0304, but a row covers the grades from pay_grade_from to pay_grade_to.
        /// </summary>
        public int id { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string pay_type { get; set; }
        public string pay_area { get; set; }
        public string pay_class { get; set; }
        public string pay_grade_from { get; set; }
        public string pay_grade_to { get; set; }
        public string wage_type { get; set; }
        public string currency { get; set; }
        public decimal amount { get; set; }
        public string description { get; set; }
        public string isactive { get; set; }
        public string promote_doc { get; set; }
    }

    public class hr_cu0305 // key: landscape, wage_type, wage_type_cum
    {
        /// <summary>
        /// One row per wage type and cumulation wage type. percentage is nullable and is 100 in the
        /// sample.
        /// </summary>
        public string landscape { get; set; }
        public string wage_type { get; set; }
        public string wage_type_cum { get; set; }
        public decimal? percentage { get; set; }
    }

    public class hr_cu0307 // key: landscape, pay_param, start_date, end_date
    {
        /// <summary>
        /// The validity dates are part of the key, so one parameter can take different values over
        /// time. Values are always text.
        /// </summary>
        public string landscape { get; set; }
        public string pay_param { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string value { get; set; }
    }

    public class hr_cu0310 // key: landscape, wage_type, base_wage_type, start_date
    {
        /// <summary>
        /// The key has start_date but not end_date, so two ranges for one wage type and base must
        /// start on different dates. min_value and max_value are strings read with min_type and
        /// max_type, which the sample sets to "FIXED".
        /// </summary>
        public string landscape { get; set; }
        public string wage_type { get; set; }
        public string base_wage_type { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public decimal percentage { get; set; }
        public string min_type { get; set; }
        public string min_value { get; set; }
        public string max_type { get; set; }
        public string max_value { get; set; }
    }

    public class hr_cu0311 // key: id
    {
        public int id { get; set; }
        public string landscape { get; set; }
    }

    public class hr_cu0312 // key: landscape, wage_type, start_date, end_date
    {
        public string landscape { get; set; }
        public string wage_type { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string number_query_param { get; set; }
    }

    public class hr_cust_bnft_loantype // key: id
    {
        public int id { get; set; }
    }

    public class hr_cust_md_conf_sub // key: landscape, md_type, md_sub
    {
        public string landscape { get; set; }
        public string md_type { get; set; }
        public string md_sub { get; set; }
    }

    public class hr_cust_py_taxbracket2024 // key: tax_category, bruto_min_amount
    {
        /// <summary>
        /// Keyed by category and lower bound; all amounts are decimals.
        /// </summary>
        public string tax_category { get; set; }
        public decimal bruto_min_amount { get; set; }
        public decimal bruto_max_amount { get; set; }
        public decimal tax_percentage { get; set; }
    }

    // Employee master data: each row is valid from start_date to end_date.
    public class hr_md_emp_md0001 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string full_name { get; set; }
    }

    public class hr_md_emp_md0002 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// pk_status is "Y" in the sample. payroll_group takes a base_cust_ref_payroll_group code,
        /// placing the employee in that pay group.
        /// </summary>
        public string pk_status { get; set; }
        public string payroll_group { get; set; }
        public string employee_area { get; set; }
        public string employee_office { get; set; }
        public string employee_type { get; set; }
        public string employee_subtype { get; set; }
        public string employee_status { get; set; }
        public string tax_office { get; set; }
        public string start_mov_reason { get; set; }
    }

    public class hr_md_emp_md0003 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// pay_industry sits where hr_cu0304 has pay_type; the sample writes "*" to both.
        /// </summary>
        public string pay_industry { get; set; }
        public string pay_area { get; set; }
        public string pay_class { get; set; }
        public string pay_grade { get; set; }
        public string tax_status { get; set; }
        /// <summary>
        /// payroll_flag is text, "0" in the sample.
        /// </summary>
        public string payroll_flag { get; set; }
    }

    public class hr_md_emp_md0004 // key: landscape, emp_id, start_date, end_date, wage_type
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// wage_type is in the key, so each wage type has its own row per validity range.
        /// </summary>
        public string wage_type { get; set; }
        /// <summary>
        /// number is a decimal while amount is a string, so only amount can hold encrypted text.
        /// </summary>
        public decimal number { get; set; }
        public string amount { get; set; }
        public string currency { get; set; }
    }

    public class hr_md_emp_md0005 // key: landscape, emp_id, start_date, end_date, wage_type
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string wage_type { get; set; }
        public string amount { get; set; }
        public string unit { get; set; }
        /// <summary>
        /// duration is an int and repeatable a text flag. The sample bonus has duration 0 and
        /// repeatable "N".
        /// </summary>
        public int duration { get; set; }
        public string repeatable { get; set; }
    }

    public class hr_md_emp_md0015 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string pk_status { get; set; }
        /// <summary>
        /// correction_status, payment_up_to and retro_date are strings; the sample leaves the last
        /// two empty.
        /// </summary>
        public string correction_status { get; set; }
        public string payment_up_to { get; set; }
        public string retro_date { get; set; }
    }

    public class hr_md_emp_md0016 // key: landscape, emp_id, start_date, end_date, overtime_type, time_start
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// overtime_type and time_start are in the key, so one day can carry several overtime
        /// spans. Times are four-digit text such as "0600".
        /// </summary>
        public string overtime_type { get; set; }
        public string day_before_flag { get; set; }
        public string time_start { get; set; }
        public string time_end { get; set; }
    }

    public class hr_md_emp_md0017 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// work_schedule names the schedule whose hr_tm_workschedule_calender rows give each day's
        /// type.
        /// </summary>
        public string work_schedule { get; set; }
    }

    public class hr_md_emp_md0018 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_emp_md0019 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_emp_md0025 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_emp_md0033 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_emp_md0035 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_emp_md0039 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_emp_md0125 // key: landscape, emp_id, start_date, end_date
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }

    public class hr_md_orm_object // key: landscape, class, object, start_date, end_date
    {
        public string landscape { get; set; }
        public string @class { get; set; }
        public string @object { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string description { get; set; }
    }

    public class hr_tm_day_type // key: landscape, day_type
    {
        public string landscape { get; set; }
        public string day_type { get; set; }
        /// <summary>
        /// Each day type carries a flag; the sample uses WORK, OFF and HOLIDAY.
        /// </summary>
        public string flag { get; set; }
    }

    public class hr_tm_public_holiday // key: landscape, date
    {
        public string landscape { get; set; }
        /// <summary>
        /// date is in the key with landscape, so each day has at most one holiday row and one
        /// day_type.
        /// </summary>
        public string date { get; set; }
        public string day_type { get; set; }
    }

    public class hr_tm_workschedule_calender // key: landscape, work_schedule, date
    {
        public string landscape { get; set; }
        public string work_schedule { get; set; }
        /// <summary>
        /// One row per schedule and date, giving that day's day_type.
        /// </summary>
        public string date { get; set; }
        public string day_type { get; set; }
    }

    // Payroll results; payroll_key is employee id (8) + run year, run month, pay year, pay month.
    public class hr_tr0300_new // key: landscape, payroll_key
    {
        public string landscape { get; set; }
        /// <summary>
        /// By the key layout above, employee 00000001's March 2026 run for March 2026 has
        /// payroll_key "00000001" + "2026" + "03" + "2026" + "03", 20 characters.
        /// </summary>
        public string payroll_key { get; set; }
    }

    public class hr_tr0301_new // key: landscape, payroll_key, wage_type
    {
        public string landscape { get; set; }
        /// <summary>
        /// Keyed by payroll_key and wage_type, with the key's parts also stored in their own
        /// columns. rate and amount are strings.
        /// </summary>
        public string payroll_key { get; set; }
        public string wage_type { get; set; }
        public string employee_id { get; set; }
        public string pay_period { get; set; }
        public string pay_period_year { get; set; }
        public string pay_period_month { get; set; }
        public string run_period { get; set; }
        public string run_period_year { get; set; }
        public string run_period_month { get; set; }
        public string rate { get; set; }
        public string amount { get; set; }
    }

    public class hr_tr0301_cum_new // key: landscape, payroll_key, wage_type
    {
        public string landscape { get; set; }
        /// <summary>
        /// Same columns and key as hr_tr0301_new, but held in its own table.
        /// </summary>
        public string payroll_key { get; set; }
        public string wage_type { get; set; }
        public string employee_id { get; set; }
        public string pay_period { get; set; }
        public string pay_period_year { get; set; }
        public string pay_period_month { get; set; }
        public string run_period { get; set; }
        public string run_period_year { get; set; }
        public string run_period_month { get; set; }
        public string rate { get; set; }
        public string amount { get; set; }
    }

    public class hr_tr0301_retro_new // key: landscape, employee_id, run_period_year, run_period_month, pay_period_year, pay_period_month, wage_type
    {
        public string landscape { get; set; }
        /// <summary>
        /// Keyed by the period parts and wage_type rather than by a payroll_key.
        /// </summary>
        public string employee_id { get; set; }
        public string run_period_year { get; set; }
        public string run_period_month { get; set; }
        public string pay_period_year { get; set; }
        public string pay_period_month { get; set; }
        public string wage_type { get; set; }
        public string amount { get; set; }
    }

    public class hr_tr0302 // key: landscape, employee_id, run_period_year, run_period_month
    {
        public string landscape { get; set; }
        public string employee_id { get; set; }
        public string run_period_year { get; set; }
        public string run_period_month { get; set; }
        /// <summary>
        /// One row per employee and run period. run_status and run_message are text, and
        /// log_xml_file holds bytes.
        /// </summary>
        public string run_status { get; set; }
        public string run_message { get; set; }
        public byte[] log_xml_file { get; set; }
    }

    public class hr_tr_payroll_group_maintenance // key: landscape, payroll_group
    {
        public string landscape { get; set; }
        public string payroll_group { get; set; }
        /// <summary>
        /// One row per pay group. status, periode and retro_limitation are text, stored with
        /// user_change and last_change.
        /// </summary>
        public string status { get; set; }
        public string periode { get; set; }
        public string retro_limitation { get; set; }
        public string user_change { get; set; }
        public string last_change { get; set; }
    }

    public class hr_tr_payroll_period // key: landscape, payroll_period, run_period_year, run_period_month
    {
        public string landscape { get; set; }
        public string payroll_period { get; set; }
        /// <summary>
        /// One row per period code, year and month, with its start and end dates; SampleData.Load
        /// writes twelve rows for "M1" in 2026.
        /// </summary>
        public string run_period_year { get; set; }
        public string run_period_month { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }
}
