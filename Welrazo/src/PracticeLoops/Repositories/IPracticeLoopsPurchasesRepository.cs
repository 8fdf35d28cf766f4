using Welrazo.PracticeLoops.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welrazo.PracticeLoops.Repositories
{
    /// <summary>
    /// Stores loop purchases locally, looked up by loop id, encrypted id or purchase token.
    /// </summary>
    public interface IPracticeLoopsPurchasesRepository
    {
        Task<PracticeLoopsPurchase> SelectPracticeLoopsPurchaseAsync(Guid loopId);
        /// <summary>
        /// The only lookup that runs synchronously.
        /// </summary>
        PracticeLoopsPurchase SelectPracticeLoopsPurchase(string encryptedLoopId);
        Task<PracticeLoopsPurchase> SelectPracticeLoopsPurchaseByPurchaseTokenAsync(string purchaseToken);
        Task<List<PracticeLoopsPurchase>> SelectPracticeLoopsPurchasesAsync();

        Task InsertOrUpdatePracticeLoopsPurchaseAsync(PracticeLoopsPurchase practiceLoopsPurchase);

        // This is an internal platform-needed method used only while uninstalling apps to make sure we don't lose loop purchases that are bound to devices (encrypted with device-specific RSA keys).
        Task DeletePracticeLoopsPurchasesAsync();
    }
}
