/// <summary>
/// Empty class declared outside any namespace; the analyzer files it under $global.
/// </summary>
class Global
{
}
