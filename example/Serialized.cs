using System.Reflection;

/// <summary>
/// Sets and reads private serialized fields, as Unity's scene loader and inspector do.
/// </summary>
public static class Serialized
{
    private const BindingFlags _flags = BindingFlags.Instance | BindingFlags.NonPublic;

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, _flags).SetValue(target, value);
    }

    public static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, _flags).GetValue(target);
    }
}
