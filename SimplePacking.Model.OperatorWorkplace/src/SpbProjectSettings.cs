/*
 * Settings holding the package file name and a journal file name.
 */
namespace SimplePacking.Model.OperatorWorkplace.Services.ForProject
{
    public class SpbProjectSettings
    {
        public string SpbFileName { get; set; }
        public string JournalFileName { get; set; }
    }
}
