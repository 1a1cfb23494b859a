/*
 * Works out how many months an employee's pay is annualised over for the run year, the first day
 * of that span, and the month before it, returned through the three ref parameters. It finds the
 * employee's assignments up to the end of the pay month, keeps those starting in the run year, and
 * takes the start from the payroll group's retro limit or 1 January. A later-starting assignment
 * in that year pushes the start forward. The end month is December unless neither an employee-type
 * match nor a listed movement reason applies, in which case it is the month before the open
 * assignment began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        private void GetVariablePenyetahunan(ZentaRaEntities ent,
                                             PayrollDataUser payUser,
                                             string periodPay,
                                             string periodRun,
                                             ref int varPenyetahunan,
                                             ref string awalPenyetahunan,
                                             ref string monthBeforeAwalPenyetahunan)
        {
            // Ditjen bilang tanggal mulai cari tahunan adlaah bulan Januari.

            var todayDate = Converter.DatetimeToDateStrDB8(DateTime.Today);

            // Pay period strings are yyyyMM; adding "01" and stepping one month forward then one
            // day back gives the month's last day, e.g. "202402" gives 20240201 to 20240229.
            var periodPayStartDate = Converter.DateStrDB8ToDatetime(periodPay + "01");
            var periodPayEndDate   = periodPayStartDate.AddMonths(1).AddDays(-1);
            var stStartPeriodPay   = Converter.DatetimeToDateStrDB8(periodPayStartDate);
            var stEndPeriodPay     = Converter.DatetimeToDateStrDB8(periodPayEndDate);

            var periodRunStartDate = Converter.DateStrDB8ToDatetime(periodRun + "01");
            var periodRunEndDate   = periodRunStartDate.AddMonths(1).AddDays(-1);
            var stStartPeriodRun   = Converter.DatetimeToDateStrDB8(periodRunStartDate);
            var stEndPeriodRun     = Converter.DatetimeToDateStrDB8(periodRunEndDate);

            var dataAssignmentReverseAwalToPeriod = new List<hr_md_emp_md0002>();
            // Assignments of this employee that start on or before the pay month's last day,
            // newest start first; the yyyyMMdd strings compare in date order.
            dataAssignmentReverseAwalToPeriod = (from Assignment in PayrollDataCache.Instance.hr_md_emp_md0002.AsParallel()
                                                 where Assignment.landscape == _landscape
                                                       && Assignment.emp_id == payUser.EmpID
                                                       && string.Compare(Assignment.start_date, stEndPeriodPay) <= 0
                                                 orderby Assignment.start_date descending
                                                 select Assignment).ToList();

            // An assignment still open in the pay month, meaning one that ends on or after its
            // first day or has no end date; null if none.
            var dataAssignment = (from Assignment in dataAssignmentReverseAwalToPeriod.AsParallel()
                                  where string.Compare(Assignment.end_date, stStartPeriodPay) >= 0 ||
                                        string.IsNullOrWhiteSpace(Assignment.end_date)
                                  select Assignment).FirstOrDefault();

            var awalTahun = periodRun.Substring(0, 4) + "0101";

            // Narrows the list to assignments starting on or after 1 January of the run year,
            // keeping newest first.
            dataAssignmentReverseAwalToPeriod = (from Assignment in dataAssignmentReverseAwalToPeriod.AsParallel()
                                                 where string.Compare(Assignment.start_date, awalTahun) >= 0
                                                 orderby Assignment.start_date descending
                                                 select Assignment).ToList();

            // When no assignment starts on or after 1 January of the run year, the assignment
            // open in the pay month, in force since before that date, stands for the year.
            var dataAssignmentLastStartTaxOffice = dataAssignmentReverseAwalToPeriod.FirstOrDefault() ?? dataAssignment;

            // Offices for this landscape are loaded once and reused by each lookup in the loop
            // below.
            var officeList = (from office in ent.base_cust_ref_emp_office
                              where office.landscape == _landscape
                              select office).ToList();

            // At least one assignment must exist by this point, since its tax_office and
            // start_date are read without a null check.
            var taxoffice = (from office in officeList.AsParallel()
                             where office.tax_office == dataAssignmentLastStartTaxOffice.tax_office
                             select office.tax_office).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(dataAssignmentLastStartTaxOffice.tax_office))
            {
                taxoffice = dataAssignmentLastStartTaxOffice.tax_office;
            }

            // Each pass reassigns the chosen assignment, so with two or more in-year assignments
            // it ends on the last one, the earliest-starting in the year.
            for (int i = 1; i < dataAssignmentReverseAwalToPeriod.Count; i++)
            {
                var taxofficeloop = (from office in officeList.AsParallel()
                                     where office.tax_office == dataAssignmentReverseAwalToPeriod.ElementAt(i).tax_office
                                     select office.tax_office).FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(dataAssignmentReverseAwalToPeriod.ElementAt(i).tax_office))
                {
                    taxofficeloop = dataAssignmentReverseAwalToPeriod.ElementAt(i).tax_office;
                }

                dataAssignmentLastStartTaxOffice = dataAssignmentReverseAwalToPeriod.ElementAt(i);
            }

            awalPenyetahunan = (from PayGroupMaint in ent.hr_tr_payroll_group_maintenance
                                where PayGroupMaint.landscape == _landscape
                                      && PayGroupMaint.payroll_group == payUser.PayGroup
                                select PayGroupMaint.retro_limitation).FirstOrDefault();

            // The retro limit is read as yyyyMM and given day 01, e.g. "202304" becomes 20230401;
            // a missing limit falls back to 1 January of the run year.
            awalPenyetahunan = awalPenyetahunan == null ? awalTahun : awalPenyetahunan + "01";

            var currentAssignment = (from Assignment in dataAssignmentReverseAwalToPeriod.AsParallel()
                                     where Assignment.start_date.CompareTo(awalTahun) >= 0
                                     select Assignment).FirstOrDefault() ?? dataAssignment;

            string endMonth = "12";
            bool   isSet    = false;
            bool   isF      = false;

            if (currentAssignment != null)
            {
                // A matching employee type with an empty default flag or one equal to the
                // configured inside/outside value forces a full twelve-month count.
                var dataEmpType = empType.Where(o => (o.emp_type == currentAssignment.employee_type)
                                                            && (string.IsNullOrWhiteSpace(o.default_flag)
                                                             || o.default_flag.ToUpper().Equals(MenuConfigurationCache.Instance.stInsideOutside))).FirstOrDefault();

                if (dataEmpType != null)
                {
                    isSet = true;
                    isF   = true;
                }
            }

            if (dataAssignment != null)
            {
                // A start movement reason listed under "A15_MOV" keeps the end month at December
                // without forcing twelve.
                var dataMovReason = movementReason.Where(o => (o.time_mgt_pay_elem == "A15_MOV")
                                                            && (o.mov_reason == dataAssignment.start_mov_reason)).FirstOrDefault();

                if (dataMovReason != null)
                    isSet = true;
            }

            if (!isSet)
            {
                if (dataAssignment != null)
                {
                    // Month of the day before the open assignment began, e.g. a start of 20240601
                    // gives 20240531 and "05"; a 1 January start gives "12".
                    endMonth = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(dataAssignment.start_date).AddDays(-1)).Substring(4, 2);
                }
            }

            // Months counted inclusively from the start month to the end month, e.g. start
            // 20240101 and end "05" give 1 + 5 - 1 = 5.
            varPenyetahunan = isF ? 12 : ((1 + int.Parse(endMonth) - int.Parse(awalPenyetahunan.Substring(4, 2))));
            // An earliest in-year assignment starting after the computed start moves the start to
            // the first of its month, e.g. 20240315 with end "12" gives 10 months from 20240301.
            if (dataAssignmentLastStartTaxOffice.start_date.CompareTo(awalPenyetahunan) > 0)
            {
                varPenyetahunan = isF ? 12 : ((1 + int.Parse(endMonth) - int.Parse(dataAssignmentLastStartTaxOffice.start_date.Substring(4, 2))));
                awalPenyetahunan = dataAssignmentLastStartTaxOffice.start_date.Substring(0, 6) + "01";
            }

            // Two-digit month before the start, so a January start yields "12".
            monthBeforeAwalPenyetahunan = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(awalPenyetahunan).AddMonths(-1)).Substring(4, 2);
        }
    }
}
