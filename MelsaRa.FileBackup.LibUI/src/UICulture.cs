/*
 * Applies a chosen culture when the program starts. The code is looked up first, and only a
 * culture that exists is set on the current thread, on threads created later and as the default
 * language of every WPF element.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace MelsaRa.FileBackup.LibUI
{
    public static class UICulture
    {
        /// <summary>
        /// Sets the language of texts, formats and WPF elements; an empty or unknown code keeps
        /// the system's.
        /// </summary>
        public static void SetCurrentCultureAtStartup(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(code);
            }
            catch (CultureNotFoundException)
            {
                return;
            }
            // The thread's culture sets number and date formats, and the UI culture picks which
            // localized resources are loaded.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            // Without this override, WPF elements format bound values in en-US whatever the thread
            // culture is. Overriding the default Language metadata makes them follow this culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
        }
    }
}
