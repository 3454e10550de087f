// The tests reach the library's internal classes (e.g. the integration-package matcher).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
