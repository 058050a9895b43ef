/*
 * Carries the number of marking codes that one write added.
 */
namespace SimplePacking.Model.Common.Services.HonestSign.Models
{
    public class WriteMarkingCodesResult
    {
        public int AddedCodes { get; set; }
    }
}
