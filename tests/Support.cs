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
        protected DatabaseTest()
        {
            SampleData.Load();
            SampleData.OpenRequest("tester");
        }
    }
}
