using System;
using System.Data.Common;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Calculates and, unless simulate, stores one employee's payroll for payUser.PeriodRun.
        /// </summary>
        private void RunningPayroll(ZentaRaEntities ent, DbTransaction transaction, PayrollDataUser payUser, bool simulate, ref PayrollLog log)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first and last date of the payroll period type period_type for year and month, from
        /// hr_tr_payroll_period of landscape (this instance's when empty). Left as they are when
        /// the period has no row.
        /// </summary>
        public void getpayrolldate(string period_type, string year, string month, string landscape, ref string startDate, ref string endDate)
        {
            if (string.IsNullOrEmpty(landscape)) landscape = _landscape;
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                var period = ent.hr_tr_payroll_period.Where(x => x.landscape == landscape && x.payroll_period == period_type && x.run_period_year == year && x.run_period_month == month).FirstOrDefault();
                if (period == null) return;
                startDate = period.start_date;
                endDate = period.end_date;
            }
        }
    }
}
