/*
 * Reads, saves and deletes Resource<T> records through a ResourceProvider<T>. Save gives a record
 * with an empty Id a new Guid and forces an insert. It reports success only when the provider
 * returns ResultCode.OK. Get and Save log any exception before rethrowing it. Private helpers turn
 * a resource into a JSON stream and back with Newtonsoft.Json.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace RalnoRa.GC.Core.Presenter
{
    public class ResourcePresenter<T> : PresenterBase<Resource<T>>
    {
        string resourceFilePath;

        private ResourceProvider<T> _provider;

        public ResourcePresenter()
        {
            _provider = new ResourceProvider<T>();
            // Builds a path under the current user's temporary folder.
            this.resourceFilePath = System.IO.Path.GetTempPath() + "TalteTor\\<hash>.res";
        }

        public Resource<T> Get(Guid id)
        {
            try
            {
                return this._provider.Get(id);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// A null value returns false. An empty Id becomes a new Guid and forces isNew to true
        /// whatever was passed; for example, Guid.Empty with isNew false becomes an insert. Any
        /// result code other than OK gives false.
        /// </summary>
        public override bool Save(Resource<T> value, bool isNew = false)
        {
            try
            {
                bool result = false;

                if (value == null)
                    return result;

                var id = value.Id;

                if (value.Id == Guid.Empty)
                {
                    value.Id = Guid.NewGuid();
                    isNew = true;
                }

                if (_provider.Save(value, isNew) == DatabaseResourceManager.ResultCode.OK)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        public override bool Delete(Resource<T> value)
        {
            return _provider.Delete(value);
        }

        Stream SerializeToStream(Resource<T> o)
        {
            // The writer is flushed but not disposed, because disposing it would also close the
            // MemoryStream being returned. The stream is left positioned at its end.
            Stream stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            JsonSerializer.CreateDefault().Serialize(writer, o);
            writer.Flush();
            return stream;
        }


        Resource<T> DeserializeFromStream(Stream stream)
        {
            // Rewinds to the start, since a stream from SerializeToStream is still positioned at
            // its end.
            stream.Seek(0, SeekOrigin.Begin);
            var reader = new JsonTextReader(new StreamReader(stream));
            object o = JsonSerializer.CreateDefault().Deserialize<Resource<T>>(reader);
            return (Resource<T>)o;
        }

        #region PresentationBase


        public override List<Resource<T>> GetEntityList(bool LoadFullData = false)
        {
            throw new NotImplementedException();

        }

        public override IList GetAll(bool LoadFullData = false)
        {
            throw new NotImplementedException();

        }

        public override bool Save(object value, bool isNew)
        {
            throw new NotImplementedException();

        }

        public override bool Delete(object value)
        {
            throw new NotImplementedException();

        }

        #endregion
    }
}
