/*
 * Holds an event and can refill itself from the graph endpoint by id, in the same way as
 * FBComment. It also carries a static helper, MinArray, which tries every plus/minus sign
 * assignment over an integer array and returns the smallest signed sum.
 */
namespace FBEntities.FBObjects {
    using System;

    using Newtonsoft.Json.Linq;

    using XFControls.Utils;

    public class FBEvent : IFBObject {
        public DateTime end_time;
        public string id;
        public string location;
        public string name;
        public string rsvp_status;
        public DateTime start_time;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }

        public void Parse() {
            if (string.IsNullOrEmpty(this.id)) {
                return;
            }

            string url = string.Format("https://graph.{0}.com/{1}?{2}", SyveNix.Settings.Domain, this.id, FBParseUtilities.authKey);

            var webr = new WebDownloaderWrapper(url);
            string json = webr.Download();
            if (string.IsNullOrEmpty(json)) {
                return;
            }

            var obj = JObject.Parse(json);
            this.Parse(obj);
        }

        public static int MinArray(int[] array) {                      
            int overmax = array.Length;
            int min = int.MaxValue;

            // Loops over all 2^n sign masks, so the work grows exponentially with array length. An
            // empty array gives one mask and a result of 0. Example: {3, 1} yields 4, -2, 2 and
            // -4, so the result is -4.
            for (int i = 0; i < Math.Pow(2, overmax); i++) {
                min = Math.Min(CalcMin(array, i), min);
            }

            return min;
        }

        // negation is binary on every bit
        // check for each bit if needs to be inversed
        // or not
        private static int CalcMin(int[] array, int negs) {
            int ret = 0;
            for (int x = 0; x < array.Length; x++) {
                int mul = 1;

                // Once the mask has no set bits left, the remaining elements keep +1.
                if (negs != 0) {
                    mul = ((negs % 2 == 1) ? -1 : 1); // if odd then multiple by "negative 1" else "1"
                    negs >>= 1; // base 2 shift right
                }
                ret += array[x] * mul;
            }
            return ret;
        }
    }
}
