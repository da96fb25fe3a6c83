namespace JalriTo;

/// <summary>
/// An alert marked read by a login (CreatedBy); Created is when.
/// </summary>
[Display(Name = "Прочитанные уведомления")]
[Table("users_alerts_read")]
public class UsersAlertsReadModel : BaseModel
{
    [Display(Name = "Уведомление #")]
    [Required]
    public int AlertId { get; set; }
}
