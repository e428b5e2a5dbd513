/*
 * Gives one entity type its own list of entity plugins and passes lifecycle calls to them in list
 * order. The list is chosen once, at construction, from DocumentExtensionManager.EntityPlugins as
 * the plugins that implement IEntityExtensions<T>. Unlike the document notifications, exceptions
 * thrown by plugins here reach the caller.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Plugins.Manager
{
    public class EntityExtensionManager<T>
    {
        List<IEntityExtensions<T>> _entityPlugins = new List<IEntityExtensions<T>>();

        /// <summary>
        /// Plugins composed after construction are not seen by this instance. The Value of every
        /// entity plugin is created here, including plugins for other entity types.
        /// </summary>
        public EntityExtensionManager()
        {
            if (DocumentExtensionManager.EntityPlugins != null)
            {
                foreach (var plugin in DocumentExtensionManager.EntityPlugins)
                {
                    IEntityExtensions iPlugin = plugin.Value;
                    if (iPlugin is IEntityExtensions<T>)
                    {
                        _entityPlugins.Add(iPlugin as IEntityExtensions<T>);
                    }
                }
            }
        }

        public void OnInitialize(ViewModelBase<T> viewModel)
        {
            foreach (var plugin in _entityPlugins)
            {
                plugin.Initialize(viewModel);
            }
        }

        public void OnCreate(T entity)
        {
            foreach (var plugin in _entityPlugins)
            {
                plugin.OnCreate(entity);
            }
        }

        public void OnDelete(T entity)
        {
            foreach (var plugin in _entityPlugins)
            {
                plugin.OnDelete(entity);
            }
        }

        public void OnSaved(T entity, bool isNew)
        {
            foreach (var plugin in _entityPlugins)
            {
                plugin.OnSaved(entity, isNew);
            }
        }

        /// <summary>
        /// Every plugin is asked even after one refuses, and their errors are combined: two
        /// refusing plugins with one error each give a failed response with two errors. With no
        /// plugins the result is success.
        /// </summary>
        public FunctionResponse OnValidating(T entity, bool forDelete)
        {
            FunctionResponse response = new FunctionResponse();
            response.Success = true;
            foreach (var plugin in _entityPlugins)
            {
                var result = plugin.OnValidating(entity, forDelete);
                if (!result.Success)
                {
                    response.Success = false;
                    response.ErrorList.AddRange(result.ErrorList);
                }
            }
            return response;
        }

        public void Finalize(ViewModelBase<T> viewModel)
        {
            foreach (var plugin in _entityPlugins)
            {
                plugin.Finalize(viewModel);
            }
        }
    }
}
