/*
 * Typed plugin hooks for entity type T: initialize and finalize with its view model, react to
 * create, delete and save, and validate before saving or deleting.
 */
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.Plugins
{
    public interface IEntityExtensions<T> : IEntityExtensions
    {
        void Initialize(ViewModelBase<T> viewModel);

        void OnCreate(T entity);
        void OnDelete(T entity);
        void OnSaved(T entity, bool isNew);
        FunctionResponse OnValidating(T entity, bool forDelete);
        void Finalize(ViewModelBase<T> viewModel);
    }
}
