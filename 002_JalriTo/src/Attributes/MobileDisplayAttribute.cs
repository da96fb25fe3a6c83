using System;

namespace JalriTo.Attributes;

//Может быть использован для задания имени значений перечисления в мобильном приложении
[AttributeUsage(AttributeTargets.Field)]
public class MobileDisplayAttribute : Attribute
{
    public MobileDisplayAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
