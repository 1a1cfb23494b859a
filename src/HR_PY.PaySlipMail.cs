/*
 * Builds an HTML payslip for one employee and month and mails it through SMTP, reporting the send
 * outcome in a SolreraResult. Header fields come from employee master, organisation, grade and
 * tax-status tables, while income and deduction lines join wage-type definitions with the month's
 * payroll rows and add any matching retro amount. All lookups are scoped by the instance's
 * _landscape. Amounts may be stored encoded, depending on the ENCRYPTPAYROLL payroll parameter.
 * Configuration and address errors throw before the try block; only failures of Send itself are
 * written to the result.
 */
using System;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Builds one employee's payslip for the month given by monthParam and yearParam and sends
        /// it as HTML mail. Send failures are caught and written to the returned result.
        /// </summary>
        public SolreraResult SendPaySlipMail(
            string empid,string emailAddress,string monthParam,string yearParam, string emailFrom, string password, string branchCode,
             string positionCode, string gradeCode, string orgCode)
        {
            using System.Net.Mail.SmtpClient sc = new System.Net.Mail.SmtpClient();
            // The mailbox given by emailFrom is also the SMTP login, so the sender address and the
            // credentials must belong to the same account.
            sc.Credentials = new System.Net.NetworkCredential(emailFrom, password);
            // Host, port and SSL come from app settings when present; a port or SSL setting that
            // int.Parse or bool.Parse cannot read throws here, outside the try, so it reaches the
            // caller rather than the result.
            sc.Host = System.Configuration.ConfigurationManager.AppSettings["PaySlipSmtpHost"] ?? "smtp.gmail.com";
            sc.Port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["PaySlipSmtpPort"] ?? "587");
            sc.EnableSsl = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["PaySlipSmtpEnableSsl"] ?? "true");
            
            using System.Net.Mail.MailMessage newMsg = new System.Net.Mail.MailMessage();

            SolreraResult res = new SolreraResult();
            #region
            using SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities ent = new SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities();
            // Today's date as an eight-character string, used below to pick the organisation unit
            // and position descriptions valid now rather than in the payslip month.
            string now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
            // Year and month plus day 01 gives the first day of the payslip month; validity
            // windows are tested against it with ordinal string comparison, which orders dates
            // correctly only while all values share one fixed-width year-month-day digit form.
            string datePSlip = yearParam + monthParam + "01";
            DateTime oDatePSlip=Converter.DateStrDB8ToDatetime(datePSlip);
            string monthName = "";
            // The full month name follows the current thread culture and appears in both the
            // heading and the subject.
            monthName = oDatePSlip.ToString("MMMM");
           
            // With no master record covering the first of the month, or no description of
            // branchCode, the name or branch stays null and is placed into the header as empty
            // text by Replace.
            string empName = ent.hr_md_emp_md0001.Where(x => x.landscape == _landscape && x.emp_id == empid && string.Compare(x.start_date, datePSlip) <= 0 && string.Compare(x.end_date, datePSlip) >= 0).Select(x => x.full_name).FirstOrDefault();
            string branch = ent.base_cust_ref_emp_area.Where(x => x.landscape == _landscape && x.emp_area == branchCode).Select(x => x.description).FirstOrDefault();
            // Objects of class O are looked up by orgCode; a missing description leaves orgUnit as
            // an empty string.
            var iorgUnit = ent.hr_md_orm_object.Where(x => x.landscape == _landscape && x.@class == "O" && string.Compare(x.start_date, now8) <= 0 && string.Compare(x.end_date, now8) >= 0 && x.@object == orgCode).Select(x => x.description).FirstOrDefault();
            string orgUnit = "";
            if (iorgUnit != null) { orgUnit = iorgUnit.ToString(); }
            // The same table is searched with class P for the position, again valid on today's
            // date.
            var ipositionName = ent.hr_md_orm_object.Where(x => x.landscape == _landscape && x.@class == "P" && string.Compare(x.start_date, now8) <= 0 && string.Compare(x.end_date, now8) >= 0 && x.@object == positionCode).Select(x => x.description).FirstOrDefault();
            string position = "";
            if (ipositionName != null) { position = ipositionName.ToString(); }
            var igrade = ent.base_cust_ref_pay_grade.Where(y => y.landscape == _landscape && y.pay_grade == gradeCode).Select(y => y.description).FirstOrDefault();
            string grade = "";
            if (igrade != null) { grade = igrade.ToString(); }

            // Joins the employee's record valid on the first of the month to the tax-status
            // reference table by code and keeps the first description found, which is shown as
            // marital status.
            string marStatus = (from x in (from x in ent.hr_md_emp_md0003
                                           from y in ent.base_cust_ref_tax_status
                                           where x.landscape == _landscape && x.emp_id == empid
                                           && string.Compare(x.start_date, datePSlip) <= 0
                                           && string.Compare(x.end_date, datePSlip) >= 0
                                           && y.code == x.tax_status
                                           select new { x, y })
                                select x.y.description).FirstOrDefault();
            if (marStatus != null) { marStatus = marStatus.ToString(); }
            var q = from x in ent.hr_cu0300
                    where (x.landscape == _landscape && x.wage_group == "I")
                    && string.Compare(x.start_date, datePSlip) <= 0 &&
                    string.Compare(x.end_date, datePSlip) >= 0
                    select new { code = x.code, name = x.description };
            var q2 = from x in ent.hr_cu0300
                     where (x.landscape == _landscape && x.wage_group == "D")
                    && string.Compare(x.start_date, datePSlip) <= 0 &&
                     string.Compare(x.end_date, datePSlip) >= 0
                     select new { code = x.code, name = x.description };
            // Keeps only payroll rows whose run period equals their pay period and matches the
            // requested month and year, so rows run in this month for other periods are left out.
            var dataPayroll = from x in ent.hr_tr0301_new
                               where x.landscape == _landscape &&
                               x.employee_id == empid
                               && x.run_period_month == monthParam && x.run_period_year == yearParam
                               && x.run_period_month == x.pay_period_month && x.run_period_year == x.pay_period_year
                               select x;


            // Retro rows use the same period filter; their amounts are added to the matching wage
            // type's current amount in the loops below.
            var dataPayroll_retro = from x in ent.hr_tr0301_retro_new
                                    where x.landscape == _landscape &&
                                x.employee_id == empid
                                && x.run_period_month == monthParam && x.run_period_year == yearParam
                                && x.run_period_month == x.pay_period_month && x.run_period_year == x.pay_period_year
                                select x;
            // When the ENCRYPTPAYROLL parameter is 1, stored amounts are passed through
            // SQLUtil.SDE before being converted to decimal; this flag governs the retro amounts.
            string encrytMethod = "0";
            if (GetPayrollParam(datePSlip, datePSlip, "ENCRYPTPAYROLL") == "1")
            {
                encrytMethod = "1";
            }
            else { encrytMethod = "0"; }
            // Yields one line per payroll row whose wage type matches an income code, so a wage
            // type with two payroll rows prints twice and its amounts are counted twice.
            var ssml_IN = from x in q
                          from y in dataPayroll
                          where y.wage_type.CompareTo(x.code) == 0
                          select new { wtName = x.name, amount = y.amount, wt = y.wage_type };

            var qq = from x in q2
                     from y in dataPayroll
                     where y.wage_type.CompareTo(x.code) == 0
                     select new { wtName = x.name, amount = y.amount, wt = y.wage_type };

            #endregion
            #region
            int i_IN = ssml_IN.Count();
            int j_IN = qq.Count();

            string headerHtml = "<h2 align=\"center\">PaySlip @monthName  @yearParam</h2><p><hr></hr></p>"
                      + "<table border=\"0\" width=\"800\" cellpadding=\"3\" cellspacing=\"3\">"
                      + "<tr>"
                      + "<td width = \"20%\" >Employee Name  :</td>"
                      + "\t<td width = \"30%\">@empName</td>"
                      + "<td width = \"20%\">Organization Unit  :</td>"
                      + "<td width = \"30%\">@orgUnit</td>"
                      + "\t</tr>"
                      + "<tr>"
                      + "<td>Employee ID:</td>"
                      + "<td>@empid</td>"
                      + "<td>Position:</td>"
                      + "\t<td>@position</td>"
                      + "</tr>"
                      + "<tr>"
                      + "\t<td>Period</td>"
                      + "<td>@monthName @yearParam</td>"
                      + "\t<td>Grade:</td>"
                      + "\t<td>@grade</td>"
                      + "</tr> "
                      + "<tr><td>Branch         :</td> <td>@branch</td>"
                      + "\t<td>Marital Status :</td><td>@marStatus</td></tr></table>";

            headerHtml = headerHtml.Replace("@monthName", monthName);
            headerHtml = headerHtml.Replace("@yearParam", yearParam);
            headerHtml = headerHtml.Replace("@empName", empName);
            headerHtml = headerHtml.Replace("@orgUnit", orgUnit);
            headerHtml = headerHtml.Replace("@empid", empid);
            headerHtml = headerHtml.Replace("@position", position);
            headerHtml = headerHtml.Replace("@branch", branch);
            headerHtml = headerHtml.Replace("@marStatus", marStatus);
            headerHtml = headerHtml.Replace("@grade", grade);

            string headerIncomeTable = "<table width=\"600\" border =\"0\">@Income</table>";

            string bodyIncomeTable = "";
            decimal totalIN_wt = Convert.ToDecimal("0.0");
            decimal incomeGross = Convert.ToDecimal("0.0");
            decimal totalRow_wt = Convert.ToDecimal("0.0");
            // For each income line, adds the first retro row of the same wage type, if any, to the
            // current amount and accumulates the total; the queries run against the database as
            // the loop enumerates them.
            foreach (var item in ssml_IN)
            {
                var wt_retroActive = Convert.ToDecimal("0");
                if (dataPayroll_retro.Count() > 0)
                {
                    var item_retro = dataPayroll_retro.Where(x => x.wage_type == item.wt).FirstOrDefault();
                    if (item_retro != null)
                    {
                        if (encrytMethod == "1")
                        {
                            wt_retroActive = Convert.ToDecimal(SQLUtil.SDE(item_retro.amount, "<payroll-encryption-key>"));
                        }
                        else
                        {
                            wt_retroActive = Convert.ToDecimal(item_retro.amount.ToString());
                        }
                    }
                }
                decimal totalAmnt_wt = Convert.ToDecimal("0.00");
                string amnt="";
                // The current amount is decoded or not by querying the same parameter again, with
                // the same date arguments used for encrytMethod.
                if (GetPayrollParam(datePSlip, datePSlip, "ENCRYPTPAYROLL") == "1")
                {
                    amnt = SQLUtil.SDE(item.amount, "<payroll-encryption-key>");
                    totalAmnt_wt = Convert.ToDecimal(amnt) + wt_retroActive;
                }
                else
                {
                    amnt = item.amount.ToString();
                    totalAmnt_wt = Convert.ToDecimal(item.amount.ToString()) + wt_retroActive;
                }
                totalRow_wt = Math.Round(totalAmnt_wt, 2);
                // The format 0,0 groups thousands with the culture's separator and shows no
                // decimals, rounding the value, so 1234567.6 prints as 1,234,568 and 5 prints as
                // 05.
                bodyIncomeTable = bodyIncomeTable + "<tr><td>" + item.wtName + "</td> <td align=\"right\">" + string.Format("{0:0,0}", totalAmnt_wt) + "</td></tr>";
                totalIN_wt = totalIN_wt + totalAmnt_wt;
            }
            totalRow_wt = Math.Round(totalIN_wt, 2);
            // The total row uses the unrounded running sum, so it can differ by a unit from the
            // sum of the printed row values.
            bodyIncomeTable = bodyIncomeTable + "<tr><td width=\"60%\"><strong> Total Pemasukan</strong></td><td align=\"right\"> <strong>"
                + string.Format("{0:0,0}", totalIN_wt) + "</strong></td></tr>";
            headerIncomeTable = headerIncomeTable.Replace("@Income", bodyIncomeTable);

            string headerDeducTable = "<table width=\"600\" border =\"0\">@Deduc</table>";
            string bodyDeducTable = "";
            decimal totalDeduc_wt = Convert.ToDecimal("0.00");
            // Mirrors the income loop for deduction wage types, with the same retro addition and
            // the same decoding rule.
            foreach (var item in qq)
            {
                var wt_retroActive = Convert.ToDecimal("0");
                if (dataPayroll_retro.Count() > 0)
                {
                    var item_retro = dataPayroll_retro.Where(x => x.wage_type == item.wt).FirstOrDefault();
                    if (item_retro != null)
                    {
                        if (encrytMethod == "1")
                        {
                            wt_retroActive = Convert.ToDecimal(SQLUtil.SDE(item_retro.amount, "<payroll-encryption-key>"));
                        }
                        else
                        {
                            wt_retroActive = Convert.ToDecimal(item_retro.amount.ToString());
                        }
                    }
                }
                decimal totalAmnt_wt = Convert.ToDecimal("0.00");
                string amnt = "";
                if (GetPayrollParam(datePSlip, datePSlip, "ENCRYPTPAYROLL") == "1")
                {
                    amnt = SQLUtil.SDE(item.amount, "<payroll-encryption-key>");
                    totalAmnt_wt = Convert.ToDecimal(amnt) + wt_retroActive;
                }
                else
                {
                    amnt = item.amount.ToString();
                    totalAmnt_wt = Convert.ToDecimal(item.amount.ToString()) + wt_retroActive;
                }
                totalRow_wt = Math.Round(totalAmnt_wt, 2);
                bodyDeducTable = bodyDeducTable + "<tr><td width=\"60%\">" + item.wtName + "</td> <td align=\"right\">" + string.Format("{0:0,0}", totalAmnt_wt) + "</td></tr>";

                totalDeduc_wt = totalDeduc_wt + totalAmnt_wt;
            }
            totalRow_wt = Math.Round(totalDeduc_wt, 2);
            // The deduction total row is placed after the deduction lines, matching the layout of
            // the income table.
            bodyDeducTable = bodyDeducTable + "<tr><td><strong> Total Potongan </strong></td ><td align=\"right\"><strong>"
                        + string.Format("{0:0,0}", totalDeduc_wt) + "</strong></td></tr>";
            headerDeducTable = headerDeducTable.Replace("@Deduc", bodyDeducTable);

            // Net pay is the unrounded income total minus the unrounded deduction total; for
            // example 10,000,000 income and 1,250,000 deductions print 8,750,000.
            incomeGross = totalIN_wt - totalDeduc_wt;
            totalRow_wt = Math.Round(incomeGross, 2);
            // Nests the income and deduction tables in one outer table and appends the net pay row
            // beneath them.
            var payslips = "<table width=\"600\" border =\"0\"> <tr><td colspan=\"2\">" + headerIncomeTable + "</td></tr> <tr><td colspan=\"2\">" + headerDeducTable + "</td></tr> "
                                                   + "<tr><td width=\"60%\"><strong> Yang di Terima</strong> </td><td align=\"right\" ><strong>"
                                                   + string.Format("{0:0,0}", incomeGross) + "</strong></td></tr></table>";
            #endregion
            string body = "";
            body = body + headerHtml + "<p></p>" + payslips;


            // MailAddress throws on a malformed address; since this is outside the try, a bad
            // sender or recipient reaches the caller instead of the result.
            System.Net.Mail.MailAddress fromEmail = new System.Net.Mail.MailAddress(emailFrom);
            newMsg.From = fromEmail;

            System.Net.Mail.MailAddress to = new System.Net.Mail.MailAddress(emailAddress);
            newMsg.To.Add(to);
            // The subject repeats the localised month name and the year with two spaces between
            // them.
            newMsg.Subject = "Pay Slip Periode " + monthName + "  " + yearParam;
            newMsg.Body = body;
            // Marks the body as HTML so the tables render instead of showing as markup.
            newMsg.IsBodyHtml = true;
            try
            {
                // By default the port 587 client with EnableSsl uses STARTTLS; it authenticates as emailFrom.
                // The client and message are disposed when the method returns.
                sc.Send(newMsg);
                res.success = true;
            }
            catch (System.Exception exc)
            {
                res.message.type = "E";
                // Reports the deepest message available through at most two levels of
                // InnerException, which usually holds the SMTP or socket cause rather than the
                // generic send failure text.
                res.message.text = exc.InnerException == null ? exc.Message : exc.InnerException.InnerException == null ? exc.InnerException.Message : exc.InnerException.InnerException.Message;
                res.success = false;
            }
            return res;
        }
        
    }
}
