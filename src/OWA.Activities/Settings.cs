/*
 * Application settings class exposing one shared instance, created lazily.
 */
using System.Configuration;

namespace OWA.Activities
{
    public class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance;
        private static object syncObject = new object();

        public static Settings DefaultInstance
        {
            get
            {
                // Checked again inside the lock, so two threads arriving together create just one
                // instance.
                if (defaultInstance == null)
                {
                    lock (syncObject)
                    {
                        if (defaultInstance == null)
                        {
                            defaultInstance = new Settings();
                        }
                    }
                }
                return defaultInstance;
            }
        }
    }
}
