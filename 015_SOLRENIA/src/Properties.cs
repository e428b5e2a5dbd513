using System.Windows;

// Themes/Generic.xaml holds the style of ResizeRotateChrome.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
