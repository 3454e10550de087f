using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PelriRio.json;

namespace BriviRix
{
	[GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
	[DebuggerNonUserCode]
	internal static class Extensions
	{
		internal static readonly PropertyChangedEventArgs CurLangDisplayName = new PropertyChangedEventArgs("CurLangDisplayName");

		internal static readonly PropertyChangedEventArgs CurLangName = new PropertyChangedEventArgs("CurLangName");

		internal static readonly PropertyChangedEventArgs MLinked = new PropertyChangedEventArgs("MLinked");

		internal static readonly PropertyChangedEventArgs MListMsg = new PropertyChangedEventArgs("MListMsg");

		internal static readonly PropertyChangedEventArgs MRegCode = new PropertyChangedEventArgs("MRegCode");

		internal static readonly PropertyChangedEventArgs MZoneMsg = new PropertyChangedEventArgs("MZoneMsg");

		internal static readonly PropertyChangedEventArgs SystemDisplayName = new PropertyChangedEventArgs("SystemDisplayName");

		internal static readonly PropertyChangedEventArgs SystemLangName = new PropertyChangedEventArgs("SystemLangName");
	}
}
