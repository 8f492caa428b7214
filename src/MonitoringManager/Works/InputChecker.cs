/*
 * Validation helpers for user input: each check returns allowEmpty for an empty string and
 * otherwise applies its own rule. The value must not be null, because every check reads its Length
 * first.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;

namespace ZennoTo.MonitoringManager.Works
{
    public class InputChecker
    {
        public string INVALID_STRING_SERVER = @"< > | \0 \a \b \t \n \v \f \r ; : * ? \ / _";
        public string INVALID_STRING_FILE = @"< > | \0 \a \b \t \n \v \f \r ; : * ? \ /";

        public InputChecker()
        {
        }

        public bool CheckNumeric(string value, bool allowEmpty)
        {
            if (value.Length <= 0)
            {
                return allowEmpty;
            }

            int number = 0;
            // Only whole numbers in Int32 range pass: "42" and "-7" do, while "4.2" and
            // "2147483648" do not.
            return Int32.TryParse(value, out number);

        }

        public bool CheckServerName(string value, bool allowEmpty)
        {
            if (value.Length <= 0)
            {
                return allowEmpty;
            }

            char[] expr = Path.GetInvalidFileNameChars();
            if (value.LastIndexOfAny(expr) > -1)
            {
                return false;
            }

            // Unlike CheckFileName, server names also reject '_'.
            if (value.IndexOf("_") > -1)
            {
                return false;
            }

            return true;
        }

        public bool CheckFileName(string value, bool allowEmpty)
        {
            if (value.Length <= 0)
            {
                return allowEmpty;
            }

            char[] expr = Path.GetInvalidFileNameChars();
            if (value.LastIndexOfAny(expr) > -1)
            {
                return false;
            }

            return true;
        }

        public bool CheckMailAddress(string value, bool allowEmpty)
        {
            if (value.Length <= 0)
            {
                return allowEmpty;
            }

            // Checks the shape only: one or more non-@ characters, an @, then anything. "a@b"
            // passes; "@b" and "ab" fail.
            Regex regex = new Regex(@"^(?<user>[^@]+)@(?<host>.+)$");
            return regex.IsMatch(value);
        }

        public bool CheckIPAddress(string value, bool allowEmpty)
        {
            if (value.Length <= 0)
            {
                return allowEmpty;
            }

            IPAddress address;
            // Accepts IPv4 and IPv6 text; short forms such as "1" also parse, as 0.0.0.1.
            return IPAddress.TryParse(value, out address);
        }
    }

}
