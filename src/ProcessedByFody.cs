/// <summary>
/// Holds the Fody and PropertyChanged version strings as internal constants.
/// </summary>
class ProcessedByFody
{
    internal const string FodyVersion = "2.4.4.0";
    internal const string PropertyChanged = "2.2.9.0";
}
