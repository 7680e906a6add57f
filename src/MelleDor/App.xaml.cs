using System.Windows;
using MelleDor.logic;

namespace MelleDor;

/// <summary>
///     Interaktionslogik für "App.xaml"
/// </summary>
public partial class App : Application
{
}
