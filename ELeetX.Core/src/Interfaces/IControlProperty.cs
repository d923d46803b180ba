using ELeetX.Core.Enums;
using ELeetX.Core.Structs;

namespace ELeetX.Core.Interfaces
{
    /// <summary>
    /// One setting of the hardware with its limits: the value is read and written as is.
    /// </summary>
    public interface IControlProperty<T>
    {
        PropertyNameEnum PropertyName { get; }
        Range Range { get; }
        T GetValue();
        bool SetValue(T value);
    }
}
