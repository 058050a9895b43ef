using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.Presenter.Editor.ProductionTasks;

namespace SimplePacking.Presenter.Editor.ProductionTasks
{
    public interface IProductionTaskEditPresenter : IPresenter
    {
        /// <summary>
        /// The edited task after a save; null otherwise.
        /// </summary>
        ProductionTask Result { get; }
    }
}

namespace SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation
{
    public interface IPuttingIntoCirculationAddDocumentPresenter : IPresenter
    {
    }

    /// <summary>
    /// The received VSDs for a GTIN and production date, and the one the user chose.
    /// </summary>
    public interface IVetDocumentSelectPresenter : IPresenter
    {
        DateTime ProductionDate { get; set; }
        string TargetGtin { get; set; }

        /// <summary>
        /// A list already loaded; when null the presenter loads it.
        /// </summary>
        IReadOnlyList<VetDocumentInfo> PresetDocuments { get; set; }
        string SelectedUuid { get; }
        IReadOnlyList<VetDocumentInfo> LoadedDocuments { get; }
    }
}

namespace SimplePacking.Presenter.Editor
{
    public static class EditorPresenterRegistration
    {
        public static IServiceCollection AddEditorPresenters(this IServiceCollection services)
        {
            services.AddPresenter<IProductionTaskEditPresenter, ProductionTaskEditPresenter>();
            services.AddPresenter<IPuttingIntoCirculationAddDocumentPresenter, PuttingIntoCirculationAddDocumentPresenter>();
            services.AddPresenter<IVetDocumentSelectPresenter, VetDocumentSelectPresenter>();
            return services;
        }
    }
}
