namespace ManagementTools
{
    /// <summary>
    /// What a background job sees of the progress window that runs it.
    /// </summary>
    public interface IProgressContext
    {
        void SetSteps(double step);
        void Step();
        void Step(string status);
        void SetStatus(string status);
        void Finish();
    }

    /// <summary>
    /// The work that ProgressWindow runs.
    /// </summary>
    public delegate void ProgressWorkerDelegate(IProgressContext progressContext);
}

