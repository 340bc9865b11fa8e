using System;

namespace MELBETRA.PortableLibrary
{
    public static class Configuration
    {
        public static class Settings
        {
            // The web services' root, without a trailing slash; the setting MELBETRA_ROOT_URL points it elsewhere.
            public static string RootURL = (Environment.GetEnvironmentVariable("MELBETRA_ROOT_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');
        }
    }
}
