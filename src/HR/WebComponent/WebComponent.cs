using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration
{
    public static class Config
    {
        /// <summary>
        /// The plain SqlClient connection string "applicationSt" of the host's config file.
        /// </summary>
        public static string applicationSt
        {
            get { return ConfigurationManager.ConnectionStrings["applicationSt"].ConnectionString; }
        }
    }
}

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.WebState
{
    public static class WebState
    {
        /// <summary>
        /// The session of the current request; null outside a request.
        /// </summary>
        public static HttpSessionState SessionVars
        {
            get { return HttpContext.Current == null ? null : HttpContext.Current.Session; }
        }
    }
}

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.Util
{
    /// <summary>
    /// Dates as the database keeps them: yyyyMMdd (DB8) and yyyyMMddHHmmss (DB14).
    /// </summary>
    public static class Converter
    {
        public static string DatetimeToDateStrDB8(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string DatetimeToDateStrDB14(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static DateTime DateStrDB8ToDatetime(string date)
        {
            return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// A member-by-member copy of source.
        /// </summary>
        public static T CreateDuplication<T>(T source)
        {
            return (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(source, null);
        }
    }

    /// <summary>
    /// Compares objects by the values of the named fields or properties.
    /// </summary>
    public class ObjectDistinct<T> : IEqualityComparer<T>
    {
        private readonly string[] members;

        public ObjectDistinct(string[] members)
        {
            this.members = members;
        }

        private IEnumerable<object> Values(T obj)
        {
            foreach (var name in members)
            {
                var field = typeof(T).GetField(name);
                yield return field != null ? field.GetValue(obj) : typeof(T).GetProperty(name).GetValue(obj, null);
            }
        }

        public bool Equals(T x, T y)
        {
            return Values(x).SequenceEqual(Values(y));
        }

        public int GetHashCode(T obj)
        {
            return Values(obj).Aggregate(17, (h, v) => h * 31 + (v == null ? 0 : v.GetHashCode()));
        }
    }

    /// <summary>
    /// The menu settings the host keeps for its pages.
    /// </summary>
    public class MenuConfigurationCache
    {
        private static MenuConfigurationCache instance;

        public static MenuConfigurationCache Instance
        {
            get { return instance ?? (instance = new MenuConfigurationCache()); }
        }

        /// <summary>
        /// The employment type default flag that counts a full tax year.
        /// </summary>
        public string stInsideOutside { get; set; }
    }
}
