using ManagementTools.AutocorrectControl.Common;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ManagementTools;
/// <summary>
/// Interaction logic for ProgressWindow.xaml
/// </summary>
public partial class ProgressWindow : Window, IProgressContext
{
    #region Properties
    /// <summary>
    /// Nothing in this window ever sets this, so Canceled stays false.
    /// </summary>
    private bool canceled = false;
    private ProgressWorkerDelegate workDelegate;

    public bool Canceled
    {
        get { return this.canceled; }
    }
    #endregion

    #region Initialization

    /// <summary>
    /// Hold the prompt keys until InitializePrompts replaces them with localized text.
    /// </summary>
    private string waitText = "IDS_PROGRESS_WAIT";
    private string statusText = "IDS_PROGRESS_STATUS";

    private void InitializePrompts()
    {
        //get the text for the prompt from the database.
        waitText = OleDbReader.ReadPrompt(waitText, OleDbReader.PromptClass.MTApplications);
        statusText = OleDbReader.ReadPrompt(statusText, OleDbReader.PromptClass.MTApplications);
    }


    /// <summary>
    /// With no delegate no work is started, yet the constructor still blocks in ShowDialog until
    /// something closes the window.
    /// </summary>
    public ProgressWindow()
        : this(null)
    {
    }

    public ProgressWindow(ProgressWorkerDelegate workDelegate)
        : this(workDelegate, true)
    {
    }

    /// <summary>
    /// The startInBackground and title arguments here are not passed on; the chained call always
    /// uses true, an empty title and a determinate bar.
    /// </summary>
    public ProgressWindow(ProgressWorkerDelegate workDelegate, bool startInBackground)
        : this(workDelegate, true, "", false)
    {
    }
    #endregion

    /// <summary>
    /// The bar runs from 0 to range; each Step adds range / steps, e.g. 1000 / 4 = 250 per step.
    /// </summary>
    public double range = 1000;
    /// <summary>
    /// Must be set with SetSteps before Step is called; while it is 0, range / steps is infinity.
    /// </summary>
    public double steps;

    public ProgressWindow(ProgressWorkerDelegate workDelegate, bool startInBackground,
        string title, bool isIdeterminate)
    {
        //save ref to callback so it can be run
        this.workDelegate = workDelegate;

        // Prompts load before the work starts so Step and SetStatus already use localized text.
        InitializeComponent();
        InitializePrompts();

        // Owner must exist: an empty title reads Owner.Title, and CenterOwner uses it for
        // placement.
        this.Owner = Application.Current.MainWindow;

        if (string.IsNullOrEmpty(title))
        {
            //clone owner window title
            this.Title = Owner.Title;
        }
        else
        {
            this.Title = title;
        }

        Progress.Maximum = range;

        // An indeterminate bar ignores Value, so Step has no visible effect on it.
        if (isIdeterminate)
        {
            Progress.IsIndeterminate = true;
            Progress.Foreground = TryFindResource("ProgressBarBrush") as Brush;
        }

        //if callback was passed then run the method async
        if (workDelegate != null)
        {
            //should progress begin in background
            if (startInBackground)
            {
                //Start thread
                (new Thread(new ThreadStart(StartWork))).Start();
            }
            else
            {
                //Start
                StartWork();
            }
        }

        //this is BLOCKING until dialog is closed
        this.ShowDialog();
    }

    /// <summary>
    /// On the background path this runs off the UI thread, so the delegate must touch the window
    /// only through Step, SetStatus and Finish.
    /// </summary>
    private void StartWork()
    {
        //call the users delegate method
        workDelegate(this);
    }

    /// <summary>
    /// Steps is the count of Step calls expected to fill the bar; more calls push Value to Maximum
    /// and the bar stays full.
    /// </summary>
    public void SetSteps(double step)
    {
        steps = step;
    }

    public void Step()
    {
        Step(string.Empty);
    }
    /// <summary>
    /// Safe to call from the worker thread: UI changes are queued through the Dispatcher at
    /// Background priority.
    /// </summary>
    public void Step(string status)
    {
        if (string.IsNullOrEmpty(status))
            status = waitText;
        else
            status = statusText + " " + status;

        // "this" is the dialog object which lives on the gui thread
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (SendOrPostCallback)delegate (object state)
        {
            // We are now running on the GUI thread
            this.StatusText.SetValue(TextBlock.TextProperty, status);
        }, null);

        // Reads Progress.Value on the UI thread when the item runs, so queued steps add up in
        // order.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (SendOrPostCallback)delegate (object state)
        {
            // We are now running on the GUI thread
            this.Progress.SetValue(ProgressBar.ValueProperty, Progress.Value + range / steps);
        }, null);
    }

    /// <summary>
    /// Closing through the Dispatcher ends the ShowDialog that blocks the constructor.
    /// </summary>
    public void Finish()
    {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (SendOrPostCallback)delegate (object state)
        {
            // We are now running on the GUI thread

            this.Close();
        }, null);
    }

    /// <summary>
    /// An empty status shows the wait prompt; otherwise the status prompt is prefixed.
    /// </summary>
    public void SetStatus(string status)
    {
        if (string.IsNullOrEmpty(status))
            status = waitText;
        else
            status = statusText + " " + status;

        // "this" is the dialog object which lives on the gui thread
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (SendOrPostCallback)delegate (object state)
        {
            // We are now running on the GUI thread
            this.StatusText.SetValue(TextBlock.TextProperty, status);
        }, null);
    }
}
