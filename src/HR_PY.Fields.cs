/*
 * Holds per-instance state for HR_PY: a company code, SQL text, an ASP.NET session reference, two
 * boolean flags, a parameter value and a connection string.
 */
using System.Data.Entity;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Web;
using System.Web.SessionState;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        string companyCode;
        string strSQL;
        /// <summary>
        /// This reference stays null until it is assigned.
        /// </summary>
        HttpSessionState session;
        private bool flag;
        /// <summary>
        /// Both bool fields start false, so this initializer only restates the default.
        /// </summary>
        private bool flag2 = false;
        string parameterValue;
        string connStr;
    }
}
