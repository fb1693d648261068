/*
 * Shared helpers of the executors: empty checks, number parsing and cleaning of UI-formatted
 * numbers, the client's null date, and the database type switch with the conversion of SQL Server
 * query text to HANA syntax.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BxLibCore
{
    public static class BxCoreUtility
    {
        // The date the client shows as an empty date field.
        public static readonly DateTime NULL_Date = new DateTime(1899, 12, 30);

        // True when the company database runs on HANA instead of SQL Server.
        public static bool DBTYPE_HANA { get; set; }

        public static bool IsEmpty(string value)
        {
            return value == null || value.Trim().Length == 0;
        }

        public static int IntParse(string value)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            return 0;
        }

        // Turns a number as the UI shows it ("1.234,50 EUR", "USD -1,234.50", "12-") into the invariant
        // form ("1234.50", "-1234.50", "-12"). Text that holds no digit is returned trimmed, or as "0"
        // when emptyAsZero is set and it is empty.
        public static string CleanNumber(string value, bool emptyAsZero)
        {
            if (IsEmpty(value))
                return emptyAsZero ? "0" : (value ?? "").Trim();

            StringBuilder sb = new StringBuilder();
            bool negative = false;
            foreach (char c in value)
            {
                if (char.IsDigit(c) || c == '.' || c == ',')
                    sb.Append(c);
                else if (c == '-' || c == '(')
                    negative = true;
            }
            string number = sb.ToString().Trim('.', ',');
            if (!Regex.IsMatch(number, "[0-9]"))
                return value.Trim();

            int lastDot = number.LastIndexOf('.');
            int lastComma = number.LastIndexOf(',');
            char decimalSeparator;
            if (lastDot >= 0 && lastComma >= 0)
                decimalSeparator = lastDot > lastComma ? '.' : ',';
            else if (lastDot >= 0)
                decimalSeparator = number.IndexOf('.') == lastDot ? '.' : ' ';
            else if (lastComma >= 0)
                decimalSeparator = number.IndexOf(',') == lastComma ? ',' : ' ';
            else
                decimalSeparator = ' ';

            StringBuilder result = new StringBuilder();
            if (negative) result.Append('-');
            for (int i = 0; i < number.Length; i++)
            {
                char c = number[i];
                if (char.IsDigit(c))
                    result.Append(c);
                else if (c == decimalSeparator)
                    result.Append('.');
            }
            return result.ToString();
        }

        // Rewrites SQL Server syntax the scripts use into HANA syntax; text inside string literals
        // stays as it is.
        public static string ConvertSQLToHANAWithoutParameters(string sql)
        {
            if (IsEmpty(sql)) return sql;

            StringBuilder sb = new StringBuilder();
            int top = -1;
            string[] parts = sql.Split('\'');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) sb.Append('\'');
                string part = parts[i];
                if (i % 2 == 0)
                {
                    Match m = Regex.Match(part, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
                    if (m.Success && top < 0)
                    {
                        top = int.Parse(m.Groups[1].Value);
                        part = part.Substring(0, m.Index) + "SELECT " + part.Substring(m.Index + m.Length);
                    }
                    part = Regex.Replace(part, @"\[([^\]]*)\]", "\"$1\"");
                    part = Regex.Replace(part, @"\bdbo\.", "", RegexOptions.IgnoreCase);
                    part = Regex.Replace(part, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
                    part = Regex.Replace(part, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
                    part = Regex.Replace(part, @"\bLEN\s*\(", "LENGTH(", RegexOptions.IgnoreCase);
                    part = Regex.Replace(part, @"\bGETDATE\s*\(\s*\)", "CURRENT_TIMESTAMP", RegexOptions.IgnoreCase);
                }
                sb.Append(part);
            }
            string result = sb.ToString().TrimEnd();
            if (top >= 0)
            {
                bool semicolon = result.EndsWith(";");
                if (semicolon) result = result.Substring(0, result.Length - 1);
                result += " LIMIT " + top + (semicolon ? ";" : "");
            }
            return result;
        }
    }
}
