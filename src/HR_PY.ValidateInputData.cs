/*
 * Checks a proposed employee master-data change against the latest stored row that starts on or
 * before the new start date, and reports a confirmation warning through the ref MessageResult when
 * pay grade or amount moves too far. Records of type empmd0003 are checked for grade changes.
 * Records of type empmd0004 and empmd0005 are checked for wage amounts that at least double. Only
 * Create and Modify modes are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Data;
using System.Data.Entity.Core.Objects;

using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using ZentaRaEF = SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities;

using commonLib = SoldeVex.ZentaRa.Product.HR.SysData.SystUtility;
using sqlLib = SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil.SQLUtil;

using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.Core.DataAccess;

using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.Core.DataComponent;

using log4net;
using System.Data.Entity.Core.Objects.DataClasses;


namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        public static void ValidateInputData(
           string md_type,
           commonLib.InfotypeMode infoTypeMode,
           Dictionary<string, object> keys,
           Dictionary<string, object> data,
           ref MessageResult message
           )
        {
            using var mdEntities = new ZentaRaEF();
            // The result defaults to "S"; only a triggered rule changes it to "W" with action "1",
            // so callers see "S" whenever no rule fires or the mode is neither Create nor Modify.
            message.type = "S";

            if (infoTypeMode == commonLib.InfotypeMode.Create)
            {
                // In Create mode the caller's keys are replaced by keys taken from the data, so
                // the passed-in keys are ignored for new records.
                keys = commonLib.ExtractKeyFromDataMType(md_type, data);
            }

            // The Dictionary indexer throws if a key is absent; a present key holding null becomes
            // an empty string.
            string landscape = keys["landscape"] == null ? "" : keys["landscape"].ToString();
            string emp_id = keys["emp_id"] == null ? "" : keys["emp_id"].ToString();
            string start_date = keys["start_date"] == null ? "" : keys["start_date"].ToString();
            string end_date = keys["end_date"] == null ? "" : keys["end_date"].ToString();

            // Fetched before the mode check, so it runs for every mode.
            var encStat = GetPayrollParamStat(landscape, start_date, end_date, "ENCRYPTPAYROLL");

            if (infoTypeMode == commonLib.InfotypeMode.Create || infoTypeMode == commonLib.InfotypeMode.Modify)
            {
                // Industry comes from the first company-code row for the landscape, or null if
                // none exists; null counts as not excluded below.
                string industry = mdEntities.base_cust_ref_companycode.Where(x => x.landscape == landscape).Select(x => x.description).FirstOrDefault();

                if (md_type == "empmd0003")
                {
                    // Rows are newest first, so the first match in a later filter is the closest
                    // earlier period.
                    var emps = mdEntities.hr_md_emp_md0003.Where(x => x.landscape == landscape && x.emp_id == emp_id).OrderByDescending(x => x.start_date);

                    if (industry != "Example Bank Industry") // apply only for non excluded industry
                    {
                        // Throws if pay_grade is null or not an integer; the stored grade is
                        // parsed the same way.
                        int opt_pay_grade = int.Parse(data["pay_grade"].ToString());
                        // Dates are compared as strings, which follows date order only for formats
                        // that sort lexically, such as yyyy-MM-dd.
                        var currentrow = emps.Where(x => x.start_date.CompareTo(start_date) <= 0).FirstOrDefault();

                        if (currentrow != null)
                        {
                            int md_pay_grade = int.Parse(currentrow.pay_grade);

                            // Example: stored grade 3 and new grade 2 gives a warning and returns
                            // at once, so the raise check is skipped.
                            if (md_pay_grade > opt_pay_grade) // grade lowered
                            {
                                message.type = "W";
                                message.action = "1";
                                message.text = "The Grade specified in the specified Time Period is less than The Grade Period Before.\nAre you sure to save changes to the Server?";
                                return;
                            }
                            // Example: stored grade 3 and new grade 5 gives 5 - 3 = 2, which is
                            // more than 1, so a warning is set; a raise from 3 to 4 passes.
                            if ((opt_pay_grade - md_pay_grade) > 1) // more than 1 level raised
                            {
                                message.type = "W";
                                message.action = "1";
                                message.text = "The Grade specified in the specified Time Period is raised up more than 1 level from The Grade Period Before.\nAre you sure to save changes to the Server?";
                            }
                        }
                    }

                }
                else if (md_type == "empmd0004")
                {

                    var md = mdEntities.hr_md_emp_md0004.Where(x => x.landscape == landscape && x.emp_id == emp_id).OrderByDescending(x => x.start_date);
                    string wage_type = keys["wage_type"] == null ? "" : keys["wage_type"].ToString();
                    // A null amount counts as 0, which can never trigger the warning.
                    decimal optAmount = data["amount"] == null ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());

                    // The newest earlier row for the same wage type is the baseline; other wage
                    // types are ignored.
                    var currentrow = md.Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type).FirstOrDefault();

                    if (currentrow != null)
                    {

                        decimal mdAmount = isEncrypted == "1" ? decimal.Parse(sqlLib.SDE(currentrow.amount, "<payroll-encryption-key>")) : decimal.Parse(currentrow.amount); //amount

                        // Example: a stored amount of 100 warns for a new amount of 200 or more,
                        // but not for 199.99.
                        if ((2 * mdAmount) <= optAmount && optAmount != 0)
                        {
                            message.type = "W";
                            message.action = "1";
                            message.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?";
                        }
                    }

                }
                else if (md_type == "empmd0005")
                {
                    var md = mdEntities.hr_md_emp_md0005.Where(x => x.landscape == landscape && x.emp_id == emp_id).OrderByDescending(x => x.start_date);
                    string wage_type = keys["wage_type"] == null ? "" : keys["wage_type"].ToString();
                    decimal optAmount = data["amount"] == null ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());


                    var currentrow = md.Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type).FirstOrDefault();
                    if (currentrow != null)
                    {

                        // When the payroll encryption parameter is "1", the stored amount is
                        // decrypted with sqlLib.SDE before parsing; otherwise it is parsed as
                        // plain text.
                        decimal mdAmount = encStat == "1" ? decimal.Parse(sqlLib.SDE(currentrow.amount, "<payroll-encryption-key>")) : decimal.Parse(currentrow.amount); //amount

                        // Same doubling rule as empmd0004: a stored amount of 0 makes any nonzero
                        // new amount warn, since 0 <= optAmount.
                        if ((2 * mdAmount) <= optAmount && optAmount != 0)
                        {
                            message.type = "W";
                            message.action = "1";
                            message.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?";
                        }
                    }
                }

            }

        }
    }
}
