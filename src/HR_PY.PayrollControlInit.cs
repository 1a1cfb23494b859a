/*
 * Checks whether a payroll control record may be created for a pay group, and deletes an existing
 * one. Each method opens its own entity context, matches rows on the instance landscape and the
 * given pay group, and reports failure through the shared result object passed by reference.
 */
using System.Linq;
using System.Data.Entity.Core.Objects;
using System.Data.Common;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.Core.DataAccess;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
	public partial class HR_PY
	{
        public void InitCreatePayrollControl(string pay_group, ref SolreraResult result)
        {
            using (ZentaRaEntities nContext = new ZentaRaEntities())
            {
                // The pay group must first exist in the definition table; the control table is
                // queried only when it does.
                base_cust_ref_payroll_group qMaintenance = nContext.base_cust_ref_payroll_group.FirstOrDefault(x => x.landscape == this._landscape && x.payroll_group == pay_group);

                // Failures set success to false, but success is never set to true here, so the
                // caller's incoming value stands when both checks pass.
                if (qMaintenance == null)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Pay Group : " + pay_group + " does not exist in Pay Group Definition Data";
                }
                else
                {
                    hr_tr_payroll_group_maintenance qPayGroup = nContext.hr_tr_payroll_group_maintenance.FirstOrDefault(x => x.landscape == this._landscape && x.payroll_group == pay_group);

                    if (qPayGroup != null)
                    {
                        result.success = false;
                        result.message.type = "E";
                        result.message.text = "Pay Group : " + pay_group + " already exists in Payroll Control Data";
                    }
                }
            }
        }

        public void DeletePayrollControl(string pay_group, ref SolreraResult result)
        {

            using (ZentaRaEntities nContext = new ZentaRaEntities())
            {
                // FirstOrDefault means only the first matching row is removed if several share the
                // landscape and pay group.
                hr_tr_payroll_group_maintenance nPayrollGroup = nContext.hr_tr_payroll_group_maintenance.FirstOrDefault(x => x.landscape == this._landscape && x.payroll_group == pay_group);

                if (nPayrollGroup==null)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Data Payroll Control status for pay group : " + pay_group + " does not exist";
                    return;
                }

                // DeleteObject only marks the row; SaveChanges issues the delete.
                nContext.DeleteObject(nPayrollGroup);
                nContext.SaveChanges();
            }
        }	
    }
}
