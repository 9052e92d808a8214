namespace StartupLogic
{
    /// <summary>
    /// An autostart entry as the program handles it, whatever keeps it.
    /// </summary>
    public interface IAutostartEntry
    {
        string Name { get; set; }
        string Path { get; set; }
        string Arguments { get; set; }
        Status Status { get; set; }
        StartUser StartUser { get; set; }
        AutorunType AutorunType { get; set; }
        Location Location { get; }
        void ChangeStatus(Status status);
        void Delete();
        void Create();
        IAutostartEntry Clone();
    }

    /// <summary>
    /// The answer of a reader that may find nothing.
    /// </summary>
    public class OneResult<T>
    {
        public OneResult(T item)
        {
            Item = item;
        }

        public T Item { get; }
        public bool HasItem => Item != null;
    }
}
