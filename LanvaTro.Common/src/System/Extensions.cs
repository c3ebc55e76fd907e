/*
 * General extension methods, placed in the System namespace so they are available wherever System
 * is imported. They cover property copying and attribute lookup by reflection, range and
 * membership tests, time-zone shifts, GZip compression of strings, null and empty checks, JSON and
 * value parsing, XML text cleanup and enum-to-text formatting. AltValue pairs with GetAltValue to
 * give enum fields an alternative display string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace System
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AltValue : Attribute
    {
        public AltValue(string val)
        {
            this.Value = val;
        }
        public string Value { get; set; }
    }
    public static class ExtensionMethods
    {
        /// <summary>
        /// For each source object in turn, copies each readable property into a writable property
        /// of inObj with the same name and exactly the same type, so later sources override earlier
        /// ones. A property with no match, or one that fails while being copied, is skipped because
        /// the exception is swallowed. inObj itself is returned.
        /// </summary>
        public static T Apply<T>(this T inObj, params object[] fromObjects)
        {
            foreach (var fromObj in fromObjects)
            {
                foreach (var prop in fromObj.GetType().GetProperties().Where(x => x.CanRead))
                {
                    try
                    {
                        var targetProp = inObj.GetType().GetProperty(prop.Name);
                        if (!targetProp.CanWrite) continue;
                        if (targetProp.IsNotNull() && targetProp.PropertyType == prop.PropertyType)
                        {
                            var val = prop.GetValue(fromObj);
                            targetProp.SetValue(inObj, val.IsNull() ? val : Convert.ChangeType(val, targetProp.PropertyType));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return inObj;
        }
        public static bool Between<T>(this T actual, T lower, T upper) where T : IComparable<T>
        {
            // Inclusive at both ends: 5.Between(1, 5) is true.
            return actual.CompareTo(lower) >= 0 && actual.CompareTo(upper) <= 0;
        }
        public static DateTime ChangeTimeByOffset(this DateTime inDateTime, double offset)
        {
            // Adds the local UTC offset and subtracts offset. On a machine at +2 hours with an
            // offset of -5, seven hours are added.
            var change = DateTimeOffset.Now.Offset.TotalHours + (offset * -1);
            return inDateTime.AddHours(change);
        }
        public static bool ContainsAll<T>(this IEnumerable<T> containingList, IEnumerable<T> lookupList)
        {
            // Set semantics: duplicates are ignored, and an empty lookupList always gives true.
            return !lookupList.Except(containingList).Any();
        }
        public static bool ContainsAny<T>(this List<T> targetList, params T[] inParams) where T : class
        {
            return targetList.Any(t2 => inParams.Any(t1 => t1.Equals(t2)));
        }
        public static bool ContainsAny<T>(this T[] targetList, params T[] inParams)
        {
            return targetList.Any(t2 => inParams.Any(t1 => t1.Equals(t2)));
        }
        public static DateTime ConvertUsingGMTOffset(this DateTime inDateTime, double offset)
        {
            var ret = inDateTime;
            // Uses the first system time zone whose base (standard) offset equals offset; with no
            // match, the input comes back unchanged. ToUniversalTime treats a value of Unspecified
            // kind as local.
            foreach (var tz in TimeZoneInfo.GetSystemTimeZones())
            {
                if (tz.BaseUtcOffset.TotalHours == offset)
                {
                    ret = TimeZoneInfo.ConvertTime(inDateTime.ToUniversalTime(), tz);
                    break;
                }
            }
            return ret;
        }
        public static string GetAltValue(this Enum value)
        {
            AltValue[] attribs =
                (AltValue[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(AltValue), false);
            // Falls back to the enum name when the field has no AltValue attribute.
            return attribs?.Length > 0 ? attribs[0].Value : value.ToString();
        }
        public static T[] GetAttributes<T>(this MemberInfo mi, bool inherit)
        {
            return mi.GetCustomAttributes(typeof(T), inherit).OfType<T>().ToArray();
        }
        public static T[] GetAttributes<T>(this Type type, string memberName, bool inherit)
        {
            // First throws when the type has no member with that name.
            return type.GetMember(memberName).First().GetCustomAttributes(typeof(T), inherit).OfType<T>().ToArray();
        }
        public static T GetValueOrDefault<T>(this T inObj)
        {
            if (inObj.IsNull()) return default(T);
            return inObj;
        }
        public static string GetValueOrStringEmpty(this string inObj)
        {
            return inObj ?? string.Empty;
        }
        public static byte[] GZipCompress(this string inObj)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(inObj)))
            {
                using (var outMs = new MemoryStream())
                {
                    // Disposing the GZipStream before ToArray writes the gzip trailer, and
                    // MemoryStream.ToArray still works after the stream is closed.
                    using (var zip = new GZipStream(outMs, CompressionMode.Compress))
                    {
                        ms.CopyTo(zip);
                    }
                    return outMs.ToArray();
                }
            }
        }
        public static string GZipUnCompress(this byte[] inObj)
        {

            using (var ms = new MemoryStream(inObj))
            {
                using (var outMs = new MemoryStream())
                {
                    using (var zip = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        zip.CopyTo(outMs);
                    }
                    return Encoding.UTF8.GetString(outMs.ToArray());
                }
            }
        }
        public static bool IsBetween(this DateTime target, DateTime First, DateTime Last)
        {
            return target >= First && target <= Last;
        }
        public static bool IsIn(this string inStr, params string[] inParm)
        {
            var inDataList = false;
            foreach (var i in inParm)
            {
                // Compares with the current culture, ignoring case; an empty list gives false.
                if (inStr.Equals(i, StringComparison.CurrentCultureIgnoreCase))
                {
                    inDataList = true;
                    break;
                }
            }
            return inDataList;
        }
        public static bool IsIn<T>(this T @this, params T[] possibles)
        {
            return possibles.Contains(@this);
        }
        public static bool IsNotNull<T>(this T inobj)
        {
            return !(inobj is null);
        }
        public static bool IsNull<T>(this T inobj)
        {
            return inobj is null;
        }
        public static bool ValidateJSON(this string inStr)
        {
            try
            {
                var trimmed = inStr?.Trim() ?? "";
                // Only objects and arrays count, so a valid scalar such as 5 gives false. A null
                // input becomes an empty string and also gives false.
                if (!(trimmed.StartsWith("{") || trimmed.StartsWith("["))) return false;
                Newtonsoft.Json.Linq.JToken.Parse(trimmed);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }
        public static bool TryParse(this string inStr, Type type, out object value)
        {
            try
            {
                // Enum.Parse accepts a member name or a number, while other types go through their
                // TypeConverter with the invariant culture. Any failure gives false and a null
                // value.
                value = type.IsEnum ? Enum.Parse(type, inStr) : System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(inStr);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }
        public static bool IsNullOrEmpty<T>(this T inobj)
        {
            // A string counts as empty when its length is 0, any other collection when it yields
            // no items, and anything else only when it is null. "" and an empty array give true, 0
            // gives false, and a null string gives true through the final check.
            return inobj is string s ? s.Length == 0 : inobj is IEnumerable e ? !e.Cast<object>().Any() : inobj is null;
        }
        public static bool IsNotNullOrEmpty<T>(this T inobj)
        {
            return !inobj.IsNullOrEmpty();
        }
        public static string StripIllegalXMLChars(this string inStr)
        {
            // Removes literal text matched by the pattern, such as "#x7F", not the characters
            // themselves. The split then keeps only what precedes the first NUL, so "a#x7Fb\0c"
            // becomes "ab".
            Regex rx = new Regex("#x((10?|[2-F])FFF[EF]|FDD[0-9A-F]|[19][0-9A-F]|7F|8[0-46-9A-F]|0?[1-8BCEF])", RegexOptions.IgnoreCase);
            if (rx.IsMatch(inStr))
            {
                inStr = rx.Replace(inStr, string.Empty);
            }
            return inStr.Split(new char[1])[0];
        }
        public static TimeSpan Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, TimeSpan> selector)
        {
            // An empty source sums to TimeSpan.Zero.
            return source.Select(selector).Aggregate(TimeSpan.Zero, (t1, t2) => t1 + t2);
        }
        public static string ToStringPascalWithSpaces(this Enum inEnum)
        {
            var enumStr = inEnum.ToString();
            var upperCount = 0;
            var insertList = new List<int>();
            // Scans from right to left. It marks a space before the last capital of an uppercase
            // run of two or more, and a space before a capital run that follows a lowercase
            // letter. "GetXMLFile" collects positions 6 and then 3 and becomes "Get XML File";
            // inserting in descending order keeps the earlier positions valid.
            for (var i = enumStr.Length - 1; i > 0; i--)
            {
                if (char.IsUpper(enumStr[i]))
                {
                    upperCount++;
                    if (upperCount == 2)
                        insertList.Add(i + 1);
                    continue;
                }
                if (upperCount <= 0) continue;
                insertList.Add(i + 1);
                upperCount = 0;
            }
            insertList.ForEach(x => enumStr = enumStr.Insert(x, " "));
            return enumStr;
        }
    }
}
