// Stand-in for the maker's toolkit: the navigation service the photo tools' view models take.
namespace bosxixi.Toolkit14
{
    public interface INavigation { }

    public class NavigationService : INavigation { }
}
