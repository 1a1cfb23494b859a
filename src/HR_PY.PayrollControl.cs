/*
 * Reads, creates and checks the payroll control record of a pay group within the current
 * _landscape. Each method opens its own ZentaRaEntities context and disposes it before returning.
 * Every method reports through the ref SolreraResult: on failure it sets success to false, type to
 * "E" and a message. On success it leaves the result as passed in, except that GetPayrollControl
 * always sets data. Only CreatePayrollControl writes, inside an explicit ReadCommitted
 * transaction.
 */
using System;
using System.Linq;
using System.Web;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Data;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Joins the maintenance row to base_cust_ref_payroll_group on landscape and payroll group
        /// to add the group description, and keeps the first match. If either table lacks the pay
        /// group, the join yields nothing and an error is reported.
        /// </summary>
        public void GetPayrollControl(
            String pay_group,        
            ref SolreraResult result)
        {
            var ent = new ZentaRaEntities();

            try
            {
               var data_header = (from x in ent.hr_tr_payroll_group_maintenance
                     from y in ent.base_cust_ref_payroll_group
                     where x.landscape == y.landscape
                     && x.payroll_group == y.payroll_group
                     && x.landscape == _landscape
                     && x.payroll_group == pay_group
                     select new
                     {
                         pay_group_code = x.payroll_group,
                         pay_group_desc = y.description,
                         status = x.status,
                         period = x.periode,
                         retro_limitation = x.retro_limitation,
                         last_change = x.last_change,
                         user_change = x.user_change,
                     }
                     ).FirstOrDefault();

               if (data_header == null)
               {
                   result.success = false;
                   result.message.type = "E";
                   result.message.text = "Data Payroll Control status for pay group : " + pay_group + " does not exist";
               }
                // Assigned even when the lookup found nothing, so a caller gets null data together
                // with the error message.
                result.data = data_header;
                
            }
            finally
            {
                if (ent != null) ent.Dispose();
            }

        }

        /// <summary>
        /// Inserts a control row only when none exists for this landscape and pay group. A
        /// duplicate throws, and the catch below turns that into an error result. The user comes
        /// from _userId, and the change time is the current time as a DB14 date string.
        /// </summary>
        public void CreatePayrollControl(
          String pay_group,
          String status,
          String period,
          String retro_limitation,
          ref SolreraResult result)
        {
            ZentaRaEntities ent = new ZentaRaEntities();

            String Now = Converter.DatetimeToDateStrDB14(DateTime.Now);
            // The connection is opened by hand so that the transaction begun on it also covers
            // SaveChanges.
            ent.Connection.Open();
            System.Data.Common.DbTransaction trans = ent.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                
                var payroll_control = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == pay_group).FirstOrDefault();

                if (payroll_control != null)
                {
                    throw new Exception("Data Payroll Control status for pay group : " + pay_group + " already exist");
                    
                }else
                {
                    payroll_control = new hr_tr_payroll_group_maintenance();
                    payroll_control.landscape = _landscape;
                    payroll_control.payroll_group = pay_group;
                    payroll_control.periode = period;
                    payroll_control.status = status;
                    payroll_control.retro_limitation = retro_limitation;
                    payroll_control.user_change = _userId;
                    payroll_control.last_change = Now;

                    ent.hr_tr_payroll_group_maintenance.AddObject(payroll_control);

                    ent.SaveChanges();
                    trans.Commit();
                }
            }   catch(Exception e)
            {
                trans.Rollback();
                result.success = false;
                result.message.type = "E";
            
                // Reports the innermost message, up to two levels deep. For example, an exception
                // wrapping one that wraps a database error yields the database error's text.
                result.message.text = e.InnerException == null ?
                               e.Message :
                               (e.InnerException.InnerException == null ?
                               e.InnerException.Message :
                               e.InnerException.InnerException.Message);
            }
            finally
            {
                if (ent.Connection.State == ConnectionState.Open)
                {
                    ent.Connection.Close();
                }
                if (trans != null) trans.Dispose();
                ent.Dispose();
            }
        }

        /// <summary>
        /// Only tests that a maintenance row exists, without the reference-table join. It can
        /// therefore succeed for a pay group that GetPayrollControl reports as missing.
        /// </summary>
        public void CheckPayrollControl(
            String pay_group,           
            ref SolreraResult result)
        {
            var ent = new ZentaRaEntities();

            try
            {
                var payroll_group = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == pay_group).FirstOrDefault();

                if (payroll_group == null)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Pay Group : " + pay_group + " does not exists in Payroll Control Data";
                }
            }
            finally
            {
                if (ent != null) ent.Dispose();
            }
        }
    }
}
