// WMI 的替身（stand-in for WMI, System.Management）：Mono 下的 System.Management 每个调用都抛出
// NotImplementedException。这里只有代码调用的成员：读取 WQL 查询 "select 属性 from 类"，
// 由本机回答 Win32_Processor.AddressWidth；不提供的类或属性像 WMI 一样报错。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// WMI 调用出错
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 连接选项
    /// </summary>
    public class ConnectionOptions
    {
    }

    /// <summary>
    /// WMI 的命名空间
    /// </summary>
    public class ManagementScope
    {
        /// <summary>
        /// The path and options are ignored in this stub, unlike the real ManagementScope, which
        /// connects to the named WMI namespace; every query here reads the one local table.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }

    /// <summary>
    /// WQL 查询
    /// </summary>
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    /// <summary>
    /// 执行查询
    /// </summary>
    public class ManagementObjectSearcher
    {
        /// <summary>
        /// 本机提供的类和属性
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, object>> Classes =
            new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase)
            {
                {
                    "Win32_Processor", new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "AddressWidth", (ushort)(Environment.Is64BitOperatingSystem ? 64 : 32) }
                    }
                }
            };

        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            // Unlike WMI, a WHERE clause or select * fails here with Invalid query, because only a
            // plain property list and one class name are matched.
            Match m = Regex.Match(query.QueryString, @"^\s*select\s+(.+?)\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query ");
            }
            Dictionary<string, object> instance;
            if (!Classes.TryGetValue(m.Groups[2].Value, out instance))
            {
                throw new ManagementException("Invalid class ");
            }
            Dictionary<string, object> selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in m.Groups[1].Value.Split(','))
            {
                object value;
                if (!instance.TryGetValue(name.Trim(), out value))
                {
                    throw new ManagementException("Invalid query ");
                }
                selected[name.Trim()] = value;
            }
            // Exactly one object is returned, whereas WMI returns one per instance, such as one
            // Win32_Processor per processor.
            return new ManagementObjectCollection(new ManagementObject(selected));
        }
    }

    /// <summary>
    /// 查询结果
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly ManagementObject[] objects;

        internal ManagementObjectCollection(params ManagementObject[] objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    /// <summary>
    /// 一个 WMI 对象，只有查询选出的属性
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found ");
                }
                return value;
            }
        }
    }
}
