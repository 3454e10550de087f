using System.Windows;

namespace BriviRix
{
    public partial class App : Application
    {
    }
}
