/*
 * A transaction's progress display: Update shows a file description, and Finish closes it.
 */
namespace Snitch.Core.Abstractions.Client
{
    public interface ITransactionProgressBar
    {
        Task Update(string fileInfo);
        Task Finish();        
    }
}
