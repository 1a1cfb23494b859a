/*
 * Computes one benefit wage type for a payroll period. It builds the configured wage type,
 * optionally prorates its base amount by working days, clamps the result between configured
 * limits, and sets the final rate and amount. Proration takes the hiring day counts when there is
 * a hiring, and otherwise counts days up to the start of the employee's earliest payroll-eligible
 * assignment. Each limit is either a fixed value from the benefit data or the UMP amount for the
 * employee's office, read from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SoldeVex.Core.DataAccess;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using System.Dynamic;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
	public partial class HR_PY
	{
		/// <summary>
		/// Get nilai benefit yang diprorata
		/// </summary>
		private WageType GetProrateBenefit(bool thereHiring, bool thereTermination, string startPeriod, string endPeriod,
			string startActiveAssignment, string endActiveAssignment, string WTTarget, decimal Percentage,
			decimal BaseAmount, Dictionary<string, object> DataBenefit, List<hr_md_emp_md0002> empAssignment,
			List<PersonalWorkShedule> personalWorkShedule, List<PersonalWorkShedule> personalWorkSheduleProrate
			, List<PersonalWorkShedule> personalWorkSheduleAlongYear, List<PersonalWorkShedule> personalWorkSheduleAlongYearProrate
			, List<PersonalWorkShedule> personalWorkSheduleAlongYearProrate_base
			)
		{
			using var _DB = new ZentaRaEntities();
			// The rate starts as the unprorated base amount and is replaced by the final value
			// further down.
			WageType wage = wageTypesConf.AsParallel().Where(x => x.code == WTTarget).Select(w => new WageType(w.GetCE())).FirstOrDefault();
			wage.Rate = BaseAmount;
			if (wage.Configuration.prorate1 == "Y")
			{
				// Clamps the wage window to the active assignment. Dates are compared as strings,
				// so the ordering depends on both sides sharing one fixed-width format.
				if (wage.StartDate.CompareTo(startActiveAssignment) < 0)
					wage.StartDate = startActiveAssignment;
				if (wage.EndDate.CompareTo(endActiveAssignment) > 0)
					wage.EndDate = endActiveAssignment;

				// Termination together with hiring uses the same hiring calculation. Termination
				// alone falls through to the else branch.
				if (thereHiring && thereTermination)
				{
					int dayBase = GetWorkingDayHiring(personalWorkShedule, personalWorkSheduleProrate, wage.StartDate, wage.EndDate, wage.Configuration.prorate_type);
					int dayBase_ = GetBaseProrateHiring(personalWorkShedule, personalWorkSheduleAlongYearProrate, personalWorkSheduleAlongYearProrate_base, wage.Configuration.prorate_type, wage.Configuration.prorate_method, startPeriod, endPeriod);
					// Multiplying before dividing keeps decimal precision: a rate of 3,000,000
					// with 15 worked days out of 20 base days gives 2,250,000.
					BaseAmount = wage.Rate * dayBase / dayBase_;
				}
				else if (thereHiring)
				{
					int dayBase = GetWorkingDayHiring(personalWorkShedule, personalWorkSheduleProrate, wage.StartDate, wage.EndDate, wage.Configuration.prorate_type);
					int dayBase_ = GetBaseProrateHiring(personalWorkShedule, personalWorkSheduleAlongYearProrate, personalWorkSheduleAlongYearProrate_base, wage.Configuration.prorate_type, wage.Configuration.prorate_method, startPeriod, endPeriod);
					BaseAmount = wage.Rate * dayBase / dayBase_;
				}
				else
				{
					// Pairs every assignment with every cached employee-status row and keeps only
					// pairs with the same landscape and status whose status is flagged for
					// payroll.
					var wt = empAssignment.SelectMany(
						x =>
						PayrollDataCache.Instance.base_cust_ref_emp_status,
					(x, y) => new { x, y }
					);
					wt = wt.Where(a => a.x.landscape == a.y.landscape && a.x.employee_status == a.y.emp_status && (a.y.payroll == 1));

					var firstPayrollAssignment = wt.OrderBy(a => a.x.start_date).Select(a => new { start_date = a.x.start_date, end_date = a.x.end_date }).FirstOrDefault();

					string assignmentStart = startPeriod;
					string windowEnd = endPeriod;

					string workStart = startPeriod;
					string workEnd = endPeriod;

					if (firstPayrollAssignment != null)
					{
						assignmentStart = firstPayrollAssignment.start_date;
						var assignmentStartDate = Converter.DateStrDB8ToDatetime(firstPayrollAssignment.start_date);
						// The counted window ends the day before the earliest payroll-eligible
						// assignment starts. An assignment starting on the 10th ends the window on
						// the 9th.
						windowEnd = Converter.DatetimeToDateStrDB8(assignmentStartDate.AddDays(-1));
					}

					if (workStart.CompareTo(startPeriod) < 0)
						workStart = startPeriod;
					// If no such assignment exists, windowEnd stays endPeriod and the whole period
					// counts.
					if (workEnd.CompareTo(windowEnd) > 0)
						workEnd = windowEnd;

					// Worked days in the window are divided by the base days of the whole period.
					int dayBase = GetWorkingDay(personalWorkShedule, workStart, workEnd, wage.Configuration.prorate_type);
					int dayBase_ = GetBaseProrate(personalWorkShedule, wage.Configuration.prorate_type, wage.Configuration.prorate_method, startPeriod, endPeriod);
					BaseAmount = wage.Rate * dayBase / dayBase_;
				}
			}
			// DataBenefit must hold both the max_type and min_type keys. Because the maximum is
			// applied before the minimum, a minimum above the maximum wins: an amount of 5 with
			// max 4 and min 6 ends at 6.
			string max_type = DataBenefit["max_type"].ToString();
			string min_type = DataBenefit["min_type"].ToString();

			CekAmountMinMax("max_value", max_type, DataBenefit, empAssignment, ref BaseAmount);
			CekAmountMinMax("min_value", min_type, DataBenefit, empAssignment, ref BaseAmount);

			// The period dates replace the narrowed proration window on the returned wage.
			wage.StartDate = startPeriod;
			wage.EndDate = endPeriod;

			wage.Rate = BaseAmount;
			wage.Amount = wage.Number * wage.Rate;
			return wage;
		}

		/// <summary>
		/// CType picks both the DataParam key read for FIXED and the direction: "max_value" caps
		/// the amount, and any other value raises it to the floor. A FIXED value that fails to
		/// parse leaves the limit at 0.
		/// </summary>
		private void CekAmountMinMax(string CType, string Type, Dictionary<string, object> DataParam, List<hr_md_emp_md0002> empAssignment, ref decimal BaseAmount)
		{
			if (!string.IsNullOrEmpty(Type))
			{
				decimal val = 0;
				switch (Type)
				{
					case "FIXED":
						decimal.TryParse(DataParam[CType].ToString(), out val);
						break;
					case "UMP":
						val = GetUMP(empAssignment);
						break;
				}

				if (CType == "max_value")
				{
					if (BaseAmount > val)
						BaseAmount = val;
				}
				else
				{
					if (BaseAmount < val)
						BaseAmount = val;
				}
			}
		}

		/// <summary>
		/// Takes the office of the first assignment, finds its office reference row, then the UMP
		/// row for that office's code. Returns 0 when either lookup finds nothing or the amount
		/// fails to parse.
		/// </summary>
		private decimal GetUMP(List<hr_md_emp_md0002> empAssignment)
		{
			using var _DB = new ZentaRaEntities();
			decimal ump_amount = 0;

			var EmployeeOffice = empAssignment.AsParallel().Select(x => x.employee_office).FirstOrDefault();
			var officeDB = _DB.base_cust_ref_emp_office.Where(a => a.emp_subarea.ToString() == EmployeeOffice);
			if (officeDB.Count() > 0)
			{
				var office = officeDB.FirstOrDefault();
				var ump_code = office.ump_code.ToString();
				var umpDB = _DB.base_cust_ref_ump.Where(a => a.ump_code.ToString() == ump_code);
				if (umpDB.Count() > 0)
				{
					var ump = umpDB.FirstOrDefault();
					decimal.TryParse(ump.ump_amount.ToString(), out ump_amount);
				}
			}
			return ump_amount;
		}
	}
}
