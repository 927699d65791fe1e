/// <summary>
/// Two- and three-item structs with writable public fields, copied on assignment.
/// </summary>
public struct Tuple<T1, T2>
{
    public T1 Item1;
    public T2 Item2;
}

public struct Tuple<T1, T2, T3>
{
    public T1 Item1;
    public T2 Item2;
    public T3 Item3;
}
