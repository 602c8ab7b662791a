// Stands in for the game's server: the wire format it shares with the game's Net_ST. One message
// is one UTF-8 line: "seq \t TYPE \t token \t token ...". A request's seq comes back on its reply;
// seq 0 is a message the server pushes. Inside a token a backslash, tab, line feed or carriage
// return travels as "\\", "\t", "\n" or "\r".
using System.Collections.Generic;
using System.Text;

namespace GameServer
{
    public static class Wire
    {
        public static string Escape(string token)
        {
            if (string.IsNullOrEmpty(token)) return string.Empty;
            var sb = new StringBuilder(token.Length + 8);
            foreach (char c in token)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        public static string Unescape(string token)
        {
            if (token.IndexOf('\\') < 0) return token;
            var sb = new StringBuilder(token.Length);
            for (int i = 0; i < token.Length; i++)
            {
                char c = token[i];
                if (c == '\\' && i + 1 < token.Length)
                {
                    i++;
                    switch (token[i])
                    {
                        case 't': sb.Append('\t'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        default: sb.Append(token[i]); break;
                    }
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>The tokens of a line, unescaped.</summary>
        public static string[] Split(string line)
        {
            string[] parts = line.Split('\t');
            for (int i = 0; i < parts.Length; i++) parts[i] = Unescape(parts[i]);
            return parts;
        }

        /// <summary>A line of the given tokens.</summary>
        public static string Join(IEnumerable<string> tokens)
        {
            var sb = new StringBuilder();
            bool first = true;
            foreach (string t in tokens)
            {
                if (!first) sb.Append('\t');
                sb.Append(Escape(t));
                first = false;
            }
            return sb.ToString();
        }
    }
}
