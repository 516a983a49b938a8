namespace Snitch.Core.Stat;

/// <summary>
/// Статистика сеанса просмотра; в этой части программы только тип свойства.
/// </summary>
[Serializable]
public class ViewerSessionStat
{
}
