// Stands in for the UI helper library: receives the progress of a ProgressProvider.
namespace ObdaLin.Library.DP.UIHelper.Progress
{
    public interface IProgressListener
    {
        void OnUpdate();
        void OnFinish(bool result);
    }
}
