/*
 * Reads the monitor's supported brightness levels and its current brightness through WMI. When an
 * argument contains "%", it sets the brightness to a supported level chosen from that percentage.
 * Main fills the shared level and argument arrays first, and the setter path reads them
 * afterwards. The process exit code is the brightness read before any change, or 311 when no
 * levels are reported.
 */
using System;
using System.Linq;
using System.Management;

namespace DorneVel
{
    internal class Program
    {
        /// <summary>
        /// Supported levels from the first WMI monitor object. It is empty when the query fails or
        /// finds nothing, which skips both the read and the set.
        /// </summary>
        private static byte[] bLevels;
        private static string[] arguments;

        /// <summary>
        /// The returned value becomes the process exit code.
        /// </summary>
        private static int Main(string[] args)
        {
            arguments = args;

            int brightness = 311;

            // Must run before startup_brightness, which reads bLevels.
            bLevels = GetBrightnessLevels();

            if (bLevels.Count() > 0)
            {
                // Read before any change, so a set request still returns the old value.
                brightness = GetBrightness();
            }

            if (Array.FindIndex(args, item => item.Contains("%")) > -1)
            {
                startup_brightness();
            }

            return brightness;
        }

        private static void startup_brightness()
        {
            // Only the first argument containing "%" is used; later ones are ignored.
            int index = Array.FindIndex(arguments, item => item.Contains("%"));
            string levelString = arguments[index];

            // A length above one skips a bare "%" with no number before it.
            if (levelString.Length > 1 && bLevels.Count() > 0)
            {
                // Text before the first "%" that isn't a 16-bit integer sets nothing.
                short newPercentage;

                // The upper bound is the last element of the level list, whatever order the list
                // has.
                if (Int16.TryParse(levelString.Split('%').ElementAt(0), out newPercentage) && (newPercentage >= 0) && (newPercentage <= bLevels[bLevels.Count() - 1]))
                {
                    byte targetLevel = 100;

                    // Takes the first level in array order at or above the request, e.g. levels
                    // {0, 25, 50, 75, 100} with "60%" give 75; if no level qualifies, 100 is sent.
                    foreach (byte bLevel in bLevels)
                    {
                        if (bLevel >= newPercentage)
                        {
                            targetLevel = bLevel;
                            break;
                        }
                    }

                    SetBrightness(targetLevel);
                }
            }
        }

        private static int GetBrightness()
        {
            // Exceptions from this query are not caught here, unlike in GetBrightnessLevels.
            ManagementScope currentScope = new ManagementScope("root\\WMI");
            SelectQuery currentQuery = new SelectQuery("WmiMonitorBrightness");
            ManagementObjectSearcher currentSearcher = new ManagementObjectSearcher(currentScope, currentQuery);
            ManagementObjectCollection objectCollection = currentSearcher.Get();

            byte currentBrightness = 0;

            foreach (ManagementObject currentObject in objectCollection)
            {
                // Only the first monitor object is read.
                currentBrightness = (byte)currentObject.GetPropertyValue("CurrentBrightness");
                break;
            }

            objectCollection.Dispose();
            currentSearcher.Dispose();

            return currentBrightness;
        }

        private static byte[] GetBrightnessLevels()
        {
            ManagementScope currentScope = new ManagementScope("root\\WMI");
            SelectQuery currentQuery = new SelectQuery("WmiMonitorBrightness");
            ManagementObjectSearcher currentSearcher = new ManagementObjectSearcher(currentScope, currentQuery);
            byte[] supportedLevels = new byte[0];

            // Any failure in the query or the cast leaves supportedLevels empty.
            try
            {
                ManagementObjectCollection objectCollection = currentSearcher.Get();

                foreach (ManagementObject currentObject in objectCollection)
                {
                    supportedLevels = (byte[])currentObject.GetPropertyValue("Level");
                    break;
                }

                objectCollection.Dispose();
                currentSearcher.Dispose();
            }
            catch (Exception)
            {
            }

            return supportedLevels;
        }

        private static void SetBrightness(byte targetBrightness)
        {
            ManagementScope currentScope = new ManagementScope("root\\WMI");
            SelectQuery currentQuery = new SelectQuery("WmiMonitorBrightnessMethods");
            ManagementObjectSearcher currentSearcher = new ManagementObjectSearcher(currentScope, currentQuery);
            ManagementObjectCollection objectCollection = currentSearcher.Get();

            foreach (ManagementObject currentObject in objectCollection)
            {
                // Only the first object receives the call, with UInt32.MaxValue as the first
                // argument and the chosen level as the second.
                currentObject.InvokeMethod("WmiSetBrightness", new Object[] { UInt32.MaxValue, targetBrightness });
                break;
            }

            objectCollection.Dispose();
            currentSearcher.Dispose();
        }
    }
}
