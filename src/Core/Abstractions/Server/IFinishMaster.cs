/*
 * Finishes a transaction into a download directory, and answers where a named file should go.
 */
namespace Snitch.Core.Abstractions.Server;

public interface IFinishMaster
{
    Task MasterFinish(Guid TransactionGuid, string downloadDirectory);
    Task<string> AskWhere(string fileName);
}
