using System;
using SoldeVex.ZentaRa.Product.Core.DataComponent;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    /// <summary>
    /// The configuration of a wage type the payroll run computes (tax chain totals): a wage type
    /// configuration row that lives only in the run data.
    /// </summary>
    [Serializable]
    public class WageTypeConfiguration : hr_cu0300
    {
    }
}
