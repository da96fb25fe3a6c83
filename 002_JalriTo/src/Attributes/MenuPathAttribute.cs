using System;
using System.Collections.Generic;
using System.Linq;

namespace JalriTo.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class MenuPathAttribute : Attribute
{
    public string Path { get; set; }
    /// <summary>
    /// Индекс пункта меню: Из двух и более пунктов меню меньший индекс означает пункт выше
    /// </summary>
    public int Order { get; set; }
    /// <summary>
    /// Если true: Пункт меню должен начинаться со своего раздела меню
    /// </summary>
    public bool BeginGroup { get; set; }
    /// <summary>
    /// Текст, который будет показан в пункте меню
    /// </summary>
    public string Caption { get; set; }
    public MenuFormType FormType { get; set; }
    public string CustomFormTypeName { get; set; }
    public bool CheckProtectedAccess { get; set; }

    /// <summary>
    /// Another name for FormType.
    /// </summary>
    public MenuFormType MenuForm { get => FormType; set => FormType = value; }

    /// <summary>
    /// Типы пользователей, заданные для пункта меню
    /// </summary>
    public HashSet<UserType> UserTypes { get; }

    public MenuPathAttribute(string path, int pos) : this(path, pos, false) { }

    public MenuPathAttribute(string path, int order, bool beginGroup, string formTitle) : this(path, order, beginGroup, caption: formTitle) { }

    public MenuPathAttribute(string path, int menuOrder, bool checkProtectedAccess, MenuFormType menuFormType) : this(path, menuOrder, formType: menuFormType)
    {
        CheckProtectedAccess = checkProtectedAccess;
    }

    /// <summary>
    /// The default order of 999 puts items that give no order after those that do.
    /// </summary>
    public MenuPathAttribute(string path, int order = 999, bool beginGroup = false, string caption = null, MenuFormType formType = MenuFormType.List, int[] userTypesId = null, string customFormTypeName = null)
    {
        Path = path;
        Order = order;
        BeginGroup = beginGroup;
        Caption = caption;
        FormType = formType;
        CustomFormTypeName = customFormTypeName;
        // A null or empty array leaves UserTypes null, so readers must check for null before use.
        if (userTypesId != null && userTypesId.Length > 0)
        {

            UserTypes = new();
            foreach (int id in userTypesId)
            {
                // The cast never validates the number, so an id with no matching enum member is
                // kept as-is.
                UserType ut = (UserType)id;
                // HashSet.Add already skips duplicates, so repeated ids are stored only once.
                if (!UserTypes.Contains(ut))
                {
                    UserTypes.Add(ut);
                }
            }
        }
    }
}
