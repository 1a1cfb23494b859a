using System.Collections.Generic;

namespace SoldeVex.ZentaRa.Product.HR.SysData
{
    public class SystUtility
    {
        /// <summary>
        /// What the page does with a master-data record.
        /// </summary>
        public enum InfotypeMode { Create, Modify, Delete }

        /// <summary>
        /// The key fields of a master-data record of type md_type, taken from its data: landscape,
        /// emp_id and validity dates, plus the wage type for the pay records empmd0004/empmd0005.
        /// A field missing from data is null.
        /// </summary>
        public static Dictionary<string, object> ExtractKeyFromDataMType(string md_type, Dictionary<string, object> data)
        {
            var names = new List<string> { "landscape", "emp_id", "start_date", "end_date" };
            if (md_type == "empmd0004" || md_type == "empmd0005") names.Add("wage_type");
            var keys = new Dictionary<string, object>();
            foreach (var name in names)
                keys[name] = data.ContainsKey(name) ? data[name] : null;
            return keys;
        }
    }
}
