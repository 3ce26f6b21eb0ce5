/*
 * Pulls login results out of HTML with plain string search and regex, not an HTML parser.
 * GetSamlResponseAndRelayState finds the SAMLResponse and RelayState input values and joins them
 * into a URL-encoded form body. GetUsernameAndTokenId scans input tags line by line for username
 * and tokenid values and builds a small JSON object from them. Both return an empty string when
 * either value is missing or an exception is caught.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace PelvoVo
{
    static class SamlHelper
    {
        /// <summary>
        /// Finds the first occurrence of the name marker, then the first 'value="' anywhere after
        /// it, and returns the text up to the next double quote. Example: '&lt;input
        /// name="RelayState" value="abc"&gt;' gives 'abc'. The value must come after the name, and
        /// if that tag has no value the search continues into later tags. A missing piece gives an
        /// empty string.
        /// </summary>
        private static string GetValueOfName(string html, string name)
        {
            int valueStart, valueEnd;

            int nameStart = html.IndexOf(name);
            if (nameStart == -1) return string.Empty;

            nameStart += name.Length;
            valueStart = html.IndexOf(@"value=""", nameStart);
            if (valueStart == -1) return string.Empty;

            valueStart += @"value=""".Length;
            valueEnd = html.IndexOf(@"""", valueStart);
            if (valueEnd == -1) return string.Empty;

            return html.Substring(valueStart, valueEnd - valueStart);
        }

        public static string GetSamlResponseAndRelayState(string html)
        {
            try
            {
                string result = string.Empty;
                string samlResponse = GetValueOfName(html, @"name=""SAMLResponse""");
                string relayState = GetValueOfName(html, @"name=""RelayState""");
                samlResponse = System.Net.WebUtility.HtmlDecode(samlResponse);
                relayState = System.Net.WebUtility.HtmlDecode(relayState);
                // Both values are required. The HTML-decoded values are URL-encoded again so that
                // characters such as '&' or '+' inside them cannot break the
                // 'SAMLResponse=...&RelayState=...' pairs.
                if (!string.IsNullOrEmpty(samlResponse) && !string.IsNullOrEmpty(relayState))
                {
                    result += @"SAMLResponse=" + System.Net.WebUtility.UrlEncode(samlResponse) + @"&";
                    result += @"RelayState=" + System.Net.WebUtility.UrlEncode(relayState);
                }

                return result;
            }
            catch (Exception e)
            {
                Log.Write("[Error] GetSamlResponse: {0}", e.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Each regex takes the first double-quoted match on the line, lazily up to the next quote.
        /// An attribute that is absent, or quoted with single quotes, gives null in its tuple slot.
        /// </summary>
        static System.Tuple<string, string> ExtractNameAndValueFromInput(string inputLine)
        {
            // pattern to match name and value attributes
            string namePattern = @"name\s*=\s*""(.*?)""";
            string valuePattern = @"value\s*=\s*""(.*?)""";

            // extract name and value using regex
            Match nameMatch = Regex.Match(inputLine, namePattern);
            Match valueMatch = Regex.Match(inputLine, valuePattern);

            // return extracted values, or null if not found
            return new System.Tuple<string, string>(
                nameMatch.Success ? nameMatch.Groups[1].Value : null,
                valueMatch.Success ? valueMatch.Groups[1].Value : null
            );
        }

        public static string GetUsernameAndTokenId(string html)
        {
            string result = string.Empty;

            try
            {
                string username = string.Empty;
                string tokenid = string.Empty;

                // Only lines containing '<input' are read, so name and value must be on the same
                // line as the tag start. A later input with the same name overwrites the earlier
                // value. Values are used as written, without HTML decoding.
                foreach (string line in html.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                {
                    if (line.Contains("<input"))
                    {
                        var pair = ExtractNameAndValueFromInput(line);
                        var nameAttribute = pair.Item1;
                        var valueAttribute = pair.Item2;

                        if ((nameAttribute != null) && (valueAttribute != null))
                        {
                            if (nameAttribute.Equals("username"))
                            {
                                username = valueAttribute;
                            }
                            else if (nameAttribute.Equals("tokenid"))
                            {
                                tokenid = valueAttribute;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(tokenid))
                {
                    // Backslashes and quotes in the values are escaped for the JSON.
                    username = username.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    tokenid = tokenid.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    // Example: username ab and tokenid 7 give {"username": "ab", "tokenid" : "7"}.
                    result = "{\"username\": \"" + username + "\", \"tokenid\" : \"" + tokenid + "\"}";
                }
            }
            catch (Exception e)
            {
                Log.Write("[Error] GetUsernameAndTokenId: {0}", e.Message);
            }

            return result;

        }
    }
}
