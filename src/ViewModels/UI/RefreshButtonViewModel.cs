using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

/// <summary>
/// ViewModel for the refresh button UI component.
/// </summary>
public class RefreshButtonViewModel : ReactiveObject
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RefreshButtonViewModel"/> class.
	/// </summary>
	public RefreshButtonViewModel()
	{
	}
}
