/*
 * Holds one mobile application's session values: connection, platform, client address and current
 * form. A static helper builds a composite key.
 */
using System;
using System.Net;
namespace BXMobileTester
{
    public class MobileApplicationContext
    {
        public string Key { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public string MobileApplicationId { get; set; }
        public string PlatformType { get; set; }
        public IPAddress ClientIPAddress { get; set; }
        public string CurrentForm { get; set; }
        public static string CreateKey(string server, string database, string applicationId)
        {
            // Joins the parts in order with underscores: server "srv", database "db" and id "PDC"
            // give "srv_db_PDC".
            return String.Format("{0}_{1}_{2}", server, database, applicationId);
        }
    }
}
