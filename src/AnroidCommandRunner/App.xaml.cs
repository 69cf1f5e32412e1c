using System.Windows;

namespace AnroidCommandRunner
{
    public partial class App
    {
    }
}
