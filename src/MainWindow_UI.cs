using Avalonia.Controls;
using GameLauncher.HardwareAcceleration;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.App;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using System.Runtime.Versioning;
using GameLauncher.Services.Session.Models;
using ReactiveUI;
using System.Reactive.Concurrency;
using GameLauncher.Services.UI;
using Avalonia.Threading;
using System.Reactive.Disposables;
using GameLauncher.Services.Background;
using GameLauncher.Services.Popup;
using GameLauncher.Services.Immersion;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
