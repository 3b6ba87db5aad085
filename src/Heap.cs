/// <summary>
/// Binary heap used as the path search's open set; each item keeps its own index current, so
/// Contains and UpdateItem need no search. The item that ranks highest by CompareTo comes out first.
/// </summary>
public class Heap<T> where T : IHeapItem<T>
{
    private T[] _items;
    private int _currentItemCount;

    public Heap(int maxHeapSize)
    {
        _items = new T[maxHeapSize];
    }

    public int Count => _currentItemCount;

    public void Add(T item)
    {
        item.HeapIndex = _currentItemCount;
        _items[_currentItemCount] = item;
        SortUp(item);
        _currentItemCount++;
    }

    public T RemoveFirst()
    {
        T firstItem = _items[0];
        _currentItemCount--;
        _items[0] = _items[_currentItemCount];
        _items[0].HeapIndex = 0;
        _items[_currentItemCount] = default;
        if (_currentItemCount > 0) SortDown(_items[0]);
        return firstItem;
    }

    /// <summary>
    /// Called after an item's cost went down, which can only raise its rank.
    /// </summary>
    public void UpdateItem(T item)
    {
        SortUp(item);
    }

    public bool Contains(T item)
    {
        int index = item.HeapIndex;
        return index >= 0 && index < _currentItemCount && Equals(_items[index], item);
    }

    private void SortDown(T item)
    {
        while (true)
        {
            int childIndexLeft = item.HeapIndex * 2 + 1;
            int childIndexRight = item.HeapIndex * 2 + 2;
            if (childIndexLeft >= _currentItemCount) return;

            int swapIndex = childIndexLeft;
            if (childIndexRight < _currentItemCount && _items[childIndexLeft].CompareTo(_items[childIndexRight]) < 0)
                swapIndex = childIndexRight;

            if (item.CompareTo(_items[swapIndex]) >= 0) return;
            Swap(item, _items[swapIndex]);
        }
    }

    private void SortUp(T item)
    {
        while (item.HeapIndex > 0)
        {
            T parentItem = _items[(item.HeapIndex - 1) / 2];
            if (item.CompareTo(parentItem) <= 0) return;
            Swap(item, parentItem);
        }
    }

    private void Swap(T itemA, T itemB)
    {
        _items[itemA.HeapIndex] = itemB;
        _items[itemB.HeapIndex] = itemA;
        int itemAIndex = itemA.HeapIndex;
        itemA.HeapIndex = itemB.HeapIndex;
        itemB.HeapIndex = itemAIndex;
    }
}
