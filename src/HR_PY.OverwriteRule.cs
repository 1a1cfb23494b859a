/*
 * Answers whether a code is marked for overwrite by looking it up in hr_cu0300 for the session's
 * landscape within a date-covering row, returning "Y" or "N".
 */
using System;
using System.Linq;
using System.Web.SessionState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.Core.DataAccess;
using System.Web.UI.WebControls;
using log4net;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Linq.Expressions;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// 取得加班換補休規則書
        /// </summary>
        public static string GetOverwriteRuleWT(string wt, string key_date)
        {
            // A blank or whitespace-only code returns "N" without opening a database context.
            if (string.IsNullOrWhiteSpace(wt))
                return "N";

            var SessionVars = WebState.SessionVars;
            string landscape = "";
            if (SessionVars["landscape"] != null)
                landscape = SessionVars["landscape"].ToString();
            using (ZentaRaEntities context = new ZentaRaEntities())
            {
                // Start and end bounds are inclusive string comparisons, so key_date must share
                // the stored date format for the ordering to hold.
                var item = from x in context.hr_cu0300
                           where x.landscape == landscape && x.start_date.CompareTo(key_date) <= 0
                           && x.end_date.CompareTo(key_date) >= 0
                           && x.code == wt
                           select x;
                // With no OrderBy, overlapping matching rows leave which one is taken unspecified.
                hr_cu0300 data = item.FirstOrDefault();
                // No matching row gives "N"; otherwise overwrite "Y" wins, then valuation "D" also
                // yields "Y".
                if (data == null)
                    return "N";
                else
                    return data.overwrite == "Y" ? "Y" : data.valuation == "D" ? "Y" : "N";
            }
        }
    }
}
