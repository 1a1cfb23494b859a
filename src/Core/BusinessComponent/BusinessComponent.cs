using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.ServiceContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent
{
    /// <summary>
    /// Base of the suite's business components.
    /// </summary>
    public class Base
    {
    }

    /// <summary>
    /// Loads plug-in methods by name and keeps objects as XML, in files or as compressed bytes.
    /// </summary>
    public class ReflectionUtil
    {
        private static ReflectionUtil instance;
        public static Dictionary<Type, XmlSerializer> CacheXmlSerializer = new Dictionary<Type, XmlSerializer>();

        public static ReflectionUtil Instance
        {
            get { return instance ?? (instance = new ReflectionUtil()); }
        }

        /// <summary>
        /// Calls class_name.method_name (taking paramCount parameters) of the assembly dll_name,
        /// on a new instance unless the method is static. Values the method gives back through ref
        /// parameters are left in objParam.
        /// </summary>
        public void InvokeMethod(string dll_name, string class_name, string method_name, int paramCount, ref object[] objParam)
        {
            string name = Regex.Replace(Path.GetFileName(dll_name), @"\.dll$", "", RegexOptions.IgnoreCase);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                ?? Assembly.LoadFrom(Path.IsPathRooted(dll_name) ? dll_name : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll"));
            Type type = assembly.GetType(class_name, true);
            MethodInfo method = type.GetMethods().First(m => m.Name == method_name && m.GetParameters().Length == paramCount);
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), objParam);
        }

        public T GetObjectListFromXMLFile<T>(XmlSerializer serializer, string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (T)serializer.Deserialize(stream);
        }

        public void SaveObjectListToXMLFile<T>(XmlSerializer serializer, T data, string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var stream = File.Create(fileName))
                serializer.Serialize(stream, data);
        }

        /// <summary>
        /// The XML of data, gzip-compressed.
        /// </summary>
        public byte[] SaveObjectListToXMLFileBinary<T>(XmlSerializer serializer, T data)
        {
            using (var buffer = new MemoryStream())
            {
                using (var zip = new GZipStream(buffer, CompressionMode.Compress))
                    serializer.Serialize(zip, data);
                return buffer.ToArray();
            }
        }

        public T GetObjectListFromXMLFileBinary<T>(XmlSerializer serializer, byte[] data)
        {
            using (var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                return (T)serializer.Deserialize(zip);
        }
    }
}

namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.ServiceContract
{
    public interface IUserControl
    {
        T GetDynamicParameter<T>(string landscape, string paramName, string keyDate, string filter);
    }
}

namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.Implementation
{
    /// <summary>
    /// Runs the query that base_cust_dynamic_parameter keeps under a parameter name, with the
    /// key date as @key_date and each "name:value" of the filter (separated by ";") as @name,
    /// and returns the first value of its first row, or default(T) when there is none.
    /// </summary>
    public class UserControlImplementation : IUserControl
    {
        public T GetDynamicParameter<T>(string landscape, string paramName, string keyDate, string filter)
        {
            using (var conn = new SqlConnection(Config.applicationSt))
            {
                conn.Open();
                var find = new SqlCommand("SELECT query_text FROM base_cust_dynamic_parameter WHERE landscape = @landscape AND param_name = @param_name", conn);
                find.Parameters.AddWithValue("@landscape", landscape);
                find.Parameters.AddWithValue("@param_name", paramName);
                var query = find.ExecuteScalar() as string;
                if (string.IsNullOrWhiteSpace(query)) return default(T);
                var cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@key_date", keyDate);
                foreach (var pair in (filter ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split(new[] { ':' }, 2);
                    cmd.Parameters.AddWithValue("@" + kv[0].Trim(), kv.Length > 1 ? kv[1] : "");
                }
                var value = cmd.ExecuteScalar();
                return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
