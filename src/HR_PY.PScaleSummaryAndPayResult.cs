/*
 * Rebuilds the landscape's per-grade pay-scale rows from summary rows that cover grade ranges, and
 * lists one employee's distinct payroll pay and run periods. ExtractPScaleSummary deletes the
 * landscape's existing hr_cu0304 rows, then expands each hr_cu0304_summary row into one hr_cu0304
 * row per configured grade in its range, all inside one transaction that commits only at the end.
 * GetPayResultEmployee reads payroll results newest first, drops repeated period pairs and numbers
 * what remains from 1. Both methods filter by the class's _landscape and report their outcome
 * through the caller's SolreraResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        public void ExtractPScaleSummary(ref SolreraResult result)
        {

            // Built from DateTime.Today, so every created and changed stamp written below carries
            // today's date with no time of day.
            string now = Converter.DatetimeToDateStrDB14(DateTime.Today);
            using (var ctx = new ZentaRaEntities())
            {
                // The connection is opened by hand so that the transaction begun on it covers
                // every SaveChanges call below; the finally block closes it again.
                ctx.Connection.Open();
                using (var tran = ctx.Connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        #region delete hr measure data
                        // Every row of the landscape is removed regardless of its dates, so the
                        // table ends up holding only what the summary rows produce.
                        List<hr_cu0304> hr_cu0304_list = ctx.hr_cu0304.Where(x => x.landscape == _landscape).ToList();

                        foreach (var one in hr_cu0304_list)
                        {
                            ctx.DeleteObject(one);
                            ctx.SaveChanges();
                        }
                        #endregion

                        var now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
                        // Dates are compared as 8-character strings, so this picks the
                        // DEFCURRPAYROLL value whose start and end dates bracket today; with no
                        // such row it is null.
                        string curr_payroll = ctx.hr_cu0307.Where(x => x.landscape == _landscape && x.pay_param == "DEFCURRPAYROLL" && x.start_date.CompareTo(now8) <= 0 && x.end_date.CompareTo(now8) >= 0).Select(x => x.value).FirstOrDefault();
                        List<string> list_pay_grade = ctx.base_cust_ref_pay_grade.Where(x => x.landscape == _landscape).OrderBy(x => x.pay_grade).Select(x => x.pay_grade).ToList();

                        List<hr_cu0304_summary> hr_cu0304_summary_list = ctx.hr_cu0304_summary.Where(x => x.landscape == _landscape).ToList();

                        // Grade bounds are the lowest and highest codes as numbers, so this
                        // assumes every grade code parses as an integer; a non-numeric code throws
                        // and rolls everything back.
                        int start_pay_grade_range = list_pay_grade.Count != 0 ? list_pay_grade.Min(x => int.Parse(x)) : 0;
                        // With no grades configured both bounds are 0, and the check further down
                        // then skips row creation.
                        int end_pay_grade_range = list_pay_grade.Count != 0 ? list_pay_grade.Max(x => int.Parse(x)) : 0;
                        foreach (var one in hr_cu0304_summary_list)
                        {
                            // A "*" bound stands for the lowest or highest configured grade, and
                            // any other bound must parse as an integer even when no grades exist.
                            // For example, with grades "01", "03", "05" and a range from "*" to
                            // "04", the loop runs 1 to 4 and writes rows for "01" and "03"; a from
                            // greater than to writes nothing.
                            int ps_from = one.pay_grade_from == "*" ? start_pay_grade_range : int.Parse(one.pay_grade_from);
                            int ps_to = one.pay_grade_to == "*" ? end_pay_grade_range : int.Parse(one.pay_grade_to);

                            if (list_pay_grade.Count != 0)
                            {
                                for (int i = ps_from; i <= ps_to; i++)
                                {
                                    // A row is written only for a grade whose code equals the loop
                                    // number as a number, so a zero-padded code like "03" matches 3.
                                    var pay_grade_exist = list_pay_grade.AsParallel().Where(x => int.Parse(x) == i).FirstOrDefault();


                                    if (pay_grade_exist != null)
                                    {
                                        var item = new hr_cu0304();
                                        item.landscape = _landscape;
                                        item.start_date = one.start_date;
                                        item.end_date = one.end_date;
                                        item.pay_type = one.pay_type;
                                        item.pay_area = one.pay_area;
                                        item.pay_class = one.pay_class;
                                        // The stored grade is the configured code itself, keeping
                                        // any leading zeros, not the loop number.
                                        item.pay_grade = pay_grade_exist;
                                        item.wage_type = one.wage_type;
                                        // A blank summary currency falls back to the payroll
                                        // default read above, which can itself be null.
                                        item.currency = string.IsNullOrWhiteSpace(one.currency) ? curr_payroll : one.currency;
                                        item.amount = one.amount;
                                        item.description = one.description;
                                        item.isactive = one.isactive;
                                        item.promote_doc = one.promote_doc;
                                        item.created_by = _userId;
                                        item.created_date = now;
                                        item.change_by = _userId;
                                        item.change_date = now;
                                        ctx.hr_cu0304.AddObject(item);
                                        ctx.SaveChanges();

                                    }
                                }
                            }
                        }

                        // Commit is reached only after every delete and insert has succeeded, so a
                        // failure at any step leaves the earlier rows as they were.
                        tran.Commit();
                        result.message.type = "S";
                        result.success = true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        result.message.type = "E";
                        // Reports the message of the deepest exception, looking at most two inner
                        // levels down.
                        result.message.text = ex.InnerException == null ? ex.Message : ex.InnerException.InnerException == null ? ex.InnerException.Message : ex.InnerException.InnerException.Message;
                        result.success = false;
                    }
                    finally
                    {
                        if (ctx.Connection.State == System.Data.ConnectionState.Open)
                        {
                            ctx.Connection.Close();
                        }
                    }
                }
            }

        }
        public void GetPayResultEmployee(string emp_id, ref SolreraResult result)
        {
            using (var ctx = new ZentaRaEntities())
            {
                try
                {
                    int no = 1;
                    // Rows come newest pay period first, then newest run period; no is set to 0
                    // here and replaced after duplicates are removed.
                    IEnumerable<payroll_result> pay = ctx.hr_tr0301_new.Where(x => x.landscape == _landscape && x.employee_id == emp_id).OrderByDescending(x => x.pay_period_year).ThenByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_year).ThenByDescending(x => x.run_period_month).Select(x => new payroll_result()
                    {
                        no = 0,
                        pay_period = x.pay_period_month + "-" + x.pay_period_year,
                        run_period = x.run_period_month + "-" + x.run_period_year
                    });

                    // AsEnumerable makes the duplicate removal run in memory, comparing only
                    // pay_period and run_period, so two results with the same periods collapse
                    // into one while the newest-first order is kept.
                    pay = pay.AsEnumerable().Distinct(new ObjectDistinct<payroll_result>(new string[]{
                        "pay_period",
                        "run_period"
                    }));

                    var payList = new ArrayList();
                    foreach (var i in pay)
                    {
                        // Numbering happens after deduplication, so the numbers run 1 to n without
                        // gaps, with 1 for the newest period pair.
                        i.no = no++;
                        payList.Add(i);
                    }
                    result.data = payList;
                }
                catch (Exception ex)
                {
                    // On failure result.data is left as it was.
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = ex.InnerException == null ? ex.Message : ex.InnerException.InnerException == null ? ex.InnerException.Message : ex.InnerException.InnerException.Message;
                }
            }
        }
    }
}
