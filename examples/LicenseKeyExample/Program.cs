using System;
using Privobex.ProGet.Licensing;

namespace LicenseKeyExample
{
    /// <summary>
    /// Checks the ProGet license key given on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string key = string.Join(" ", args);
            try
            {
                var license = new ProGetLicenseKey(key);
                Console.WriteLine("Accepted; expires: {0}", license.ExpiresDate.HasValue ? license.ExpiresDate.Value.ToString("yyyy-MM-dd") : "never");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Refused: {0}", ex.Message);
                return 1;
            }
        }
    }
}
