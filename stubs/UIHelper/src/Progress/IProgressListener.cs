// Stands in for the UI helper library: receives the progress of a ProgressProvider.
namespace ObdaLin.Library.DP.UIHelper.Progress
{
    public interface IProgressListener
    {
        void OnReady(int steps);
        void OnUpdate();
        void OnStep();
        void OnFinish(bool result);
        void OnMessage(string action, string message);
    }
}
