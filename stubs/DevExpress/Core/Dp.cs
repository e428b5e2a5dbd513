// DevExpress WPF stand-in: how its dependency properties are registered (owner, value type, name).
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: InternalsVisibleTo("DevExpress.Xpf.Scheduler.v22.1")]
[assembly: InternalsVisibleTo("DevExpress.Xpf.Spreadsheet.v22.1")]

namespace DevExpress
{
    internal static class Dp
    {
        public static DependencyProperty Of<TOwner, T>(string name) =>
            DependencyProperty.Register(name, typeof(T), typeof(TOwner));

        public static DependencyProperty Attached<TOwner, T>(string name) =>
            DependencyProperty.RegisterAttached(name, typeof(T), typeof(TOwner));
    }
}
