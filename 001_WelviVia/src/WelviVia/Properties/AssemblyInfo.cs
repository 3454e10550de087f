using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

// Global's static constructor and the about box read the company, copyright and description.
[assembly: AssemblyTitle("WelviVia")]
[assembly: AssemblyDescription("Label design and printing")]
[assembly: AssemblyCompany("WelviVia")]
[assembly: AssemblyProduct("WelviVia")]
[assembly: AssemblyCopyright("Copyright © WelviVia")]
[assembly: ComVisible(false)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Tests")]
