/*
 * Builds presenters, the objects that drive a view, from the dependency-injection container.
 * AddPresenter records each interface-to-implementation pair as a PresenterType singleton.
 * AddPresenterBase gathers all of them into one PresenterTypes map the first time that map is
 * resolved. PresentersFactory looks the requested interface up in the map and has
 * ActivatorUtilities build the implementation from the caller's arguments plus container services.
 * The file pickers do not go through the container: their factory constructs them directly, and
 * each runs its modal Windows Forms dialog inside RunAsync and then exposes IsCancelled and the
 * chosen path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.View.Base;

namespace SimplePacking.Presenter.Base
{
    public interface IPresenter
    {
        Task RunAsync();
    }

    public abstract class PresenterBase : IPresenter
    {
        protected PresenterBase(IViewAsync view)
        {
            View = view;
        }

        protected IViewAsync View { get; }

        /// <summary>
        /// The default run is only the view's own ShowAsync; the returned task is whatever the view
        /// gives back.
        /// </summary>
        public virtual Task RunAsync() => View.ShowAsync();
    }

    /// <summary>
    /// Creates presenters from the container; the caller's arguments fill the constructor
    /// parameters the container can't.
    /// </summary>
    public interface IPresentersFactory
    {
        T CreatePresenter<T>(params object[] arguments) where T : IPresenter;
    }

    public interface IDirectoryPickerPresenter : IPresenter
    {
        bool IsCancelled { get; }
        string? Directory { get; }
    }

    public interface ISaveFilePickerPresenter : IPresenter
    {
        bool IsCancelled { get; }
        string? FileName { get; }
    }

    public interface IFilePickerPresenterFactory
    {
        IDirectoryPickerPresenter CreateDirectoryBrowserPickerPresenter(string? initialDirectory, bool showNewFolderButton);

        /// <summary>
        /// Asks where to save a file; filter as in the Windows Forms file dialogs.
        /// </summary>
        ISaveFilePickerPresenter CreateSaveFilePickerPresenter(string filter, string defaultFileName);
    }

    internal class PresentersFactory : IPresentersFactory
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly PresenterTypes _presenterTypes;

        public PresentersFactory(IServiceProvider serviceProvider, PresenterTypes presenterTypes)
        {
            _serviceProvider = serviceProvider;
            _presenterTypes = presenterTypes;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when T was never registered with
        /// AddPresenter. The implementation type, not T, is what gets constructed. Arguments fill
        /// constructor parameters of matching type and the rest come from the provider: a presenter
        /// taking (IViewAsync, int) and called with (5) gets the int from the caller and the view
        /// from the container.
        /// </summary>
        public T CreatePresenter<T>(params object[] arguments) where T : IPresenter
            => (T)ActivatorUtilities.CreateInstance(_serviceProvider, _presenterTypes[typeof(T)], arguments);
    }

    /// <summary>
    /// Maps a presenter interface to its implementation type. Because it is its own class, it
    /// resolves separately from any other Dictionary&lt;Type, Type&gt; in the container.
    /// </summary>
    internal class PresenterTypes : Dictionary<Type, Type>
    {
    }

    /// <summary>
    /// Picks a directory with the Windows Forms folder dialog.
    /// </summary>
    internal class DirectoryPickerPresenter : IDirectoryPickerPresenter
    {
        private readonly string? _initialDirectory;
        private readonly bool _showNewFolderButton;

        public DirectoryPickerPresenter(string? initialDirectory, bool showNewFolderButton)
        {
            _initialDirectory = initialDirectory;
            _showNewFolderButton = showNewFolderButton;
        }

        public bool IsCancelled { get; private set; }
        public string? Directory { get; private set; }

        public Task RunAsync()
        {
            // A null initial directory becomes an empty SelectedPath. ShowDialog blocks until the
            // dialog closes, so the task returned below is already complete.
            using var dialog = new FolderBrowserDialog { SelectedPath = _initialDirectory ?? string.Empty, ShowNewFolderButton = _showNewFolderButton };
            // Any result other than OK, such as Cancel or closing the window, counts as cancelled.
            // Directory is then reset to null, even if an earlier run had set it.
            IsCancelled = dialog.ShowDialog() != DialogResult.OK;
            Directory = IsCancelled ? null : dialog.SelectedPath;
            return Task.CompletedTask;
        }
    }

    internal class SaveFilePickerPresenter : ISaveFilePickerPresenter
    {
        private readonly string _filter;
        private readonly string _defaultFileName;

        public SaveFilePickerPresenter(string filter, string defaultFileName)
        {
            _filter = filter;
            _defaultFileName = defaultFileName;
        }

        public bool IsCancelled { get; private set; }
        public string? FileName { get; private set; }

        public Task RunAsync()
        {
            using var dialog = new SaveFileDialog { Filter = _filter, FileName = _defaultFileName };
            // As with the directory picker, anything but OK clears FileName to null; the dialog is
            // disposed when RunAsync returns.
            IsCancelled = dialog.ShowDialog() != DialogResult.OK;
            FileName = IsCancelled ? null : dialog.FileName;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Creates pickers with new rather than through the container, so they receive no injected
    /// services.
    /// </summary>
    internal class FilePickerPresenterFactory : IFilePickerPresenterFactory
    {
        public ISaveFilePickerPresenter CreateSaveFilePickerPresenter(string filter, string defaultFileName)
            => new SaveFilePickerPresenter(filter, defaultFileName);

        public IDirectoryPickerPresenter CreateDirectoryBrowserPickerPresenter(string? initialDirectory, bool showNewFolderButton)
            => new DirectoryPickerPresenter(initialDirectory, showNewFolderButton);
    }

    public static class PresenterRegistration
    {
        public static IServiceCollection AddPresenterBase(this IServiceCollection services)
        {
            // The lambda runs on first resolution, after the provider is built, so the relative
            // order of AddPresenterBase and AddPresenter calls does not matter. Registrations are
            // read in order and the indexer overwrites, so a second AddPresenter for the same
            // interface replaces the first.
            services.AddSingleton(sp =>
            {
                var types = new PresenterTypes();
                foreach (var type in sp.GetServices<PresenterType>())
                    types[type.Presenter] = type.Implementation;
                return types;
            });
            services.AddSingleton<IPresentersFactory, PresentersFactory>();
            services.AddSingleton<IFilePickerPresenterFactory, FilePickerPresenterFactory>();
            return services;
        }

        /// <summary>
        /// Makes TPresenter creatable through IPresentersFactory.
        /// </summary>
        public static IServiceCollection AddPresenter<TPresenter, TImplementation>(this IServiceCollection services)
            where TPresenter : IPresenter
            where TImplementation : TPresenter
        {
            // Stored as a plain instance singleton so the map built in AddPresenterBase can
            // collect every such instance through GetServices.
            services.AddSingleton(new PresenterType(typeof(TPresenter), typeof(TImplementation)));
            return services;
        }
    }

    internal sealed class PresenterType
    {
        public PresenterType(Type presenter, Type implementation)
        {
            Presenter = presenter;
            Implementation = implementation;
        }

        public Type Presenter { get; }
        public Type Implementation { get; }
    }
}
