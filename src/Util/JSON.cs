/*
 * Parses JSON text with Json.NET and rebuilds it as untyped collections. Convert walks the token
 * tree recursively, copying each object's properties into a Hashtable by name and each array, in
 * order, into an ArrayList. Scalars are unwrapped to their plain values.
 */
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HouseClient
{
    public static class JSON
    {
        /// <summary>Objects come back as Hashtable, arrays as ArrayList, values as themselves; bad JSON gives null.</summary>
        public static object JsonDecode(string json)
        {
            try
            {
                // Text that is not valid JSON raises JsonReaderException here, which becomes null.
                return Convert(JToken.Parse(json));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static object Convert(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                Hashtable table = new Hashtable();
                foreach (JProperty property in obj.Properties())
                    table[property.Name] = Convert(property.Value);
                return table;
            }
            JArray array = token as JArray;
            if (array != null)
                return new ArrayList(array.Select(Convert).ToList());
            // Integers come out as long and fractions as double; because JToken.Parse parses dates
            // by default, a date-like string may come out as DateTime.
            return ((JValue)token).Value;
        }
    }
}
