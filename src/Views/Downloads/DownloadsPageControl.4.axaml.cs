using System.ComponentModel;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Timers;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.Handlers.Downloads;
using GameLauncher.Imports.Downloads;
using GameLauncher.Localization;
using GameLauncher.Managers;
using GameLauncher.Models.App;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Themes;
using GameLauncher.Services;
using GameLauncher.Views.MainWindows;
using Newtonsoft.Json;
using ReactiveUI;
// ReSharper disable ClassNeverInstantiated.Global

namespace GameLauncher.Views.Downloads;

public partial class DownloadsPageControl : UserControl, INotifyPropertyChanged, ILocalizable
{
}
