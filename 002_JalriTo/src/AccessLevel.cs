namespace JalriTo;

/// <summary>
/// Access levels that MenuPathAttribute takes as user type ids: deleting reference rows is for the
/// laboratory head, system settings are for the administrator.
/// </summary>
public static class AccessLevel
{
    public const int Delete = (int)UserType.Руководитель;
    public const int SysAdm = (int)UserType.Администратор;
}
