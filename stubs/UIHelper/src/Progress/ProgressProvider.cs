// Stands in for the UI helper library: base of a long task that reports to one listener.
namespace ObdaLin.Library.DP.UIHelper.Progress
{
    public class ProgressProvider
    {
        protected IProgressListener listener;

        public ProgressProvider(IProgressListener listener = null)
        {
            this.listener = listener;
        }

        protected void FireUpdate()
        {
            if (this.listener != null)
                this.listener.OnUpdate();
        }

        protected void FireFinish(bool result)
        {
            if (this.listener != null)
                this.listener.OnFinish(result);
        }
    }
}
