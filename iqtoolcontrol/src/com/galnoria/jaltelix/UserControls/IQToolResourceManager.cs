/*
 * Loads the resource set of the assembly named "iqtoolcontrol" once and serves strings from it,
 * along with an icon Uri. If that assembly fails to load in the static constructor, every later
 * use of the class throws TypeInitializationException.
 */
using System;
using System.Reflection;
using System.Resources;

namespace com.galnoria.jaltelix.UserControls
{
    public static class IQToolResourceManager
    {
        private static ResourceManager rm;

        static IQToolResourceManager()
        {
            var executingAssembly = Assembly.Load(@"iqtoolcontrol");
            rm = new ResourceManager("com.galnoria.jaltelix.UserControls.Properties.Resources", executingAssembly);
        }

        /// <summary>
        /// ResourceManager.GetString returns null when no resource has that name.
        /// </summary>
        public static string GetString(string resourceName) => rm.GetString(resourceName);        

        /// <summary>
        /// The Uri is built from Properties.Resources.IconUrl, which may be relative or absolute.
        /// </summary>
        public static Uri GetUri(string resourceName) => new Uri(Properties.Resources.IconUrl, UriKind.RelativeOrAbsolute);
    }
}
