/*
 * Loads plugin assemblies from the paths in LoadPluginFileNames, creates an instance of each type
 * derived from PluginBase, and adds it to PluginList. LoadPluginFileNames must be set before
 * LoadPlugins runs. A failure in one file is reported and the loop moves on to the next file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace IXRENOR.EVBETIX.Base
{
    public class plugins
    {
        // Pluigns
        public string[] LoadPluginFileNames;                // Plugin file names
        /// <summary>
        /// LoadPlugins adds to this list and never clears it, so each call appends more instances.
        /// </summary>
        public List<IPlugin> PluginList = new List<IPlugin>();

        public void LoadPlugins(string sConnectionString, string sUserCode, bool bIsUperUser, ref string sLoadErrors, ref EvbetixDI evbetixDI)
        {
            Assembly Assembly;
            IPlugin Plugin;

            foreach (string sLoadPluginFileName in LoadPluginFileNames)
            {
                try
                {
                    Assembly = Assembly.LoadFrom(sLoadPluginFileName);
                    foreach (Type ModuleInDll in Assembly.GetTypes())
                    {
                        // This matches indirect subclasses but not PluginBase itself. A type that
                        // cannot be created or cast to IPlugin throws, which skips the rest of
                        // that file's types.
                        if (ModuleInDll.IsSubclassOf(typeof(PluginBase)))
                        {
                            Plugin = (IPlugin)Activator.CreateInstance(Assembly.GetType(ModuleInDll.ToString()));
                            PluginList.Add(Plugin);
                        }
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Type load failures show one message box per loader exception and add nothing
                    // to sLoadErrors.
                    for (int i = 0; i < ex.LoaderExceptions.Length; i++)
                    {
                        MessageBox.Show(sLoadPluginFileName + "\r\n" + ex.LoaderExceptions[i].Message);
                    }
                }
                catch (Exception ex)
                {
                    // Other errors append the file name, message and line break, so messages build
                    // up across files.
                    sLoadErrors += sLoadPluginFileName + "\r\n" + ex.Message + "\r\n";
                }

            }

        }
    }
}
