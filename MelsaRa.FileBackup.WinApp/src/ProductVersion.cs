using MelsaRa.FileBackup.WinApp.Properties;
using System;
using System.Reflection;

namespace MelsaRa.FileBackup.WinApp
{
    /// <summary>
    /// Static accessors for metadata read from attributes on the executing assembly; absent
    /// attributes yield an empty string.
    /// </summary>
    public static class ProductVersion
    {
        /// <summary>
        /// Static and unsynchronised, so two threads reading ProductName for the first time at once
        /// may both run the lookup and store the same value.
        /// </summary>
        static string _ProductName;
        static string _Copyright;

        /// <summary>
        /// Each address property formats VersionString into a fixed address on every read, so a
        /// version of 2.5.13 ends the address with v=2.5.13.
        /// </summary>
        public static string UpdateURI
        {
            get
            {
                return string.Format("https://links.example/91454?v={0}", VersionString);
            }
        }
        public static string HomeURI
        {
            get
            {
                return string.Format("https://links.example/91456?v={0}", VersionString);
            }
        }
        public static string ChangeLogURI
        {
            get
            {
                return string.Format("https://links.example/91455?v={0}", VersionString);
            }
        }
        public static string ProductPageURI
        {
            get
            {
                return string.Format("https://links.example/91453?v={0}", VersionString);
            }
        }
        public static string ProductEULAURI
        {
            get
            {
                return string.Format("https://links.example/91452?v={0}", VersionString);
            }
        }
        public static string OnlineHelpURI
        {
            get
            {
                return string.Format("https://links.example/91451?v={0}", VersionString);
            }
        }
        public static string BuyNowURI
        {
            get
            {
                return string.Format("https://links.example/91457?v={0}", VersionString);
            }
        }

        public static string VersionString
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
            }
        }

        public static string VersionStringComplete
        {
            get
            {
                // Resources.About_Version is a format string whose {0} receives the three-part
                // version.
                return string.Format(Resources.About_Version, VersionString);
            }
        }

        public static string Company
        {
            get
            {
                object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                if (customAttributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)customAttributes[0]).Company;
            }
        }

        public static string ProductName
        {
            get
            {
                // A null field means the attribute has not been read yet. An empty string means it
                // is absent, and the lookup is not repeated.
                if (_ProductName == null)
                {
                    object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                    // The first attribute found is cast and its Product text cached, even if that
                    // text is itself empty.
                    _ProductName = customAttributes.Length == 0 ? "" : ((AssemblyProductAttribute)customAttributes[0]).Product;
                }
                return _ProductName;
            }
        }

        public static string Copyright
        {
            get
            {
                if (_Copyright == null)
                {
                    object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
                    // Replace runs on the result here, so an absent attribute safely yields an
                    // empty string rather than null.
                    _Copyright = customAttributes.Length == 0 ? "" : ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
                    // Replace is case-sensitive, so only the lowercase "(c)" becomes ©. It runs
                    // once, on the value being cached.
                    _Copyright = _Copyright.Replace("(c)", "©");
                }
                return _Copyright;
            }
        }

        /// <summary>
        /// Same text as VersionString, computed again from the assembly on each call rather than
        /// delegating to that property.
        /// </summary>
        public static string GetVersionString()
        {
            // Uses the same three-part format as VersionString.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }
    }
}
