// Stand-in for the maker's toolkit: the members the download pages call.
using System.ComponentModel;

namespace System
{
    /// <summary>Marks a page or control that raises PropertyChanged for its x:Bind bindings.</summary>
    public interface INotifyPropertyChangedSystem : INotifyPropertyChanged
    {
    }
}
