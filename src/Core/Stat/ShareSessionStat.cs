namespace Snitch.Core.Stat;

/// <summary>
/// Статистика сеанса показа экрана; в этой части программы только тип свойства.
/// </summary>
[Serializable]
public class ShareSessionStat
{
}
