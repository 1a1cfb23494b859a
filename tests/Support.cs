using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using PayrollExample;
using Xunit;

namespace PayrollTests
{
    /// <summary>
    /// Tests on the database: each starts from the schema and the sample configuration, inside a
    /// request whose session holds the user and landscape "100", as the suite's pages call HR_PY.
    /// </summary>
    [Collection("database")]
    public abstract class DatabaseTest
    {
        // Mono's System.Web swaps in its web configuration system, which outside a hosted site finds
        // no web.config; the test's own configuration file stays the site's configuration.
        static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        static readonly object TestConfig = ConfigurationManager.ConnectionStrings == null ? null : ConfigSystem.GetValue(null);

        protected DatabaseTest()
        {
            SampleData.Load();
            // The site is the test folder: MapPath starts there.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var context = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["userID"] = "tester";
            context.Session["landscape"] = SampleData.Landscape;
            HttpContext.Current = context;
            ConfigSystem.SetValue(null, TestConfig);
        }
    }
}
