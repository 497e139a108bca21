/*
 * Exchanges license records with a remote service by turning a UserIP into a JSON-like string,
 * POSTing it to one endpoint and parsing the reply back into a UserIP. Save, Load, Delete and List
 * each copy the caller's fields into a fresh UserIP tagged with a method name, serialize it with
 * SerializeUserIP, send it through Send, and read the answer. Load and List unescape the reply and
 * parse it with ParseUserIP, which splits it with JSONSplitToList. The parameterless Load
 * registers the machine with Save when the service returns no IP, then loads again. A failed
 * request yields an empty reply, which Load and List treat as no record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
namespace LockManager
{
    public class ClassLock
    {
        public ClassLock()
        {
        }
        /// <summary>
        /// Endpoint for every request: the LOCKMANAGER_URL environment variable if set, otherwise
        /// the built-in default, read once per instance.
        /// </summary>
        private readonly string PACI = Environment.GetEnvironmentVariable("LOCKMANAGER_URL") ?? @"https://licensing.example/Files/LockManager.asmx";
        /// <summary>
        /// Returns the endpoint URL, not any record data.
        /// </summary>
        public override string ToString()
        {
            string toString = this.PACI;
            return toString;
        }

        /// <summary>
        /// Backslash-escapes carriage return, newline, tab, form feed, backspace, backslash, double
        /// quote and slash so a value can sit inside a quoted field; for example a"b becomes a\"b.
        /// ParseUserIP reverses this with Regex.Unescape.
        /// </summary>
        public string Escape(string ret)
        {
            string result = String.Empty;

            // With null input, ret?.Length is null, the comparison is false and the loop never
            // runs, so null comes back as an empty string.
            for (int i = 0; i < ret?.Length; i++)
            {
                char chr = ret[i];

                switch (chr)
                {
                    case '\r':
                        result += "\\r";
                        break;
                    case '\n':
                        result += "\\n";
                        break;
                    case '\\':
                        result += "\\\\";
                        break;
                    case '\t':
                        result += "\\t";
                        break;
                    case '"':
                        result += "\\\"";
                        break;
                    case '/':
                        result += "\\/";
                        break;
                    case '\f':
                        result += "\\f";
                        break;
                    case '\b':
                        result += "\\b";
                        break;
                    default:
                        result += chr;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the reply body on every comma into name:value pieces for ParseUserIP, with extra
        /// handling for pieces whose value opens with a triple quote mark.
        /// </summary>
        public List<String> JSONSplitToList(string json)
        {
            List<String> ret = json.Split(',').ToList();

            for (int i = 0; i < ret.Count; i++)
            {
                // For a matching piece, k keeps its index and i moves one past it, so ret[i - 1]
                // below refers back to that same piece; its triple-quote markers are then cut down
                // to single quotes.
                if (ret[i].Contains(@""":"""""""))
                {
                    { int k = i++; while (i < ret.Count && !ret[k].Contains(@"""""""")) { ret[k] += @""",""" + ret[i]; ret.RemoveAt(i); } }
                    ret[i - 1] = ret[i - 1].Replace(@""":""""""", "\"").Replace(@"""""""", "\"");
                }
            }

            return ret;
        }
        /// <summary>
        /// Builds the request body by hand from the record's fields in a fixed order; only Sign and
        /// PGPPublic go through Escape.
        /// </summary>
        internal string SerializeUserIP(ref UserIP user)
        {
            List<String> lst = new List<string>();

            lst.Add("\"method\":\"" + user.method + "\"");
            lst.Add("\"IP\":\"" + user.IP + "\"");
            lst.Add("\"IP_To\":\"" + user.IP_To + "\"");
            lst.Add("\"Country\":\"" + user.Country + "\"");
            // Both times use the yyyy-MM-dd HH:mm:ss layout, whose fixed character offsets
            // ParseDate depends on.
            lst.Add("\"AccessTime\":\"" + user.AccessTime.ToString("yyyy-MM-dd HH:mm:ss") + "\"");
            lst.Add("\"ExpireTime\":\"" + user.ExpireTime.ToString("yyyy-MM-dd HH:mm:ss") + "\"");
            lst.Add("\"Version\":\"" + user.Version + "\"");
            lst.Add("\"User\":\"" + user.User + "\"");
            lst.Add("\"Company\":\"" + user.Company + "\"");
            lst.Add("\"NumberOfUse\":\"" + 1000);
            lst.Add("\"Sign\":\"" + Escape(user.Sign) + "\"");
            lst.Add("\"PGPPublic\":\"" + Escape(user.PGPPublic) + "\"");
            lst.Add("\"NumberOfUse\":\"" + user.NumberOfUse.ToString() + "\"");

            // Entries are joined with a quoted-comma separator and wrapped in braces; ParseUserIP
            // strips every double quote before splitting, so the extra quote marks never reach
            // parsed values.
            var json = "{" + String.Join(@""",""", lst.ToArray()) + @"""}";

            return json;
        }
        /// <summary>
        /// Turns a reply into a UserIP, starting from the defaults set by the parameterless
        /// constructor so any field the reply omits keeps its default.
        /// </summary>
        internal UserIP ParseUserIP(string json)
        {
            UserIP user = new UserIP();

            if (json.Length > 4)
                json = json.Trim().Substring(2, json.Length - 4);

            foreach (String prop in JSONSplitToList(json))
            {
                // Each property is parsed inside its own try, so one malformed piece is skipped
                // and the rest still fill the record.
                try
                {
                    var sp = prop.Replace("\"", String.Empty).Split(':');
                    var name = sp[0];
                    // The value is rejoined with colons, so a time such as 12:30:45 stays whole
                    // instead of being cut at its first colon.
                    var value = String.Join(":", sp.ToList().Skip(1).ToArray());
                    switch (name)
                    {
                        case "method":
                            user.method = value;
                            break;
                        case "IP":
                            user.IP = value;
                            break;
                        case "IP_To":
                            user.IP_To = value;
                            break;
                        case "Country":
                            // Country, Sign and PGPPublic are unescaped again, undoing the
                            // backslash sequences Escape added.
                            user.Country = Regex.Unescape(value);
                            break;
                        case "Version":
                            user.Version = value;
                            break;
                        case "User":
                            user.User = value;
                            break;
                        case "Company":
                            user.Company = value;
                            break;
                        case "AccessTime":
                            user.AccessTime = UserIP.ParseDate(value);
                            break;
                        case "ExpireTime":
                            user.ExpireTime = UserIP.ParseDate(value);
                            break;
                        case "Sign":
                            user.Sign = Regex.Unescape(value);
                            break;
                        case "PGPPublic":
                            user.PGPPublic = Regex.Unescape(value);
                            break;
                        case "NumberOfUse":
                            user.NumberOfUse = UserIP.ParseInt(value);
                            break;
                        case "IPList":
                            user.IPList = new String[] { };
                            user.IPList = value.Split(',').Where(e => (e.Length > 6)).ToArray();
                            break;
                        default: break;
                    }
                }
                catch { }
            }
            return user;
        }
        /// <summary>
        /// POSTs the body to the endpoint and returns the whole response text; any exception along
        /// the way is swallowed and gives an empty string.
        /// </summary>
        private string Send(string data)
        {
            try
            {
                HttpWebRequest uri = (HttpWebRequest)HttpWebRequest.Create(new Uri(PACI));
                uri.Method = "POST";
                uri.ContentType = "application/x-www-form-urlencoded";
                StreamWriter requestWriter = new StreamWriter(uri.GetRequestStream());
                requestWriter.Write(data);
                requestWriter.Close();
                WebResponse webResponse = uri.GetResponse();
                StreamReader responseReader = new StreamReader(webResponse.GetResponseStream());

                string output = responseReader.ReadToEnd();
                responseReader.Close();
                return output;
            }
            catch { }
            return string.Empty;
        }
        /// <summary>
        /// Loads the record that matches this machine's signature; when none comes back, registers
        /// it with the current user name, domain, a fresh signature and a use count of 10, then
        /// loads once more.
        /// </summary>
        public UserIP Load()
        {
            UserIP user = new UserIP();
            user.Sign = UserIP.GetSign();

            Load(ref user);
            // Load(ref) clears the record when the reply is empty or [], and Clear empties IP, so
            // an empty IP here means nothing is registered.
            if (user.IP == String.Empty)
            {
                user.User = Environment.UserName;
                user.Company = Environment.UserDomainName;
                user.Sign = UserIP.GetSign();
                user.NumberOfUse = 10;

                // Save throws on any reply other than OK, so a failed registration leaves this
                // method through that exception.
                if (!Save(ref user))
                    user.Clear();

                Load(ref user);
            }

            return user;
        }
        /// <summary>
        /// Sends a save request built from a copy of the record, without IP_To or PGPPublic; any
        /// reply but OK throws an exception with the text Check Connection, including the empty
        /// reply of a failed request.
        /// </summary>
        public bool Save(ref UserIP user)
        {
            UserIP muser = new UserIP()
            {
                method = "save"
                ,
                IP = user.IP
                ,
                Country = user.Country
                ,
                AccessTime = user.AccessTime
                ,
                ExpireTime = user.ExpireTime
                ,
                Version = user.Version
                ,
                User = user.User
                ,
                Company = user.Company
                ,
                Sign = user.Sign
                ,
                NumberOfUse = user.NumberOfUse
            };
            string ret = Send(SerializeUserIP(ref muser));
            if (ret != "OK")
            {
                throw new Exception("Check Connection");
            }
            return ret == "OK";
        }
        /// <summary>
        /// Asks the service for the record and copies the returned fields into the caller's object
        /// through the ref parameter.
        /// </summary>
        public void Load(ref UserIP user)
        {
            UserIP muser = new UserIP()
            {
                method = "load"
                ,
                IP = user.IP
                ,
                Country = user.Country
                ,
                AccessTime = user.AccessTime
                ,
                ExpireTime = user.ExpireTime
                ,
                Version = user.Version
                ,
                User = user.User
                ,
                Company = user.Company
                ,
                Sign = user.Sign
                ,
                NumberOfUse = user.NumberOfUse
            };

            string json = Send(SerializeUserIP(ref muser));
            // The whole reply is unescaped before parsing, and ParseUserIP unescapes some fields a
            // second time.
            json = Regex.Unescape(json);

            // No record clears the caller's object, which also recomputes Version and Sign.
            if (json == "[]" || String.IsNullOrEmpty(json))
                user.Clear();
            else
            {
                try
                {
                    muser = ParseUserIP(json);
                    // Fields are copied only when the returned signature equals the one sent, so a
                    // record for another signature leaves the caller's object unchanged.
                    if (user.Sign == muser.Sign)
                    {
                        user.IP = muser.IP;
                        user.Country = muser.Country;
                        user.AccessTime = muser.AccessTime;
                        user.ExpireTime = muser.ExpireTime;
                        user.Version = muser.Version;
                        user.User = muser.User;
                        user.Company = muser.Company;
                        user.Sign = muser.Sign;
                        user.NumberOfUse = muser.NumberOfUse;
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Sends a delete request; true only for an OK reply, and unlike Save it never throws, so a
        /// failed request just returns false.
        /// </summary>
        public bool Delete(ref UserIP user)
        {
            UserIP muser = new UserIP()
            {
                method = "delete"
                ,
                IP = user.IP
                ,
                Country = user.Country
                ,
                AccessTime = user.AccessTime
                ,
                ExpireTime = user.ExpireTime
                ,
                Version = user.Version
                ,
                User = user.User
                ,
                Company = user.Company
                ,
                Sign = user.Sign
                ,
                NumberOfUse = user.NumberOfUse
            };
            string ret = Send(SerializeUserIP(ref muser));
            return ret == "OK";
        }
        /// <summary>
        /// Lists addresses in a range: IP carries the lower bound and IP_To the upper one, with the
        /// other fields copied from the caller.
        /// </summary>
        public List<String> List(ref UserIP user, string IP_from, string IP_to)
        {
            List<String> ret = new List<string>();
            UserIP muser = new UserIP()
            {
                method = "list"
                ,
                IP = IP_from
            ,
                IP_To = IP_to
                ,
                Country = user.Country
                ,
                AccessTime = user.AccessTime
                ,
                ExpireTime = user.ExpireTime
                ,
                Version = user.Version
                ,
                User = user.User
                ,
                Company = user.Company
            ,
                Sign = user.Sign
                ,
                NumberOfUse = user.NumberOfUse
            };
            string json = Send(SerializeUserIP(ref muser));
            json = Regex.Unescape(json);
            // An empty or [] reply, including one from a failed request, gives an empty list.
            if (json == "[]" || String.IsNullOrEmpty(json))
                return ret;
            try
            {
                // If the reply has no IPList entry, IPList stays null; the exception from
                // iterating it is caught and the empty list is returned.
                muser = ParseUserIP(json);
                foreach (string u in muser.IPList)
                {
                    ret.Add(u);
                }
            }
            catch { }
            return ret;
        }
    }
}
