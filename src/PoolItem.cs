/// <summary>
/// Pooled object with its group id and whether the group may grow when all members are busy.
/// </summary>
public class PoolItem<T>
{
    public T item;
    public int id;
    public bool shouldExpand;
}
