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
            // A null version makes every property access throw; those are swallowed, so the result
            // is 0.
            int major = 0;
            try
            {
                major = ver.Major;
            }
            catch (Exception ignored) { /* noop */ }
            int minor = 0;
            try
            {
                minor = ver.Minor;
            }
            catch (Exception ignored) { /* noop */ }
            int build = 0;
            try
            {
                build = ver.Build;
            }
            catch (Exception ignored) { /* noop */ }
            int rev = 0;
            try
            {
                rev = ver.Revision;
            }
            catch (Exception ignored) { /* noop */ }
            return ((major * 1000000) + (minor * 10000) + (build * 100) + rev);
        }
    }
}
