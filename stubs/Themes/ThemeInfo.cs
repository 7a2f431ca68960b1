// Points WPF at Themes/Generic.xaml in this assembly for the default styles of the Fluent.Ribbon stand-ins (Fluent.Ribbon
// keeps its own default templates in its assembly the same way); there are no system-theme-specific dictionaries.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
