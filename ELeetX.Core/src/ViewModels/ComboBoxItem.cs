namespace ELeetX.Core.ViewModels
{
    /// <summary>
    /// One entry of a combo box: the text shown and the value it stands for.
    /// </summary>
    public class ComboBoxItem<T>
    {
        public ComboBoxItem(string name, T value, bool isRealtimeChanged = false)
        {
            Name = name;
            Value = value;
            IsRealtimeChanged = isRealtimeChanged;
        }

        public string Name { get; }

        public T Value { get; }

        /// <summary>
        /// True when choosing the entry takes effect at once, without Apply.
        /// </summary>
        public bool IsRealtimeChanged { get; }

        public override string ToString() => Name;
    }
}
