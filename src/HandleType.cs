/// <summary>
/// Three handle modes, numbered 0 to 2 in declaration order.
/// </summary>
public enum HandleType
{
    Free,
    Aligned,
    Mirror
}
