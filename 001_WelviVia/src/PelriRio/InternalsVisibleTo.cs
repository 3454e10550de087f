// The label editor (WelviVia) calls the label model's internal members; the tests reach the
// library's internal classes (e.g. the integration-package matcher).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("WelviVia")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
