/*
 * Turns one employee's overtime entries into summed wage-type quantities for a pay period. Entries
 * are merged per start date into one record holding an "A" range (used as before-shift) and a "B"
 * range (used as after-shift). That dictionary is also stored in the shared variablePayroll
 * collection. Each merged day is matched against overtime brackets with the same wstype and
 * daytype, joined to wage-type configuration by code. The amounts from GetTotalJam are split
 * across those brackets by their minimum and maximum, and the resulting entries are grouped by
 * wage-type code with their Number summed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Core = SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using BC = SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using DC = SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Web;
using SoldeVex.Core.DataAccess;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Builds one WageType per distinct bracket wage-type code that received a positive
        /// quantity, stamped with stStartPeriod and stEndPeriod; Rate and Amount are always 0 here.
        /// If no bracket matches or no quantity is positive, the result is empty.
        /// </summary>
        private IEnumerable<WageType> GetOvertimeDataWT(string stStartPeriod, string stEndPeriod, List<DC.base_cust_ref_overtimebracket> _overtimeBracketConf, List<DC.hr_cu0300> _wageTypesConf, List<PersonalOvertime> personalOvertime, bool bracketCombineInADay)
        {
            // Inner join of bracket rows to wage-type rows on wagetype == code. Tuple items are
            // Item1 wstype, Item2 daytype, Item3 wagetype, Item4 description, Item5 minimum, Item6
            // maximum, Item7 intervallow, Item8 intervalhigh and Item9 the wage-type row. A
            // bracket whose wage type has no configuration row is dropped.
            IEnumerable<Tuple<string, string, string, string, string, string, string, string, DC.hr_cu0300>> joinedTable = (from x in _overtimeBracketConf
                                                                                                                        from y in _wageTypesConf
                                                                                                                        where x.wagetype == y.code
                                                                                                                        select new Tuple<string, string, string, string, string, string, string, string, DC.hr_cu0300>(x.wstype, x.daytype, x.wagetype, y.description, x.minimum, x.maximum, x.intervallow, x.intervalhigh, y));

            // persOvertimeCombineDict
            Dictionary<string, PersonalOvertimeCombine> persOvertimeCombineDict = new Dictionary<string, PersonalOvertimeCombine>();
            // Entries are keyed only by start_date, so all entries sharing a start date fall into
            // one record.
            foreach (PersonalOvertime item in personalOvertime)
            {
                // The first entry seen for a date fixes end_date, wstype and daytype for that
                // record; later entries for the same date do not change them. The A and B fields
                // start empty so an absent range is later skipped by the blank checks.
                if (!persOvertimeCombineDict.ContainsKey(item.overtime_data.start_date))
                {
                    persOvertimeCombineDict[item.overtime_data.start_date] = new PersonalOvertimeCombine();
                    persOvertimeCombineDict[item.overtime_data.start_date].start_date = item.overtime_data.start_date;
                    persOvertimeCombineDict[item.overtime_data.start_date].end_date = item.overtime_data.end_date;
                    persOvertimeCombineDict[item.overtime_data.start_date].wstype = item.wstype;
                    persOvertimeCombineDict[item.overtime_data.start_date].daytype = item.daytype;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_A = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_A = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_A = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_B = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_B = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_B = String.Empty;
                }
                // Only overtime_type "A" and "B" are kept, and other types are ignored. A later
                // entry of the same type on the same date overwrites the earlier one's times and
                // flag.
                if (item.overtime_data.overtime_type == "A")
                {
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_A = item.overtime_data.day_before_flag;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_A = item.overtime_data.time_start;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_A = item.overtime_data.time_end;
                }
                else if (item.overtime_data.overtime_type == "B")
                {
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_B = item.overtime_data.day_before_flag;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_B = item.overtime_data.time_start;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_B = item.overtime_data.time_end;
                }
            }
            // Published to shared payroll state so other code reading variablePayroll can reuse
            // the per-day merge.
            variablePayroll["persOvertimeCombineDict"] = persOvertimeCombineDict;

            // !!! ALL overtimes pulled together
            List<WageType> wtPulledTogether = new List<WageType>();

            // !!!!!!! For each Date in the overtime slip
            foreach (var overtimeItem in persOvertimeCombineDict.Values)
            {
                // Brackets are ordered by their parsed minimum, so a non-numeric minimum makes
                // decimal.Parse throw.
                var matching = from b in joinedTable.AsParallel()
                               where b.Item1 == overtimeItem.wstype && b.Item2 == overtimeItem.daytype
                               orderby decimal.Parse(b.Item5)
                               select b;

                foreach (var item in matching.ToList())
                {
                    decimal statutoryPice = 0;
                    decimal superior1To50Price = 0;
                    decimal superiorPastRegularHourPrice = 0;
                    decimal statutoryMinute = 0;
                    decimal overtimeBeforeShift = 0;
                    // The A range is measured only when both its start and end are non-blank;
                    // otherwise its amount stays 0.
                    string overtimeBeforeShiftTimeStart = overtimeItem.time_start_A;
                    string overtimeBeforeShiftTimeEnd = overtimeItem.time_end_A;
                    if(!string.IsNullOrWhiteSpace(overtimeBeforeShiftTimeStart) && !string.IsNullOrWhiteSpace(overtimeBeforeShiftTimeEnd))
                    {
                        overtimeBeforeShift = GetTotalJam(overtimeItem.wstype, overtimeItem.daytype, item.Item3, "A",
                                                                                   overtimeItem.day_before_flag_A,
                                                                                   item.Item7, item.Item8,
                                                                                   overtimeBeforeShiftTimeStart,
                                                                                   overtimeBeforeShiftTimeEnd);
                    }
                    decimal overtimeAfterShift = 0; 
                    string overtimeAfterShiftTimeStart =  overtimeItem.time_start_B;
                    string overtimeAfterShiftTimeEnd = overtimeItem.time_end_B;
                    // Same rule for the B range, which is passed to GetTotalJam with type "B" and
                    // its own day-before flag.
                    if (!string.IsNullOrWhiteSpace(overtimeAfterShiftTimeStart) && !string.IsNullOrWhiteSpace(overtimeAfterShiftTimeEnd))
                    {
                        overtimeAfterShift = GetTotalJam(overtimeItem.wstype, overtimeItem.daytype, item.Item3, "B",
                                                                                   overtimeItem.day_before_flag_B,
                                                                                   item.Item7, item.Item8,
                                                                                   overtimeAfterShiftTimeStart,
                                                                                   overtimeAfterShiftTimeEnd);
                    }

                    // In combined mode A and B are added together and checked against the bracket
                    // once. Otherwise each range is checked against the bracket on its own and
                    // kept in its own accumulator.
                    if(bracketCombineInADay)
                    {
                        decimal totalMinute = overtimeBeforeShift + overtimeAfterShift;
                        if (totalMinute > 0)
                        {
                            // The bracket covers the span from (minimum - 1) * 100 up to maximum *
                            // 100, and the part of the amount inside it is divided by 100. Example
                            // with minimum 2, maximum 3 and total 250: the threshold is 100, which
                            // is at most 250. The capped value is min(300, 250) = 250, and 250 -
                            // 200 + 100 = 150, giving 1.5. With minimum 1, maximum 1 and the same
                            // total, the result is 100 - 100 + 100 = 100, giving 1.
                            if((decimal.Parse(item.Item5.ToString()) - 1) * 100 <= totalMinute)
                            {
                                decimal minuteStatutoryfdsfsdfsdfs = Math.Min(decimal.Parse(item.Item6.ToString())*100, totalMinute);
                                decimal numberStatutory = minuteStatutoryfdsfsdfsdfs - decimal.Parse(item.Item5.ToString())*100 + 100;
                                statutoryMinute += decimal.Parse(numberStatutory.ToString()) / 100;
                            }
                        }
                    } 
                    else
                    {
                        // Separate mode applies the same bracket formula to the A amount alone,
                        // accumulating into statutoryPice.
                        if (!string.IsNullOrWhiteSpace(overtimeBeforeShiftTimeStart) && !string.IsNullOrWhiteSpace(overtimeBeforeShiftTimeEnd))
                        {
                            if ((decimal.Parse(item.Item5.ToString()) - 1) * 100 <= overtimeBeforeShift)
                            {
                                decimal minute = Math.Min(decimal.Parse(item.Item6.ToString())*100, overtimeBeforeShift);
                                decimal number = minute - decimal.Parse(item.Item5.ToString())*100 + 100;
                                statutoryPice += decimal.Parse(number.ToString()) / 100;
                            }
                        }
                        // The B amount alone accumulates into superior1To50Price. Both may be
                        // positive for one bracket, and each then yields its own entry with the
                        // same code.
                        if (!string.IsNullOrWhiteSpace(overtimeAfterShiftTimeStart) && !string.IsNullOrWhiteSpace(overtimeAfterShiftTimeEnd))
                        {
                            if ((decimal.Parse(item.Item5.ToString()) - 1) * 100 <= overtimeAfterShift)
                            {
                                decimal minute = Math.Min(decimal.Parse(item.Item6.ToString())*100, overtimeAfterShift);
                                decimal number = minute - decimal.Parse(item.Item5.ToString())*100 + 100;
                                superior1To50Price += decimal.Parse(number.ToString()) / 100;
                            }
                        }
                    }
                    // Each accumulator is reset per bracket, so at most three entries come from
                    // one bracket on one day. Zero or negative results add nothing.
                    if (statutoryPice > 0)
                    {
                        WageType wt = new WageType();
                        wt.StartDate = stStartPeriod;
                        wt.EndDate = stEndPeriod;
                        wt.Code = item.Item3; // Wage Type
                        wt.Description = item.Item4; // Wage Description
                        wt.Configuration = item.Item9;
                        wt.Number = statutoryPice;
                        wt.Rate = 0;
                        wt.Amount = 0;
                        wtPulledTogether.Add(wt);
                    }
                    if (superior1To50Price > 0)
                    {
                        WageType wt = new WageType();
                        wt.StartDate = stStartPeriod;
                        wt.EndDate = stEndPeriod;
                        wt.Code = item.Item3; // Wage Type
                        wt.Description = item.Item4; // Wage Description
                        wt.Configuration = item.Item9;
                        wt.Number = superior1To50Price;
                        wt.Rate = 0;
                        wt.Amount = 0;
                        wtPulledTogether.Add(wt);
                    }
                    if (statutoryMinute > 0)
                    {
                        WageType wt = new WageType();
                        wt.StartDate = stStartPeriod;
                        wt.EndDate = stEndPeriod;
                        wt.Code = item.Item3; // Wage Type
                        wt.Description = item.Item4; // Wage Description
                        wt.Configuration = item.Item9;
                        wt.Number = statutoryMinute;
                        wt.Rate = 0;
                        wt.Amount = 0;
                        wtPulledTogether.Add(wt);
                    }
                }
            }

            // Entries from every day, bracket and range with the same Code collapse into one, with
            // Number and Amount summed. StartDate, EndDate, Description, Configuration and Rate
            // come from the first entry in the group.
            var wageTypesFinal = from x in wtPulledTogether
                                               group x by x.Code into g
                                               select new WageType()
                                               {
                                                   Code = g.Key,
                                                   StartDate = (from y in g select y.StartDate).First(),
                                                   EndDate = (from y in g select y.EndDate).First(),
                                                   Description = (from y in g select y.Description).First(),
                                                   Configuration = (from y in g select y.Configuration).First(),
                                                   Number = (from y in g select y.Number).Sum(),
                                                   Rate = (from y in g select y.Rate).First(),
                                                   Amount = (from y in g select y.Amount).Sum()
                                               };
            // The query is deferred, so grouping runs when the caller enumerates it, over the
            // wtPulledTogether list built above.
            return wageTypesFinal;
        }
    }
}
