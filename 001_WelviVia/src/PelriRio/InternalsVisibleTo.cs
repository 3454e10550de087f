// The label editor (WelviVia) calls the label model's internal members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("WelviVia")]
