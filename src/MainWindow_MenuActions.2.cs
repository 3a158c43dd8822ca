using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Services;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Launch;
using GameLauncher.ViewModels.News;
using Avalonia.Input;
using GameLauncher.Services.Patcher;
using GameLauncher.Services.Games;
using GameLauncher.Services.App;
using GameLauncher.Services.Pagination;
using GameLauncher.Services.Caching;
using GameLauncher.Localization;
using Microsoft.Extensions.DependencyInjection;
using GameLauncher.Services.UI;
using GameLauncher.Services.Stats;
using GameLauncher.Services.Monitoring;
using GameLauncher.Services.Offline;
using GameLauncher.Services.Session;
using GameLauncher.Services.Session.Models;

namespace GameLauncher
{
    public partial class MainWindow : Window, ILocalizable
    {
    }
}
