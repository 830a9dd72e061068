using System;

namespace com.cyvilix.common
{
    public class CyvilixUtil
    {
        /**
         * Convert the version number to an int in the following form:
         *    <MAJOR><MINOR><BUILD><REVISION>
         *    NN      NN    NN     NN         
         */
        public static int getVersion(Version ver)
        {
            int major = 0;
            try
            {
                major = Convert.ToInt32(ver.Major);
            }
            catch (Exception ignored) { /* noop */ }
            int minor = 0;
            try
            {
                minor = Convert.ToInt32(ver.Minor);
            }
            catch (Exception ignored) { /* noop */ }
            int build = 0;
            try
            {
                build = Convert.ToInt32(ver.Build);
            }
            catch (Exception ignored) { /* noop */ }
            int rev = 0;
            try
            {
                rev = Convert.ToInt32(ver.Revision);
            }
            catch (Exception ignored) { /* noop */ }
            return ((major * 1000000) + (minor * 10000) + (build * 100) + rev);
        }
    }
}
