/*
 * Holds one license record as public fields and supplies the helpers around it. ParseDate and
 * ParseInt turn reply text into values and fall back to defaults instead of throwing. GetSign
 * derives a machine signature by hashing the user name, domain, processor identifier variable and
 * the processor ID read through WMI. Clear resets a record and refills Version from the assembly
 * file version and Sign from GetSign, and the parameterless constructor runs it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace LockManager
{
    public class UserIP
    {
        public string method;
        public string IP;
        public string IP_To;
        public string Country;
        public DateTime AccessTime;
        public DateTime ExpireTime;
        public string Version;
        public string User;
        public string Company;
        public string Sign;
        public string PGPPublic;
        public int NumberOfUse;
        public string[] IPList;
        /// <summary>
        /// Every field that Clear touches gets a defined value, including a fresh signature.
        /// </summary>
        public UserIP()
        {
            Clear();
        }
        /// <summary>
        /// Sets only IP; Clear does not run, so the string fields stay null and Sign is not
        /// computed.
        /// </summary>
        public UserIP(string _IP)
        {
            IP = _IP;
        }
        public override string ToString()
        {
            string output = IP + ";" + Company + ": " + User + ":" + ExpireTime.ToString() + "," + NumberOfUse.ToString();

            return output;
        }
        /// <summary>
        /// Returns the FileVersion of the running assembly; the catch rethrows, so failures reach
        /// the caller.
        /// </summary>
        public static string GetDLLVersion()
        {
            try
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string version = fileVersionInfo.FileVersion;
                return version;
            }
            catch { throw; }
        }
        /// <summary>
        /// Reads fixed offsets of the yyyy-MM-dd HH:mm:ss layout; short or non-numeric text, or an
        /// impossible date, gives DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDate(string str_date)
        {
            DateTime date;
            try
            {
                int yy = int.Parse(str_date.Substring(0, 4));
                int MM = int.Parse(str_date.Substring(5, 2));
                int dd = int.Parse(str_date.Substring(8, 2));
                int HH = int.Parse(str_date.Substring(11, 2));
                int mm = int.Parse(str_date.Substring(14, 2));
                int ss = int.Parse(str_date.Substring(17, 2));
                date = new DateTime(yy, MM, dd, HH, mm, ss);
            }
            catch
            {

                date = new DateTime();
            }
            return date;
        }
        /// <summary>
        /// Any text int.Parse rejects, including null or an out-of-range number, becomes 0.
        /// </summary>
        public static int ParseInt(string str_number)
        {
            int number;
            try
            {
                number = int.Parse(str_number);
            }
            catch
            {

                number = 0;
            }
            return number;
        }
        /// <summary>
        /// Returns the processorID of the first processor WMI reports, or an empty string when the
        /// query fails or the value is null, so GetSign still produces a hash.
        /// </summary>
        public static string CPU_ID()
        {
            string cpuInfo = string.Empty;

            try
            {
                ManagementClass mc = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["processorID"].Value.ToString();

                    break;
                }

            }
            catch
            {
            }

            return cpuInfo;
        }
        public static string GetSign()
        {
            var tmp = Environment.UserName + ";" + Environment.UserDomainName + ";" + Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") + ";" + UserIP.CPU_ID();
            var textBytes = System.Text.Encoding.UTF8.GetBytes(tmp);
            var hash = SHA256.Create().ComputeHash(textBytes);
            // BitConverter gives dash-separated uppercase hex pairs; dropping the dashes leaves
            // the 32-byte hash as 64 hex characters.
            var hashString = BitConverter.ToString(hash).Replace("-", string.Empty);
            return hashString;
        }
        /// <summary>
        /// Resets the record to defaults; IP_To and IPList are not touched, and each call runs the
        /// WMI query again through GetSign.
        /// </summary>
        public void Clear()
        {
            method = String.Empty;
            IP = String.Empty;
            Country = String.Empty;
            AccessTime = new DateTime();
            ExpireTime = new DateTime();
            Version = GetDLLVersion();
            User = String.Empty;
            Company = String.Empty;
            PGPPublic = String.Empty;
            // A cleared record counts one use.
            NumberOfUse = 1;
            Sign = GetSign();
        }
    }
}
