using System;

namespace SimplePacking.Model.OperatorWorkplace.Model
{
    /// <summary>
    /// A project loaded from an SPB package, and the date its licence token is valid to.
    /// </summary>
    public class SpbProject
    {
        public SpbProject(global::Common.Project project, DateTime validTo)
        {
            Project = project;
            ValidTo = validTo;
        }

        public global::Common.Project Project { get; }
        public DateTime ValidTo { get; }
    }
}
