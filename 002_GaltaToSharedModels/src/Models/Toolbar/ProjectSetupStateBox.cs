namespace GaltaTo.Toolbar.Models
{
    /// <summary>
    /// Progress of the running setup or copy, which the client polls.
    /// </summary>
    public class ProjectSetupStateBox
    {
        public string ProjectName { get; set; } = "";
        public int PercentComplete { get; set; }
        public string LastMessage { get; set; } = "";
        public bool Complete { get; set; }
        public bool InProgress { get; set; }
        /// <summary>
        /// Local time from DateTime.Now. ResetState leaves it untouched.
        /// </summary>
        public DateTime LastHeartbeat { get; set; }

        /// <summary>
        /// Clears everything a previous run left, so a reused box shows no stale message or
        /// completion.
        /// </summary>
        public void Start(string projectPath)
        {
            ProjectName = projectPath;
            PercentComplete = 0;
            LastMessage = "";
            Complete = false;
            InProgress = true;
            LastHeartbeat = DateTime.Now;
        }

        public void UpdateHeartbeat()
        {
            LastHeartbeat = DateTime.Now;
        }

        public void UpdateProgress(string message, int percentComplete)
        {
            LastMessage = message;
            // Stored as given, with no clamping to 0–100.
            PercentComplete = percentComplete;
        }

        /// <summary>
        /// Keeps PercentComplete as it was.
        /// </summary>
        public void UpdateProgress(string message)
        {
            LastMessage = message;
        }

        public void MarkComplete()
        {
            // LastMessage is kept, so the last progress message remains.
            PercentComplete = 100;
            Complete = true;
            InProgress = false;
        }

        /// <summary>
        /// Ends a run that failed: out of progress, not complete, with the failure as its message.
        /// </summary>
        public void MarkFailed(string message)
        {
            LastMessage = message;
            InProgress = false;
        }

        public void ResetState()
        {
            ProjectName = "";
            PercentComplete = 0;
            LastMessage = "";
            Complete = false;
            InProgress = false;
        }
    }
}
