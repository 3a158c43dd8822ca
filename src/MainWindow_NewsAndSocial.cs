using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Session;
using System.Runtime.Versioning;
using System.Net.Http;
using GameLauncher.Localization;
using GameLauncher.ViewModels.News;
using GameLauncher.Models.Game;
using Markdown.Avalonia;
using GameLauncher.Models.Launch;
using GameLauncher.Services.News.Services;
using GameLauncher.Services.Stats;
using GameLauncher.Services.Immersion;
using GameLauncher.Models.App;
using GameLauncher.HardwareAcceleration.Performance;
using GameLauncher.Services.Notifications;
using GameLauncher.Services.Monitoring;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
