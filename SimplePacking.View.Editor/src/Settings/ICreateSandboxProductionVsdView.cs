/*
 * Contract for a form that collects GTIN, production and expiry dates and volume, raises
 * CreateRequested, and shows the returned vet document UUID with a hint.
 */
using SimplePacking.View.Base;
using System;

namespace SimplePacking.View.Editor.Settings
{
    public interface ICreateSandboxProductionVsdView : IViewAsync
    {
        event EventHandler CreateRequested;

        string Gtin { get; set; }
        DateTime ProductionDate { get; set; }
        DateTime ExpiryDate { get; set; }
        decimal Volume { get; set; }

        void SetResult(string vetDocumentUuid, string hint);
    }
}
