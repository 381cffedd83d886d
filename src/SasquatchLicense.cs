/*
 * Runs before Grasshopper loads the plugin's components, first registering the category icon. When
 * LimitedLicense is set, it reads the current date from a public time server and aborts loading
 * unless that date comes before Expiration. GetNistTime performs the HTTP request and returns
 * DateTime.MaxValue when the server does not answer with OK, which the caller treats like a failed
 * lookup.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Cache;
using Sasquatch.Properties;

namespace Sasquatch
{
    public class SasquatchLicense : GH_AssemblyPriority
    {
        public static bool LimitedLicense = false; //If true, checks date from nist.gov online

        /// <summary>
        /// Compared strictly, so a fetched date equal to or after this value stops loading.
        /// </summary>
        public static DateTime Expiration = new DateTime(2019, 04, 01);

        public override GH_LoadingInstruction PriorityLoad()
        {
            Grasshopper.Instances.ComponentServer.AddCategoryIcon("Sasquatch", Resource.Sasquatch16x16);



            // MaxValue stands for "date unknown"; any failure leaves or resets it to this value,
            // which fails the check below.
            DateTime currentDate = DateTime.MaxValue;

            if (LimitedLicense)
            {
                try
                {
                    // Network errors, and Convert.ToInt64 on a missing time field, throw here and
                    // are caught below.
                    currentDate = GetNistTime();

                }
                catch (Exception e)
                {
                    Console.WriteLine("An error occurred: '{0}'", e);
                    currentDate = DateTime.MaxValue;
                }

                // Proceeding needs both a known date and one strictly before Expiration; otherwise
                // the user sees a message and the components are not loaded.
                if (currentDate != DateTime.MaxValue && currentDate < Expiration)
                {
                    MessageBox.Show("Sasquatch by Brightline Design is licensed until " + Expiration.ToString("D") + ".");
                    return GH_LoadingInstruction.Proceed;
                }
                else
                {
                    MessageBox.Show("Sasquatch by Brightline Design has expired or you are not connected to the internet. Please connect to the internet or contact licensing@brightline.example for an updated license.");
                    return GH_LoadingInstruction.Abort;
                }
            }
            return GH_LoadingInstruction.Proceed;
        }

        public static DateTime GetNistTime()
        {
            DateTime dateTime = DateTime.MaxValue;

            // This setting is process-wide, not limited to this request.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");
            myHttpWebRequest.Method = "GET";
            myHttpWebRequest.Accept = "text/html, application/xhtml+xml, */*";
            myHttpWebRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
            myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
            // NoCacheNoStore keeps a cached response from supplying a stale time.
            myHttpWebRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();

            if (myHttpWebResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                Stream responseStream = myHttpWebResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);

                string response = streamReader.ReadToEnd();
                // The lookbehind captures the text between time=" and the next quote; Value is
                // empty when nothing matches.
                string time = System.Text.RegularExpressions.Regex.Match(response, @"(?<=\btime="")[^""]*").Value;

                // The value is read as microseconds since the Unix epoch, and dividing by 1000
                // gives milliseconds. Example: 1,500,000 becomes 1500 ms, 1.5 seconds past the
                // epoch.
                double milliseconds = Convert.ToInt64(time) / 1000.0;
                // ToLocalTime treats the epoch, which has unspecified kind, as UTC and converts
                // the result to local time before it is compared with Expiration.
                dateTime = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds).ToLocalTime();
            }

            return dateTime;
        }
    }
}
