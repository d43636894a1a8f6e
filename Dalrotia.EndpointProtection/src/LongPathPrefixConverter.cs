using System;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Converter for path members: reading takes the long-path prefix (\\?\ or \\?\UNC\) off a path,
    /// writing writes the path as it is.
    /// </summary>
    public class LongPathPrefixConverter : JsonConverter
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";

        /// <inheritdoc />
        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var path = (string)reader.Value;
            if (path == null)
            {
                return null;
            }

            if (path.StartsWith(LongUncPathPrefix, StringComparison.Ordinal))
            {
                return @"\\" + path.Substring(LongUncPathPrefix.Length);
            }

            return path.StartsWith(LongPathPrefix, StringComparison.Ordinal) ? path.Substring(LongPathPrefix.Length) : path;
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((string)value);
        }
    }
}
