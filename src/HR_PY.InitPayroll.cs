/*
 * Loads the payroll configuration tables for the current landscape into this class's fields, using
 * one database context, so payroll code can read them without further queries. Loan types are
 * loaded for every landscape, with no landscape filter. Wage types then have their taxable flag
 * reduced to "Y" or "N". The time taken is logged at the end.
 */
using System;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;
using System.Web;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Xml.Serialization;
using log4net;
using System.Data;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        public void InitPayroll()
        {
            // Wall-clock start time, used only for the elapsed time logged at the end of the
            // method.
            DateTime startTime = DateTime.Now;

            // The context is disposed when this block ends, so each query calls ToList to run it
            // here; the resulting lists stay usable after disposal.
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                //Wage Types
                wageTypesConf = ent.hr_cu0300.Where(x => x.landscape == this._landscape).ToList();

                //Tax Brackets
                taxBracketConf = ent.hr_cu0301.Where(x => x.landscape == this._landscape).ToList();

                //PPH21 Tax Progressive Rate Pesangon
                taxBracketPesangonConf = ent.hr_cu0301_01.Where(x => x.landscape == this._landscape).ToList();
                
                //PTKP
                ptkpConf = ent.hr_cu0302.Where(x => x.landscape == this._landscape).ToList();

                //Payroll Constants
                payConstValConf = ent.hr_cu0303.Where(x => x.landscape == this._landscape).ToList();
                
                //payscale
                payScaleConstValConf = ent.hr_cu0304.Where(x => x.landscape == this._landscape).ToList();

                //Cumulation Definition
                cumulationConf = ent.hr_cu0305.Where(x => x.landscape == this._landscape).ToList();

                //Day Type
                dayTypeConf = ent.hr_tm_day_type.Where(x => x.landscape == this._landscape).ToList();

                //Public Holiday
                pubHolidayConf = ent.hr_tm_public_holiday.Where(x => x.landscape == this._landscape).ToList();

                //Work Schedule Calendar
                wsCalConf = ent.hr_tm_workschedule_calender.Where(x => x.landscape == this._landscape).ToList();

                //Overtime Bracket
                overtimeBracketConf = ent.base_cust_ref_overtimebracket.Where(x => x.landscape == this._landscape).ToList();

                //JAMSOSTEK/Pension
                jamsPensConf = ent.base_cust_ref_jamsostek_pension.Where(x => x.landscape == this._landscape).ToList();

                //Loan Types
                loanTypeConf = ent.hr_cust_bnft_loantype.ToList();

                //Payroll Parameters
                PayrollParamConf = ent.hr_cu0307.Where(x => x.landscape == this._landscape).ToList();

                //System Parameters
                SystemParamConf = ent.base_cust_parameter.Where(x => x.landscape == this._landscape).ToList();

                //modification for taxable
                foreach (hr_cu0300 i in wageTypesConf)
                    {
                        // Any value other than exactly "Y" becomes "N", including null, empty or
                        // lowercase "y", because the comparison is ordinal and case-sensitive; for
                        // example, null becomes "N".
                        if (i.taxable != "Y")
                            i.taxable = "N";
                    }
                //Currency by landscape
                currency = ent.base_cust_ref_currency.Where(x => x.landscape == this._landscape).ToList();                 

                //Convert Type
                currency_convert_types = ent.base_cust_ref_currency_convert_type.Where(x => x.landscape == this._landscape).ToList();

            }

            // TotalSeconds is fractional, so a 1250 ms load is logged as 1.25.
            double totalTm = DateTime.Now.Subtract(startTime).TotalSeconds;
            // The debug message is built only when debug logging is on; the info line below always
            // logs the same timing, so with debug enabled it appears twice.
            if (Log.IsDebugEnabled) Log.Debug("Time Execution in Init Payroll : " + totalTm);
            Log.InfoFormat("Time Execution in Init Payroll : " + totalTm);
        }
    }
}
