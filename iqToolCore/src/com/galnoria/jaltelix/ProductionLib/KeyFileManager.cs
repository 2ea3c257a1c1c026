/*
 * Loads a device-specific key text that is embedded as a manifest resource in the executing
 * assembly. GetKeyFileData delegates to LoadKeyFromFile, which builds the resource name from the
 * class's namespace and the device's file name, then reads the whole resource as one string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using com.galnoria.jaltelix.IoLinkMasters.Gadget;

namespace com.galnoria.jaltelix.ProductionLib
{
    public class KeyFileManager
    {
        public static string GetKeyFileData(IQGadgetID gadgetID)
        {
            return LoadKeyFromFile(gadgetID);
        }

        private static string LoadKeyFromFile(IQGadgetID gadgetID)
        {
            string keyData = string.Empty;

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource name is the namespace plus a suffix, for example
            // "com.galnoria.jaltelix.ProductionLib.Resources.key_iqlink.txt".
            string resourceName = typeof(KeyFileManager).Namespace;

            if (gadgetID == IQGadgetID.IQinterface)
            {
                resourceName += ".Resources.key_iqinterface.txt";
            }
            else if (gadgetID == IQGadgetID.IQLink)
            {
                resourceName += ".Resources.key_iqlink.txt";
            }
            else
            {
                // Only IQinterface and IQLink have key resources, so any other ID throws here.
                throw new Exception(string.Format("Unsupported device: {0}", gadgetID));
            }

            assembly.GetManifestResourceNames();

            // A missing resource gives a null stream, so the StreamReader constructor throws
            // before the empty check below.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    keyData = string.Join("\n", reader.ReadToEnd());
                }
            }
            // This check catches a resource that exists but is empty.
            if (string.IsNullOrEmpty(keyData))
            {
                throw new System.InvalidProgramException(string.Format("resource for {0} has not been found", gadgetID));
            }

            return keyData;
        }
    }
}
