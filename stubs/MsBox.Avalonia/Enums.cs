// Stand-in for MsBox.Avalonia's enums (NuGet package not served here): the members src/ uses.
namespace MsBox.Avalonia.Enums;

public enum ButtonEnum { Ok, YesNo }

public enum ButtonResult { None, Ok, Yes, No }

public enum Icon { None, Error, Info, Success, Warning }
