// Stand-in for Utage's ITransition: an open/close animation that a UguiView runs and waits for.
namespace Utage
{
    public interface ITransition
    {
        bool IsPlaying { get; }
        void Open();
        void Close();
        void CancelClosing();
    }
}
