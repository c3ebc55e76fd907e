/*
 * Extensions in three namespaces: a buffered copy from one stream to another, conversion of a
 * DataTable to indented XML text, and a fluent range append that builds a new list.
 */
#region Using Directives

using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

#endregion

namespace System.IO
{
    public static class ExtensionMethods
    {
        public static void CopyTo(this Stream src, Stream dest)
        {
            var buffer = new byte[4096];
            int read;
            // Copies 4096 bytes at a time until Read returns 0; neither stream is flushed, closed
            // or rewound.
            while ((read = src.Read(buffer, 0, buffer.Length)) != 0)
            {
                dest.Write(buffer, 0, read);
            }
        }
    }
}

namespace System.Data
{
    public static class ExtensionMethods
    {
        public static string ToXml(this DataTable table)
        {
            // A null table gives null rather than an exception.
            if (table == null) return null;

            using (var sw = new StringWriter())
            {
                using (var writer = new XmlTextWriter(sw))
                {
                    // Written as MyTable; the caller's table keeps its own name
                    var tableName = table.TableName;
                    table.TableName = "MyTable";
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.WriteStartDocument();
                    // The table's XML is wrapped in a root element named data.
                    writer.WriteStartElement("data");
                    ((IXmlSerializable)table).WriteXml(writer);
                    table.TableName = tableName;
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                    sw.Flush();

                    return sw.ToString();

                }
            }
        }
    }
}

namespace System.Collections.Generic
{
    public static class SystemCollectionsGenericExtensions
    {
        public static IEnumerable<T> AddRangeFluent<T>(this IEnumerable<T> rules, IEnumerable<T> newRules)
        {
            // Copies into a new list, so the source sequence is left unchanged and is enumerated
            // only once.
            var ret = rules.ToList();
            ret.AddRange(newRules);
            return ret;
        }
    }
}
