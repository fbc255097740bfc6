// Stand-in for Utage's IUguiIndex: a component told its index among the toggles of a UguiToggleGroupIndexed.
namespace Utage
{
    public interface IUguiIndex
    {
        void SetIndex(int index, int length);
    }
}
