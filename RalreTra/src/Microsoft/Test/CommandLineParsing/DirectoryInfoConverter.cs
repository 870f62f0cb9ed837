/*
 * Turns a string argument into a DirectoryInfo through the standard TypeConverter hooks.
 * CanConvertFrom admits only string, and ConvertFrom wraps that string in a new DirectoryInfo;
 * conversion back to text is left to the base class.
 */
namespace Microsoft.Test.CommandLineParsing
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Converts to and from DirectoryInfo objects.
    /// </summary>
    /// <remarks>
    /// <p>The converter uses the <see cref="DirectoryInfo"/> constructor to create a <see cref="DirectoryInfo" /> instance from
    /// a string.</p>
    /// </remarks>
    public class DirectoryInfoConverter : TypeConverter
    {
        /// <summary>
        /// Creates a DirectoryInfo Instance from the string value.
        /// </summary>
        /// <param name="context">The type descriptor context. This parameter is ignored.</param>
        /// <param name="culture">The culture to use when parsing the string. This parameter is ignored.</param>
        /// <param name="value">The value to convert to a <see cref="DirectoryInfo" />.</param>
        /// <returns>
        /// A <see cref="DirectoryInfo" /> instance contructed from the string passed in.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any value that isn't a string, null included, yields null instead of an exception,
            // and the DirectoryInfo constructor doesn't require the directory to exist.
            return (value != null && value is string) ? new DirectoryInfo((string)value) : null;
        }

        /// <summary>
        /// Can convert from a string to a <see cref="DirectoryInfo"/>.
        /// </summary>
        /// <param name="context">The type descriptor context. This parameter is ignored.</param>
        /// <param name="sourceType">The type attempting to convert into our type.</param>
        /// <returns>
        /// True if <paramref name="sourceType"/> is a string.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Answers true for string only and never defers to the base class.
            return sourceType == typeof(string);
        }
    }
}
