using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using SoldeVex.ZentaRa.Product.Core.DataComponent;
using System.Xml.Serialization;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using System.Data;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    #region Payroll Engine
    public partial class HR_PY
    {
        /// <summary>
        /// Looping from WT Master
        /// WT Master data's being comparing to Payroll Personal Direct Constant that contain range of Starting in Ending of Employee's Constant Valuation (limitation to 50 units) in various WT
        /// </summary>
        /// <param name="stDate">The employee's cutting off payroll starting</param>
        /// <param name="eDate">The employee's cutting off payroll ending</param>
        /// <param name="wtData">Wage Type record calculated from WT Master in this payroll</param>
        public void BacaTarifWageTypeI1(string stDate, string eDate, ref List<WageType> wtData, ref PayrollLog log)
        {
            List<WageType> wt = new List<WageType>();
            string logMsg;
            var wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);
            string tglPayroll = stDate.Substring(0, 6) + pyDate;

            // Each I1 wage type is paired with every personal constant row of the same code whose
            // validity overlaps the wage type period: the row covers the start, covers the end, or
            // lies inside it. Dates are compared as strings, so both sides must use the same
            // fixed-width format such as yyyyMMdd for text order to match date order. One result
            // is made per matching row, so two overlapping rows for one code give two results.
            wt = payConstValConf.AsParallel().SelectMany(x => wtDataNew, (x, y) => new { x, y })
                .Where(a => ((a.x.start_date.CompareTo(a.y.StartDate) <= 0 && a.x.end_date.CompareTo(a.y.StartDate) >= 0 || (a.x.start_date.CompareTo(a.y.EndDate) <= 0 && a.x.end_date.CompareTo(a.y.EndDate) >= 0 || (a.x.start_date.CompareTo(a.y.StartDate) >= 0 && a.x.end_date.CompareTo(a.y.EndDate) <= 0)))) //payroll date is within WT
                    && a.x.wage_type == a.y.Code&&a.y.Configuration.valuation=="I1")                //wage type code
                .Select(a => new WageType { StartDate = (a.x.start_date.CompareTo(a.y.StartDate) <= 0 ? a.y.StartDate : a.x.start_date),
                    EndDate = (a.x.end_date.CompareTo(a.y.EndDate) <= 0 ? a.x.end_date : a.y.EndDate), 
                    Code = a.x.wage_type, Description = a.y.Description, Flag = a.y.Flag, Number = a.y.Number, 
                    Rate = ( (a.y.Configuration.overwrite == "Y") ? a.y.Rate : a.x.amount),
                    Configuration = a.y.Configuration
                    
                }).ToList();

            if (wt.Count == 0)
            {
                // A warning is logged when I1 wage types exist but none of them matched. If
                // nothing at all was matched, the I1 entries stay in the list unchanged.
                if (wtDataNew.Where(x => x.Configuration.valuation == "I1").Count() != 0)
                {
                    log.children.Add(CreateLog("WT Constant Valuation for some wage types specified does not exist", "icon-report_link"));
                }

            }
            else
            {
                // Only the I1 codes that matched are replaced. An I1 wage type with no valid row
                // stays unchanged, and the warning is logged for it.
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I1" && wt.Any(w => w.Code == x.Code));
                if (wtDataNew.Any(x => x.Configuration.valuation == "I1"))
                    log.children.Add(CreateLog("WT Constant Valuation for some wage types specified does not exist", "icon-report_link"));
                foreach (WageType item in wt)
                {
                    // Amount is Number times Rate. For example, 2 units at 1500 gives 3000, which
                    // is then rounded to 0 decimals with mode "D" before it is stored and logged.
                    item.Amount = (item.Number * item.Rate);
                    item.Amount = SolreraRound(item.Amount, 0, "D");
                    wtDataNew.Add(item);
                    logMsg = LogFromWageType(item);
                    log.children.Add(CreateLog(logMsg, "icon-report_link"));
                }

                BindWTToLogTree(ref log, wt);
            }

            // The caller's list is emptied and refilled rather than replaced, so every holder of
            // that same list instance sees the new content.
            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }
        /// <summary>
        /// This has the same matching and clipping as the I1 method, but it takes the constant rows
        /// as an argument and does no rounding and no logging. Amounts here can therefore keep
        /// decimals that the instance method would round.
        /// </summary>
        public static void BacaTarifWageTypeI1_Ext(string landscape, List<hr_cu0303> payConstValConf, ref List<WageType> wtData )
        {
            List<WageType> wt = new List<WageType>();
            var wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            //Personal Direct Constant Valuation
            wt = payConstValConf.SelectMany(x => wtDataNew, (x, y) => new { x, y })
                .Where(a => ((a.x.start_date.CompareTo(a.y.StartDate) <= 0 && a.x.end_date.CompareTo(a.y.StartDate) >= 0 || (a.x.start_date.CompareTo(a.y.EndDate) <= 0 && a.x.end_date.CompareTo(a.y.EndDate) >= 0 || (a.x.start_date.CompareTo(a.y.StartDate) >= 0 && a.x.end_date.CompareTo(a.y.EndDate) <= 0)))) //payroll date is within WT
                    && a.x.wage_type == a.y.Code && a.y.Configuration.valuation == "I1")                //wage type code
                .Select(a => new WageType
                {
                    StartDate = (a.x.start_date.CompareTo(a.y.StartDate) <= 0 ? a.y.StartDate : a.x.start_date),
                    EndDate = (a.x.end_date.CompareTo(a.y.EndDate) <= 0 ? a.x.end_date : a.y.EndDate),
                    Code = a.x.wage_type, Description = a.y.Description, Flag = a.y.Flag, Number = a.y.Number,
                    Rate = ((a.y.Configuration.overwrite == "Y") ? a.y.Rate : a.x.amount),
                    Configuration = a.y.Configuration

                }).ToList();

            if (wt.Count == 0)
            {
            }
            else
            {
                // As in the I1 method, only the I1 codes that matched are replaced.
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I1" && wt.Any(w => w.Code == x.Code));
                foreach (WageType item in wt)
                {
                    item.Amount = (item.Number * item.Rate);
                    wtDataNew.Add(item);
                }


            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);

        }

        /// <summary>
        /// Looping from Pay Scale of Payroll Area Configuration 
        /// Pay Scale Data's being comparing to Personal Direct Constant Valuation to gain up a Constant that contain range of Starting in Ending of Employee's Constant Valuation (limitation to 10 units) in various WT
        /// </summary>
        /// <param name="stDate">The employee's cutting off payroll starting</param>
        /// <param name="eDate">The employee's cutting off payroll ending</param>
        /// <param name="wtData">Wage Type record calculated from WT Master in this payroll</param>
        public void BacaTarifWageTypeI2(string stDate, string eDate, List<hr_md_emp_md0003> payBasic, ref List<WageType> wtData, ref PayrollLog log)
        {
            List<WageType> wt = new List<WageType>();
            string logMsg;
            var wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);
            string tglPayroll = stDate.Substring(0, 6) + pyDate;

            // This is a three-way cross product of pay-scale rows, the employee's basic pay
            // records and the current wage types. A pay-scale row matches when each of area,
            // class, grade and type equals the employee value or is "*". The type field is
            // compared to pay_industry. One result is made for every pay-scale row and basic
            // record combination that matches, so several basic records or overlapping rows yield
            // several entries for one code.
            wt = payScaleConstValConf.AsParallel().SelectMany(x => payBasic, (x, y) => new { x, y }).SelectMany(z => wtDataNew, (z, y) => new { z, y })
                .Where(a => a.z.x.wage_type == a.y.Code
                    && (a.z.x.pay_area == a.z.y.pay_area || a.z.x.pay_area == "*") && (a.z.x.pay_class == a.z.y.pay_class || a.z.x.pay_class == "*")
                    && (a.z.x.pay_grade == a.z.y.pay_grade || a.z.x.pay_grade == "*") && (a.z.x.pay_type == a.z.y.pay_industry || a.z.x.pay_type == "*")
                    && ((a.z.x.start_date.CompareTo(a.y.StartDate) <= 0 && a.z.x.end_date.CompareTo(a.y.StartDate) >= 0) || (a.z.x.start_date.CompareTo(a.y.EndDate) <= 0 && a.z.x.end_date.CompareTo(a.y.EndDate) >= 0) || (a.z.x.start_date.CompareTo(a.y.StartDate) >= 0 && a.z.x.end_date.CompareTo(a.y.EndDate) <= 0))
                    && a.y.Configuration.valuation == "I2")
                .Select(a => new WageType { StartDate = (a.z.x.start_date.CompareTo(a.y.StartDate) <= 0 ? a.y.StartDate : a.z.x.start_date),
                    EndDate = (a.z.x.end_date.CompareTo(a.y.EndDate) <= 0 ? a.z.x.end_date : a.y.EndDate), Code = a.z.x.wage_type, Description = a.y.Description, Flag = a.y.Flag, Number = a.y.Number, 
                    Rate = ( (a.y.Configuration.overwrite == "Y")? a.y.Rate:a.z.x.amount),
                    Configuration = a.y.Configuration
                }).ToList();

            if (wt.Count == 0)
            {
                if (wtDataNew.Where(x => x.Configuration.valuation == "I2").Count() != 0)
                {
                    log.children.Add(CreateLog("WT Pay Scale Constant Valuation for some wage types specified does not exist", "icon-report_link"));
                }

            }
            else
            {
                // Only the I2 codes that matched are replaced. An I2 wage type that found no
                // pay-scale row stays unchanged, and the warning is logged for it.
                wtDataNew.RemoveAll(z => z.Configuration.valuation == "I2" && wt.Any(w => w.Code == z.Code));
                if (wtDataNew.Any(z => z.Configuration.valuation == "I2"))
                    log.children.Add(CreateLog("WT Pay Scale Constant Valuation for some wage types specified does not exist", "icon-report_link"));
                foreach (WageType item in wt)
                {
                    item.Amount = (item.Number * item.Rate);
                    item.Amount = SolreraRound(item.Amount, 0, "D");
                    wtDataNew.Add(item);

                    logMsg = LogFromWageType(item);
                    log.children.Add(CreateLog(logMsg, "icon-report_link"));
                }

                BindWTToLogTree(ref log, wt);
            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }

        public static void BacaTarifWageTypeI2_Ext(string landscape, List<hr_cu0304> payScaleConstValConf, List<hr_md_emp_md0003> payBasic, ref List<WageType> wtData)
        {
            List<WageType> wt = new List<WageType>();
            var wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            // This is the same as the I2 method without rounding or logging.
            wt = payScaleConstValConf.SelectMany(x => payBasic, (x, y) => new { x, y }).SelectMany(z => wtDataNew, (z, y) => new { z, y })
                .Where(a => a.z.x.wage_type == a.y.Code
                    && (a.z.x.pay_area == a.z.y.pay_area || a.z.x.pay_area == "*") && (a.z.x.pay_class == a.z.y.pay_class || a.z.x.pay_class == "*")
                    && (a.z.x.pay_grade == a.z.y.pay_grade || a.z.x.pay_grade == "*") && (a.z.x.pay_type == a.z.y.pay_industry || a.z.x.pay_type == "*")
                    && ((a.z.x.start_date.CompareTo(a.y.StartDate) <= 0 && a.z.x.end_date.CompareTo(a.y.StartDate) >= 0) || (a.z.x.start_date.CompareTo(a.y.EndDate) <= 0 && a.z.x.end_date.CompareTo(a.y.EndDate) >= 0) || (a.z.x.start_date.CompareTo(a.y.StartDate) >= 0 && a.z.x.end_date.CompareTo(a.y.EndDate) <= 0))
                    && a.y.Configuration.valuation == "I2")
                .Select(a => new WageType
                {
                    StartDate = (a.z.x.start_date.CompareTo(a.y.StartDate) <= 0 ? a.y.StartDate : a.z.x.start_date),
                    EndDate = (a.z.x.end_date.CompareTo(a.y.EndDate) <= 0 ? a.z.x.end_date : a.y.EndDate),
                    Code = a.z.x.wage_type, Description = a.y.Description, Flag = a.y.Flag, Number = a.y.Number,
                    Rate = ((a.y.Configuration.overwrite == "Y") ? a.y.Rate : a.z.x.amount),
                    Configuration = a.y.Configuration
                }).ToList();

            if (wt.Count == 0)
            {
            }
            else
            {
                wtDataNew.RemoveAll(z => z.Configuration.valuation == "I2" && wt.Any(w => w.Code == z.Code));
                foreach (WageType item in wt)
                {
                    item.Amount = (item.Number * item.Rate);
                    wtDataNew.Add(item);
                }

                
            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }


        /// <summary>
        /// Looping from WT Master
        /// WT Master data's being comparing to Personal Indirect Constant Valuation where relation between Constant in percentage
        /// </summary>
        /// <param name="wtData">Wage Type record calculated from WT Master in this payroll</param>

        public void BacaTarifWageTypeI3(List<WageType> cumulationWT, ref List<WageType> wtData, ref PayrollLog log)
        {
            List<WageType> wt = new List<WageType>();
            string logMsg;
            var wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            // An I3 wage type takes its rate as a percentage of the already computed Amount of the
            // wage type named in its base. So cumulationWT must hold final amounts before this
            // runs. For example, a base Amount of 5000000 with persen 10 gives Rate 500000, and
            // with Number 1 the Amount is 500000. With overwrite "Y" the percentage is applied to
            // the wage type's own Rate instead of the base amount.
            wt = cumulationWT.SelectMany(x => wtDataNew, (x, y) => new { x, y }).Where(a 
                => a.x.Code == a.y.Configuration.@base && a.y.Configuration.valuation == "I3")
                .Select(a => new WageType { StartDate = a.y.StartDate, EndDate = a.y.EndDate, Code = a.y.Code, Description = a.y.Description, 
                    Flag = a.y.Flag, Number = a.y.Number, 
                    Rate = ((a.y.Configuration.overwrite == "Y")? a.y.Rate * a.y.Configuration.persen / 100:a.x.Amount * a.y.Configuration.persen / 100),
                    Configuration = a.y.Configuration
                }).ToList();

            if (wt.Count == 0)
            {
                if (wtDataNew.Where(x => x.Configuration.valuation == "I3").Count() != 0)
                {
                    log.children.Add(CreateLog("WT Personal Indirect Valuation for some wage types does not exist", "icon-report_link"));
                }

            }
            else
            {
                // As with I1 and I2, only codes that produced a result are replaced. I3 entries
                // without a matching base stay as they were.
                foreach (WageType item in wt)
                {
                    item.Amount = (item.Number * item.Rate);
                    item.Amount = SolreraRound(item.Amount, 0, "D");

                    // Removal is by code, so if the base code appears more than once in
                    // cumulationWT, each result replaces the previous one and only the last stays.
                    wtDataNew.RemoveAll(x => x.Code == item.Code); // Yang bisa dihapus adalah code WT yang sama
                    wtDataNew.Add(item);

                    logMsg = LogFromWageType(item);
                    log.children.Add(CreateLog(logMsg, "icon-report_link"));
                }

                BindWTToLogTree(ref log, wt);
            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }
        /// <summary>
        /// The same I3 rate rule applies, without rounding or logging.
        /// </summary>
        public static void BacaTarifWageTypeI3_Ext(List<WageType> cumulationWT, ref List<WageType> wtData)
        {
            List<WageType> wt = new List<WageType>();
            var wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            wt = cumulationWT.SelectMany(x => wtDataNew, (x, y) => new { x, y }).Where(a
                => a.x.Code == a.y.Configuration.@base && a.y.Configuration.valuation == "I3")
                .Select(a => new WageType
                {
                    StartDate = a.y.StartDate,
                    EndDate = a.y.EndDate,
                    Code = a.y.Code,
                    Description = a.y.Description,
                    Flag = a.y.Flag,
                    Number = a.y.Number,
                    Rate = ((a.y.Configuration.overwrite == "Y") ? a.y.Rate * a.y.Configuration.persen / 100 : a.x.Amount * a.y.Configuration.persen / 100),
                    Configuration = a.y.Configuration
                }).ToList();

            if (wt.Count == 0)
            {
            }
            else
            {
                // Only the I3 codes that produced a result are removed before adding results, so
                // unmatched I3 wage types stay. Duplicate base codes leave several entries for one
                // code, unlike the instance method.
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I3" && wt.Any(w => w.Code == x.Code));
                foreach (WageType item in wt)
                {
                    item.Amount = (item.Number * item.Rate);
                    wtDataNew.Add(item);
                }


            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }


        /// <summary>
        /// Set a value in Direct Constant Custom Valuation for employee
        /// </summary>
        /// <param name="payParam">code Payroll Parameter</param>
        /// <param name="value">The value for Payroll</param>
        public void SetPayrollParamDirect(string payParam, string value)
        {
            using (ZentaRaEntities hrDataContext = new ZentaRaEntities())
            {
                // The lookup is by parameter code only, ignoring landscape and validity dates. If
                // several rows share the code, only the first one returned is updated.
                hr_cu0307 item = hrDataContext.hr_cu0307.Where(x => x.pay_param == payParam).FirstOrDefault();

                if (item != null)
                {
                    item.value = value;
                    hrDataContext.SaveChanges();
                }
                else
                {
                    // A missing parameter is created for landscape "100" with a validity from
                    // 20000101 to 99991231, so it applies to any payroll date.
                    item = new hr_cu0307();
                    item.landscape = "100";
                    item.pay_param = payParam;
                    item.value = value;
                    item.start_date = "20000101";
                    item.end_date = "99991231";
                    hrDataContext.hr_cu0307.AddObject(item);
                    hrDataContext.SaveChanges();
                }
            }
        }
    }
    #endregion
}
