using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameLauncher.Localization;

/// <summary>
/// Minimal INotifyPropertyChanged base: SetProperty stores a new value and raises PropertyChanged.
/// </summary>
public abstract class ObservableObjectX : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// A null or empty name tells bindings that every property changed.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
