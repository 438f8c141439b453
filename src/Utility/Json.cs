/*
 * Builds a JSON object text by hand from key/value string arrays. Keys keep their first-seen
 * order, and plain string values are escaped.
 */
using System.Collections.Generic;
using System.Text;

namespace Utility
{
    /// <summary>
    /// 把 {key, text} 或 {key, json, "1", "1"} 项拼成一个 JSON 对象；同一个 key 的多项合成数组
    /// </summary>
    public static class Json
    {
        public static string Parse(IList<string[]> items)
        {
            List<string> keys = new List<string>();
            Dictionary<string, List<string>> values = new Dictionary<string, List<string>>();
            foreach (string[] item in items)
            {
                // The keys list keeps first-seen order, because the Dictionary alone does not
                // promise any order.
                if (!values.ContainsKey(item[0]))
                {
                    keys.Add(item[0]);
                    values[item[0]] = new List<string>();
                }
                // A four-element item's value is taken as ready-made JSON, and any other length is
                // quoted as a string; an item shorter than two elements throws.
                values[item[0]].Add(item.Length == 4 ? item[1] : Quote(item[1]));
            }

            List<string> members = new List<string>();
            foreach (string key in keys)
            {
                List<string> value = values[key];
                // One value is written bare and several as an array. For example, items {a,x},
                // {a,y} and {b,1,1,1} give {"a":["x","y"],"b":1}, and no items give {}.
                members.Add(Quote(key) + ":" + (value.Count == 1 ? value[0] : "[" + string.Join(",", value) + "]"));
            }
            return "{" + string.Join(",", members) + "}";
        }

        private static string Quote(string text)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
