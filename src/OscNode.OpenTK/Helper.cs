/*
 * Static helpers for LINQ to XML persistence: they write typed values as attributes and read them
 * back with a caller-supplied fallback, convert OpenTK vectors and quaternions to and from
 * comma-separated text, and reshape identifiers into other casings. Every typed writer formats its
 * value and passes it to the string overload of AppendAttributeAndValue, which adds nothing for a
 * null or empty string. Every typed reader returns the default when the attribute is absent, and
 * most also return it when the text does not parse. The Serialize and Deserialize methods for each
 * OpenTK type are used as a pair: both use invariant culture with ',' between components, so a
 * component's '.' decimal point never clashes with the separator.
 */
using System;
using System.Text;

using System.Globalization;
using System.Xml.Linq;

namespace Rug
{
    /// <summary>
    /// Internal to this assembly; the OSC serializers call its Serialize and Deserialize methods
    /// for their text forms.
    /// </summary>
    internal static class Helper
    {

        public static void AppendAttributeAndValue(XElement element, string name, global::OpenTK.Vector2 value)
        {
            // Writes the vector as "x,y"; for example (1.5, -2) gives the attribute text "1.5,-2".
            AppendAttributeAndValue(element, name, SerializeVector2(value));
        }

        public static void AppendAttributeAndValue(XElement element, string name, global::OpenTK.Vector3 value)
        {
            AppendAttributeAndValue(element, name, SerializeVector3(value));
        }

        public static void AppendAttributeAndValue(XElement element, string name, global::OpenTK.Vector4 value)
        {
            AppendAttributeAndValue(element, name, SerializeVector4(value));
        }

        public static void AppendAttributeAndValue(XElement element, string name, global::OpenTK.Quaternion value)
        {
            AppendAttributeAndValue(element, name, SerializeQuaternion(value));
        }

        public static global::OpenTK.Vector2 DeserializeVector2(string str)
        {
            // Parsing uses the components in order and ignores any extras, so "1,2,3" gives (1,
            // 2). Too few components throw IndexOutOfRangeException and bad numbers throw
            // FormatException; those exceptions reach the caller, and only the GetAttributeValue
            // overloads catch them.
            string[] elements = str.Split(new char[] { ',' });

            // Invariant culture makes '.' the decimal point whatever the machine locale is, which
            // matches SerializeVector2.
            float x = float.Parse(elements[0], CultureInfo.InvariantCulture);
            float y = float.Parse(elements[1], CultureInfo.InvariantCulture);           

            return new global::OpenTK.Vector2(x, y);
        }


        public static global::OpenTK.Vector3 DeserializeVector3(string str)
        {
            string[] elements = str.Split(new char[] { ',' });

            float x = float.Parse(elements[0], CultureInfo.InvariantCulture);
            float y = float.Parse(elements[1], CultureInfo.InvariantCulture);
            float z = float.Parse(elements[2], CultureInfo.InvariantCulture);

            return new global::OpenTK.Vector3(x, y, z);
        }

        public static global::OpenTK.Vector4 DeserializeVector4(string str)
        {
            string[] elements = str.Split(new char[] { ',' });

            float x = float.Parse(elements[0], CultureInfo.InvariantCulture);
            float y = float.Parse(elements[1], CultureInfo.InvariantCulture);
            float z = float.Parse(elements[2], CultureInfo.InvariantCulture);
            float w = float.Parse(elements[3], CultureInfo.InvariantCulture);

            return new global::OpenTK.Vector4(x,y, z, w);
        }

        public static global::OpenTK.Quaternion DeserializeQuaternion(string str)
        {
            // The components are read in X, Y, Z, W order, the same order SerializeQuaternion
            // writes them.
            string[] elements = str.Split(new char[] { ',' });

            float x = float.Parse(elements[0], CultureInfo.InvariantCulture);
            float y = float.Parse(elements[1], CultureInfo.InvariantCulture);
            float z = float.Parse(elements[2], CultureInfo.InvariantCulture);
            float w = float.Parse(elements[3], CultureInfo.InvariantCulture);

            return new global::OpenTK.Quaternion( x, y, z, w);
        }

        public static global::OpenTK.Vector2 GetAttributeValue(XElement node, string name, global::OpenTK.Vector2 @default)
        {
            // A missing attribute returns the default without trying to parse anything.
            if (node.Attribute(name) == null)
            {
                return @default;
            }

            // Any parse failure, such as too few components or non-numeric text, is swallowed, and
            // the default is returned below, so a malformed attribute never throws to the caller.
            try
            {
                return DeserializeVector2(node.Attribute(name).Value);
            }
            catch
            {
            }

            return @default;
        }

        public static global::OpenTK.Vector3 GetAttributeValue(XElement node, string name, global::OpenTK.Vector3 @default)
        {
            if (node.Attribute(name) == null)
            {
                return @default;
            }

            try
            {
                return DeserializeVector3(node.Attribute(name).Value);
            }
            catch
            {
            }

            return @default;
        }

