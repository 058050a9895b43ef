/*
 * Exchange window contract: Settings and Sync events, the last exchange time and yes/no prompts.
 */
using SimplePacking.View.Base;

namespace SimplePacking.View.OperatorWorkplace.Exchange;

/// <summary>
/// The exchange window.
/// </summary>
public interface IExchangeView : IViewAsync
{
    event EventHandler Settings;
    event EventHandler Sync;

    void ShowLastExchange(DateTime? lastExchangeUtc);
    bool AskConfirmation(string message, string title);
}
