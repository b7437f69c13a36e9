/*
 * Turns any object into a small XHTML page that lists its plain-valued properties, then into
 * unformatted XML text and then UTF-8 bytes. The three calls chain as
 * item.Export().ToXml().ToBytes().
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Peltafen.Compliance.Extensions
{
    public static class ExportExtensions
    {
        /// <summary>
        /// The item as an XHTML page: its type's name, then a table of its plain values (text, numbers,
        /// dates, enums), one row each.
        /// </summary>
        public static XDocument Export(this object item)
        {
            var type = item.GetType();
            // Indexers are skipped because GetValue with no index arguments cannot read them.
            // Nested objects and collections are skipped by IsPlain. A null value becomes an empty
            // cell.
            var rows = type.GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && IsPlain(p.PropertyType))
                .Select(p => new XElement("tr",
                    new XElement("td", p.Name),
                    new XElement("td", Convert.ToString(p.GetValue(item)) ?? string.Empty)));
            // A trailing Dto is dropped from the heading, so a type named ClientDto gets the title
            // Client.
            var title = type.Name.EndsWith("Dto") ? type.Name.Substring(0, type.Name.Length - 3) : type.Name;
            return new XDocument(new XElement("html",
                new XElement("body",
                    new XElement("h2", title),
                    new XElement("table", new XAttribute("width", "100%"), new XAttribute("border", "1"), rows))));
        }

        public static string ToXml(this XDocument document)
        {
            // No indentation or line breaks are added, so the text is one line.
            return document.ToString(SaveOptions.DisableFormatting);
        }

        public static byte[] ToBytes(this string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static bool IsPlain(Type type)
        {
            // A nullable type is judged by its underlying type, so int? counts as plain just as
            // int does.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }
}