        public static global::OpenTK.Vector4 GetAttributeValue(XElement node, string name, global::OpenTK.Vector4 @default)
        {
            if (node.Attribute(name) == null)
            {
                return @default;
            }

            try
            {
                return DeserializeVector4(node.Attribute(name).Value);
            }
            catch
            {
            }

            return @default;
        }


        public static global::OpenTK.Quaternion GetAttributeValue(XElement node, string name, global::OpenTK.Quaternion @default)
        {
            if (node.Attribute(name) == null)
            {
                return @default;
            }

            try
            {
                // The text must hold at least four components; "0,0,0" fails with an index error
                // and the default is returned.
                return DeserializeQuaternion(node.Attribute(name).Value);
            }
            catch
            {
            }

            return @default;
        }
        
        public static string SerializeVector2(global::OpenTK.Vector2 point)
        {
            // Each component is formatted in invariant culture, so (0.5, 3) becomes "0.5,3" and
            // reads back through DeserializeVector2.
            return string.Format("{0},{1}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture));
        }

        public static string SerializeVector3(global::OpenTK.Vector3 point)
        {
            return string.Format("{0},{1},{2}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture), point.Z.ToString(CultureInfo.InvariantCulture));
        }

        public static string SerializeVector4(global::OpenTK.Vector4 point)
        {
            return string.Format("{0},{1},{2},{3}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture), point.Z.ToString(CultureInfo.InvariantCulture), point.W.ToString(CultureInfo.InvariantCulture));
        }

        public static string SerializeQuaternion(global::OpenTK.Quaternion point)
        {
            // The order here is X, Y, Z, W, so W comes last, which DeserializeQuaternion expects.
            return string.Format("{0},{1},{2},{3}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture), point.Z.ToString(CultureInfo.InvariantCulture), point.W.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns true for null, empty or whitespace-only text, so "  " counts as empty; any other
        /// character makes it false.
        /// </summary>
        public static bool IsNullOrEmpty(string str)
        {
            if(str == null)
            {
                return true;
            }

            if (str == string.Empty)
            {
                return true;
            }

            if (str.Trim().Length == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches each run of characters outside A–Z and 0–9. IgnoreCase makes it match lowercase
        /// letters as well, and non-ASCII letters count as separators; each run is collapsed to one
        /// space.
        /// </summary>
        static System.Text.RegularExpressions.Regex AlphaNumericFilter = new System.Text.RegularExpressions.Regex(@"[^A-Z0-9]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Example: "Hello world_Foo" is cleaned to "Hello world Foo" and split into Hello, world
        /// and Foo, which gives "helloWorldFoo". Only the first token is fully lowercased and later
        /// tokens keep their inner case, so "FOO BAR" gives "fooBAR". Input made only of separators
        /// gives an empty string.
        /// </summary>
        public static string ToLowerCamelCase(string original)
        {
            string cleaned = AlphaNumericFilter.Replace(original, " ");

            StringBuilder builder = new StringBuilder(cleaned.Length);

            bool first = true;

            foreach (string token in cleaned.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if(first)
                {
                    first = false;
                    builder.Append(token.ToLowerInvariant());
                }
                else
                {
                    // token[0] always exists here because RemoveEmptyEntries drops zero-length
                    // tokens.
                    builder.Append(Char.ToUpperInvariant(token[0]));
                    builder.Append(token.Substring(1));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Puts a hyphen before each uppercase letter except the first character and lowercases
        /// everything: "MyValueX" gives "my-value-x", and runs of capitals are split letter by
        /// letter, so "IOPort" gives "i-o-port".
        /// </summary>
        public static string ToLowerSplitWithHyphen(string original)
        {
            var builder = new System.Text.StringBuilder(original.Length);

            for (int i = 0; i < original.Length; i++)
            {
                if (char.IsUpper(original, i) && i > 0)
                {
                    builder.Append("-");
                }

                builder.Append(char.ToLowerInvariant(original[i]));
            }

            return builder.ToString();
        }

        public static bool IsInvalidFileName(string filename)
        {
            // The set of invalid characters comes from the platform, so the same name can be valid
            // on one OS and invalid on another.
            return filename.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0;
        }

        public static void AppendAttributeAndValue(XElement element, string name, bool value)
        {
            // Written as "True" or "False", which bool.TryParse in the bool reader accepts.
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, int value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, uint value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, short value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, ushort value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, float value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, double value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void AppendAttributeAndValue(XElement element, string name, decimal value)
        {
            AppendAttributeAndValue(element, name, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// For enums this writes the member name, or a comma-separated list for combined flags; the
        /// enum GetAttributeValue overload parses that back. Exact numeric types above bind to
        /// their own non-generic overloads instead of this one.
        /// </summary>
        public static void AppendAttributeAndValue<TResult>(XElement element, string name, TResult value) where TResult : struct, IConvertible
        {
            AppendAttributeAndValue(element, name, value.ToString());
        }

        public static void AppendAttributeAndValue(XElement element, string name, string value)
        {
            // A null or empty value adds no attribute, so a later read of it gives the caller's
            // default; a whitespace-only value is still written.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Adding an attribute whose name already exists on the element throws, so each name
            // can be appended only once per element.
            element.Add(new XAttribute(name, value));
        }

        public static XElement FindChild(string name, XElement node)
        {
            // Returns the first direct child with that name, or null if none exists; note that the
            // element comes second in the parameter list.
            return node.Element(name);
        }

        public static TResult GetAttributeValue<TResult>(XElement node, string name, TResult @default) where TResult : struct, IConvertible
        {
            // Only enums are supported. The check runs before the attribute lookup, so a non-enum
            // type throws even when the attribute is missing.
            if (typeof(TResult).IsEnum == false)
            {
                throw new NotSupportedException(string.Format("TResult must be an enumeration type."));
            }

            TResult res;

            if (node.Attribute(name) != null)
            {
                try
                {
                    // Case-insensitive; accepts member names, comma-separated flag names or
                    // numeric text. Text that is not valid falls back to the default.
                    res = (TResult)Enum.Parse(typeof(TResult), node.Attribute(name).Value, true);
                }
                catch
                {
                    res = @default;
                }
            }
            else
            {
                return @default;
            }

            return res;
        }

        public static string GetAttributeValue(XElement node, string name, string @default)
        {
            if (node.Attribute(name) != null)
            {
                // The raw text is returned even when it is empty; the default is used only when
                // the attribute is absent.
                return node.Attribute(name).Value;
            }

            return @default;
        }

        public static int GetAttributeValue(XElement node, string name, int @default)
        {
            int value;

            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
            // decimals or thousands separators, so "1.0", "1,000" and out-of-range values give the
            // default.
            if (node.Attribute(name) != null && int.TryParse(node.Attribute(name).Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return @default;
        }

        public static uint GetAttributeValue(XElement node, string name, uint @default)
        {
            uint value;

            // For an unsigned type, "-1" fails to parse and the default is returned.
            if (node.Attribute(name) != null && uint.TryParse(node.Attribute(name).Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return @default;
        }

        public static short GetAttributeValue(XElement node, string name, short @default)
        {
            short value;

            if (node.Attribute(name) != null && short.TryParse(node.Attribute(name).Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return @default;
        }

        public static ushort GetAttributeValue(XElement node, string name, ushort @default)
        {
            ushort value;

            if (node.Attribute(name) != null && ushort.TryParse(node.Attribute(name).Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return @default;
        }

        public static float GetAttributeValue(XElement node, string name, float @default)
        {
            if (node.Attribute(name) != null)
            {
                float value;
                // NumberStyles.Float accepts a decimal point and an exponent, so "1e3" gives 1000,
                // but a thousands separator makes parsing fail.
                if (float.TryParse(node.Attribute(name)?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return value;
                }
            }

            return @default;
        }

        public static double GetAttributeValue(XElement node, string name, double @default)
        {
            if (node.Attribute(name) != null)
            {
                double value;
                if (double.TryParse(node.Attribute(name)?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return value;
                }
            }

            return @default;
        }

        public static decimal GetAttributeValue(XElement node, string name, decimal @default)
        {
            if (node.Attribute(name) != null)
            {
                decimal value;
                if (decimal.TryParse(node.Attribute(name)?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return value;
                }
            }

            return @default;
        }

        public static bool GetAttributeValue(XElement node, string name, bool @default)
        {
            if (node.Attribute(name) != null)
            {
                bool value;
                // Only "true" or "false", in any case and with surrounding whitespace, are
                // accepted; "yes" or "1" returns the default here, unlike IsAttributeValueTrue.
                if (bool.TryParse(node.Attribute(name)?.Value, out value))
                {
                    return value;
                }
            }

            return @default;
        }

        public static bool IsAttributeValueTrue(XElement node, string name, bool @default)
        {
            if (node.Attribute(name) == null)
            {
                // The default applies only when the attribute is absent. Once it is present, any
                // text that IsTrueValue does not recognise gives false rather than the default.
                return @default;
            }

            return IsTrueValue(node.Attribute(name)?.Value);
        }

        public static bool TryGetAttributeValue(XElement node, string name, out string value)
        {
            if (node.Attribute(name) != null)
            {
                // True means the attribute exists, even if its value is an empty string.
                value = node.Attribute(name)?.Value;
                return true;
            }

            value = null;
            return false;
        }

        public static void AppendCData(XElement node, string tag, string content)
        {
            // Null or empty content adds no child element at all, so ReadCData later returns an
            // empty string for that tag.
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            node.Add(new XElement(tag, new XCData(content)));
        }
        

        /// <summary>
        /// Example: " Yes " trims to "Yes", fails bool.TryParse, matches "yes" ignoring case, and
        /// returns true. "0", "no" and null all return false.
        /// </summary>
        public static bool IsTrueValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            string localValue = value.Trim();

            bool res = false;

            if (bool.TryParse(localValue, out res))
            {
                return res;
            }

            if ("yes".Equals(localValue, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if ("1".Equals(localValue))
            {
                return true;
            }

            return false;
        }

        public static string ReadCData(XElement node, string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                // With no tag, the node's own text is returned: all of its descendant text, CDATA
                // included, joined together.
                return node.Value;
            }

            // A missing child element gives an empty string, not null.
            return node.Element(tag)?.Value ?? string.Empty;
        }
    }
}
