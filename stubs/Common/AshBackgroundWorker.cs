// Stand-in for the maker's WPF toolkit (Common): the base of the program's background workers.
using System.ComponentModel;

namespace Common
{
    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}
