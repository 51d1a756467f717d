/*
 * Loads assemblies the runtime cannot find from resources embedded in the running executable, then
 * applies a language dictionary chosen by the current culture. OnStartup registers
 * OnResolveAssembly with the AppDomain before calling LoadLanguage, so a failed lookup is served
 * by reading a manifest resource whole into memory and loading it from bytes.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Resources;
using System.Reflection;
using System.Resources;
using System.IO;

namespace FWTool
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        static System.Reflection.Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = executingAssembly.GetName();
            string resourceName = assemblyName.Name + ".resources";
            AssemblyName args_assemblyName = new AssemblyName(args.Name);
            string resourceFile = "";
            // When the executable is X, a request for its own satellite "X.resources" is served
            // from "X.g.resources". Any other name N maps to "N.dll".
            if (resourceName == args_assemblyName.Name)
            {
                resourceFile = assemblyName.Name + ".g.resources";
            }
            else
            {
                resourceFile = args_assemblyName.Name + ".dll";
                if (!args_assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture))
                {
                    // A culture-specific request for N, for example culture zh-TW, becomes
                    // "zh-TW\N.dll".
                    resourceFile = String.Format(@"{0}\{1}", args_assemblyName.CultureInfo, resourceFile);
                }
            }
            using (Stream stream = executingAssembly.GetManifestResourceStream(resourceFile))
            {
                // Returning null leaves the load to fail as it would without the handler.
                if (stream == null)
                    return null;
                byte[] assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);
                return Assembly.Load(assemblyRawBytes);
            }
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnResolveAssembly);
            LoadLanguage();
        }

        private void LoadLanguage()
        {
            System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;

            ResourceDictionary languageDictionary = null;
           
            try
            {
                // The path is Language\ plus the culture name, such as zh-TW, plus .xaml. Any load
                // error is swallowed and leaves the dictionary null, so the existing resources
                // stay.
                languageDictionary = Application.LoadComponent(new Uri(@"Language\" + currentCulture.Name + ".xaml ", UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {
            }

            if (languageDictionary !=null)
            {
                // The merged entry at index 1 is dropped and the culture dictionary is appended
                // last, where its keys take precedence over earlier merged dictionaries.
                if (this.Resources.MergedDictionaries.Count > 0)
                {
                    this.Resources.MergedDictionaries.RemoveAt(1);
                }
                this.Resources.MergedDictionaries.Add(languageDictionary);
            }
        }
    }
}
