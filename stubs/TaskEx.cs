// Stand-in for Microsoft.Bcl.Async (not served by any registry here): TaskEx hands on to the
// framework's Task.Run and Task.Delay.
using System.Threading;
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }

        public static Task Run(Action action, CancellationToken cancellationToken)
        {
            return Task.Run(action, cancellationToken);
        }

        public static Task Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            return Task.Delay(delay, cancellationToken);
        }
    }
}

namespace Microsoft.Threading.Tasks
{
    // The package's own namespace, which Program.cs imports.
    internal static class NamespaceDoc
    {
    }
}
