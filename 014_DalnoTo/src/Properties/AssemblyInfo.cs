using System.Runtime.CompilerServices;

// 034 (SytaRix) and 036 (xd) keep their own TableRow<T> over this assembly's ListManager<T>, and build its RowHolder<T>.
[assembly: InternalsVisibleTo("SytaRix")]
[assembly: InternalsVisibleTo("xd")]
