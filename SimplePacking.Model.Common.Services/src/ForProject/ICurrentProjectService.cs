namespace SimplePacking.Model.Common.Services.ForProject
{
    /// <summary>
    /// Holds the project currently loaded, or null.
    /// </summary>
    public interface ICurrentProjectService
    {
        global::Common.Project Project { get; set; }
    }

    internal class CurrentProjectService : ICurrentProjectService
    {
        public global::Common.Project Project { get; set; }
    }
}
